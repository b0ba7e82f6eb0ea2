namespace GEL211
{
    /// <summary>
    /// This delegate is used to handle a received debug log from the GEL 211.
    /// </summary>
    /// <param name="sender">The <see cref="GEL211USBDevice"/> instance.</param>
    /// <param name="data">The received debug log.</param>
    public delegate void RxLogDataHandler(object sender, string data);
}
