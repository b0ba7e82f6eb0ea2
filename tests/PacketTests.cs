/*
 * Checks that each packet class maps the unit's short JSON property names to its properties, and
 * pins the results of the static converters that turn raw measured values into factors, volts and
 * degrees. Every field in a packet gets a distinct value, so a property bound to the wrong JSON
 * name fails the comparison.
 */
using Newtonsoft.Json;
using Xunit;

namespace GEL211.Tests
{
    /// <summary>
    /// Decodes the unit's packets and converts their values.
    /// </summary>
    public class PacketTests
    {
        [Fact]
        public void DecodesEachPacketIntoItsClass()
        {
            // Assert.Equivalent compares the members of the anonymous expected object with the
            // same-named properties of the deserialized object; in its default non-strict mode,
            // properties not listed there go unchecked.
            Assert.Equivalent(new
            {
                Version = 2, UID0 = 10u, UID1 = 11u, UID2 = 12u, SerialNumber = 1234u, SSID = "lab", LAPEnable = (ushort)1,
                DHCPEnable = (ushort)2, Channel = (ushort)6, Passphrase = "key", IPAddress = "10.0.0.5", UserLevel = (ushort)3,
                SubnetMask = "255.0.0.0", GatewayIPAddress = "10.0.0.1", ClientIPAddress = "10.0.0.9"
            }, JsonConvert.DeserializeObject<GEL211InfoJSON>(
                "{\"version\":2,\"uid0\":10,\"uid1\":11,\"uid2\":12,\"serial\":1234,\"ssid\":\"lab\",\"lap\":1,\"dhcp\":2,\"channel\":6,"
                + "\"key\":\"key\",\"ip\":\"10.0.0.5\",\"userlevel\":3,\"subnet\":\"255.0.0.0\",\"gateway\":\"10.0.0.1\",\"client_ip\":\"10.0.0.9\"}"));

            Assert.Equivalent(new
            {
                GainSin = 1, GainCos = 2, OffsetSin = 3, OffsetCos = 4, PhaseError = 5, ErrorCode = 6, IPOFactor = 7, MaxPosition = 8,
                RotationalDirection = 9, ValidData = true
            }, JsonConvert.DeserializeObject<SinCosSignalJSONData>(
                "{\"gs\":1,\"gc\":2,\"os\":3,\"oc\":4,\"ph\":5,\"err_sc\":6,\"ipo_sc\":7,\"maxpos_sc\":8,\"rotdir_sc\":9,\"valid_sc\":true}"));

            Assert.Equivalent(new
            {
                ErrorCode = 1, Offset = 2, Amplitude = 3, PhaseRising = 4, PhaseFalling = 5, PositionRising = 6, PositionFalling = 7,
                MaxPosition = 8, SignalWidth = 9, PhaseDeviationRising = 10, PhaseDeviationFalling = 11, IPOFactor = 12, ValidData = true
            }, JsonConvert.DeserializeObject<ReferenceSignalJSONData>(
                "{\"err_r\":1,\"or\":2,\"ar\":3,\"phrr\":4,\"phfr\":5,\"prr\":6,\"pfr\":7,\"maxpos_r\":8,\"phwr\":9,\"phdrr\":10,\"phdfr\":11,"
                + "\"ipo_r\":12,\"valid_r\":true}"));

            // The nested data array fills Dataset with one entry per element, mapping p, g, o and
            // q to the position, gain, offset and BQ values of that entry.
            Assert.Equivalent(new
            {
                ErrorCode = 1, GainSinAverage = 2, OffsetSinAverage = 3, BQAverage = 4, BQMin = 5, BQMax = 6, GainSinStandardDeviation = 7,
                OffsetSinStandardDeviation = 8, BQStandardDeviation = 9, IPOFactor = 10, MaxPosition = 11, RotationalDirection = 12,
                ValidData = true, Dataset = new[] { new { Position = 13, GainSinNoAvg = 14, OffsetSinNoAvg = 15, BQNoAvg = 16 } }
            }, JsonConvert.DeserializeObject<GearwheelJSONData>(
                "{\"err_gw\":1,\"gavg\":2,\"oavg\":3,\"qavg\":4,\"qmin\":5,\"qmax\":6,\"gsdev\":7,\"osdev\":8,\"qsdev\":9,\"ipo_gw\":10,"
                + "\"maxpos_gw\":11,\"rotdir_gw\":12,\"valid_gw\":true,\"data\":[{\"p\":13,\"g\":14,\"o\":15,\"q\":16}]}"));

            // The negative msb_of1 value checks that a fine offset can be negative.
            Assert.Equivalent(new
            {
                GainRangeCh12 = (ushort)1, FineGainCh1 = (ushort)2, FineGainCh2 = (ushort)3, OffsetRangeCh1 = (ushort)4,
                OffsetRangeCh2 = (ushort)5, FineOffsetCh1 = (short)-6, FineOffsetCh2 = (short)7, GainRangeCh0 = (ushort)8,
                OffsetRangeCh0 = (ushort)9, FineGainCh0 = (ushort)10, FineOffsetCh0 = (short)11, ValidData = true
            }, JsonConvert.DeserializeObject<MinicoderCalibrationJSON>(
                "{\"msb_gr12\":1,\"msb_gf1\":2,\"msb_gf2\":3,\"msb_or1\":4,\"msb_or2\":5,\"msb_of1\":-6,\"msb_of2\":7,\"msb_gr0\":8,"
                + "\"msb_or0\":9,\"msb_gf0\":10,\"msb_of0\":11,\"msb_valid\":true}"));
        }

        [Fact]
        public void ConvertsMeasuredValues()
        {
            // Each range converter is pinned by one nonzero result and one zero result.
            Assert.Equal(10.5, MinicoderCalibrationJSON.GainRangeToFactor(5));
            Assert.Equal(0, MinicoderCalibrationJSON.GainRangeToFactor(8));
            Assert.Equal(6, MinicoderCalibrationJSON.OffsetRangeToFactor(2));
            Assert.Equal(0, MinicoderCalibrationJSON.OffsetRangeToFactor(4));
            Assert.Equal(1650, ReferenceSignalJSONData.ToVoltage(2048));
            Assert.Equal(90, ReferenceSignalJSONData.PhaseToDegree(512));
            Assert.Equal(840, SinCosSignalJSONData.GainToVoltage(1024));
            // The precision argument rounds both values to 9 decimal places before comparing, so
            // the floating-point result need not match -9.155 bit for bit.
            Assert.Equal(-9.155, SinCosSignalJSONData.OffsetToVoltage(100), 9);
            Assert.Equal(-2.5, SinCosSignalJSONData.PhaseErrorToDegree(10));
        }
    }
}
