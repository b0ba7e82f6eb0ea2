using System;
using Newtonsoft.Json;

namespace GEL211.Example
{
    /// <summary>
    /// Lists the attached GEL 211 units, opens one, prints what it sends and asks for its device info.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Opens the unit whose serial is given, else the first one.
        /// </summary>
        public static int Main(string[] args)
        {
            Console.WriteLine("GEL 211 units: " + string.Join(", ", GEL211USBDevice.GEL211Devices));

            GEL211USBDevice gel211 = new GEL211USBDevice();
            gel211.RxLogData += (sender, data) => Console.Write(data);
            gel211.RxAppData += (sender, data) =>
            {
                GEL211InfoJSON info = JsonConvert.DeserializeObject<GEL211InfoJSON>(data);
                Console.WriteLine("Serial number {0}, SSID {1}, IP address {2}", info.SerialNumber, info.SSID, info.IPAddress);
            };
            gel211.USBConnectionChanged += (sender, e) => Console.WriteLine("USB connection changed");

            if (!(args.Length > 0 ? gel211.Open(args[0]) : gel211.Open()))
            {
                Console.WriteLine("No GEL 211 unit opened.");
                return 1;
            }
            Console.WriteLine("GEL 211 unit opened. Press Enter to close it.");

            gel211.GetDeviceInfo();
            Console.ReadLine();
            gel211.Close();
            return 0;
        }
    }
}
