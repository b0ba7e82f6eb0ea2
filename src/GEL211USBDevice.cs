/*
 * Wraps a USB unit that is matched by vendor ID, product ID and an exact product string, and turns
 * its two inbound endpoints into text events. Open() scans the matching units, reads each one's
 * serial and closes it again, then hands that serial to Open(serial). Open(serial) closes any unit
 * opened before, stores the new handles in static fields, selects configuration 1, claims
 * interface 1 and enables readers on endpoints 1 and 2. A static device notifier raises
 * USBConnectionChanged on plug or unplug and drops handles that no longer work. Commands are text
 * lines written to outbound endpoint 1 with a one-second timeout, and some commands pause 100 ms
 * between writes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.DeviceNotify;
using System.Text;

namespace GEL211
{
    public class GEL211USBDevice
    {
        /// <summary>
        /// The vendor and product IDs feed the device finder and the plug/unplug filter.
        /// </summary>
        public const int GEL211_VID = 0x0483; // Vendor STMicroelectronics
        public const int GEL211_PID = 0xA109;
        /// <summary>
        /// This is compared exactly after a unit is opened, so units with the right IDs but another
        /// product string are skipped.
        /// </summary>
        public const string GEL211_ProductString = "GEL 211"; 

        /// <summary>
        /// Both handles are static, so every instance shares one opened unit. Opening through any
        /// instance closes and replaces the unit seen by all of them.
        /// </summary>
        private static UsbDevice gel211Device;
        private static UsbRegistry gel211Registry;

        /// <summary>
        /// Log data comes from inbound endpoint 1 and app data from inbound endpoint 2, each as one
        /// decoded transfer per call.
        /// </summary>
        public event RxLogDataHandler RxLogData;
        public event RxAppDataHandler RxAppData;
        public event USBConnectionChangedHandler USBConnectionChanged;

        // Class constructor
        public GEL211USBDevice()
        {
            // The notifier is static, so each instance adds its own handler to it and each one
            // raises USBConnectionChanged for the same plug event.
            UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent; // attach the Hooker function when creating the class object
        }

        // Class destructor
        ~GEL211USBDevice()
        {
             // Disabling the shared notifier stops plug/unplug events for every instance, not only
             // the one being finalized.
             UsbDeviceNotifier.Enabled = false; // Stop notifying events
             UsbDeviceNotifier.OnDeviceNotify -= OnDeviceNotifyEvent; // Detach the Hooker function
        }

        /// <summary>
        /// Each read enumerates the bus and briefly opens every matching unit to read its product
        /// string and serial. Units that fail to open are left out, and the list is empty when none
        /// match.
        /// </summary>
        public static List<string> GEL211Devices
        {
            get
            {
               List<string> SerialStringList = new List<string>();
               UsbDevice gel211DeviceTemp;
               UsbRegDeviceList My_GEL211_USB_Devices = UsbDevice.AllDevices.FindAll(GEL211_UsbDeviceFinder);

               foreach (UsbRegistry gel211DeviceRegistry in My_GEL211_USB_Devices)
               {
                    if (gel211DeviceRegistry.Open(out gel211DeviceTemp))
                    {
                        if (gel211DeviceTemp.Info.ProductString == GEL211_ProductString)
                        {
                            SerialStringList.Add(gel211DeviceTemp.Info.SerialString);
                        }
                        // The probe handle is closed at once, so listing does not keep any unit
                        // open.
                        gel211DeviceTemp.Close();
                    }
                }
                return SerialStringList;
            }
        }

        public bool IsOpen
        {
            get
            {
               if (gel211Registry == null) return false;
               if (gel211Device == null) return false;
               // Both must hold: the registry entry must still be attached, and the handle must
               // still be open.
               return gel211Registry.IsAlive&&gel211Device.IsOpen;
            }
        }

        private void OnUSBConnectionChanged(EventArgs e)
        {
            if (USBConnectionChanged != null)
            {
                USBConnectionChanged(this, e);
            }
        }

        private void OnRxLogData(string data)
        {
            if (RxLogData != null)
            {
                RxLogData(this, data);
            }
        }

        private void OnRxAppData(string data)
        {
            if (RxAppData != null)
            {
                RxAppData(this, data);
            }
        }

        /// <summary>
        /// Only arrival and removal events for this VID/PID reach the handler; any other event type
        /// or a null device is ignored.
        /// </summary>
        private void OnDeviceNotifyEvent(object sender, DeviceNotifyEventArgs e)
        {
           // This is called when a device is added or removed from the system
           if((e.EventType==EventType.DeviceArrival)||(e.EventType==EventType.DeviceRemoveComplete))
           {
              if(e.Device!=null)
              {
                  if((e.Device.IdVendor==GEL211_VID)&&(e.Device.IdProduct==GEL211_PID))
                  {
                      // On a plug or unplug, stale handles are closed and dropped only when the link
                      // is no longer usable. This keeps IsOpen false until Open is called again. The
                      // event is still raised for any unit with this VID/PID, including ones that
                      // are not the open unit.
                      if(!IsOpen) 
                      {
                        Close();
                      }
                      OnUSBConnectionChanged(e);
                  }
              }
           }
        }

        private void OnRxLogEndPointData(object sender, EndpointDataEventArgs e)
        {
            // Each transfer is decoded separately with Encoding.Default, UTF-8 on .NET. A reply can
            // therefore arrive split across several RxLogData calls.
            OnRxLogData(Encoding.Default.GetString(e.Buffer, 0, e.Count));
        }

        /// <summary>
        /// Decoding matches the log path, so app replies can also arrive split across several
        /// RxAppData calls.
        /// </summary>
        private void OnRxAppEndPointData(object sender, EndpointDataEventArgs e)
        {
            OnRxAppData(Encoding.Default.GetString(e.Buffer, 0, e.Count));
        }

        public static Guid GEL211_DeviceInterfaceGUID = new Guid(@"{8a6adb68-67ac-4af5-97b4-cbe608e3304a}"); // GUID for Windows callback for USB device plug/unplug events
        /// <summary>
        /// Created once when the type is initialized and shared by all instances.
        /// </summary>
        static IDeviceNotifier UsbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
        /// <summary>
        /// Matches on VID and PID only; the product string can only be checked after opening.
        /// </summary>
        static UsbDeviceFinder GEL211_UsbDeviceFinder = new UsbDeviceFinder(GEL211_VID,GEL211_PID);

        /// <summary>
        /// Returns false when no unit matches or none opens. Open(serial) enumerates the bus again,
        /// so if two units share a serial, the first one it opens wins.
        /// </summary>
        public bool Open()
        {
            UsbDevice Device;
            bool result = false;

            UsbRegDeviceList My_GEL211_USB_Devices = UsbDevice.AllDevices.FindAll(GEL211_UsbDeviceFinder);

            // Each matching unit is passed to Open(serial) until one opens; the loop stops there.
            foreach (UsbRegistry gel211DeviceRegistry in My_GEL211_USB_Devices)
            {
                if (gel211DeviceRegistry.Open(out Device))
                {
                    if (Device.Info.ProductString == GEL211_ProductString)
                    {
                        string deviceSerial = Device.Info.SerialString;
                        // The probe handle is closed before Open(serial) reopens the same unit by
                        // its serial.
                        Device.Close();
                        result = Open(deviceSerial);
                        if (result) break;
                    }
                    else
                    {
                        Device.Close();
                    }
                }
            }

            return result;
        }

        public bool Open(string serial)
        {
            UsbDevice Device;
            bool result = false;

            UsbRegDeviceList My_GEL211_USB_Devices = UsbDevice.AllDevices.FindAll(GEL211_UsbDeviceFinder);

            foreach (UsbRegistry gel211DeviceRegistry in My_GEL211_USB_Devices)
            {
                if (gel211DeviceRegistry.Open(out Device))
                {
                    if ((Device.Info.ProductString==GEL211_ProductString)&&(Device.Info.SerialString==serial))
                    {
                        // The previous unit is closed first so that its readers are disabled and
                        // its interface is released before the static fields are overwritten.
                        Close();
                        gel211Device = Device;
                        gel211Registry = gel211DeviceRegistry;
                        // When the cast gives null, configuration and interface selection are
                        // skipped and the endpoints are opened directly.
                        IUsbDevice wholeUsbDevice = gel211Device as IUsbDevice;
                        if (!ReferenceEquals(wholeUsbDevice, null))
                        {
                            // This is a "whole" USB device. Before it can be used, 
                            // the desired configuration and interface must be selected.

                            // Select config #1
                            wholeUsbDevice.SetConfiguration(1);

                            // Claim interface #1.
                            wholeUsbDevice.ClaimInterface(1);
                        }
                        UsbEndpointReader RxLogUSBEndPoint=gel211Device.OpenEndpointReader(ReadEndpointID.Ep01);
                        UsbEndpointReader RxAppUSBEndPoint=gel211Device.OpenEndpointReader(ReadEndpointID.Ep02);
                        // Each handler is attached before its reader is enabled, so the first
                        // transfer already has a handler.
                        RxLogUSBEndPoint.DataReceived += OnRxLogEndPointData;
                        RxLogUSBEndPoint.DataReceivedEnabled = true;
                        RxAppUSBEndPoint.DataReceived += OnRxAppEndPointData;
                        RxAppUSBEndPoint.DataReceivedEnabled = true;
                        result = true;
                        break; 
                    }
                    // Units that do not match are closed; only the matched handle is kept in the
                    // static field.
                    Device.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true only when an open handle was closed successfully. The fields are cleared in
        /// every case, so IsOpen becomes false and a second call just returns false.
        /// </summary>
        public bool Close()
        {
            bool result = false;
            if (gel211Device != null)
            {
                if (gel211Device.IsOpen)
                {
                    // The readers are looked up again by endpoint ID to disable events and remove
                    // the handlers added in Open(serial).
                    UsbEndpointReader RxLogUSBEndPoint = gel211Device.OpenEndpointReader(ReadEndpointID.Ep01);
                    UsbEndpointReader RxAppUSBEndPoint = gel211Device.OpenEndpointReader(ReadEndpointID.Ep02);
                    RxLogUSBEndPoint.DataReceivedEnabled = false;
                    RxLogUSBEndPoint.DataReceived -= OnRxLogEndPointData;
                    RxAppUSBEndPoint.DataReceivedEnabled = false;
                    RxAppUSBEndPoint.DataReceived -= OnRxAppEndPointData;

                    IUsbDevice wholeUsbDevice = gel211Device as IUsbDevice;
                    if (!ReferenceEquals(wholeUsbDevice, null))
                    {
                        // Release interface #1.
                        wholeUsbDevice.ReleaseInterface(1);
                    }

                    result=gel211Device.Close();
                }
            }
            gel211Device = null;
            gel211Registry = null;
            return result;
        }

        /// <summary>
        /// Returns IoError without writing when no unit is open; otherwise it returns the write's
        /// error code with a 1000 ms timeout. The byte count is discarded, and no newline is added,
        /// so callers must end each command with one.
        /// </summary>
        public ErrorCode WriteLog(string data)
        {
            if (!IsOpen) return ErrorCode.IoError;
            UsbEndpointWriter usbWriter = gel211Device.OpenEndpointWriter(WriteEndpointID.Ep01); 
            int bytesWritten;
            return usbWriter.Write(Encoding.Default.GetBytes(data), 1000, out bytesWritten);
        }

        /// <summary>
        /// Same as WriteLog, but it writes to outbound endpoint 2.
        /// </summary>
        public ErrorCode WriteApp(string data)
        {
            if (!IsOpen) return ErrorCode.IoError;
            UsbEndpointWriter usbWriter = gel211Device.OpenEndpointWriter(WriteEndpointID.Ep02);
            int bytesWritten;
            return usbWriter.Write(Encoding.Default.GetBytes(data), 1000, out bytesWritten);
        }

        #region GEL 211 API Commands
        /// <summary>
        /// The teeth count is sent first, followed by a 100 ms pause; for example, 60 sends
        /// "mc_set_teeth 60\n" and then "mc_sincos\n". Write results are ignored.
        /// </summary>
        public void StartSinCosSignalAnalysis(UInt16 teeth)
        {
            SetTeethNumber(teeth);
            Thread.Sleep(100);
            WriteLog("mc_sincos\n");
        }

        public void StartReferenceSignalAnalysis()
        {
            WriteLog("mc_reference\n");
        }

        /// <summary>
        /// The number is sent in decimal text, for example "mc_set_teeth 48\n".
        /// </summary>
        public void SetTeethNumber(UInt16 teeth)
        {
            WriteLog("mc_set_teeth " + teeth.ToString() + "\n");
        }

        /// <summary>
        /// Follows the same order as the sin/cos start: teeth count, a 100 ms pause, then the start
        /// command.
        /// </summary>
        public void StartGearwheelAnalysis(UInt16 teeth)
        {
            SetTeethNumber(teeth);
            Thread.Sleep(100);
            WriteLog("mc_gearwheel\n");
        }

        public void GetDeviceInfo()
        {
            WriteLog("gel211_info\n");
        }

        public void SetSinCosCalibration(MinicoderCalibrationJSON minicoderCalibration)
        {
            // The arguments go out in this order: gain channel 2, gain channel 1, offset channel
            // 1, offset channel 2.
            WriteLog(String.Format("mc_adjust_sc {0:d} {1:d} {2:d} {3:d}\n",
                minicoderCalibration.FineGainCh2,
                minicoderCalibration.FineGainCh1,
                minicoderCalibration.FineOffsetCh1,
                minicoderCalibration.FineOffsetCh2));
        }

        public void SetReferenceCalibration(MinicoderCalibrationJSON minicoderCalibration)
        {
            WriteLog(String.Format("mc_adjust_ref {0:d} {1:d}\n", minicoderCalibration.FineGainCh0, minicoderCalibration.FineOffsetCh0));

        }

        /// <summary>
        /// Sends eight commands, each followed by 100 ms, so the call blocks for about 800 ms. Each
        /// write result is ignored, so the later settings are still sent after a failed one.
        /// </summary>
        public void SetDeviceConfig(GEL211InfoJSON gel211Config)
        {
            WriteLog(String.Format("gel211_set_channel {0:d}\n", gel211Config.Channel));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_lap {0:d}\n", gel211Config.LAPEnable));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_dhcp {0:d}\n", gel211Config.DHCPEnable));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_ssid {0:s}\n", gel211Config.SSID));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_key {0:s}\n", gel211Config.Passphrase));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_ip {0:s}\n", gel211Config.IPAddress));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_subnet {0:s}\n", gel211Config.SubnetMask));
            Thread.Sleep(100);
            WriteLog(String.Format("gel211_set_gateway {0:s}\n", gel211Config.GatewayIPAddress));
            Thread.Sleep(100);
        }

        public void GetMinicoderCalibration()
        {
            WriteLog("mc_get_calib\n");
        }

        public void ResetDevice()
        {
            WriteLog("reset\n");
        }

        public void ReadMSBEEPROM()
        {
            WriteLog("mc_read_msb\n");
        }

        public void WriteMSBEEPROM(string config)
        {
            // The text is inserted as given, with no quoting or checks.
            WriteLog(String.Format("mc_write_msb {0:s}\n", config));
        }


        public void AutoAdjustSinCosGain()
        {
            // Argument 2 selects gain adjustment, while AutoAdjustSinCosOffset sends 1.
            WriteLog("mc_auto_adjust 2\n");
        }

        public void AutoAdjustSinCosOffset()
        {
            WriteLog("mc_auto_adjust 1\n");
        }

        public void SetTypeCode(string typeCode)
        {
            WriteLog(String.Format("mc_set_type {0:s}\n", typeCode));
        }

        #endregion
    }
}
