// Stand-in for LibUsbDotNet: an open unit of the stand-in USB bus and its endpoints. What the host
// writes to OUT endpoint N is appended to epN.out in the unit's folder; what the unit's side
// appends to epN.in is read by IN endpoint N.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// The result of a transfer.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        IoError = -1
    }

    /// <summary>
    /// A device whose configuration and interfaces are selected by the host.
    /// </summary>
    public interface IUsbDevice
    {
        /// <summary>
        /// Selects a configuration.
        /// </summary>
        bool SetConfiguration(byte config);

        /// <summary>
        /// Claims an interface.
        /// </summary>
        bool ClaimInterface(int interfaceID);

        /// <summary>
        /// Releases an interface.
        /// </summary>
        bool ReleaseInterface(int interfaceID);
    }

    /// <summary>
    /// The descriptor strings of a unit.
    /// </summary>
    public class UsbDeviceInfo
    {
        internal UsbDeviceInfo(string productString, string serialString)
        {
            ProductString = productString;
            SerialString = serialString;
        }

        /// <summary>
        /// Gets the product string.
        /// </summary>
        public string ProductString { get; }

        /// <summary>
        /// Gets the serial string.
        /// </summary>
        public string SerialString { get; }
    }

    /// <summary>
    /// An open handle on a unit.
    /// </summary>
    public class UsbDevice : IUsbDevice
    {
        private readonly string folder;
        private FileStream handle;
        private readonly Dictionary<ReadEndpointID, UsbEndpointReader> readers = new Dictionary<ReadEndpointID, UsbEndpointReader>();
        private readonly Dictionary<WriteEndpointID, UsbEndpointWriter> writers = new Dictionary<WriteEndpointID, UsbEndpointWriter>();

        internal UsbDevice(string folder, FileStream handle)
        {
            this.folder = folder;
            this.handle = handle;
            Info = new UsbDeviceInfo(ReadString("product"), ReadString("serial"));
        }

        /// <summary>
        /// Gets the units on the bus now, in the order of their folder names.
        /// </summary>
        public static UsbRegDeviceList AllDevices
        {
            get
            {
                UsbRegDeviceList list = new UsbRegDeviceList();
                string[] folders = Directory.GetDirectories(UsbBus.Folder);
                Array.Sort(folders, StringComparer.Ordinal);
                foreach (string unitFolder in folders)
                {
                    if (UsbBus.TryParseIds(Path.GetFileName(unitFolder), out int vid, out int pid))
                    {
                        list.Add(new UsbRegistry(unitFolder, vid, pid));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Gets the unit's descriptor strings.
        /// </summary>
        public UsbDeviceInfo Info { get; }

        /// <summary>
        /// Gets whether this handle is open.
        /// </summary>
        public bool IsOpen => handle != null;

        /// <summary>
        /// Gets whether the handle is open and the unit still plugged in.
        /// </summary>
        internal bool IsUsable => IsOpen && Directory.Exists(folder);

        /// <summary>
        /// Releases the unit and stops its readers; true when it was open.
        /// </summary>
        public bool Close()
        {
            if (handle == null) return false;
            foreach (UsbEndpointReader reader in readers.Values)
            {
                reader.DataReceivedEnabled = false;
            }
            handle.Dispose();
            handle = null;
            return true;
        }

        /// <summary>
        /// Returns the reader of an IN endpoint, the same one for the same endpoint.
        /// </summary>
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            if (!readers.TryGetValue(readEndpointID, out UsbEndpointReader reader))
            {
                reader = new UsbEndpointReader(this, EndpointFile((int)readEndpointID & 0x0F, "in"));
                readers[readEndpointID] = reader;
            }
            return reader;
        }

        /// <summary>
        /// Returns the writer of an OUT endpoint, the same one for the same endpoint.
        /// </summary>
        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            if (!writers.TryGetValue(writeEndpointID, out UsbEndpointWriter writer))
            {
                writer = new UsbEndpointWriter(this, EndpointFile((int)writeEndpointID, "out"));
                writers[writeEndpointID] = writer;
            }
            return writer;
        }

        /// <summary>
        /// Selects a configuration.
        /// </summary>
        public bool SetConfiguration(byte config) => IsOpen;

        /// <summary>
        /// Claims an interface.
        /// </summary>
        public bool ClaimInterface(int interfaceID) => IsOpen;

        /// <summary>
        /// Releases an interface.
        /// </summary>
        public bool ReleaseInterface(int interfaceID) => IsOpen;

        private string EndpointFile(int endpoint, string direction) => Path.Combine(folder, "ep" + endpoint + "." + direction);

        private string ReadString(string name)
        {
            string file = Path.Combine(folder, name);
            return File.Exists(file) ? File.ReadAllText(file).TrimEnd('\r', '\n') : null;
        }
    }

    /// <summary>
    /// Reads an IN endpoint in the background.
    /// </summary>
    public class UsbEndpointReader
    {
        private readonly UsbDevice device;
        private readonly string file;
        private long position;
        private volatile Thread thread;

        internal UsbEndpointReader(UsbDevice device, string file)
        {
            this.device = device;
            this.file = file;
            position = File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        /// <summary>
        /// Raised for each chunk that arrives while <see cref="DataReceivedEnabled"/> is true.
        /// </summary>
        public event EventHandler<EndpointDataEventArgs> DataReceived;

        /// <summary>
        /// Gets or sets whether the background reader runs.
        /// </summary>
        public bool DataReceivedEnabled
        {
            get
            {
                return thread != null;
            }
            set
            {
                if (value == DataReceivedEnabled) return;
                thread = value ? new Thread(Read) { IsBackground = true } : null;
                thread?.Start();
            }
        }

        private void Read()
        {
            while (thread == Thread.CurrentThread && device.IsUsable)
            {
                FileInfo info = new FileInfo(file);
                if (!info.Exists || info.Length <= position)
                {
                    Thread.Sleep(10);
                    continue;
                }
                byte[] buffer = new byte[info.Length - position];
                int count;
                try
                {
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        stream.Position = position;
                        count = stream.Read(buffer, 0, buffer.Length);
                    }
                }
                catch (IOException)
                {
                    continue; // unplugged meanwhile: the loop ends
                }
                position += count;
                DataReceived?.Invoke(this, new EndpointDataEventArgs(buffer, count));
            }
        }
    }

    /// <summary>
    /// Writes to an OUT endpoint.
    /// </summary>
    public class UsbEndpointWriter
    {
        private readonly UsbDevice device;
        private readonly string file;

        internal UsbEndpointWriter(UsbDevice device, string file)
        {
            this.device = device;
            this.file = file;
        }

        /// <summary>
        /// Sends the buffer; IoError when the handle is closed or the unit is gone.
        /// </summary>
        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (!device.IsUsable) return ErrorCode.IoError;
            try
            {
                File.AppendAllBytes(file, buffer);
            }
            catch (IOException)
            {
                return ErrorCode.IoError; // unplugged meanwhile
            }
            transferLength = buffer.Length;
            return ErrorCode.Success;
        }
    }
}
