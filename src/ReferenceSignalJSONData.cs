using Newtonsoft.Json;
namespace GEL211
{
    /// <summary>
    /// This class contains the data of the reference signal packet of the GEL 211.
    /// </summary>
    public class ReferenceSignalJSONData
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [JsonProperty("err_r")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        [JsonProperty("or")]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the amplitude.
        /// </summary>
        [JsonProperty("ar")]
        public int Amplitude { get; set; }

        /// <summary>
        /// Gets or sets the phase rising signal edge.
        /// </summary>
        [JsonProperty("phrr")]
        public int PhaseRising { get; set; }

        /// <summary>
        /// Gets or sets the phase falling signal edge.
        /// </summary>
        [JsonProperty("phfr")]
        public int PhaseFalling { get; set; }

        /// <summary>
        /// Gets or sets the position rising signal edge.
        /// </summary>
        [JsonProperty("prr")]
        public int PositionRising { get; set; }

        /// <summary>
        /// Gets or sets the position falling signal edge.
        /// </summary>
        [JsonProperty("pfr")]
        public int PositionFalling { get; set; }

        /// <summary>
        /// Gets or sets the maximum position.
        /// </summary>
        [JsonProperty("maxpos_r")]
        public int MaxPosition { get; set; }

        /// <summary>
        /// Gets or sets the signal width.
        /// </summary>
        [JsonProperty("phwr")]
        public int SignalWidth { get; set; }

        /// <summary>
        /// Gets or sets the phase deviation of the rising signal edge.
        /// </summary>
        [JsonProperty("phdrr")]
        public int PhaseDeviationRising { get; set; }

        /// <summary>
        /// Gets or sets the phase deviation of the falling signal edge.
        /// </summary>
        [JsonProperty("phdfr")]
        public int PhaseDeviationFalling { get; set; }

        /// <summary>
        /// Gets or sets the incremental position offset factor.
        /// </summary>
        [JsonProperty("ipo_r")]
        public int IPOFactor { get; set; }

        /// <summary>
        /// Gets or sets if the data form the reference signal are valid.
        /// </summary>
        [JsonProperty("valid_r")]
        public bool ValidData { get; set; }

        /// <summary>
        /// Converts a measured value to the reference voltage.
        /// </summary>
        /// <param name="value">The measured value.</param>
        /// <returns>The reference voltage.</returns>
        public static double ToVoltage(int value) => value * 3300.0 / 4096.0;

        /// <summary>
        /// Converts the measured value to degree.
        /// </summary>
        /// <param name="phase">The measured value.</param>
        /// <returns>The value in degree.</returns>
        public static double PhaseToDegree(int phase) => phase / 2048.0 * 360;
    }
}
