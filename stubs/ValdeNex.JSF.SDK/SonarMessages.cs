// Stand-in for the maker's JSF SDK (ValdeNex.JSF.SDK), which cannot be had here:
// the sonar, status and system message layouts, as the viewer reads them.
using System.Runtime.InteropServices;

namespace ValdeNex.JSF.SDK.Core
{
    /// <summary>
    /// Message 80: the 240-byte sonar data header that precedes the samples
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct JSFData
    {
        public int TimeSince1970;
        public uint StartDepth;
        public uint PingNumber;
        public fixed short Reserved1[2];
        public ushort MSB1;
        public ushort LSB1;
        public ushort LSB2;
        public fixed short Reserved2[3];
        public short IdCode;
        public ushort ValidityFlags;
        public ushort Reserved3;
        public short DataFormat;
        public short NMEAantennaeR;
        public short NMEAantennaeO;
        public fixed short Reserved4[2];
        public float KP;
        public short Heave;
        public fixed short Reserved5[15];
        public int GroupCoordX;
        public int GroupCoordY;
        public short CoordUnits;
        public fixed byte Annotation[24];
        public ushort Samples;
        public uint SampleInterval;
        public ushort ADCGain;
        public short PulsePower;
        public short Reserved6;
        public ushort StartFreq;
        public ushort EndFreq;
        public ushort SweepLength;
        public int Pressure;
        public int Depth;
        public ushort SampleFreq;
        public ushort PulseId;
        public int Altitude;
        public float SoundSpeed;
        public float mixerFrequency;
        public short Year;
        public short Day;
        public short Hour;
        public short Minute;
        public short Second;
        public short TimeBasis;
        public short WeightingFactor;
        public short NumberOfPulses;
        public ushort Heading;
        public short Pitch;
        public short Roll;
        public fixed short Reserved7[2];
        public short TriggerSource;
        public ushort MarkNumber;
        public short NMEAHour;
        public short NMEAMinutes;
        public short NMEASeconds;
        public short NMEACourse;
        public short NMEASpeed;
        public short NMEADay;
        public short NMEAYear;
        public uint MillisecondsToday;
        public short ADCMax;
        public fixed short Reserved8[2];
        public fixed byte SoftwareVersion[6];
        public int SphericalCorrection;
        public ushort PacketNumber;
        public short ADCDecimation;
        public short Reserved9;
        public short WaterTemperature;
        public float Layback;
        public int Reserved10;
        public ushort CableOut;
        public fixed byte Reserved11[2];
    }

    /// <summary>
    /// Message 86: synthetic aperture sonar data header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    // Doubles stand at multiples of 8: .NET's reflection faults reading a misaligned double field
    public struct SASData
    {
        public uint TimeSince1970;
        public uint MillisecondsToday;
        public double Latitude;
        public double Longitude;
        public uint PingNumber;
        public float Heading;
        public float Pitch;
        public float Roll;
        public float Depth;
        public float Altitude;
        public float Speed;
        public uint Samples;
        public float SampleInterval;
    }

    /// <summary>
    /// Message 40: sonar system status
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SonarMessageStatus
    {
        public uint TimeSince1970;
        public int OverflowCount;
        public fixed short LastErrorValue[10];
        public fixed byte Reserved1[8];
        public byte ServiceNeeded;
        public fixed byte Reserved2[2];
        public byte Storage;
        public byte TemperatureStatus;
        public byte TimeStatus;
        public fixed byte Reserved3[6];
        public int AmbientTemperature;
        public int Power48Volts;
        public fixed byte Reserved4[12];
        public fixed byte SerialPortStates[8];
        public int RuntimeAlerts;
    }

    /// <summary>
    /// Ping parameters carried by the ping completed message
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SonarMessagePingEnhanced
    {
        public fixed byte FileName[80];
        public uint PingNumber;
        public float StartFrequency;
        public float EndFrequency;
        public float PulseLength;
        public float Power;
    }

    /// <summary>
    /// Message 1002: ping completed
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PingCompletedMessage
    {
        public uint TimeSince1970;
        public uint Milliseconds;
        public SonarMessagePingEnhanced PulseInfo;
    }

    /// <summary>
    /// Message 1022: ping completed metadata
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PingCompletedMessageMetadata
    {
        public uint TimeSince1970;
        public uint Milliseconds;
        public uint PingNumber;
        public float PingRate;
        public float Range;
        public float SoundSpeed;
    }

    /// <summary>
    /// General prefix of the Discover II messages (9004 event marks)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DiscoverIIGeneralPrefix
    {
        public uint TimeSince1970;
        public uint Milliseconds;
        public ushort MessageVersion;
        public ushort Reserved;
    }
}
