/*
 * Reads a file laid out as back-to-back messages, each a fixed-size header struct that is checked
 * for a start marker and then followed by ByteCount bytes of payload. The header scans read only
 * headers and seek over payloads, producing descriptors that record where each message starts and
 * its index. ReadJSFMessage reads a header plus its payload from a positioned stream, and
 * GetJSFObject maps payload bytes onto a struct type. ReadJSFHeader is the shared step: false
 * means the data has ended, and an exception means a bad marker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;

namespace JSFFileViewer
{
    public static class JSFUtils
    {
        /// <summary>
        /// Scans headers from the start of the file, recording each header's offset and sequence
        /// index and seeking past its payload. The scan stops quietly at end of file; any
        /// exception, including a bad marker or an open failure, is logged and the headers found so
        /// far are returned.
        /// </summary>
        public static List<MessageHeaderDescriptor> LoadJSFHeaders(string aFilePath, ReportErrorHandler aReportErrorHandler)
        {
            List<MessageHeaderDescriptor> listHeaderDescriptors = new List<MessageHeaderDescriptor>();

            try
            {
                using (FileStream fs = File.Open(aFilePath, FileMode.Open, FileAccess.Read))
                {
                    // A single buffer sized to the header struct is reused for every read.
                    byte[] bufferSonarMessageHeader = CreateBufferSonarMessageHeader();

                    for (; ; )
                    {
                        long nPositionStartHeader = fs.Position;
                        SonarMessageHeader header;
                        if (!ReadJSFHeader(fs, out header, aReportErrorHandler, bufferSonarMessageHeader))
                            break;

                        MessageHeaderDescriptor descriptor = new MessageHeaderDescriptor(header, nPositionStartHeader, listHeaderDescriptors.Count);
                        listHeaderDescriptors.Add(descriptor);

                        fs.Seek(header.ByteCount, SeekOrigin.Current);
                    }
                }
            }
            catch (Exception ex)
            {
                MainViewModel.AddLogRecord("Error: " + ex.ToString());
            }

            return listHeaderDescriptors;
        }

        /// <summary>
        /// Same scan, appending to a caller-owned collection; File.Open sits outside the try, so an
        /// open failure reaches the caller.
        /// </summary>
        public static void LoadJSFHeaders(string aFilePath, ReportErrorHandler aReportErrorHandler, ObservableCollection<MessageHeaderDescriptor> listHeaderDescriptors)
        {
            using (FileStream fs = File.Open(aFilePath, FileMode.Open, FileAccess.Read))
            {
                long nPositionStartHeader = 0;
                try
                {
                    byte[] bufferSonarMessageHeader = CreateBufferSonarMessageHeader();

                    for (; ; )
                    {
                        nPositionStartHeader = fs.Position;
                        SonarMessageHeader header;
                        if (!ReadJSFHeader(fs, out header, aReportErrorHandler, bufferSonarMessageHeader))
                            break;

                        MessageHeaderDescriptor descriptor = new MessageHeaderDescriptor(header, nPositionStartHeader, listHeaderDescriptors.Count);
                        listHeaderDescriptors.Add(descriptor);

                        fs.Seek(header.ByteCount, SeekOrigin.Current);
                    }
                }
                catch (Exception ex)
                {
                    MainViewModel.AddLogRecord("Error: " + ex.ToString());
                    // On a read error a placeholder entry is added at the failing offset, with
                    // ByteCount set to the bytes left capped at 16: 10 bytes left gives 10, and
                    // 100 left gives 16.
                    MessageHeaderDescriptor descriptor = new MessageHeaderDescriptor(new SonarMessageHeader { ByteCount = (uint)(fs.Length - nPositionStartHeader) >= 16u ? 16u : (uint)(fs.Length - nPositionStartHeader) }, nPositionStartHeader, listHeaderDescriptors.Count);
                    listHeaderDescriptors.Add(descriptor);
                    return;
                }
            }
        }

        public const short SONAR_MESSAGE_START = 0x1601;

        public static bool ReadJSFHeader(FileStream aFileStream, out SonarMessageHeader aHeader, ReportErrorHandler aReportErrorHandler, byte[] aBufferSonarMessageHeader)
        {
            // A short read returns false. Zero bytes is a normal end of file and reports nothing,
            // while a partial header reports two messages.
            int nNumBytesRead = aFileStream.Read(aBufferSonarMessageHeader, 0, aBufferSonarMessageHeader.Length);
            if (nNumBytesRead != aBufferSonarMessageHeader.Length)
            {
                string strError = string.Format("Header too short. Expected: 16 bytes, Received: {0} bytes.", nNumBytesRead);
                if (nNumBytesRead != 0)
                {
                    if (aReportErrorHandler != null)
                        aReportErrorHandler(strError);

                    string strMessage = string.Format("Unexpected end of file");
                    if (aReportErrorHandler != null)
                        aReportErrorHandler(strMessage);
                }
                aHeader = new SonarMessageHeader();
                return false;
            }

            // The buffer is pinned so PtrToStructure can read the struct from its address, and it
            // is freed straight after.
            GCHandle pinnedObject = GCHandle.Alloc(aBufferSonarMessageHeader, GCHandleType.Pinned);
            SonarMessageHeader shHeader = (SonarMessageHeader)Marshal.PtrToStructure(pinnedObject.AddrOfPinnedObject(), typeof(SonarMessageHeader));
            pinnedObject.Free();



            if (shHeader.StartOfMessage != SONAR_MESSAGE_START)
            {
                // The reported offset is the position of this header's first byte, because the
                // stream has already moved past it.
                string strError = string.Format("Message start bytes. Expected: 0x{0:X4}; Received: 0x{1:X4}; Offset: {2}. Check last message for this header data.",
                    SONAR_MESSAGE_START, shHeader.StartOfMessage, aFileStream.Position - aBufferSonarMessageHeader.Length);
                if (aReportErrorHandler != null)
                    aReportErrorHandler(strError);
                throw new System.FormatException(strError);
            }

            aHeader = shHeader;
            return true;
        }

        public static byte[] CreateBufferSonarMessageHeader()
        {
            return new byte[Marshal.SizeOf(typeof(SonarMessageHeader))];
        }

        /// <summary>
        /// Reads one whole message at the current position; unlike the header scan, both end of
        /// file and a truncated payload throw IOException.
        /// </summary>
        public static void ReadJSFMessage(FileStream aFileStream, out SonarMessageHeader aHeader, out byte[] aData, ReportErrorHandler aReportErrorHandler, byte[] aBufferSonarMessageHeader)
        {
            SonarMessageHeader header;

            if (!ReadJSFHeader(aFileStream, out header, aReportErrorHandler, aBufferSonarMessageHeader))
            {
                string strMessage = "End of file";
                if (aReportErrorHandler != null)
                    aReportErrorHandler(strMessage);
                throw new System.IO.IOException(strMessage);
            }

            long nRemainingBytes = aFileStream.Length - aFileStream.Position;
            // Checking ByteCount against the remaining length first means a header that claims
            // more bytes than the file holds fails before the payload array is allocated.
            if (header.ByteCount > nRemainingBytes)
            {
                string strError = string.Format("Cannot read message data. Message size {0} bytes; Remaining in file {1} bytes.", header.ByteCount, nRemainingBytes);
                if (aReportErrorHandler != null)
                    aReportErrorHandler(strError);
                throw new System.IO.IOException(strError);
            }

            byte[] arrData = new byte[header.ByteCount];

            int nNumBytes = aFileStream.Read(arrData, 0, (int)header.ByteCount);
            if (nNumBytes != header.ByteCount)
            {
                string strError = string.Format("Cannot read message data. Message size {0} bytes; Read {1} bytes.", header.ByteCount, nNumBytes);
                if (aReportErrorHandler != null)
                    aReportErrorHandler(strError);
                throw new System.IO.IOException(strError);
            }

            aHeader = header;
            aData = arrData;
        }

        public static object GetJSFObject(Type aType, byte[] aData)
        {
            int nStructSize = Marshal.SizeOf(aType);
            // Payloads shorter than the struct are zero-padded so PtrToStructure never reads past
            // the array; a 200-byte payload for a 240-byte struct gets 40 zero bytes, which leaves
            // the trailing fields zero.
            if (aData.Length < nStructSize)
            {
                byte[] arrPadded = new byte[nStructSize];
                Buffer.BlockCopy(aData, 0, arrPadded, 0, aData.Length);
                aData = arrPadded;
            }

            GCHandle pinnedObject = GCHandle.Alloc(aData, GCHandleType.Pinned);

            object obj = Marshal.PtrToStructure(pinnedObject.AddrOfPinnedObject(), aType);        

            pinnedObject.Free();

            return obj;
        }
    }
}
