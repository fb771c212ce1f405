/*
 * Tests MainViewModel's NMEA text export and its status-message error scan on files built with
 * JsfFile. The two helpers build NMEA device messages and status messages. The tests read the
 * export written beside the input file and the text of the static loggers.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using ValdeNex.JSF.SDK.Core;
using Xunit;

namespace JSFFileViewer.Tests
{
    public class ExportAndErrorScanTests
    {
        public ExportAndErrorScanTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static byte[] Nmea(uint aTime, uint aMilliseconds, string aText)
        {
            // Message 2002 carries a device header with only the timestamp set, followed by the
            // sentence as ASCII.
            return JsfFile.Message(2002, 0, 0, JsfFile.Bytes(new DEVData { Timestamp = new Timestamp { Time = aTime, Milliseconds = aMilliseconds } }), JsfFile.Ascii(aText));
        }

        private static byte[] Status(int aOverflowCount, byte aServiceNeeded, byte aTemperatureStatus, int aRuntimeAlerts)
        {
            return JsfFile.Message(40, 0, 0, JsfFile.Bytes(new SonarMessageStatus { OverflowCount = aOverflowCount, ServiceNeeded = aServiceNeeded, TemperatureStatus = aTemperatureStatus, RuntimeAlerts = aRuntimeAlerts }));
        }

        [Fact]
        public void GenerateNMEAFile_WritesOneLinePerNmeaMessage()
        {
            // A sonar message sits between the two NMEA messages and must produce no output line.
            string path = JsfFile.Write(Nmea(1600000000, 250, "$GPGGA,1"), JsfFile.Message(80, 20, 1, new byte[240]), Nmea(1600000001, 5, "$GPZDA,2"));
            var vm = JsfFile.Load(path);

            vm.GenerateNMEAFileCommand.Execute(null);

            // The output name is the input's base name, test, followed by -NMEA.txt, in the
            // input's directory.
            string outfile = Path.Combine(Path.GetDirectoryName(path), "test-NMEA.txt");
            // Milliseconds are padded to three digits, so 5 shows as .005, and lines end in CRLF.
            Assert.Equal("ValdeNex Time 2020/09/13 12:26:40.250, $GPGGA,1\r\nValdeNex Time 2020/09/13 12:26:41.005, $GPZDA,2\r\n", File.ReadAllText(outfile));
            Assert.Contains("Generated " + outfile, vm.Logger.LogMessages);
        }

        [Fact]
        public void GenerateNMEAFile_WithoutNmeaMessages_WritesNone()
        {
            string path = JsfFile.Write(JsfFile.Message(80, 20, 1, new byte[240]));
            var vm = JsfFile.Load(path);

            vm.GenerateNMEAFileCommand.Execute(null);

            string outfile = Path.Combine(Path.GetDirectoryName(path), "test-NMEA.txt");
            // Write makes a new directory on each call, so no file from an earlier test can be
            // found here.
            Assert.False(File.Exists(outfile));
            Assert.Contains("Could not Generate " + outfile, vm.Logger.LogMessages);
        }

        [Fact]
        public void AddErrorMessage_LogsEachChangeOfTheStatusMessages()
        {
            // Message 0 is the baseline. Message 2 changes overflow 1→2, ServiceNeeded 0→0x01 and
            // RuntimeAlerts 0→0x20. Message 3 changes only TemperatureStatus, 0x01→0x10.
            var vm = JsfFile.Load(JsfFile.Write(
                Status(1, 0, 0x01, 0),
                JsfFile.Message(80, 20, 1, new byte[240]),
                Status(2, 0x01, 0x01, 0x20),
                Status(2, 0x01, 0x10, 0x20)));

            vm.AddErrorMessage();

            // Only changes from the previous status are expected: neither message 0's temperature
            // flag nor the sonar message 1 gives a line.
            var errors = vm.ErrorLogger.LogMessages.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("Error: Message"));
            Assert.Equal(new[]
            {
                "Error: Message Number: 2 : SONAR_MESSAGE_STATUS - overflow count increased, could be the result of a dropped ping or other internal events.",
                "Error: Message Number: 2 : SONAR_MESSAGE_STATUS - SB Power amp feedback on channel 0 test failed.",
                "Error: Message Number: 2 : SONAR_MESSAGE_STATUS - Time sync not active.",
                "Error: Message Number: 3 : SONAR_MESSAGE_STATUS - Temperature is too high."
            }, errors);
        }

        [Fact]
        public void AddErrorMessage_WithoutLoadedFile_LogsThatItDidNotLoad()
        {
            var vm = new MainViewModel();
            // The loggers are static, so earlier records are cleared before the check.
            vm.Logger.Clear();

            vm.AddErrorMessage();

            Assert.EndsWith("Data file did not load" + System.Environment.NewLine, vm.Logger.LogMessages);
        }
    }
}
