// Stand-in for the maker's JSF SDK (ValdeNex.JSF.SDK), which cannot be had here:
// the 11xxx multibeam and configuration message layouts, as the viewer reads them.
using System.Runtime.InteropServices;

namespace ValdeNex.JSF.SDK.Core
{
    /// <summary>
    /// Messages 11000 and 11006: multibeam beam data header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BeamData
    {
        public long timestamp100ns;
        public uint pingNumber;
        public uint flags;
        public ushort numberOfBeams;
        public ushort numberOfSamples;
        public float soundSpeed;
        public float sampleRate;
        public float frequency;
        public float beamWidth;
    }

    /// <summary>
    /// Message 11001: phased array data header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PhasedArrayData
    {
        public long timestamp100ns;
        public uint pingNumber;
        public uint flags;
        public ushort numberOfElements;
        public ushort numberOfSamples;
        public float sampleRate;
        public float frequency;
        public float elementSpacing;
    }

    /// <summary>
    /// Message 11002: configuration of a sensor port
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SensorPortConfiguration
    {
        public fixed byte name[32];
        public uint flags;
        public uint portType;
        public uint baudRate;
        public uint portNumber;
    }

    /// <summary>
    /// Message 11003: a sensor driver and the topics it provides
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SensorDriver
    {
        public uint driverId;
        public uint topics;
        public uint portNumber;
    }

    /// <summary>
    /// Message 11004: one trigger line; a uint line count and 4 reserved bytes precede the lines
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TriggerLineConfiguration
    {
        public uint lineNumber;
        public uint direction;
        public uint polarity;
        public uint pulseWidth;
        public uint delay;
    }

    /// <summary>
    /// Message 11005: name and version of a component, ASCII
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct VersionItem
    {
        public fixed byte name[32];
        public fixed byte version[32];
    }

    /// <summary>
    /// Message 11007: two arrays side by side; each buffer holds the first array's values, then the second's
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct ArrayInformation
    {
        public fixed byte partNumber[32];
        public fixed byte serialNumber[32];
        public fixed int numberOfElements[2];
        public fixed float frequency[2];
    }
}
