/*
 * Turns the selected JSF message into readable text. DisplayDetailedMessageData writes the header
 * first. For ids 2000 to 2999 it then writes the shared device prefix and its flags. Next comes
 * the payload, chosen by message id, and the finished text is assigned to MessageDetails. Payload
 * structs are read either from the start of the data or, for most device messages, from just past
 * the device prefix. Each call first empties _listBathyChartValues, which AddNewValueToChart
 * appends to, so samples of an earlier selection don't remain for the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace JSFFileViewer
{
    /// <summary>
    /// MainViewModel - decoding of the selected message into readable text
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Samples of the selected bathymetric data message kept for the graph: time, beam angle, amplitude, channel
        /// </summary>
        private readonly List<Tuple<double, double, double, byte>> _listBathyChartValues = new List<Tuple<double, double, double, byte>>();

        /// <summary>
        /// Command types of messages 1002 and 1022 that carry data: a data message and a reply; a request carries none
        /// </summary>
        private static readonly byte[] _sonarCommandsWithData = { 0, 3 };

        /// <summary>
        /// Builds the text of the selected message: its header, then its payload by message id
        /// </summary>
        /// <param name="aHeader">JSF message header</param>
        /// <param name="aData">JSF message data</param>
        private void DisplayDetailedMessageData(SonarMessageHeader aHeader, byte[] aData)
        {
            // All output is appended here and published once, at the end, so a helper that throws
            // leaves MessageDetails holding the previous message's text.
            StringBuilder stbr = new StringBuilder();
            int messageId = aHeader.SonarMessage;
            // Enum.GetName gives null for an id the enum doesn't define, so such an id still gets
            // a title: id 1234 becomes "Message 1234".
            string name = Enum.GetName(typeof(SonarMessageId), messageId) ?? "Message " + messageId.ToString();
            // Size of the unmanaged DEVData layout, which is the number of bytes that the device
            // payload readers and the NMEA string dump skip.
            int devDataSize = Marshal.SizeOf(typeof(DEVData));
            // Reads the requested struct from byte 0 of the message data.
            Func<Type, object> getObject = (type) => JSFUtils.GetJSFObject(type, aData);
            // Reads the struct from the bytes after the DEVData prefix; Skip and ToArray build a
            // new, shorter array, so the reader sees the payload at offset 0.
            Func<Type, object> getDevicePayload = (type) => JSFUtils.GetJSFObject(type, aData.Skip(devDataSize).ToArray());

            // Cleared before any dumping, so the chart list can only gain samples while this
            // message is decoded.
            _listBathyChartValues.Clear();

            // The header is always written first, titled with the id and name, for example "1234
            // Message 1234" for an undefined id.
            DumpObject(stbr, messageId.ToString() + " " + name, aHeader);

            // Range is 2000 inclusive to 3000 exclusive; every device message gets the prefix dump
            // here in addition to its own case below.
            if (messageId >= 2000 && messageId < 3000)
            {
                DumpObject(stbr, "DEVData", getObject(typeof(DEVData)));
                DumpAllDeviceMessagesFlags(aData, stbr);
            }

            // There is no default case: an id not listed gets only the header, plus the device
            // prefix when it falls in the 2xxx range.
            switch ((SonarMessageId)messageId)
            {
                case SonarMessageId.SONAR_MESSAGE_STATUS:
                    // The helper takes the header by ref and returns the bytes that both the
                    // status struct and its flags are read from; aData itself is not used in this
                    // case.
                    byte[] status = SkipKongsbergHeader(ref aHeader, aData);
                    DumpObject(stbr, name, JSFUtils.GetJSFObject(typeof(SonarMessageStatus), status));
                    DumpSonarMessageSystemStatusFlags(status, stbr);
                    break;
                case SonarMessageId.SONAR_MESSAGE_SAMPLES:
                    // This case is titled "SONAR_MESSAGE_DATA" rather than the enum name held in
                    // name.
                    DumpSonarDataMessage(stbr, "SONAR_MESSAGE_DATA", getObject(typeof(JSFData)));
                    break;
                case SonarMessageId.SONAR_MESSAGE_SAS_DATA:
                    DumpObject(stbr, name, getObject(typeof(SASData)));
                    break;
                case SonarMessageId.SONAR_MESSAGE_FILE_TIMESTAMP:
                    DumpTimeStampObject(stbr, name, (Timestamp)getObject(typeof(Timestamp)));
                    break;
                case SonarMessageId.SONAR_MESSAGE_PING_COMPLETED:
                    // Both ping completed messages share one helper; they differ only in the
                    // struct type passed. The header and the command types 0 and 3 go with it.
                    DumpSonarCommand(stbr, name, typeof(PingCompletedMessage), _sonarCommandsWithData, aHeader, aData);
                    break;
                case SonarMessageId.SONAR_MESSAGE_PING_COMPLETED_METADATA:
                    DumpSonarCommand(stbr, name, typeof(PingCompletedMessageMetadata), _sonarCommandsWithData, aHeader, aData);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_NMEA_STRING:
                    // The string begins after the device prefix, so the prefix size is passed as
                    // its start offset.
                    DumpString(stbr, name, aData, devDataSize);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_PITCH_ROLL:
                    DumpObject(stbr, name, getDevicePayload(typeof(PitchRollData)));
                    DumpPitchRollValidityFlags(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_PRESSURE:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVPressure)));
                    DumpValidityFlags_DevPressureData(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_REFLECTION_COEFFICIENT:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVReflectionCoefficientType)));
                    break;
                case SonarMessageId.DEVICE_MESSAGE_DOPPLER_VELOCITY_LOG:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVDVL)));
                    DumpDopplerLogFlags(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_ET_DOPPLER_VELOCITY_LOG:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVETDVLType)));
                    DumpValdeNexDVLFlagsAndStatus(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_SITUATION:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVSituation)));
                    DumpSituationMessageFlags(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_COMPOSITE_SITUATION:
                    DumpObject(stbr, name, getDevicePayload(typeof(DEVCompositeSituationType)));
                    DumpCompositeSituationMessageFlags(aData, stbr);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_SITUATION_LIST:
                    DumpTitle(stbr, name);
                    // The situation list is decoded from raw bytes, using the header version and
                    // the prefix size instead of a single struct.
                    DumpSituation(aData, stbr, aHeader.Version, devDataSize);
                    break;
                case SonarMessageId.DEVICE_MESSAGE_CABLE_COUNTER:
                    // Unlike the other device cases, the cable counter struct is read from byte 0,
                    // so its first fields cover the same bytes already shown as DEVData above.
                    DumpObject(stbr, name, getObject(typeof(SonarMessageCableCounter)));
                    DumpSonarCableCounterFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_DATA:
                    // The bathymetric header is read first because its Version and NumberOfSamples
                    // tell DumpBathyData how to walk the samples that follow.
                    BathymetricDataMessageType bathy = (BathymetricDataMessageType)getObject(typeof(BathymetricDataMessageType));
                    DumpObject(stbr, name, bathy);
                    DumpBathyData(aData, stbr, bathy.Version, bathy.NumberOfSamples);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_ATTITUDE:
                    DumpObject(stbr, name, getObject(typeof(AttitudeMessageType)));
                    DumpBathyAttitudeFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_PRESSURE:
                    DumpObject(stbr, name, getObject(typeof(PressureMessageType)));
                    DumpBathyPressureFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_ALTITUDE:
                    DumpObject(stbr, name, getObject(typeof(AltitudeMessageType)));
                    DumpBathyAltitudeFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_POSITION:
                    DumpObject(stbr, name, getObject(typeof(PositionMessageType)));
                    DumpBathyPositionFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_STATUS:
                    DumpObject(stbr, name, getObject(typeof(StatusMessageType)));
                    DumpBathyStatusFlags(aData, stbr);
                    break;
                case SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY:
                case SonarMessageId.BATHYMETRIC_MESSAGE_ATTITUDE_QUALITY:
                    // Two ids share this case; the struct type is picked by id so that the dump
                    // and the flag decoder read the same layout.
                    Type qualityType = messageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY ? typeof(PositionAttitudeAndQualityMessageType) : typeof(AttitudeAndQualityMessageType);
                    DumpObject(stbr, name, getObject(qualityType));
                    DumpBathyPositionAttitudeAndQualityFlag(aData, stbr, qualityType);
                    break;
                case SonarMessageId.DISCOVER_MESSAGE_EVENT_MARK:
                    // Only the general prefix is dumped as a struct; the rest of the event mark is
                    // decoded from the full data.
                    DumpObject(stbr, name, getObject(typeof(DiscoverIIGeneralPrefix)));
                    DisplayEventMarkMessage9004(stbr, aData);
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA:
                case SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA_SNIPPETS:
                    // Beam data and beam data snippets share the BeamData header layout.
                    DumpMultiBeamObject(stbr, name, getObject(typeof(BeamData)));
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_PHASED_ARRAY_DATA:
                    DumpMultiBeamObject(stbr, name, getObject(typeof(PhasedArrayData)));
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_SENSOR_PORT_CONFIGURATION:
                    DumpSensorPortConfigurationObject(stbr, name, getObject(typeof(SensorPortConfiguration)));
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_SENSOR_DRIVER:
                    DumpSensorDriverObject(stbr, name, getObject(typeof(SensorDriver)));
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_TRIGGER_LINE_CONFIGURATION:
                    // No struct is read here; the helper gets the raw data and decodes the trigger
                    // lines itself.
                    DumpTriggerLineConfiguration(stbr, aData, name);
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_VERSION_ITEM:
                    DumpTitle(stbr, name);
                    DumpVersionItemObject(stbr, getObject(typeof(VersionItem)));
                    break;
                case SonarMessageId.MULTIBEAM_MESSAGE_ARRAY_INFORMATION:
                    DumpTitle(stbr, name);
                    DumpArrayInformation(stbr, getObject(typeof(ArrayInformation)), "DetectionInfo02", "Xyz88");
                    break;
            }

            // Assigned once, after every part has been appended.
            MessageDetails = stbr.ToString();
        }

        /// <summary>
        /// Dumps the flag byte of a bathymetric sample: its hex value and a line for each bit set
        /// </summary>
        /// <param name="stbr">A StringBuilder object to add output to</param>
        /// <param name="aFlag">Flag byte of the sample</param>
        private void DumpSyncFlags(StringBuilder stbr, byte aFlag)
        {
            // X2 gives two uppercase hex digits, for example "Flag: 0x24" for the value 36.
            stbr.AppendLine("Flag: 0x" + aFlag.ToString("X2"));
            // Each of the 8 bits is tested from bit 0 up. With 0x24, bits 2 and 5 are set, giving
            // "Bit 2 set" and then "Bit 5: sample not charted".
            for (int bit = 0; bit < 8; bit++)
            {
                if ((aFlag & (1 << bit)) != 0)
                {
                    // Bit 5 is the only bit with its own text; any other set bit is reported only
                    // as set.
                    stbr.AppendLine("\tBit " + bit.ToString() + (bit == 5 ? ": sample not charted" : " set"));
                }
            }
        }

        /// <summary>
        /// Keeps a charted sample of the selected bathymetric data message for the graph
        /// </summary>
        /// <param name="aTime">Time of the sample</param>
        /// <param name="aFormat">Format revision of the message</param>
        /// <param name="aBeamAngle">Beam angle in degrees</param>
        /// <param name="aAmplitude">Amplitude</param>
        /// <param name="aChannel">Channel of the message</param>
        private void AddNewValueToChart(double aTime, byte aFormat, double aBeamAngle, double aAmplitude, byte aChannel)
        {
            // Stored as Item1 time, Item2 beam angle, Item3 amplitude and Item4 channel, the order
            // the field's summary gives.
            _listBathyChartValues.Add(Tuple.Create(aTime, aBeamAngle, aAmplitude, aChannel));
        }
    }
}
