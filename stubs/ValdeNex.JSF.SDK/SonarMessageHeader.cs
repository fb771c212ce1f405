// Stand-in for the maker's JSF SDK (ValdeNex.JSF.SDK), which cannot be had here:
// the JSF message header and time stamp, as the viewer reads them.
using System.Runtime.InteropServices;

namespace ValdeNex.JSF.SDK.Core
{
    /// <summary>
    /// The 16-byte header that precedes every JSF message
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SonarMessageHeader
    {
        /// <summary>Start of message marker, 0x1601</summary>
        public short StartOfMessage;
        public byte Version;
        public byte SessionId;
        /// <summary>Message id</summary>
        public short SonarMessage;
        public byte SonarCommand;
        public byte SubSystem;
        public byte Channel;
        public byte Sequence;
        public short Reserved;
        /// <summary>Bytes of data that follow the header</summary>
        public uint ByteCount;
    }

    /// <summary>
    /// Seconds since 1970 and the milliseconds of that second
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Timestamp
    {
        public uint Time;
        public uint Milliseconds;
    }
}
