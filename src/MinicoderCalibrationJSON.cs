using Newtonsoft.Json;
namespace GEL211
{
    /// <summary>
    /// This class contains the data of the minicoder calibration packet of the GEL 211.
    /// </summary>
    public class MinicoderCalibrationJSON
    {
        /// <summary>
        /// Gets or sets the gain range of channel 1 and 2.
        /// </summary>
        [JsonProperty("msb_gr12")]
        public ushort GainRangeCh12 { get; set; }

        /// <summary>
        /// Gets or sets the fine gain of channel 1.
        /// </summary>
        [JsonProperty("msb_gf1")]
        public ushort FineGainCh1 { get; set; }

        /// <summary>
        /// Gets or sets the fine gain of channel 2.
        /// </summary>
        [JsonProperty("msb_gf2")]
        public ushort FineGainCh2 { get; set; }

        /// <summary>
        /// Gets or sets the offset range of channel 1.
        /// </summary>
        [JsonProperty("msb_or1")]
        public ushort OffsetRangeCh1 { get; set; }

        /// <summary>
        /// Gets or sets the offset range of channel 2.
        /// </summary>
        [JsonProperty("msb_or2")]
        public ushort OffsetRangeCh2 { get; set; }

        /// <summary>
        /// Gets or sets the fine offset of channel 1.
        /// </summary>
        [JsonProperty("msb_of1")]
        public short FineOffsetCh1 { get; set; }

        /// <summary>
        /// Gets or sets the fine offset of channel 2.
        /// </summary>
        [JsonProperty("msb_of2")]
        public short FineOffsetCh2 { get; set; }

        /// <summary>
        /// Gets or sets the gain range of channel 0.
        /// </summary>
        [JsonProperty("msb_gr0")]
        public ushort GainRangeCh0 { get; set; }

        /// <summary>
        /// Gets or sets the offset range of channel 0.
        /// </summary>
        [JsonProperty("msb_or0")]
        public ushort OffsetRangeCh0 { get; set; }

        /// <summary>
        /// Gets or sets the fine gain of channel 0.
        /// </summary>
        [JsonProperty("msb_gf0")]
        public ushort FineGainCh0 { get; set; }

        /// <summary>
        /// Gets or sets the fine offset of channel 0.
        /// </summary>
        [JsonProperty("msb_of0")]
        public short FineOffsetCh0 { get; set; }

        /// <summary>
        /// Gets or sets the valid data flag.
        /// </summary>
        [JsonProperty("msb_valid")]
        public bool ValidData { get; set; }

        /// <summary>
        /// Converts the gain range to a gain factor.
        /// </summary>
        /// <param name="gainRange">The gain range.</param>
        /// <returns>The gain factor.</returns>
        public static double GainRangeToFactor(int gainRange)
        {
            // Stays 0 unless the switch matches, which is the only sign of an unknown gain range.
            double ret = 0;

            // Gain range codes 0 to 7 select fixed gain factors; any other code falls through and
            // returns 0, so callers must not divide by the result unchecked.
            switch (gainRange)
            {
                case 0:
                    // Code 0 is the smallest gain, factor 2; the factor rises with the code up to
                    // 16 at code 7.
                    ret = 2;
                    break;
                case 1:
                    ret = 4.1;
                    break;
                case 2:
                    ret = 5.3;
                    break;
                case 3:
                    ret = 6.7;
                    break;
                case 4:
                    ret = 8.7;
                    break;
                case 5:
                    ret = 10.5;
                    break;
                case 6:
                    ret = 13.2;
                    break;
                case 7:
                    ret = 16;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Converts the offset range to an offset factor.
        /// </summary>
        /// <param name="offsetRange">The offset range.</param>
        /// <returns>The offset factor.</returns>
        public static double OffsetRangeToFactor(int offsetRange)
        {
            // Stays 0 for an unknown offset range, so a 0 result marks a code outside 0 to 3.
            double ret = 0;

            // Offset range codes 0 to 3 map to factors 1, 2, 6 and 12; any other code returns 0.
            switch (offsetRange)
            {
                // Code 0 gives factor 1, so a fine offset in this range is used unscaled.
                case 0:
                    ret = 1;
                    break;
                case 1:
                    ret = 2;
                    break;
                case 2:
                    ret = 6;
                    break;
                case 3:
                    ret = 12;
                    break;
            }

            return ret;
        }
    }
}
