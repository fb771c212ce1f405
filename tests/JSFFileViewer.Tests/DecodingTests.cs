/*
 * Checks the text that MainViewModel builds for a selected message, with one test per JSF message
 * type. Each test writes a small file with JsfFile, loads it, and reads MessageDetails or
 * MessageBinaryContent. Payloads are either marshalled SDK structs or little-endian values written
 * at fixed offsets, and the expected strings trace those values through the viewer's scaling and
 * flag decoding. The discontinuity and bathymetric chart tests reach private members of
 * MainViewModel by reflection, so renaming those members breaks them.
 */
using System;
using System.Globalization;
using System.Linq;
using ValdeNex.JSF.SDK.Core;
using Xunit;

namespace JSFFileViewer.Tests
{
    public class DecodingTests
    {
        /// <summary>
        /// Device header placed ahead of the pitch-roll and situation payloads. 1600000000 seconds
        /// since 1970 is 2020/09/13 12:26:40 UTC, so with Milliseconds 250 the tests expect
        /// 12:26:40.250. Flags 0x03 sets bits 0 and 1.
        /// </summary>
        private static readonly byte[] _devData = JsfFile.Bytes(new DEVData { Timestamp = new Timestamp { Time = 1600000000, Milliseconds = 250 }, MessageSource = 3, Flags = 0x03 });

        public DecodingTests()
        {
            // xUnit builds a new instance for each test, so every test runs with invariant
            // formatting; the expected strings use '.' as the decimal separator and would fail
            // under a culture that writes a comma.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void SonarData_ShowsTimeRangeValidityAndUnits()
        {
            // The 240-byte sonar data header, written at the JSF format's byte offsets
            byte[] sonar = new byte[240];
            // Offset 0 holds whole seconds; the fraction shown in the date comes from offset 200.
            BitConverter.GetBytes(1600000000).CopyTo(sonar, 0);
            // 0x0009 sets bits 0 and 3, which are expected as 'Lat Lon or XY valid' and 'Heading
            // Valid'.
            BitConverter.GetBytes((ushort)0x0009).CopyTo(sonar, 30);
            // 150 here is expected as 150 cm and 1.5 m.
            BitConverter.GetBytes((short)150).CopyTo(sonar, 36);
            // 12345 and -3000 are expected as 12.345 m and -3 m, so the positions are divided by
            // 1000.
            BitConverter.GetBytes(12345).CopyTo(sonar, 80);
            BitConverter.GetBytes(-3000).CopyTo(sonar, 84);
            BitConverter.GetBytes((short)1).CopyTo(sonar, 88);
            // The expected slant range of 0.06 m equals 4 × 20000 ns of travel at 750 m/s, which
            // is half of 1500 m/s.
            BitConverter.GetBytes((ushort)4).CopyTo(sonar, 114);
            BitConverter.GetBytes(20000u).CopyTo(sonar, 116);
            // Only the last three digits show in the time: 45123456 mod 1000 = 456, giving
            // 12:26:40.456.
            BitConverter.GetBytes(45123456u).CopyTo(sonar, 200);
            // The eight trailing bytes are four 16-bit samples, which matches the count of 4 at
            // offset 114.
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(80, 20, 1, sonar, new byte[] { 1, 0, 2, 0, 3, 0, 4, 0 })));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("SONAR_MESSAGE_DATA", details);
            Assert.Contains("Date-Time: 2020/09/13 12:26:40.456", details);
            Assert.Contains("Position X : 12.345 m", details);
            Assert.Contains("Position Y : -3 m", details);
            Assert.Contains("Nominal slant range  : 0.06 m", details);
            Assert.Contains("ValidityFlags : 0x9\n\tLat Lon or XY valid\n\tHeading Valid\n", details);
            Assert.Contains("NMEAantennaeR : 150 cm  : 1.5 m", details);
            // The binary view separates the 16-byte message header, the 240-byte sonar header and
            // the rest with '|'. The header starts with the start marker 0x1601 and the id 80
            // (0x50), both little-endian.
            string[] binary = vm.MessageBinaryContent.Split('|');
            Assert.StartsWith(" 01 16 00 00 50 00", binary[0]);
            Assert.Equal(240, binary[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void Discontinuities_MarkTheMessageAfterAJumpInPingNumberOrTime()
        {
            // Builds a sonar header with only the seconds at offset 0 and the ping number at
            // offset 8 set.
            Func<int, uint, byte[]> sonar = (time, ping) =>
            {
                byte[] header = new byte[240];
                BitConverter.GetBytes(time).CopyTo(header, 0);
                BitConverter.GetBytes(ping).CopyTo(header, 8);
                return header;
            };
            Func<uint, byte[]> device = (time) => JsfFile.Bytes(new DEVData { Timestamp = new Timestamp { Time = time }, MessageSource = 3 });
            // Message numbers are zero-based. Messages 0 to 2 are sonar (times 100, 101, 105;
            // pings 1, 2, 4), and messages 3 and 4 are device records from source 3 (times 10 and
            // 20).
            var vm = JsfFile.Load(JsfFile.Write(
                JsfFile.Message(80, 20, 0, sonar(100, 1)),
                JsfFile.Message(80, 20, 0, sonar(101, 2)),
                JsfFile.Message(80, 20, 0, sonar(105, 4)),
                JsfFile.Message(2002, 0, 0, device(10)),
                JsfFile.Message(2002, 0, 0, device(20))));

            // The load stops at the WPF list view here, before its scan: the scan runs as the load calls it
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The scan takes as its argument the subsystem filter dictionary that the load built.
            typeof(MainViewModel).GetMethod("FindTimePingDiscontinuity", flags).Invoke(vm, new[] { typeof(MainViewModel).GetField("_dictMessageFilterSS", flags).GetValue(vm) });

            // The three lists are read in this order: pings, times per subsystem, times per
            // source.
            var marked = new[] { "pingDiscontinuityMessageNumbers", "timeDiscontinuityBySSMessageNumbers", "timeDiscontinuityBySrcMessageNumbers" }
                .Select(name => (System.Collections.Generic.List<int>)typeof(MainViewModel).GetField(name, flags).GetValue(vm)).Select(numbers => numbers.ToArray());
            // Message 2 is marked twice, because ping 2→4 skips a number and time 101→105 jumps.
            // Message 4 is marked for 10→20 within source 3. The steps 100→101 and ping 1→2 mark
            // nothing.
            Assert.Equal(new[] { new[] { 2 }, new[] { 2 }, new[] { 4 } }, marked);
        }

        [Fact]
        public void PitchRoll_ShowsDeviceHeaderFlagsAndScaledValues()
        {
            // 0x0241 sets bits 0, 6 and 9. AccelerationY and Yaw hold nonzero values yet must not
            // appear, so unflagged fields are left out of the details.
            var pitchRoll = new PitchRollData { AccelerationX = 1000, AccelerationY = 7, Pitch = 100, Heading = 4500, Flags = 0x0241, Yaw = 9000 };
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(2020, 0, 0, _devData, JsfFile.Bytes(pitchRoll))));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("Date-Time: 2020/09/13 12:26:40.250", details);
            Assert.Contains("MessageSource : 3", details);
            Assert.Contains("Bit 1: The source of the data has a high time stamp accuracy", details);
            Assert.Contains("Valid Flags : 0x241", details);
            // The expected values equal 1000 × 30 / 32768 = 0.91552734375, 100 × 180 / 32768 =
            // 0.54931640625 and 4500 / 100 = 45.
            Assert.Contains("\tAcceleration in X: 0.91552734375 Gravities", details);
            Assert.Contains("\tPitch : 0.54931640625 degrees", details);
            Assert.Contains("\tHeading : 45 degrees", details);
            Assert.DoesNotContain("Acceleration in Y", details);
            Assert.DoesNotContain("\tYaw :", details);
        }

        [Fact]
        public void SituationList_ReadsTheRecordBehindOneWithAnUnknownIdCode()
        {
            // count, then records of id, byte count, source (, derivation flag, data format code, value)
            byte[] records = new byte[] { 2, 0, 0, 0, 40, 0, 4, 0, 7, 0, 12, 2, 0, 0, 2, 0 }.Concat(BitConverter.GetBytes(12.5f)).ToArray();
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(2092, 0, 0, _devData, records)));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("Incorrect Situtation Id code 40", details);
            Assert.Contains("IDcode: Heading\nBytes: 12\nDerivation Source: 2\nDerivation Flag: 0\nData Format Code: 2\nFloat: 12.5\n", details);
        }

        [Fact]
        public void BathymetricData_ShowsSamplesAndTheirFlags()
        {
            // Version 2 selects the layout in which these eight bytes carry the two samples; the
            // flags 0x20 and 0x01 lead the data.
            var bathy = new BathymetricDataMessageType { TimeSince1970 = 1600000000, NumberOfSamples = 2, Version = 2, Channel = 1, AngleScaleFactor = 0.5f, AmplitudeScaleFactor = 1f };
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(3000, 40, 1, JsfFile.Bytes(bathy), new byte[] { 0x20, 0x01, 0, 100, 0, 0, 0, 0 })));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("BATHYMETRIC_MESSAGE_DATA", details);
            Assert.Contains("NumberOfSamples : 2", details);
            // Each sample's flag is listed with its decoded bits, and bit 5 is expected to read as
            // not charted.
            Assert.Contains("Flag: 0x20\n\tBit 5: sample not charted\nPower (W) : 2\n", details);
            Assert.Contains("Flag: 0x01\n\tBit 0 set\nPower (W) : 0\n", details);
        }

        [Fact]
        public void BathymetricData_Formats0And1_ReadEightByteSamplesAndChartTheirTimes()
        {
            var bathy = new BathymetricDataMessageType { NumberOfSamples = 2, Version = 0, TimeToFirstSample = 10, TimeScaleFactor = 0.5f, AngleScaleFactor = 1f, AmplitudeScaleFactor = 1f };
            // time, angle, amplitude, then quality (format 0) or flag and quality (format 1)
            byte[] format0 = { 6, 0, 0, 0, 0, 0, 0x00, 0x80, 8, 0, 0, 0, 0, 0, 0x00, 0x40 };
            // Format 1 has flag bytes 3 and 5 where format 0 has zero bytes. The same last bytes,
            // 128 and 64, are expected as quality 50 and 25.
            byte[] format1 = { 6, 0, 0, 0, 0, 0, 3, 128, 8, 0, 0, 0, 0, 0, 5, 64 };
            // Bytes copies the struct's current values, so Version 0 is captured here before
            // Version is set to 1 for the second message.
            byte[] bathy0 = JsfFile.Bytes(bathy);
            bathy.Version = 1;
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(3000, 40, 1, bathy0, format0), JsfFile.Message(3000, 40, 1, JsfFile.Bytes(bathy), format1)));
            // The list is fetched before any selection and checked after message 0 is shown.
            var chartValues = (System.Collections.Generic.List<Tuple<double, double, double, byte>>)typeof(MainViewModel)
                .GetField("_listBathyChartValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vm);

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("Quality: 50\n", details);
            Assert.Contains("Quality: 25\n", details);
            // The chart times 13 and 14 equal TimeToFirstSample 10 plus the sample times 6 and 8,
            // each multiplied by TimeScaleFactor 0.5.
            Assert.Equal(new[] { 13d, 14d }, chartValues.Select(v => v.Item1));

            details = JsfFile.Select(vm, 1);

            Assert.Contains("Flag: 3\nQuality: 50\n", details);
            Assert.Contains("Flag: 5\nQuality: 25\n", details);
        }

        [Fact]
        public void BathymetricPosition_ShowsFlagsAndUnits()
        {
            // Flags 0x18 sets bits 3 and 4, which are expected as the degree units of latitude and
            // longitude. Message 3004 carries no device header.
            var position = new PositionMessageType { flags = 0x18, latitude = 41.5, longitude = -70.25 };
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(3004, 0, 0, JsfFile.Bytes(position))));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("latitude : 41.5 °", details);
            Assert.Contains("longitude : -70.25 °", details);
            Assert.Contains("Valid Flags: 0x18\n\tLatitude in degrees\n\tLongitude in degrees\n", details);
        }

        [Fact]
        public void Status_ShowsFlagTexts_AlsoBehindAKongsbergHeader()
        {
            byte[] status = JsfFile.Bytes(new SonarMessageStatus { OverflowCount = 5, ServiceNeeded = 0x01, TemperatureStatus = 0x08, RuntimeAlerts = 0x02, Power48Volts = 48000 });
            // Offset 8 is overwritten with -3, which is expected as the first of ten last-error
            // values. Power48Volts 48000 is expected as 48 volts.
            BitConverter.GetBytes((short)-3).CopyTo(status, 8);
            byte[] other = JsfFile.Bytes(new SonarMessageStatus { ServiceNeeded = 0x04 });
            // The second message has 20 zero bytes ahead of the status. Showing its ServiceNeeded
            // bit 2 and not bit 0 shows that the status is read after those bytes.
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(40, 0, 0, status), JsfFile.Message(40, 0, 0, new byte[20], other)));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("OverflowCount : 5", details);
            Assert.Contains("Last Error Value:\t-3 0 0 0 0 0 0 0 0 0", details);
            Assert.Contains("Power 48Volts in Standard Units (in volts):\t48", details);
            // ServiceNeeded 0x01, TemperatureStatus 0x08 and RuntimeAlerts 0x02 set bits 0, 3 and
            // 1, and each is expected as its own text.
            Assert.Contains("Bit 0 : SB Power Amp feedback on", details);
            Assert.Contains("3 : Temperature is above recommended value.", details);
            Assert.Contains("1 : No network connection.", details);

            details = JsfFile.Select(vm, 1);

            Assert.Contains("Bit 2 : Interface Card diagnostic failed.", details);
            Assert.DoesNotContain("Bit 0 : SB Power Amp", details);
        }

        [Fact]
        public void TriggerLines_AreReadOneAfterTheOther()
        {
            // An 8-byte prefix, the count 2 followed by four zero bytes, comes before the two
            // marshalled line configurations.
            byte[] lines = new byte[] { 2, 0, 0, 0, 0, 0, 0, 0 }
                .Concat(JsfFile.Bytes(new TriggerLineConfiguration { lineNumber = 1, delay = 10 }))
                .Concat(JsfFile.Bytes(new TriggerLineConfiguration { lineNumber = 2, delay = 20 })).ToArray();
            var vm = JsfFile.Load(JsfFile.Write(JsfFile.Message(11004, 0, 0, lines)));

            string details = JsfFile.Select(vm, 0);

            Assert.Contains("Line Count: 2", details);
            Assert.Contains("Line 1\n----------------\nlineNumber : 2  \n", details);
            Assert.Contains("delay : 20", details);
        }
    }
}
