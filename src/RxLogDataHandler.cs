namespace GEL211
{
    /// <summary>
    /// This class is used to handle a received debug log from the GEL 211.
    /// </summary>
    /// <param name="sender">The <see cref="GEL211"/> instance.</param>
    /// <param name="data">The received debug log.</param>
    public delegate void RxLogDataHandler(object sender, string data);
}
