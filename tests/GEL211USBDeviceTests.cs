/*
 * Runs GEL211USBDevice against a USB bus made of folders. Each test plugs units by creating
 * VVVV-PPPP-n folders with product and serial files, then drives the device through its public
 * methods. Incoming text is simulated by appending to epN.in, and outgoing text is read back from
 * epN.out; endpoint 1 carries the log channel and endpoint 2 the app channel. Every test gets a
 * fresh device, and Dispose closes it and unplugs all units, so each test starts on an empty bus.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;
using Xunit;

// The open unit and the device notifier are shared by all instances, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GEL211.Tests
{
    /// <summary>
    /// Drives GEL211USBDevice as a caller does, with units as folders on the stand-in USB bus.
    /// </summary>
    public class GEL211USBDeviceTests : IDisposable
    {
        /// <summary>
        /// The process id keeps concurrent test runs from sharing one bus folder.
        /// </summary>
        private static readonly string Bus = Path.Combine(Path.GetTempPath(), "gel211-tests-" + Environment.ProcessId);
        /// <summary>
        /// Upper bound for each wait on a background event, so a missing event fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        private readonly GEL211USBDevice device;

        static GEL211USBDeviceTests()
        {
            // The notifier is static and watches the bus named when GEL211USBDevice is first used.
            Environment.SetEnvironmentVariable("USB_BUS_DIR", Bus);
        }

        public GEL211USBDeviceTests()
        {
            device = new GEL211USBDevice();
        }

        public void Dispose()
        {
            // Closing first releases the unit's exclusive handle file before the folder holding it
            // is deleted; each deletion also reaches the static notifier as a removal notice.
            device.Close();
            foreach (string unit in Directory.GetDirectories(Bus))
            {
                Directory.Delete(unit, true);
            }
        }

        /// <summary>
        /// The folder name gives the ids, so "0483-a109-1" is read as vendor 0x0483 and product
        /// 0xA109, and the stub trims the trailing newline off the descriptor strings. Returns the
        /// full path so tests can read the endpoint files.
        /// </summary>
        private static string Plug(string name, string product, string serial)
        {
            string unit = Directory.CreateDirectory(Path.Combine(Bus, name)).FullName;
            File.WriteAllText(Path.Combine(unit, "product"), product + "\n");
            File.WriteAllText(Path.Combine(unit, "serial"), serial + "\n");
            return unit;
        }

        private string OpenUnit()
        {
            string unit = Plug("0483-a109-1", "GEL 211", "A");
            Assert.True(device.Open("A"));
            return unit;
        }

        /// <summary>
        /// Reads everything written to the endpoint since the unit was plugged, so a test sees all
        /// its commands concatenated in order.
        /// </summary>
        private static string Sent(string unit, string endpointFile) => File.ReadAllText(Path.Combine(unit, endpointFile));

        [Fact]
        public void ListsTheSerialsOfTheGel211UnitsThatCanBeOpened()
        {
            Assert.Empty(GEL211USBDevice.GEL211Devices);
            Plug("0483-a109-1", "GEL 211", "A");
            Plug("0483-a109-2", "GEL 210", "B");
            // Vendor 1234 differs from the 0483 of the others, so C has the right product string
            // but the wrong ids.
            Plug("1234-a109-3", "GEL 211", "C");
            Plug("0483-a109-4", "GEL 211", "D");
            Assert.True(device.Open("D"));

            // Only A remains: B has another product string, C other ids, and D is held by the open
            // device, so the list holds only GEL 211 units that are free to open.
            Assert.Equal(new[] { "A" }, GEL211USBDevice.GEL211Devices);
        }

        [Fact]
        public void OpensOneUnitAndLeavesTheOthersFree()
        {
            Plug("0483-a109-0", "GEL 210", "Z");
            Plug("0483-a109-1", "GEL 211", "A");
            Plug("0483-a109-2", "GEL 211", "B");

            // With no serial given, the first free GEL 211 unit in folder-name order is expected
            // to open: Z sorts first but is a GEL 210, so A opens and only B stays listed.
            Assert.True(device.Open());
            Assert.True(device.IsOpen);
            Assert.Equal(new[] { "B" }, GEL211USBDevice.GEL211Devices);
            Assert.True(device.Close());

            Assert.False(device.Open("no-such-serial"));
            Assert.True(device.Open("B"));
            Assert.Equal(new[] { "A" }, GEL211USBDevice.GEL211Devices);
            // Opening A while B is open should release B, as the next line checks, so the device
            // holds at most one unit.
            Assert.True(device.Open("A"));
            Assert.Equal(new[] { "B" }, GEL211USBDevice.GEL211Devices);
            Assert.True(device.Close());
            Assert.False(device.IsOpen);
            Assert.False(device.Close());

            // No unit is left held by a handle that was opened only to look at it.
            foreach (UsbRegistry registry in UsbDevice.AllDevices)
            {
                // Open returns false while another handle holds the unit's handle file, so success
                // for every folder shows each lock was released; the handle is closed right away
                // so Dispose can delete the folder.
                Assert.True(registry.Open(out UsbDevice usbDevice));
                usbDevice.Close();
            }
        }

        [Fact]
        public void TellsOfPlugAndUnplugAlsoAfterClose()
        {
            BlockingCollection<EventType> events = new BlockingCollection<EventType>();
            device.USBConnectionChanged += (sender, e) => events.Add(((DeviceNotifyEventArgs)e).EventType);
            void Next(EventType expected)
            {
                // Notices of units unplugged before this test may come first.
                EventType eventType;
                do
                {
                    // Each take waits up to Timeout, and notices of other kinds are skipped until
                    // the expected one arrives.
                    Assert.True(events.TryTake(out eventType, Timeout), "no " + expected);
                }
                while (eventType != expected);
            }

            Plug("0483-a109-1", "GEL 211", "A");
            Next(EventType.DeviceArrival);
            Assert.True(device.Open("A"));
            Assert.True(device.Close());

            // This arrival comes after Close, showing that notices still reach
            // USBConnectionChanged once the device is closed.
            string unit = Plug("0483-a109-2", "GEL 211", "B");
            Next(EventType.DeviceArrival);
            Assert.True(device.Open("B"));
            Directory.Delete(unit, true);
            Next(EventType.DeviceRemoveComplete);
            // Once the removal of the open unit has been reported, the device is expected to have
            // closed itself.
            Assert.False(device.IsOpen);
        }

        [Fact]
        public void RaisesTheTextThatArrivesOnTheLogAndAppChannels()
        {
            string unit = OpenUnit();
            BlockingCollection<string> log = new BlockingCollection<string>();
            BlockingCollection<string> app = new BlockingCollection<string>();
            device.RxLogData += (sender, data) => log.Add(data);
            device.RxAppData += (sender, data) => app.Add(data);

            // The stub readers start at the current end of each file, so only text appended after
            // the open is raised; ep1.in feeds RxLogData and ep2.in feeds RxAppData.
            File.AppendAllText(Path.Combine(unit, "ep1.in"), "log line\n");
            File.AppendAllText(Path.Combine(unit, "ep2.in"), "{\"serial\":7}\n");

            Assert.True(log.TryTake(out string logText, Timeout));
            Assert.Equal("log line\n", logText);
            Assert.True(app.TryTake(out string appText, Timeout));
            Assert.Equal("{\"serial\":7}\n", appText);
        }

        [Fact]
        public void SendsOnTheLogAndAppChannelsOnlyWhileOpen()
        {
            string unit = OpenUnit();

            Assert.Equal(ErrorCode.Success, device.WriteLog("to log"));
            Assert.Equal(ErrorCode.Success, device.WriteApp("to app"));
            // The text goes out as given, with no newline added.
            Assert.Equal("to log", Sent(unit, "ep1.out"));
            Assert.Equal("to app", Sent(unit, "ep2.out"));

            device.Close();
            // After Close, the stub writer sees an unusable device and returns IoError without
            // writing.
            Assert.Equal(ErrorCode.IoError, device.WriteLog("to log"));
            Assert.Equal(ErrorCode.IoError, device.WriteApp("to app"));
        }

        [Fact]
        public void SendsTheMeasurementCommands()
        {
            string unit = OpenUnit();

            device.StartSinCosSignalAnalysis(16);
            device.StartGearwheelAnalysis(32);
            device.StartReferenceSignalAnalysis();

            // The two analyses send the teeth count before their start command, and the reference
            // analysis sends only its command; each command ends in a newline.
            Assert.Equal("mc_set_teeth 16\nmc_sincos\nmc_set_teeth 32\nmc_gearwheel\nmc_reference\n", Sent(unit, "ep1.out"));
        }

        [Fact]
        public void SendsTheCalibrationCommands()
        {
            string unit = OpenUnit();
            MinicoderCalibrationJSON calibration = new MinicoderCalibrationJSON
            {
                FineGainCh1 = 11, FineGainCh2 = 12, FineOffsetCh1 = 21, FineOffsetCh2 = 22, FineGainCh0 = 3, FineOffsetCh0 = -4
            };

            device.GetMinicoderCalibration();
            device.SetSinCosCalibration(calibration);
            device.SetReferenceCalibration(calibration);
            device.AutoAdjustSinCosGain();
            device.AutoAdjustSinCosOffset();
            device.ReadMSBEEPROM();
            device.WriteMSBEEPROM("0a1b2c");
            device.SetTypeCode("T42");

            // The distinct field values make the order visible: mc_adjust_sc sends FineGainCh2,
            // FineGainCh1, FineOffsetCh1, then FineOffsetCh2, and mc_adjust_ref sends FineGainCh0
            // then FineOffsetCh0.
            Assert.Equal("mc_get_calib\nmc_adjust_sc 12 11 21 22\nmc_adjust_ref 3 -4\nmc_auto_adjust 2\nmc_auto_adjust 1\n"
                + "mc_read_msb\nmc_write_msb 0a1b2c\nmc_set_type T42\n", Sent(unit, "ep1.out"));
        }

        [Fact]
        public void SendsTheDeviceInfoAndSettingsCommands()
        {
            string unit = OpenUnit();

            device.GetDeviceInfo();
            device.SetDeviceConfig(new GEL211InfoJSON
            {
                Channel = 6, LAPEnable = 1, DHCPEnable = 0, SSID = "lab", Passphrase = "secret",
                IPAddress = "10.1.2.3", SubnetMask = "255.255.0.0", GatewayIPAddress = "10.1.0.1"
            });
            device.ResetDevice();

            // SetDeviceConfig is expected to send one command per setting, in this order, with the
            // passphrase sent as gel211_set_key.
            Assert.Equal("gel211_info\ngel211_set_channel 6\ngel211_set_lap 1\ngel211_set_dhcp 0\ngel211_set_ssid lab\n"
                + "gel211_set_key secret\ngel211_set_ip 10.1.2.3\ngel211_set_subnet 255.255.0.0\ngel211_set_gateway 10.1.0.1\nreset\n",
                Sent(unit, "ep1.out"));
        }
    }
}
