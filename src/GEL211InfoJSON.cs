using Newtonsoft.Json;
namespace GEL211
{
    /// <summary>
    /// This class contains the device information and settings of the GEL 211.
    /// </summary>
    public class GEL211InfoJSON
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the 32 MSB of the unique identifier.
        /// </summary>
        [JsonProperty("uid0")]
        public uint UID0 { get; set; }

        /// <summary>
        /// Gets or sets the 32 middle bits of the unique identifier.
        /// </summary>
        [JsonProperty("uid1")]
        public uint UID1 { get; set; }

        /// <summary>
        /// Gets or sets the 32 LSB of the unique identifier.
        /// </summary>
        [JsonProperty("uid2")]
        public uint UID2 { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        [JsonProperty("serial")]
        public uint SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the SSID.
        /// </summary>
        [JsonProperty("ssid")]
        public string SSID { get; set; }

        /// <summary>
        /// Gets or sets whether the wireless is enable or not.
        /// </summary>
        [JsonProperty("lap")]
        public ushort LAPEnable { get; set; }

        /// <summary>
        /// Gets or sets wheter the DHCP client is enable or not.
        /// </summary>
        [JsonProperty("dhcp")]
        public ushort DHCPEnable { get; set; }

        /// <summary>
        /// Gets or sets the radio channel.
        /// </summary>
        [JsonProperty("channel")]
        public ushort Channel { get; set; }

        /// <summary>
        /// Gets or sets the WPA passphrase.
        /// </summary>
        [JsonProperty("key")]
        public string Passphrase { get; set; }

        /// <summary>
        /// Gets or sets the static IP address.
        /// </summary>
        [JsonProperty("ip")]
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the user access level.
        /// </summary>
        [JsonProperty("userlevel")]
        public ushort UserLevel { get; set; }

        /// <summary>
        /// Gets or sets the subnet mask
        /// </summary>
        [JsonProperty("subnet")]
        public string SubnetMask { get; set; }

        /// <summary>
        /// IP address of the network gateway. 
        /// </summary>
        [JsonProperty("gateway")]
        public string GatewayIPAddress { get; set; }

        /// <summary>
        /// Current IP address assigned through the DHCP server.
        /// </summary>
        [JsonProperty("client_ip")]
        public string ClientIPAddress { get; set; }
    }
}
