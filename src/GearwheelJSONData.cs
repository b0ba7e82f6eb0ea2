using System.Collections.Generic;
using Newtonsoft.Json;

namespace GEL211
{
    /// <summary>
    /// This class contains a data set of one period of a gearwheel sinus signal.
    /// </summary>
    public class GearwheelDataset
    {
        /// <summary>
        /// Gets or sets the sinus position.
        /// </summary>
        [JsonProperty("p")]
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets the gain of the sinus.
        /// </summary>
        [JsonProperty("g")]
        public int GainSinNoAvg { get; set; }

        /// <summary>
        /// Gets or sets the offset of the sinus.
        /// </summary>
        [JsonProperty("o")]
        public int OffsetSinNoAvg { get; set; }

        /// <summary>
        /// Gets or sets the BQ of the sinus.
        /// </summary>
        [JsonProperty("q")]
        public int BQNoAvg { get; set; }
    }

    /// <summary>
    /// This class contains the data of the gearwheel + optincal rastersignals packet of the GEL 211.
    /// </summary>
    public class GearwheelJSONData
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [JsonProperty("err_gw")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the gain average.
        /// </summary>
        [JsonProperty("gavg")]
        public int GainSinAverage { get; set; }

        /// <summary>
        /// Gets or sets the average of the offsets.
        /// </summary>
        [JsonProperty("oavg")]
        public int OffsetSinAverage { get; set; }

        /// <summary>
        /// Gets or sets the BQ average.
        /// </summary>
        [JsonProperty("qavg")]
        public int BQAverage { get; set; }

        /// <summary>
        /// Gets or sets the minimum BQ.
        /// </summary>
        [JsonProperty("qmin")]
        public int BQMin { get; set; }

        /// <summary>
        /// Gets or sets the maximum BQ.
        /// </summary>
        [JsonProperty("qmax")]
        public int BQMax { get; set; }

        /// <summary>
        /// Gets or sets the gain standard deviation.
        /// </summary>
        [JsonProperty("gsdev")]
        public int GainSinStandardDeviation { get; set; }

        /// <summary>
        /// Gets or sets the offset standard deviation
        /// </summary>
        [JsonProperty("osdev")]
        public int OffsetSinStandardDeviation { get; set; }

        /// <summary>
        /// Gets or sets the BQ standard deviation.
        /// </summary>
        [JsonProperty("qsdev")]
        public int BQStandardDeviation { get; set; }

        /// <summary>
        /// Gets or sets the incremental position offset factor.
        /// </summary>
        [JsonProperty("ipo_gw")]
        public int IPOFactor { get; set; }

        /// <summary>
        /// Gets or sets the maximum position.
        /// </summary>
        [JsonProperty("maxpos_gw")]
        public int MaxPosition { get; set; }

        /// <summary>
        /// Gets or sets the rotation direction.
        /// </summary>
        [JsonProperty("rotdir_gw")]
        public int RotationalDirection { get; set; }

        /// <summary>
        /// Gets or sets if the data form the gearwheel + optical rastersignals are valid.
        /// </summary>
        [JsonProperty("valid_gw")]
        public bool ValidData { get; set; }

        /// <summary>
        /// Gets or sets the single gearwheel periods.
        /// </summary>
        [JsonProperty("data")]
        public IList<GearwheelDataset> Dataset { get; set; }
    }
}
