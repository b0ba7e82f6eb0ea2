using Newtonsoft.Json;
namespace GEL211
{
    /// <summary>
    /// This class contains the data of the sinus + cosinus signal packet of the GEL 211.
    /// </summary>
    public class SinCosSignalJSONData
    {
        /// <summary>
        /// Gets or sets the gain of the sinus signal.
        /// </summary>
        [JsonProperty("gs")]
        public int GainSin { get; set; }

        /// <summary>
        /// Gets or sets the gain of the cosinus signal.
        /// </summary>
        [JsonProperty("gc")]
        public int GainCos { get; set; }

        /// <summary>
        /// Gets or sets the offset of the sinus signal.
        /// </summary>
        [JsonProperty("os")]
        public int OffsetSin { get; set; }

        /// <summary>
        /// Gets or sets the offset of the cosinus signal.
        /// </summary>
        [JsonProperty("oc")]
        public int OffsetCos { get; set; }

        /// <summary>
        /// Gets or sets the phase error.
        /// </summary>
        [JsonProperty("ph")]
        public int PhaseError { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [JsonProperty("err_sc")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the incremental position offset factor.
        /// </summary>
        [JsonProperty("ipo_sc")]
        public int IPOFactor { get; set; }

        /// <summary>
        /// Gets or sets the maximum position.
        /// </summary>
        [JsonProperty("maxpos_sc")]
        public int MaxPosition { get; set; }

        /// <summary>
        /// Gets or sets the rotation direction.
        /// </summary>
        [JsonProperty("rotdir_sc")]
        public int RotationalDirection { get; set; }

        /// <summary>
        /// Gets or sets if the data form the sinus + cosinus signal are valid.
        /// </summary>
        [JsonProperty("valid_sc")]
        public bool ValidData { get; set; }

        /// <summary>
        /// Converts the gain to a voltage.
        /// </summary>
        /// <param name="gain">The gain.</param>
        /// <returns>The gain as a voltage.</returns>
        public static double GainToVoltage(int gain) => (1.0 / (0.5 + gain / 2048.0)) * 840;

        /// <summary>
        /// Converts an offset to a voltage.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <returns>The offset as a voltage.</returns>
        public static double OffsetToVoltage(int offset) => (-offset * 91.55) / 1000;

        /// <summary>
        /// Converts a measured phase error to the degree of the phase error.
        /// </summary>
        /// <param name="phaseError">The measured phase error.</param>
        /// <returns>The degree of the phase error.</returns>
        public static double PhaseErrorToDegree(int phaseError) => -phaseError * 0.25;
    }
}
