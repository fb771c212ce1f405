/*
 * Tests how a JSF file is split into message descriptors, both directly through
 * JSFUtils.LoadJSFHeaders and through MainViewModel's Load command, including the filter lists,
 * logging, and reading past a broken header or the file's end. The shared message set gives known
 * sizes and offsets that several asserts reuse.
 */
using System.Globalization;
using System.Linq;
using ValdeNex.JSF.SDK.Core;
using Xunit;

// The view model's loggers are static: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JSFFileViewer.Tests
{
    public class FileReadingTests
    {
        /// <summary>
        /// The data sizes are 240, 18 (a 12-byte device header plus six ASCII bytes), 240 and 76.
        /// With 16-byte headers, the offsets are 0, 256, 290 and 546.
        /// </summary>
        private static readonly byte[][] _messages =
        {
            JsfFile.Message(80, 20, 1, new byte[240]),
            JsfFile.Message(2002, 0, 0, new byte[12], JsfFile.Ascii("$GPGGA")),
            JsfFile.Message(80, 20, 0, new byte[240]),
            JsfFile.Message(3000, 40, 1, new byte[76])
        };

        public FileReadingTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void LoadJSFHeaders_GivesOneDescriptorPerMessage()
        {
            var descriptors = JSFUtils.LoadJSFHeaders(JsfFile.Write(_messages), null);

            Assert.Equal(new short[] { 80, 2002, 80, 3000 }, descriptors.Select(d => d.MessageId));
            Assert.Equal(new byte[] { 20, 0, 20, 40 }, descriptors.Select(d => d.SubSystem));
            Assert.Equal(new byte[] { 1, 0, 0, 1 }, descriptors.Select(d => d.Channel));
            Assert.Equal(new long[] { 240, 18, 240, 76 }, descriptors.Select(d => d.BytesCount));
            Assert.Equal(new long[] { 0, 256, 290, 546 }, descriptors.Select(d => d.Offset));
            Assert.Equal(new[] { 0, 1, 2, 3 }, descriptors.Select(d => d.MessageNumber));
        }

        [Fact]
        public void LoadFile_ListsMessagesInFileOrderAndBuildsSortedFilters()
        {
            var vm = JsfFile.Load(JsfFile.Write(_messages));

            Assert.Equal(4, vm.MessagesCount);
            Assert.Equal(new short[] { 80, 2002, 80, 3000 }, vm.MessageHeaders.Select(d => d.MessageId));
            Assert.Equal(new long[] { 0, 256, 290, 546 }, vm.MessageHeaders.Select(d => d.Offset));
            // Filters are expected to be distinct and sorted: the subsystems 20, 0, 20, 40 in the
            // file become 0, 20, 40.
            Assert.Equal(new[] { 0, 20, 40 }, vm.FilterItemsSS.Select(f => f.MessageId));
            Assert.Equal(new[] { 0, 1 }, vm.FilterItemsCh.Select(f => f.MessageId));
            Assert.Equal(new[] { 80, 2002, 3000 }, vm.FilterItemsId.Select(f => f.MessageId));
            Assert.Equal(true, vm.SelectAllId);
        }

        [Fact]
        public void LoggerClear_TellsTheLogWindow()
        {
            var vm = new MainViewModel();
            MainViewModel.AddLogRecord("Loading file: test.jsf");
            bool notified = false;
            // The handler counts only a LogMessages change that leaves the text empty, and |=
            // keeps a match even when later events arrive.
            vm.Logger.PropertyChanged += (s, e) => notified |= e.PropertyName == "LogMessages" && vm.Logger.LogMessages == string.Empty;

            vm.Logger.Clear();

            Assert.True(notified);
        }

        [Fact]
        public void ReadingErrors_AreLoggedAndTheMessagesBeforeThemKept()
        {
            byte[] badStart = JsfFile.Message(80, 20, 1, new byte[240]);
            // The start bytes 0x34 0x12, read little-endian, give 0x1234.
            badStart[0] = 0x34;
            badStart[1] = 0x12;
            var vm = JsfFile.Load(JsfFile.Write(_messages[1], badStart, _messages[0]));

            // Offset 34 is 16 + 18, just past the NMEA message. The bad header is still listed,
            // with 16 bytes, and the good sonar message after it is not.
            Assert.Contains("Message start bytes. Expected: 0x1601; Received: 0x1234; Offset: 34.", vm.Logger.LogMessages);
            Assert.Equal(2, vm.MessagesCount);
            Assert.Equal(2002, vm.MessageHeaders[0].MessageId);
            Assert.Equal(34, vm.MessageHeaders[1].Offset);
            Assert.Equal(16, vm.MessageHeaders[1].BytesCount);

            // The header claims 100 data bytes, but only 10 follow it.
            byte[] pastEnd = JsfFile.Message(2002, 0, 0, new byte[100]).Take(16 + 10).ToArray();
            vm = JsfFile.Load(JsfFile.Write(_messages[1], pastEnd));
            Assert.Equal(2, vm.MessagesCount);

            JsfFile.Select(vm, 1);
            Assert.Contains("Cannot read message data. Message size 100 bytes; Remaining in file 10 bytes.", vm.Logger.LogMessages);
            // The binary view ends with the header's byte count of 100 (0x64), followed by an
            // empty data part after '|'.
            Assert.EndsWith(" 64 00 00 00 |", vm.MessageBinaryContent);
        }
    }
}
