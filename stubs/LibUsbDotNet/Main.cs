// Stand-in for LibUsbDotNet: the registry of the units on the stand-in USB bus, a folder in which
// each unit is a sub-folder named VVVV-PPPP-<anything> (vendor and product id in hex).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// The stand-in USB bus: the folder named by USB_BUS_DIR, else usb-bus in the temp folder.
    /// </summary>
    internal static class UsbBus
    {
        /// <summary>
        /// Gets the bus folder, created when missing.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("USB_BUS_DIR");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "usb-bus");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Reads the vendor and product id from a unit folder name; false for any other name.
        /// </summary>
        internal static bool TryParseIds(string name, out int vid, out int pid)
        {
            string[] parts = name.Split('-', 3);
            vid = 0;
            pid = 0;
            return parts.Length == 3
                && int.TryParse(parts[0], NumberStyles.HexNumber, null, out vid)
                && int.TryParse(parts[1], NumberStyles.HexNumber, null, out pid);
        }
    }

    /// <summary>
    /// A unit on the bus.
    /// </summary>
    public class UsbRegistry
    {
        private readonly string folder;

        internal UsbRegistry(string folder, int vid, int pid)
        {
            this.folder = folder;
            Vid = vid;
            Pid = pid;
        }

        internal int Vid { get; }

        internal int Pid { get; }

        /// <summary>
        /// Gets whether the unit is still plugged in.
        /// </summary>
        public bool IsAlive => Directory.Exists(folder);

        /// <summary>
        /// Opens the unit; false when it is gone or already held by another open handle.
        /// </summary>
        public bool Open(out UsbDevice usbDevice)
        {
            usbDevice = null;
            try
            {
                // One open handle per unit, in this process or another: an exclusive lock.
                FileStream handle = new FileStream(Path.Combine(folder, "handle"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                usbDevice = new UsbDevice(folder, handle);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A list of units on the bus.
    /// </summary>
    public class UsbRegDeviceList : List<UsbRegistry>
    {
        /// <summary>
        /// Returns the units whose ids match the finder.
        /// </summary>
        public UsbRegDeviceList FindAll(UsbDeviceFinder usbDeviceFinder)
        {
            UsbRegDeviceList found = new UsbRegDeviceList();
            found.AddRange(FindAll(registry => registry.Vid == usbDeviceFinder.Vid && registry.Pid == usbDeviceFinder.Pid));
            return found;
        }
    }

    /// <summary>
    /// Selects units by vendor and product id.
    /// </summary>
    public class UsbDeviceFinder
    {
        /// <summary>
        /// Creates a finder for the given vendor and product id.
        /// </summary>
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        internal int Vid { get; }

        internal int Pid { get; }
    }

    /// <summary>
    /// IN endpoint addresses.
    /// </summary>
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
        Ep02 = 0x82
    }

    /// <summary>
    /// OUT endpoint addresses.
    /// </summary>
    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
        Ep02 = 0x02
    }

    /// <summary>
    /// The data of one chunk read from an IN endpoint.
    /// </summary>
    public class EndpointDataEventArgs : EventArgs
    {
        internal EndpointDataEventArgs(byte[] buffer, int count)
        {
            Buffer = buffer;
            Count = count;
        }

        /// <summary>
        /// Gets the received bytes.
        /// </summary>
        public byte[] Buffer { get; }

        /// <summary>
        /// Gets the number of bytes received.
        /// </summary>
        public int Count { get; }
    }
}
