// Stand-in for the maker's JSF SDK (ValdeNex.JSF.SDK), which cannot be had here:
// the 2xxx device message layouts, as the viewer reads them.
using System.Runtime.InteropServices;

namespace ValdeNex.JSF.SDK.Core
{
    /// <summary>
    /// The 12 bytes that start every 2xxx device message; its payload follows
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DEVData
    {
        public Timestamp Timestamp;
        public byte MessageSource;
        public byte Flags;
        public short Reserved;
    }

    /// <summary>
    /// Message 2020 payload: pitch roll sensor
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PitchRollData
    {
        public short AccelerationX;
        public short AccelerationY;
        public short AccelerationZ;
        public short GyroRateX;
        public short GyroRateY;
        public short GyroRateZ;
        public short Pitch;
        public short Roll;
        public short Temperature;
        public ushort DeviceInfo;
        public short Heave;
        public ushort Heading;
        public int Flags;
        public int Yaw;
    }

    /// <summary>
    /// Message 2060 payload: pressure sensor
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DEVPressure
    {
        public int Pressure;
        public int Temperature;
        public int SaltPPM;
        public int ValidityFlags;
        public int Conductivity;
        public int SoundVelocity;
        public int Depth;
        public fixed int Reserved[9];
    }

    /// <summary>
    /// Message 2071 payload: reflection coefficient
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DEVReflectionCoefficientType
    {
        public float reflectionCoefficient;
        public uint altitudeMilliseconds;
        public float altitude;
        public float soundSpeed;
    }

    /// <summary>
    /// Message 2080 payload: doppler velocity log
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DEVDVL
    {
        public int Flags;
        public fixed int DistanceToBottom[4];
        public short XVelocityBottom;
        public short YVelocityBottom;
        public short ZVelocityBottom;
        public short XVelocityWater;
        public short YVelocityWater;
        public short ZVelocityWater;
        public ushort Depth;
        public short Pitch;
        public short Roll;
        public ushort Heading;
        public short Salinity;
        public short Temperature;
        public short SoundVelocity;
        public fixed short Reserved[7];
    }

    /// <summary>
    /// Message 2081 payload: ValdeNex doppler velocity log
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct DEVETDVLType
    {
        public int validityFlags;
        public float starboardVelocity;
        public float forwardVelocity;
        public float downwardVelocity;
        public float DVLStarboardVelocity;
        public float DVLForwardVelocity;
        public float bottomVelocityQuality;
        public float bottomDistance;
        public byte bottomDistanceStatus;
        public fixed byte reserved[3];
        public float starboardWaterVelocity;
        public float forwardWaterVelocity;
        public float downwardWaterVelocity;
        public float DVLStarboardWaterVelocity;
        public float DVLForwardWaterVelocity;
        public float waterVelocityQuality;
        public float waterSoundVelocity;
        public float altitude;
        public float depth;
        public float mountingAngle;
        public float frequency;
    }

    /// <summary>
    /// Message 2090 payload: situation
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DEVSituation
    {
        public int ValidityFlags;
        public int Reserved;
        public ulong MicrosecondTimestamp;
        public double Latitude;
        public double Longitude;
        public double Depth;
        public double Heading;
        public double Pitch;
        public double Roll;
        public double XRelativePosition;
        public double YRelativePosition;
        public double ZRelativePosition;
        public double XVelocity;
        public double YVelocity;
        public double ZVelocity;
        public double NorthVelocity;
        public double EastVelocity;
        public double DownVelocity;
        public double XAngularRate;
        public double YAngularRate;
        public double ZAngularRate;
        public double XAcceleration;
        public double YAcceleration;
        public double ZAcceleration;
        public double LatitudeStandardDeviation;
        public double LongitudeStandardDeviation;
        public double DepthStandardDeviation;
        public double HeadingStandardDeviation;
        public double PitchStandardDeviation;
        public double RollStandardDeviation;
    }

    /// <summary>
    /// Message 2091 payload: composite situation
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DEVCompositeSituationType
    {
        public int validityFlags;
        public int reserved;
        public ulong timestampMicroseconds;
        public double longitude;
        public double latitude;
        public float depth;
        public float altitude;
        public float heave;
        public float velocity1;
        public float velocity2;
        public float velocityDown;
        public float pitch;
        public float roll;
        public float heading;
        public float soundSpeed;
        public float waterTemperature;
    }

    /// <summary>
    /// Message 2100: cable counter, the whole message from its time stamp on
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SonarMessageCableCounter
    {
        public Timestamp Timestamp;
        public byte MessageSource;
        public byte Flags;
        public short Reserved;
        public float CableLength;
        public float CableSpeed;
        public short LengthFlag;
        public short SpeedFlag;
        public short ErrorFlag;
        public short TensionFlag;
        public float CableTension;
    }
}
