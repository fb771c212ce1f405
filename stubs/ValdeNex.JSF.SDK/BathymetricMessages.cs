// Stand-in for the maker's JSF SDK (ValdeNex.JSF.SDK), which cannot be had here:
// the 3000-3007 bathymetric message layouts, as the viewer reads them.
using System.Runtime.InteropServices;

namespace ValdeNex.JSF.SDK.Core
{
    /// <summary>
    /// Message 3000: bathymetric data header; the samples follow it
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BathymetricDataMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public uint PingNumber;
        public ushort NumberOfSamples;
        public byte Channel;
        public byte AlgorithmType;
        public byte NumberOfPulses;
        public byte PulsePhase;
        public ushort PulseLength;
        public float TransmitPulseAmplitude;
        public float StartFrequency;
        public float EndFrequency;
        public float MixerFrequency;
        public float SampleRate;
        public uint TimeToFirstSample;
        public float StartTimeAccuracy;
        public float TimeScaleFactor;
        public float TimeScaleAccuracy;
        public float AngleScaleFactor;
        public float AmplitudeScaleFactor;
        public uint TimeToFirstBottomReturn;
        public byte Version;
        public byte binning;
        public byte appliedTVG;
        public byte Reserved;
        public float binSize;
    }

    /// <summary>
    /// Message 3001: attitude
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AttitudeMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public uint flags;
        public float heading;
        public float heave;
        public float pitch;
        public float roll;
        public float yaw;
    }

    /// <summary>
    /// Message 3002: pressure
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PressureMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public uint flags;
        public float pressure;
        public float waterTemperature;
        public float saltPPM;
        public float conductivity;
        public float soundVelocity;
        public float depth;
    }

    /// <summary>
    /// Message 3003: altitude
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AltitudeMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public uint flags;
        public float altitude;
        public float speed;
        public float heading;
    }

    /// <summary>
    /// Message 3004: position
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    // Doubles stand at multiples of 8: .NET's reflection faults reading a misaligned double field
    public struct PositionMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public ushort flags;
        public short UTMZone;
        public int Reserved;
        public double easting;
        public double northing;
        public double latitude;
        public double longitude;
        public float speed;
        public float heading;
        public float antennaAltitude;
    }

    /// <summary>
    /// Message 3005: status
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StatusMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public ushort flags;
        public byte GGAStatus;
        public byte GGKStatus;
        public ushort Satellites;
        public ushort Reserved;
        public float DilutionOfPrecision;
    }

    /// <summary>
    /// Message 3006: position, attitude and error metrics
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PositionAttitudeAndQualityMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public long timeData100ns;
        public long timeReceipt100ns;
        public uint flags;
        public float pitch;
        public float roll;
        public float heading;
        public double latitude;
        public double longitude;
        public float height;
        public float undulation;
        public float heave;
        public float errorPitch;
        public float errorRoll;
        public float errorHeading;
        public float errorNorth;
        public float errorEast;
        public float errorHeight;
        public float errorHeave;
    }

    /// <summary>
    /// Message 3007: attitude and error metrics
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AttitudeAndQualityMessageType
    {
        public uint TimeSince1970;
        public uint Nanoseconds;
        public long timeData100ns;
        public long timeReceipt100ns;
        public uint flags;
        public float pitch;
        public float roll;
        public float heading;
        public float heave;
        public float errorPitch;
        public float errorRoll;
        public float errorHeading;
        public float errorHeave;
    }
}
