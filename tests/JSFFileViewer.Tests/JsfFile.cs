/*
 * Builds JSF test files and drives MainViewModel the way the window does. Message joins data parts
 * behind a marshalled header, Bytes marshals SDK structs, and Write puts the messages in a new
 * temporary file. Load and Select then open that file and return one message's details.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ValdeNex.JSF.SDK.Core;

namespace JSFFileViewer.Tests
{
    /// <summary>
    /// Writes small JSF files for the tests: each message is a 16-byte header and its data
    /// </summary>
    internal static class JsfFile
    {
        public static byte[] Message(short aMessageId, byte aSubSystem, byte aChannel, params byte[][] aData)
        {
            // ByteCount is the total of all parts, so a header struct and its payload can be
            // passed separately.
            byte[] data = aData.SelectMany(d => d).ToArray();
            var header = new SonarMessageHeader { StartOfMessage = JSFUtils.SONAR_MESSAGE_START, SonarMessage = aMessageId, SubSystem = aSubSystem, Channel = aChannel, ByteCount = (uint)data.Length };
            return Bytes(header).Concat(data).ToArray();
        }

        public static byte[] Bytes<T>(T aValue) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf<T>()];
            // Pinning keeps the buffer's address fixed while StructureToPtr writes to it; false is
            // passed because the new buffer holds no old structure to release.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(aValue, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        public static byte[] Ascii(string aText)
        {
            // No terminator or length is added to the text.
            return Encoding.ASCII.GetBytes(aText);
        }

        public static string Write(params byte[][] aMessages)
        {
            // A new directory per call keeps the tests apart, and the fixed name test.jsf gives
            // the NMEA export its test-NMEA.txt name.
            string dir = Path.Combine(Path.GetTempPath(), "jsfviewer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "test.jsf");
            File.WriteAllBytes(path, aMessages.SelectMany(m => m).ToArray());
            return path;
        }

        /// <summary>
        /// Loads the file as the main window does: its name, then the Load command
        /// </summary>
        public static MainViewModel Load(string aPath)
        {
            var vm = new MainViewModel { FileName = aPath };
            vm.LoadFileCommand.Execute(null);
            return vm;
        }

        public static string Select(MainViewModel aViewModel, int aMessageNumber)
        {
            aViewModel.SelectedMessageHeader = aViewModel.MessageHeaders[aMessageNumber];
            // The index is a position in MessageHeaders. Setting the header fills MessageDetails,
            // and CRLF becomes LF so that expected strings can use \n.
            return aViewModel.MessageDetails.Replace("\r\n", "\n");
        }
    }
}
