using System;

namespace GEL211
{
    /// <summary>
    /// This delegate is called when the USB connection to the GEL 211 changes.
    /// </summary>
    /// <param name="sender">The <see cref="GEL211USBDevice"/> instance.</param>
    /// <param name="e">The event args.</param>
    public delegate void USBConnectionChangedHandler(object sender, EventArgs e);
}
