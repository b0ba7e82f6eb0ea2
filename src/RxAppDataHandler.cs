namespace GEL211
{
    /// <summary>
    /// This delegate is used to handle a received JSON packet of the GEL 211.
    /// </summary>
    /// <param name="sender">The <see cref="GEL211USBDevice"/> instance.</param>
    /// <param name="data">The JSON packet with the data.</param>
    public delegate void RxAppDataHandler(object sender, string data);
}
