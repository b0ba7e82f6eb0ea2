// Stand-in for LibUsbDotNet: plug and unplug notices of the stand-in USB bus. A unit folder that
// appears on the bus is an arrival, one that goes is a removal.
using System;
using System.IO;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>
    /// The kind of a device notice.
    /// </summary>
    public enum EventType
    {
        DeviceArrival,
        DeviceRemoveComplete
    }

    /// <summary>
    /// The ids of the unit that a notice is about.
    /// </summary>
    public class UsbDeviceNotifyInfo
    {
        internal UsbDeviceNotifyInfo(int idVendor, int idProduct)
        {
            IdVendor = idVendor;
            IdProduct = idProduct;
        }

        /// <summary>
        /// Gets the vendor id.
        /// </summary>
        public int IdVendor { get; }

        /// <summary>
        /// Gets the product id.
        /// </summary>
        public int IdProduct { get; }
    }

    /// <summary>
    /// A plug or unplug notice.
    /// </summary>
    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs(EventType eventType, UsbDeviceNotifyInfo device)
        {
            EventType = eventType;
            Device = device;
        }

        /// <summary>
        /// Gets the kind of notice.
        /// </summary>
        public EventType EventType { get; }

        /// <summary>
        /// Gets the unit's ids.
        /// </summary>
        public UsbDeviceNotifyInfo Device { get; }
    }

    /// <summary>
    /// Tells of units that are plugged in or unplugged.
    /// </summary>
    public interface IDeviceNotifier
    {
        /// <summary>
        /// Gets or sets whether notices are raised.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Raised when a unit is plugged in or unplugged.
        /// </summary>
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    /// <summary>
    /// Opens device notifiers.
    /// </summary>
    public static class DeviceNotifier
    {
        /// <summary>
        /// Returns a notifier that watches the bus, enabled from the start.
        /// </summary>
        public static IDeviceNotifier OpenDeviceNotifier() => new UsbBusNotifier();
    }

    internal class UsbBusNotifier : IDeviceNotifier
    {
        private readonly FileSystemWatcher watcher = new FileSystemWatcher(UsbBus.Folder) { NotifyFilter = NotifyFilters.DirectoryName };

        public UsbBusNotifier()
        {
            watcher.Created += (sender, e) => Notify(EventType.DeviceArrival, e.Name);
            watcher.Deleted += (sender, e) => Notify(EventType.DeviceRemoveComplete, e.Name);
            watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        public bool Enabled
        {
            get
            {
                return watcher.EnableRaisingEvents;
            }
            set
            {
                watcher.EnableRaisingEvents = value;
            }
        }

        private void Notify(EventType eventType, string name)
        {
            if (UsbBus.TryParseIds(name, out int vid, out int pid))
            {
                OnDeviceNotify?.Invoke(this, new DeviceNotifyEventArgs(eventType, new UsbDeviceNotifyInfo(vid, pid)));
            }
        }
    }
}
