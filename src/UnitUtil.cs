/*
 * Maps sonar message fields to the unit strings shown beside their values. Unit symbols are string
 * constants; FieldUnit groups, under each JSF message id, a table from field name to one of those
 * symbols; and GetUnit looks up one field in such a table. A caller first picks the inner table by
 * message id, then asks for a field, and GetUnit returns an empty string when that table is null
 * or lacks the field. Field names are compared with the default case-sensitive string comparison,
 * so a name must match the table exactly.
 */
using System.Collections.Generic;
using ValdeNex.JSF.SDK.Core;
using ValdeNex.JSF.SDK.Core.Messages.Common;

namespace JSFFileViewer
{
    /// <summary>
    /// Holds only constants and a static read-only table, so no instance is needed.
    /// </summary>
    public static class UnitUtil
    {
        /// <summary>
        /// Unit symbols are plain display text; degree and degreeC both use the degree sign, and
        /// microSecond and microSiemensPerCm use the micro sign.
        /// </summary>
        public const string degree = "°";
        public const string microSecond = "µs";
        public const string nanoSecond = "ns";
        public const string milliSecond = "ms";
        public const string second = "s";
        /// <summary>
        /// All four length units are used: in the Device table CableOut is in decimeters, Layback
        /// in meters, NMEA antenna fields in centimeters, and Depth and Altitude in millimeters.
        /// </summary>
        public const string meter = "m";
        public const string centiMeter = "cm";
        public const string milliMeter = "mm";
        public const string deciMeter = "dm";
        /// <summary>
        /// Frequency labels are spelled exactly as written here, including the capital K in KHz.
        /// </summary>
        public const string Hz = "Hz";
        public const string DHz = "DHz";
        public const string KHz = "KHz";
        public const string percent = "%";
        /// <summary>
        /// Used for the appliedTVG field in both the Device and ChirpTxPulse tables.
        /// </summary>
        public const string dB100Meter = "dB/100m";
        public const string dB = "dB";
        public const string psi = "psi";
        public const string milliPSI = "milliPSI";
        public const string degreeC = "°C";
        public const string partsPerMillion = "ppm";
        public const string microSiemensPerCm = "µS/cm";
        public const string meterPerSecond = "m/s";
        /// <summary>
        /// Speed is in knots in the Altitude and Navigation tables, while the DVLVelocity
        /// velocities use meterPerSecond.
        /// </summary>
        public const string knot = "kn";
        public const string kb = "kb";
        /// <summary>
        /// Factor between seconds and nanoseconds: 0.25 s times this is 250,000,000 ns, and a
        /// nanosecond field such as TimeToFirstSample divided by it gives seconds.
        /// </summary>
        public const double SecondsToNanoseconds = 1e+9;

        /// <summary>
        /// Seven message ids have entries: Device, ChirpTxPulse, Orientation, HydrophoneData,
        /// Altitude, Navigation and DVLVelocity. Keys are ids cast to short to match
        /// MessageHeaderDescriptor.MessageId, so an id read from a header can index this table
        /// directly; an id with no entry makes the indexer throw, so check it with ContainsKey or
        /// TryGetValue first. The same quantity can carry different units in different messages:
        /// Depth is in millimeters for Device but depth is in meters for HydrophoneData and
        /// DVLVelocity, and Altitude changes from millimeters to meters in the same way.
        /// </summary>
        public static readonly Dictionary<short, Dictionary<string, string>> FieldUnit = new Dictionary<short, Dictionary<string, string>>
        {
            { (short)JSFMessageID.Device, new Dictionary<string, string> 
            {
                        // 0X50 (80)  Device Configuration
                        {
                            "NMEAantennaeR",
                            centiMeter
                        },

                        {
                            "NMEAantennaeO",
                            centiMeter
                        },

                        {
                            "Pressure",
                            milliPSI
                        },

                        {
                            "Depth",
                            milliMeter
                        },

                        {
                            "SampleRate",
                            Hz
                        },

                        {
                            "Altitude",
                            milliMeter
                        },

                        {
                            "SoundSpeed",
                            meterPerSecond
                        },

                        {
                            "mixerFrequency",
                            Hz
                        },

                        {
                            "Layback",
                            meter
                        },

                        {
                            "CableOut",
                            deciMeter
                        },
                        {
                            "TimeToFirstBottomReturn", nanoSecond
                        },

                        {
                            "appliedTVG",
                            dB100Meter
                        }
            }
            },

            { (short)JSFMessageID.ChirpTxPulse, new Dictionary<string, string> 
            {
                        // 0X0BB8 (3000) 
                        {
                            "PulseLength",
                            microSecond

                        },
                        {
                            "StartFrequency",
                            Hz
                        },
                        {
                            "EndFrequency",
                            Hz
                        },
                        {
                            "MixerFrequency",
                            Hz

                        },
                        {
                            "SampleRate",
                            Hz
                        },
                        {
                            "TimeToFirstSample",
                            nanoSecond
                        },
                        {
                            "StartTimeAccuracy",
                            second
                        },
                        {
                            "TimeScaleAccuracy",
                            percent
                        },
                        {
                            "TimeToFirstBottomReturn", nanoSecond
                        },
                        {
                            "appliedTVG",
                            dB100Meter
                        }
            }
            },

            { (short)JSFMessageID.Orientation, new Dictionary<string, string> 
            {
                        // 0X0BB9  Orientation
                        {
                            "heading",
                            degree
                        },
                        {
                            "heave",
                            meter
                        },
                        {
                            "pitch",
                            degree
                        },
                        {
                            "roll",
                            degree
                        },
                         {
                            "yaw",
                            degree
                        }

                }
            },

            { (short)JSFMessageID.HydrophoneData, new Dictionary<string, string> 
            {
                        // 0X0BBA   Hydrophone Data
                        {
                            "pressure",
                            psi
                        },
                        {
                            "waterTemperature",
                            degreeC
                        },
                        {
                            "saltPPM",
                            partsPerMillion
                        },
                        {
                            "conductivity",
                            microSiemensPerCm
                        },
                        {
                            "soundVelocity",
                            meterPerSecond
                        },
                        {
                            "depth",
                            meter
                        }
                      }
            },

            { (short)JSFMessageID.Altitude, new Dictionary<string, string> 
            {
                        // 0X0BBB  Altitude
                        {
                            "altitude",
                            meter
                        },
                        {
                            "speed",
                            knot
                        },
                        {
                            "heading",
                            degree
                        }

                  }
            },

            { (short)JSFMessageID.Navigation, new Dictionary<string, string> 
            {
                        // 0X0BBC (3004) Navigation
                        {
                            "easting",
                            meter
                        },
                        {
                            "northing",
                            meter
                        },
                        {
                            "latitude",
                            degree
                        },
                        {
                            "longitude",
                            degree
                        },
                        {
                            "speed",
                            knot
                        },
                        {
                            "heading",
                            degree
                        },
                        {
                            "antennaAltitude",
                            meter
                        }
                   }
            },

            { (short)JSFMessageID.DVLVelocity, new Dictionary<string, string>
            {
                        // 0X0821 (2081)
                        {
                            "starboardVelocity",
                            meterPerSecond
                        },
                        {
                            "forwardVelocity",
                            meterPerSecond
                        },
                        {
                            "downwardVelocity",
                            meterPerSecond
                        },
                        {
                            "DVLStarboardVelocity",
                            meterPerSecond
                        },
                        {
                            "DVLForwardVelocity",
                            meterPerSecond
                        },
                        {
                            "bottomDistance",
                            meter
                        },
                        {
                            "starboardWaterVelocity",
                            meterPerSecond
                        },
                        {
                            "forwardWaterVelocity",
                            meterPerSecond
                        },
                        {
                            "downwardWaterVelocity",
                            meterPerSecond
                        },
                        {
                            "DVLStarboardWaterVelocity",
                            meterPerSecond
                        },
                        {
                            "DVLForwardWaterVelocity",
                            meterPerSecond
                        },
                        {
                            "waterSoundVelocity",
                            meterPerSecond
                        },
                        {
                            "altitude",
                            meter
                        },
                        {
                            "depth",
                            meter
                        },

                        {
                            "mountingAngle",
                            degree
                        },

                        {
                            "frequency",
                            Hz
                        }


            }
            }
        };

        /// <summary>
        /// Returns the unit for one field, using the fileName argument as the field-name key. Given
        /// the Orientation table, pitch returns the degree sign while Pitch returns an empty
        /// string; a null table also returns an empty string.
        /// </summary>
        public static string GetUnit(Dictionary<string, string> messageFieldUnits, string fileName)
        {
            string unit = string.Empty;
            // Checking for null and calling ContainsKey before the indexer avoids a
            // NullReferenceException or KeyNotFoundException, so the empty default is kept on a
            // miss.
            if (messageFieldUnits != null && messageFieldUnits.ContainsKey(fileName))
            {
                unit = messageFieldUnits[fileName];
            }
            return unit;
        }

    }
}
