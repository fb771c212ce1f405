/*
 * Pairs one parsed sonar message header with the file offset where that message starts and its
 * running message number; the read-only properties pass the header's message id, subsystem,
 * channel and byte count straight through.
 */
using ValdeNex.JSF.SDK.Core;

namespace JSFFileViewer
{
    public class MessageHeaderDescriptor
    {
        SonarMessageHeader _header;
        /// <summary>
        /// OnGenerateNMEAFile moves the source file to this offset to read the message again.
        /// </summary>
        long _offset;
        int _messageNumber;

        public MessageHeaderDescriptor(SonarMessageHeader aHeader, long aOffset, int aMessageNumber)
        {
            _header = aHeader;
            _offset = aOffset;
            _messageNumber = aMessageNumber;
        }

        public SonarMessageHeader Header 
        {
            get { return _header; }
        }

        public short MessageId
        {
            get { return _header.SonarMessage; }
        }

        public byte SubSystem
        {
            get { return _header.SubSystem; }
        }

        public byte Channel
        {
           get
            {
                return _header.Channel;
            }
        }

        public long BytesCount
        {
            get { return _header.ByteCount; }
        }

        public long Offset
        {
            get { return _offset; }
        }

        public int MessageNumber
        {
            get { return _messageNumber; }
        }
    }
}
