using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace JSFFileViewer
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads the selected message again from the loaded file at its stored offset. It then
        /// refreshes the binary view, the decoded text and the discontinuity markers. A null
        /// selection does nothing.
        /// </summary>
        private void OnSelectedMessageHeaderChanged()
        {
            try
            {
                if (SelectedMessageHeader == null) return;

                // Offsets belong to the file that was loaded, so reading still uses
                // _strLoadedFileName. A changed FileName only gets a warning.
                if (!_strLoadedFileName.Equals(FileName))
                {
                    AddLogRecord("Warning: Filename has been changed since last load. Please load file again.");
                }

                // Receives the header bytes in both paths: the full read and the fallback below.
                Byte[] abytePeekData = JSFUtils.CreateBufferSonarMessageHeader();
                SonarMessageHeader stSonarMessageHeader;
                byte[] abyData;

                // Opened read-only for each selection and closed before the message is displayed.
                using (FileStream fs = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(SelectedMessageHeader.Offset, SeekOrigin.Begin);
                    try
                    {
                        JSFUtils.ReadJSFMessage(fs, out stSonarMessageHeader, out abyData, errMsg => { AddLogRecord(errMsg);}, abytePeekData);
                    }
                    catch
                    {
                        // Fallback when the message can't be read: show only the header bytes. The
                        // count is clamped to what is left in the file. For example, a 16-byte
                        // buffer at offset 990 of a 1000-byte file reads 10 bytes.
                        Int32 iSizeOfMessageHeader = abytePeekData.Length;
                        if (fs.Length - SelectedMessageHeader.Offset < iSizeOfMessageHeader)
                        {
                            iSizeOfMessageHeader = (Int32)(fs.Length - SelectedMessageHeader.Offset);
                        }

                        fs.Seek(SelectedMessageHeader.Offset, SeekOrigin.Begin);
                        // Buffer bytes past the ones read keep their earlier contents.
                        fs.Read(abytePeekData, 0, iSizeOfMessageHeader);
                        // Null data means there is no payload view. Returning here also skips the
                        // detailed text and leaves the discontinuity markers unchanged.
                        DisplayBinaryMessageData(abytePeekData, null);
                        return;
                    }

                }

                DisplayBinaryMessageData(abytePeekData, abyData);
                DisplayDetailedMessageData(stSonarMessageHeader, abyData);

                // Rebuild the image if required
                RebuildImageIfRequired();

                // Check DataSource is discontinuous between current and previous data
                if (pingDiscontinuityMessageNumbers.Contains(SelectedMessageHeader.MessageNumber))
                    PingDiscontinuity = "PingNumber";
                else
                    PingDiscontinuity = String.Empty;


                // Check TimeDiscontinuityBySrc
                if (timeDiscontinuityBySrcMessageNumbers.Contains(SelectedMessageHeader.MessageNumber))
                    TimeDiscontinuityBySrc = "MessageSource";
                else
                    TimeDiscontinuityBySrc = String.Empty;

                // Check TimeDiscontinuityBy1970
                if (timeDiscontinuityBySSMessageNumbers.Contains(SelectedMessageHeader.MessageNumber))
                    TimeDiscontinuityBySS = "TimeSince1970";
                else
                    TimeDiscontinuityBySS = String.Empty;
            }
            catch (Exception ex)
            {
                // Any failure in reading or decoding is logged and not rethrown, so the previous
                // details may stay shown.
                AddLogRecord("Error occured during extracting information for message: " + ex.ToString());
            }
        }

        private void DumpAllDeviceMessagesFlags(Byte[] aData, StringBuilder stbr)
        {
            // The flags byte is at offset 9 of the data, inside the DEVData prefix.
            Byte flags = aData[9];

            // Printed in decimal: 0x03 prints 3, followed by the lines for bits 0 and 1.
            stbr.Append("\r\nDevice Message Header Flags" + "\t" + flags + "\r\n");
            if ((flags & 0x01) != 0) { stbr.Append("Bit 0: The flags field is populated. This field was previously reserved.\r\n"); }
            else { stbr.Append("The flags field is not populated. \r\n"); }
            // Bits 1 to 4 are listed even when bit 0 is clear.
            if ((flags & 0x02) != 0) { stbr.Append("Bit 1: The source of the data has a high time stamp accuracy (ex. less than 2 ms jitter/bias).\r\n"); }
            if ((flags & 0x04) != 0) { stbr.Append("Bit 2: There is a much larger time of receipt timestamp jitter/latency because there is an Ethernet socket.\r\n"); }
            if ((flags & 0x08) != 0) { stbr.Append("Bit 3: There may be good consistency between internal time and external reference time source because a one pulse per second external trigger input was active when the message was received.\r\n"); }
            if ((flags & 0x10) != 0) { stbr.Append("Bit 4: This message should be considred to have extreme latency and unknown jitter because the timestamp at the source is not closely related to the message time.\r\n"); }
        }

        /// <summary>
        /// Dump Validity flags for Device's Pressure or Device's Pressure Enhanced Data
        /// </summary>
        /// <param name="aData">A byte array containging Device's Pressure or Device's Pressure Enhanced Data</param>
        /// <param name="stbr">A StringBuilder object containing dumped flag information</param>
        private void DumpValidityFlags_DevPressureData(Byte[] aData, StringBuilder stbr)
        {
            Int32 flags = BitConverter.ToInt32(aData, 24); // Validity Flags is at 24-bytes from beginning of Device Pressure Data
            stbr.Append("Validity Flag:" + "\t" + flags + "\r\n");
            if ((flags & 0x01) != 0) { stbr.Append("Bit 0: pressure   \r\n"); }
            if ((flags & 0x02) != 0) { stbr.Append("Bit 1: temp   \r\n"); }
            if ((flags & 0x04) != 0) { stbr.Append("Bit 2: saltPPM      \r\n"); }
            if ((flags & 0x08) != 0) { stbr.Append("Bit 3: conductivity   \r\n"); }
            if ((flags & 0x10) != 0) { stbr.Append("Bit 4: sound velocity   \r\n"); }
            if ((flags & 0x20) != 0) { stbr.Append("Bit 5: depth      \r\n"); }
            // "None" depends only on bits 0 to 5: 0x40 prints None, and 0x41 prints only the
            // pressure line.
            if ((flags & 0x3F) == 0) { stbr.Append("None. \r\n"); }
        }

        #region Dump Data Functions

        /// <summary>
        /// Dumps event mark message 9004 (enhanced version)
        /// </summary>
        /// <param name="stbr">A StringBuilder object to add output to </param>
        /// <param name="aData">A byte array containing event mark message 9004</param>
        private void DisplayEventMarkMessage9004(StringBuilder stbr, Byte[] aData)
        {
            // Calculate the size of the general prefix
            Int32 headerLength = Marshal.SizeOf(typeof(DiscoverIIGeneralPrefix));

            // Get the number of internal events (first int16 following the header)
            Int16 numInternalEvents = BitConverter.ToInt16(aData, headerLength);

            // Get the number of external events (next int16 following the header)
            Int16 numExternalEvents = BitConverter.ToInt16(aData, headerLength += 2);

            // Not used events
            Int16 undefined1 = BitConverter.ToInt16(aData, headerLength += 2);
            // Each += inside an argument moves the offset onto the value being read, so after this
            // read the offset still points at undefined2. The step below moves past it, which puts
            // the first event 8 bytes after the prefix.
            Int16 undefined2 = BitConverter.ToInt16(aData, headerLength += 2);

            // Skip 2 bytes alignment
            headerLength += 2;

            // if internal event exists (event count > 0)
            if (numInternalEvents > 0)
            {
                // Internal event record: a uint32 id, an int16 text length, then that many ASCII
                // bytes, for 6 + length bytes in all. A count of zero or below reads nothing.
                for (Int16 n = 0; n < numInternalEvents; n++)
                {
                    // Event ID (uint32)
                    UInt32 eventID = BitConverter.ToUInt32(aData, headerLength);
                    headerLength += 4;

                    // size of Event message (int16)
                    Int16 sizeOfMessage = BitConverter.ToInt16(aData, headerLength);
                    headerLength += 2;

                    // Display Message 
                    stbr.AppendLine(string.Format("Internal Event: {0}: {1}", eventID, Encoding.ASCII.GetString(aData, headerLength, sizeOfMessage)));
                    // A length that runs past the end of aData makes GetString throw, and the
                    // exception reaches the caller's handler.
                    headerLength += sizeOfMessage;
                }
            }

            //if external event exists (event count > 0)
            if (numExternalEvents > 0)
            {
                // External event record: a uint32 id, an int16 text length and an int16 latency
                // length, then the text and the latency text, for 8 + both lengths in all.
                for (Int16 n = 0; n < numExternalEvents; n++)
                {

                    // Event ID (uint32)
                    UInt32 eventID = BitConverter.ToUInt32(aData, headerLength);
                    headerLength += 4;

                    // size of Event message (int16)
                    Int16 sizeOfMessage = BitConverter.ToInt16(aData, headerLength);
                    headerLength += 2;

                    // size of server latency measurement message data (int16)
                    Int16 sizeOfLatency = BitConverter.ToInt16(aData, headerLength);
                    headerLength += 2;


                    // Display two Messages 
                    stbr.AppendLine(string.Format("External Event: {0}: {1}, {2}", eventID, Encoding.ASCII.GetString(aData, headerLength, sizeOfMessage),
                                                                                  Encoding.ASCII.GetString(aData, headerLength + sizeOfMessage, sizeOfLatency)));
                    headerLength += sizeOfMessage;
                    headerLength += sizeOfLatency;
                }
            }
        }

        /// <summary>
        /// Dumps dissmission 1002 or 1022 message
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilderObject to append the output</param>
        /// <param name="aCommandName">A particular dissemination message command - must be either 1002 or 1022</param>
        /// <param name="aCommandType">An object book type refering PingCompletedMessage or PingCompletedMessageMetadata respectively</param>
        /// <param name="aCommandValues">An  array of command which denotes the dissemination message command 1002 and 1022</param>
        /// <param name="aHeader">A SonarMessageHeader</param>
        /// <param name="aData">An array of Byte representing the particular dissemination message command</param>
        private void DumpSonarCommand(StringBuilder aStringBuilderOutput, String aCommandName, Type aCommandType, Byte[] aCommandValues, SonarMessageHeader aHeader, Byte[] aData)
        {
            // SonarCommand selects the form. Listed command types decode the whole data as
            // aCommandType under a title; any other type prints a single REQUEST line without a
            // title.
            if (aCommandValues.Contains(aHeader.SonarCommand))
            {
                Object pingCommand = JSFUtils.GetJSFObject(aCommandType, aData);
                this.DumpObject(aStringBuilderOutput, aCommandName, pingCommand);
            }
            else
            {
                aStringBuilderOutput.AppendLine(String.Format("{0} REQUEST", aCommandName));
            }
        }

        /// <summary>
        /// Sonar Message Ping Enhanced contains an array of 100 bytes representing file name in ASCII.
        /// Since the DumpReservedData isn't able to handle byte[] array for ASCII representation, a special
        /// method DumpSonarMessagePingEnhanced is created.  Two arguments StringBuilder and object are required as inputs
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilderObject object to append the output</param>
        /// <param name="objValue">A special object which contains FileName</param>
        private unsafe void DumpSonarMessagePingEnhanced(StringBuilder aStringBuilderOutput, Object objValue, System.Reflection.FieldInfo field)
        {
            foreach (var fieldInfo in objValue.GetType().GetFields())
            {
                // handle the special field containing FileName in byte[] representation
                if (fieldInfo.Name == "FileName")
                {
                    // Reads 80 bytes from the start of the pinned struct. Zero bytes are skipped
                    // rather than ending the text, and each other byte becomes one char.
                    Int32 iLength = 80;

                    // Allocate blob for file name
                    System.Runtime.InteropServices.GCHandle gchHandle = System.Runtime.InteropServices.GCHandle.Alloc(objValue, System.Runtime.InteropServices.GCHandleType.Pinned);
                    aStringBuilderOutput.Append(string.Format("{0} : Byte[{1}]: ", fieldInfo.Name, iLength));

                    byte* pByte = (byte*)gchHandle.AddrOfPinnedObject();
                    for (Int32 n = 0; n < iLength; n++)
                    {
                        if (pByte[n] != 0)
                        {
                            char chr = (char)pByte[n];
                            aStringBuilderOutput.Append(chr.ToString());
                        }
                    }
                    gchHandle.Free();
                    aStringBuilderOutput.AppendLine();
                }
                else

                // Output with its corresponding type
                if (fieldInfo.FieldType.FullName.StartsWith("System."))
                {
                    // Call dumpdata function
                    this.DumpReservedData(aStringBuilderOutput, fieldInfo.GetValue(objValue), fieldInfo);
                }
                else
                {
                    this.DumpReservedData(aStringBuilderOutput, fieldInfo.GetValue(objValue), fieldInfo);
                }
            }
        }

        /// <summary>
        /// Dump a title of a given Acquisition configuration message
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilder object to dump a title</param>
        /// <param name="aTitle">A string title to be displayed</param>
        private void DumpTitle(StringBuilder aStringBuilderOutput, String aTitle)
        {
            // Every section heading uses this frame except the sensor driver dump, which writes
            // "-- title --".
            aStringBuilderOutput.AppendLine("================");
            aStringBuilderOutput.AppendLine(aTitle);
            aStringBuilderOutput.AppendLine("----------------");
        }

        /// <summary>
        /// DumpReservedData is used to output data based on provied FieldInfo value
        /// </summary>
        /// <param name="objValue">An object</param>
        /// <param name="field">Field information</param>
        private unsafe void DumpReservedData(StringBuilder aStringBuilderOutput, object objValue, System.Reflection.FieldInfo field, string convertedUnit = "")
        {
            // Fixed buffers of fewer than 200 Int16, UInt16, Int32, UInt32, Byte or float elements
            // print their elements. Every other field prints one line with ToString, the unit and
            // convertedUnit. A struct that is neither in System nor an enum is then expanded one
            // level.
            bool valueOutput = false;

            // The unit is looked up by field name only, so equal names in different messages share
            // a unit.
            string stringUnit = UnitUtil.GetUnit(messageFieldUnit, field.Name);

            // A C# fixed buffer field holds a nested struct marked with FixedBufferAttribute.
            // Pinning that boxed struct gives the address of its first element.
            foreach (var attr in field.GetCustomAttributes(typeof(System.Runtime.CompilerServices.FixedBufferAttribute), false))
            {
                var fieldBufferAttr = (System.Runtime.CompilerServices.FixedBufferAttribute)attr;
                Int32 iLength = fieldBufferAttr.Length;
                // Buffers of 200 or more elements, and element types not handled below, fall back
                // to the single line after the loop.
                if (iLength < 200)
                { // Only need handle fixed length of 

                    // Create pinned byte array
                    System.Runtime.InteropServices.GCHandle gchHandle = System.Runtime.InteropServices.GCHandle.Alloc(objValue, System.Runtime.InteropServices.GCHandleType.Pinned);

                    if (fieldBufferAttr.ElementType == typeof(Int16) || fieldBufferAttr.ElementType == typeof(UInt16))
                    {
                        if (fieldBufferAttr.ElementType == typeof(Int16))
                        {
                            aStringBuilderOutput.AppendLine(string.Format("{0} : Int16[{1}]", field.Name, iLength));

                        }
                        else
                        {
                            aStringBuilderOutput.AppendLine(string.Format("{0} : UInt16[{1}]", field.Name, iLength));
                        }

                        Int16* pI16Array = (Int16*)gchHandle.AddrOfPinnedObject();
                        for (Int32 n = 0; n < iLength; n++)
                        {
                            aStringBuilderOutput.Append(pI16Array[n].ToString() + " ");
                        }

                        aStringBuilderOutput.Append(stringUnit);
                        aStringBuilderOutput.AppendLine();
                        valueOutput = true;
                    }
                    else if (fieldBufferAttr.ElementType == typeof(Int32) || fieldBufferAttr.ElementType == typeof(UInt32))
                    {
                        if (fieldBufferAttr.ElementType == typeof(Int32))
                        {
                            aStringBuilderOutput.AppendLine(string.Format("{0} : Int32[{1}]", field.Name, iLength));

                        }
                        else
                        {
                            aStringBuilderOutput.AppendLine(string.Format("{0} : UInt32[{1}]", field.Name, iLength));
                        }

                        Int32* pI32Array = (Int32*)gchHandle.AddrOfPinnedObject();
                        for (Int32 n = 0; n < iLength; n++)
                        {
                            aStringBuilderOutput.Append(pI32Array[n].ToString() + " ");
                        }

                        aStringBuilderOutput.Append(stringUnit);
                        aStringBuilderOutput.AppendLine();
                        valueOutput = true;
                    }
                    else if (fieldBufferAttr.ElementType == typeof(Byte))
                    {


                        aStringBuilderOutput.AppendLine(string.Format("{0} : Byte[{1}]", field.Name, iLength));

                        byte* pByteArray = (byte*)gchHandle.AddrOfPinnedObject();
                        for (Int32 n = 0; n < iLength; n++)
                        {
                            aStringBuilderOutput.Append(pByteArray[n].ToString() + " ");
                        }

                        aStringBuilderOutput.Append(stringUnit);
                        aStringBuilderOutput.AppendLine();
                        valueOutput = true;
                    }
                    else if (fieldBufferAttr.ElementType == typeof(float))
                    {


                        aStringBuilderOutput.AppendLine(string.Format("{0} : Float[{1}]", field.Name, iLength));

                        float* pFloatArray = (float*)gchHandle.AddrOfPinnedObject();
                        for (Int32 n = 0; n < iLength; n++)
                        {
                            aStringBuilderOutput.Append(pFloatArray[n].ToString() + " ");
                        }

                        aStringBuilderOutput.Append(stringUnit);
                        aStringBuilderOutput.AppendLine();
                        valueOutput = true;
                    }

                    // Freed for every Alloc above; a pinned handle left open keeps the box from
                    // moving or being collected.
                    gchHandle.Free();
                }
            }

            // Only attempt to generate a value output as a last resort if not already completed
            if (!valueOutput)
            {
                aStringBuilderOutput.AppendLine(string.Format("{0} : {1} {2} {3}", field.Name, objValue.ToString(), stringUnit, convertedUnit));
            }

            // Expand all structure member variables
            if (!valueOutput)
            {
                // Sub-fields print with ToString and the parent field's unit, one level deep. A
                // Timestamp also gets a date line first.
                if (!field.FieldType.FullName.StartsWith("System.") && !field.FieldType.BaseType.Name.StartsWith("Enum"))
                {
                    var fieldInfos = objValue.GetType().GetFields();

                    // Convert timestamp
                    if (field.FieldType == typeof(Timestamp))
                    {
                        string strTime = string.Empty;
                        GetDateTimeString((Timestamp)objValue, out strTime);
                        aStringBuilderOutput.Append("Date-Time: " + strTime + "\r\n");
                    }

                    foreach (var fi in fieldInfos)
                    {
                        aStringBuilderOutput.AppendLine(string.Format("\t{0} : {1} {2}", fi.Name, fi.GetValue(objValue), stringUnit));
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the title and the date; Time is taken as seconds since 1970.
        /// </summary>
        private void DumpTimeStampObject(StringBuilder aStringBuilderOutput, String aTitle, Timestamp aObject)
        {
            // Get information about the structure
            this.DumpTitle(aStringBuilderOutput, aTitle);

            // Extract Time and Milliseconds
            string strTime = string.Empty;
            GetDateTimeString(aObject, out strTime);
            aStringBuilderOutput.Append("Date-Time: " + strTime + "\r\n");
        }

        private void DumpMultiBeamObject(StringBuilder aStringBuilderOutput, String aTitle, Object aObject)
        {
            // Get information about the structure
            Type type = aObject.GetType();

            this.DumpTitle(aStringBuilderOutput, aTitle);
            foreach (var fi in type.GetFields())
            {
                var objValue = fi.GetValue(aObject);

                // Convert timestamp100ns
                if (fi.Name == "timestamp100ns")
                {
                    // The date line is extra. The raw value is still written by DumpReservedData
                    // below, since only flags skips the generic output.
                    string strTime;
                    Int64 i64_100NS = Int64.Parse(objValue.ToString());
                    GetTimeStringTimestamp100ns(i64_100NS, out strTime);
                    aStringBuilderOutput.Append("Date-Time: " + strTime + "\r\n");
                }

                // flags replaces the generic output with its hex value and a line per known bit.
                // Bits above 5 appear only in the hex; for example, 0x29 lists Matched Filtered,
                // TVG Enabled and Phi Steered.
                if (fi.Name == "flags")
                {
                    UInt32 flags = UInt32.Parse(objValue.ToString());

                    string strFlag = flags.ToString("X");
                    aStringBuilderOutput.AppendFormat(fi.Name + " : 0x{0}\r\n", strFlag);


                    if ((flags & 0x00000001) == 1)
                    {
                        aStringBuilderOutput.AppendLine("\tMatched Filtered");
                    }
                    if ((flags & 0x00000002) == 2)
                    {
                        aStringBuilderOutput.AppendLine("\tMultiping Gain Balanced");
                    }
                    if ((flags & 0x00000004) == 4)
                    {
                        aStringBuilderOutput.AppendLine("\tAGC Enabled");
                    }
                    if ((flags & 0x00000008) == 8)
                    {
                        aStringBuilderOutput.AppendLine("\tTVG Enabled");
                    }
                    if ((flags & 0x00000010) == 16)
                    {
                        aStringBuilderOutput.AppendLine("\tTheta Stabilized");
                    }
                    if ((flags & 0x00000020) == 32)
                    {
                        aStringBuilderOutput.AppendLine("\tPhi Steered");
                    }
                }
                else
                {
                    this.DumpReservedData(aStringBuilderOutput, objValue, fi);
                }
            }
            aStringBuilderOutput.AppendLine();
        }

        private void DumpVersionItemObject(StringBuilder aStringBuilderOutput, Object aObject)
        {
            foreach (var fi in aObject.GetType().GetFields())
            {
                // Only fixed-buffer fields give text; the others yield an empty string and are
                // skipped. Parts are joined by spaces with no line break.
                string strFieldObject = GetFieldString(aObject, fi);
                if (strFieldObject != null && strFieldObject != "")
                    aStringBuilderOutput.Append(strFieldObject + " ");
            }
        }

        /// <summary>
        /// Dumps a Sensor Port Configuration Object
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilder object to add output text</param>
        /// <param name="aTitle">Object Title</param>
        /// <param name="aObject">An Sensor Port Configuration object</param>
        private void DumpSensorPortConfigurationObject(StringBuilder aStringBuilderOutput, String aTitle, Object aObject)
        {

            Type type = aObject.GetType();

            this.DumpTitle(aStringBuilderOutput, aTitle);
            foreach (var fi in type.GetFields())
            {
                var val = fi.GetValue(aObject);

                if (fi.Name == "name")
                {
                    // name is decoded as UTF-8 text over its whole buffer rather than printed as
                    // numbers.
                    string strValue = GetFieldString(aObject, fi);
                    aStringBuilderOutput.AppendLine(string.Format("{0} : {1}", fi.Name, strValue));
                }
                else
                if (fi.Name == "flags")
                {
                    // Only bits 0 and 1 have names; the rest show only in the hex value.
                    UInt32 flags = UInt32.Parse(val.ToString());

                    string strFlag = flags.ToString("X");
                    aStringBuilderOutput.AppendFormat(fi.Name + " : 0x{0}\r\n", strFlag);

                    if ((flags & 0x00000001) == 1)
                    {
                        aStringBuilderOutput.AppendLine("      Immutable");
                    }
                    if ((flags & 0x00000002) == 2)
                    {
                        aStringBuilderOutput.AppendLine("      Raw");
                    }
                }
                else
                {
                    this.DumpReservedData(aStringBuilderOutput, val, fi);
                }
            }
            aStringBuilderOutput.AppendLine();
        }

        /// <summary>
        /// Dumps a Sensor Driver Object
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilder object to add output text</param>
        /// <param name="aTitle">Object Title</param>
        /// <param name="aObject">An Sensor Driver object</param>
        private void DumpSensorDriverObject(StringBuilder aStringBuilderOutput, String aTitle, Object aObject)
        {

            Type type = aObject.GetType();

            aStringBuilderOutput.AppendLine("-- " + aTitle + " --");
            foreach (var fi in type.GetFields())
            {
                var val = fi.GetValue(aObject);

                if (fi.Name == "topics")
                {
                    UInt32 topics = UInt32.Parse(val.ToString());

                    string strTopics = topics.ToString("X");
                    aStringBuilderOutput.AppendFormat(fi.Name + " : 0x{0}\r\n", strTopics);

                    // Bits 0 to 4 name topics; for example, 0x19 lists Position, SoundSpeed and
                    // TimeSync.
                    if ((topics & 0x00000001) == 1)
                    {
                        aStringBuilderOutput.AppendLine("      Position");
                    }
                    if ((topics & 0x00000002) == 2)
                    {
                        aStringBuilderOutput.AppendLine("      Heading");
                    }
                    if ((topics & 0x00000004) == 4)
                    {
                        aStringBuilderOutput.AppendLine("      Motion");
                    }
                    if ((topics & 0x00000008) == 8)
                    {
                        aStringBuilderOutput.AppendLine("      SoundSpeed");
                    }
                    if ((topics & 0x00000010) == 16)
                    {
                        aStringBuilderOutput.AppendLine("      TimeSync");
                    }
                }
                else
                {
                    this.DumpReservedData(aStringBuilderOutput, val, fi);
                }
            }
            aStringBuilderOutput.AppendLine();
        }

        /// <summary>
        /// Dumps a Trigger Line Configuration
        /// </summary>
        /// <param name="stbr">A StringBuilder object to add output text</param>
        /// <param name="aData">TriggerLineConfiguration Data</param>
        /// <param name="title">Command Name</param>
        private void DumpTriggerLineConfiguration(StringBuilder stbr, Byte[] aData, String title)
        {
            // First 4 bytes are lineCount - uint 32
            var lineCount = (UInt32)JSFUtils.GetJSFObject(typeof(UInt32), aData);
            // Show title
            DumpTitle(stbr, title);
            //Dump LintCount value
            stbr.AppendLine("Line Count: " + lineCount.ToString());
            stbr.AppendLine();

            // Offset of the first line
            Int32 size = 8;
            // Line i starts at 8 + i × Marshal.SizeOf(TriggerLineConfiguration), so bytes 4 to 7
            // are passed over. A lineCount of 0 prints only the title and the count.
            for (Int32 i = 0; i < lineCount; i++)
            {
                //Skip the first 8 bytes than can start reading into the array of remaining bytes
                TriggerLineConfiguration trigLine = (TriggerLineConfiguration)JSFUtils.GetJSFObject(typeof(TriggerLineConfiguration), aData.Skip(size).ToArray());
                DumpObject(stbr, "Line " + i.ToString(), trigLine);
                size += Marshal.SizeOf(typeof(TriggerLineConfiguration));
            }
        }

/// <summary>
/// Get information about the structure
/// </summary>
/// <param name="aStringBuilderOutput"></param>
/// <param name="aTitle"></param>
/// <param name="aObject"></param>
private void DumpObject(StringBuilder aStringBuilderOutput, string aTitle, Object aObject)
{

    // Writes the title, then each field in GetFields order. Some names get special output: Time
    // and TimeSince1970 add a date line, and 100 ns fields add a date under the value. The header
    // Version is shown in hex, binning sets the unit used by binSize, and an enhanced PulseInfo is
    // expanded.
    Type type = aObject.GetType();

    this.DumpTitle(aStringBuilderOutput, aTitle);
    // Set by binning and read by binSize, so binSize gets a unit only if GetFields returns binning
    // first. An unknown binning code leaves the unit as it was.
    string strUnit = "";
    foreach (var fi in type.GetFields())
    {
        var objValue = fi.GetValue(aObject);

        // Convert timestamp
        if (fi.Name == "TimeSince1970" || fi.Name == "Time")
        {
            string strTime;
            // TimeSince1970 counts seconds from 1970, and Time counts seconds from 0001-01-01. The
            // milliseconds come from a sibling field. The raw value is still printed below, since
            // this branch has no continue.
            bool bSince1970 = true;
            if (fi.Name == "Time")
                bSince1970 = false;

            string strSec = objValue.ToString();
            int iMS = GetMilliSecond(type, aObject);
            GetDateTimeString(bSince1970, strSec, iMS, out strTime);
            aStringBuilderOutput.Append("Date-Time: " + strTime + "\r\n");
        }

        // Convert timestamp100ns
        if (fi.Name == "timeData100ns" || fi.Name == "timeReceipt100ns")
        {
            string strTime;
            Int64 i64_100NS = Int64.Parse(objValue.ToString());
            GetTimeStringTimestamp100ns(i64_100NS, out strTime);

            aStringBuilderOutput.AppendFormat("{0}: {1}\r\n", fi.Name, objValue);
            // The indent is twice the name length less two, e.g. 24 spaces for timeData100ns.
            aStringBuilderOutput.AppendFormat("{0}  {1}\r\n", new string(' ', fi.Name.Length * 2 - 2), strTime);
            continue;
        }

        if (fi.Name == "Version" && type == typeof(SonarMessageHeader))
        {
            // Only the header's Version is shown in hex; Version fields of other types print in
            // decimal.
            aStringBuilderOutput.AppendFormat("Version: 0x{0:X} \r\n", objValue);
            continue;
        }

        if (fi.Name == "StartTimeAccuracy" || fi.Name == "TimeScaleFactor")
        {
            string strAccuracyUnit = UnitUtil.GetUnit(messageFieldUnit, fi.Name);
            // F9 prints nine fixed decimals, so a value such as 0.000000001 is not shown in
            // exponent form.
            aStringBuilderOutput.AppendFormat("{0}: {1:F9} {2}\r\n", fi.Name, objValue, strAccuracyUnit);
            continue;
        }

        // Get unit for binSize
        if (fi.Name == "binning")
        {
            // Codes 0 to 2 are named; any other code prints the bare value.
            Int16 iVal = Int16.Parse(objValue.ToString());
            if (iVal == 0)
                aStringBuilderOutput.AppendFormat("{0}: {1}:  All Points\r\n", fi.Name, objValue);
            else if (iVal == 1)
            {
                aStringBuilderOutput.AppendFormat("{0}: {1}:  Equi-Distance Binning\r\n", fi.Name, objValue);
                strUnit = "m";
            }
            else if (iVal == 2)
            {
                aStringBuilderOutput.AppendFormat("{0}: {1}:  Equi-Angle Binning\r\n", fi.Name, objValue);
                strUnit = "°";
            }
            else aStringBuilderOutput.AppendFormat("{0}: {1}:\r\n", fi.Name, objValue);
        }
        else
            if (fi.Name == "binSize")
        {
            aStringBuilderOutput.AppendLine(string.Format("{0} : {1} {2}", fi.Name, objValue.ToString(), strUnit));
        }
        else

        // Powerstar or True Energy
        if ((fi.Name == "PulseInfo") &&  (fi.FieldType.FullName.Contains("SonarMessagePingEnhanced")))
        {
            // Matched by type name, so only a PulseInfo whose type name contains
            // SonarMessagePingEnhanced is expanded. Other PulseInfo fields go to DumpReservedData.
            aStringBuilderOutput.Append(Environment.NewLine);
            aStringBuilderOutput.AppendLine(string.Format("{0} : {1}", fi.Name, fi.FieldType.ToString()));

            //  Speical Case - Sonar Message Ping Enhanced
            DumpSonarMessagePingEnhanced(aStringBuilderOutput, objValue, fi);
            aStringBuilderOutput.Append(Environment.NewLine);
        }
        else

        {
            DumpReservedData(aStringBuilderOutput, objValue, fi);
        }
    }
    aStringBuilderOutput.AppendLine();
}

        // Get string from char array in object
        private unsafe string GetFieldString(object aObject, System.Reflection.FieldInfo field)
        {
            // Uses the first FixedBufferAttribute only and returns "" for a field without one. The
            // whole buffer is decoded, so trailing zero bytes stay in the string as NUL
            // characters.
            var objValue = field.GetValue(aObject);
            // Find FixedBufferAttribute
            foreach (var attr in field.GetCustomAttributes(typeof(System.Runtime.CompilerServices.FixedBufferAttribute), false))
            {
                var fieldBufferAttr = (System.Runtime.CompilerServices.FixedBufferAttribute)attr;

                Int32 iLength = fieldBufferAttr.Length;

                // Create pinned byte array
                System.Runtime.InteropServices.GCHandle gchHandle = System.Runtime.InteropServices.GCHandle.Alloc(objValue, System.Runtime.InteropServices.GCHandleType.Pinned);

                // Pointer to the pinned buffer
                byte* pByteArray = (byte*)gchHandle.AddrOfPinnedObject();

                string strValue = Encoding.UTF8.GetString(pByteArray, iLength);
                gchHandle.Free();
                return strValue;
            }
            return "";
        }

        /// <summary>
        /// Get Millisecond from given two time formats 
        /// TimeSince1970 or Time format
        /// </summary>
        /// <param name="type"></param>
        /// <param name="aObject"></param>
        /// <returns></returns>
        private Int32 GetMilliSecond(Type type, Object aObject)
        {
            // Lookup order is MillisecondsToday, then Milliseconds, then Nanoseconds; a type with
            // none of them gives 0.
            var field = type.GetField("MillisecondsToday");
            if (field == null)
                field = type.GetField("Milliseconds");
            if (field != null)
            {
                var objValue = field.GetValue(aObject);
                // Only the sub-second part is kept, e.g. 45296789 gives 789. Int32.Parse throws
                // for a value outside the Int32 range.
                Int32 iValue = Int32.Parse(objValue.ToString()) % 1000;
                return iValue;

            }
            else
            {
                field = type.GetField("Nanoseconds");
                if (field != null)
                {
                    var objValue = field.GetValue(aObject);
                    // Nanoseconds to milliseconds, e.g. 123456789 gives 123.
                    Int32 iValue = Int32.Parse(objValue.ToString()) / (1000 * 1000);
                    return iValue % 1000;

                }
            }
            return 0;
        }

        /// <summary>
        /// Get Date/Time from give one of the time format
        /// </summary>
        /// <param name="isTimeSince1970">True = TimeSince1970 and false = Time format</param>
        /// <param name="seconds">String value of seconds</param>
        /// <param name="dateTime">Date/Time</param>
        private void GetDateTime(Boolean isTimeSince1970, string seconds, out DateTime dateTime)
        {
            if (isTimeSince1970)
            {
                // No time zone conversion is done, and the result has DateTimeKind.Unspecified.
                // For example, 86400 gives 1970/01/02 00:00:00. The seconds must fit in Int32.
                DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0);
                TimeSpan timeSpan = TimeSpan.FromSeconds(Int32.Parse(seconds));
                dateTime = origin + timeSpan;
                return;
            }
            // One second is 10,000,000 ticks, counted from 0001-01-01.
            Int64 ticks = (Int64)(Int64.Parse(seconds) * 1e7);
            dateTime = new DateTime(ticks);
        }

        private void GetTimeStringTimestamp100ns(Int64 timestamp100ns, out string dateTimeString)
        {
            // Whole seconds from the Unix epoch plus the remaining ticks, at offset zero. For
            // example, 15000000005 gives 1970/01/01 00:25:00.0000005.
            DateTimeOffset dtObj = DateTimeOffset.FromUnixTimeSeconds(timestamp100ns / 10000000);
            dtObj = dtObj.AddTicks(timestamp100ns % 10000000);
            dateTimeString = dtObj.ToString("yyyy/MM/dd HH:mm:ss.fffffff");
        }

        /// <summary>
        /// Get Date Time string from given one of the time format
        /// </summary>
        /// <param name="isTimeSince1970">True = TimeSince1970 and false = Time format</param>
        /// <param name="seconds">seconds value of Date/Time</param>
        /// <param name="ms">milliseconds</param>
        /// <param name="dateTimeString">Date time string</param>
        private void GetDateTimeString(Boolean isTimeSince1970, string seconds, int ms, out string dateTimeString)
        {
            DateTime dtTime = new DateTime();
            GetDateTime(isTimeSince1970, seconds, out dtTime);
            // Milliseconds are added after the seconds, and the output keeps three decimals.
            dtTime = dtTime.AddMilliseconds(ms);

            // Display including millisecond
            dateTimeString = dtTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Get Date Time string from given seconds
        /// </summary>
        /// <param name="ts">Time stamp data</param>
        /// <param name="timeString">Time string</param>
        private void GetDateTimeString(Timestamp ts, out string timeString)
        {
            DateTime dtTime = new DateTime();
            // Timestamp.Time is always taken as seconds since 1970.
            GetDateTime(true, ts.Time.ToString(), out dtTime);
            dtTime = dtTime.AddMilliseconds(ts.Milliseconds);

            // Display including millisecond
            timeString = dtTime.ToString("yyyy/MM/dd HH:mm:ss.fff");


        }

        /// <summary>
        /// Dumps strings
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilerObject to add output</param>
        /// <param name="aData">A byte array containing information</param>
        /// <param name="aStartIdx">Starting index of the byte array</param>
        private unsafe void DumpString(StringBuilder aStringBuilderOutput, byte[] aData, int aStartIdx)
        {
            aStringBuilderOutput.Append("String: ");

            fixed (void* p = aData)
            {
                // Decodes from aStartIdx to the end with the platform default encoding, and zero
                // bytes stay in the text. A start equal to the array length gives an empty string.
                string s = new string((sbyte*)p, aStartIdx, aData.Length - aStartIdx);

                aStringBuilderOutput.AppendLine(s);
            }
        }

        /// <summary>
        /// Dumps a title of a given array of bytes
        /// </summary>
        /// <param name="aStringBuilderOutput">A StringBuilderObject</param>
        /// <param name="aTitle">A title name</param>
        /// <param name="aData">An array of bytes containing data</param>
        /// <param name="aStartIdx">Starting index</param>
        private void DumpString(StringBuilder aStringBuilderOutput, string aTitle, Byte[] aData, int aStartIdx)
        {
            this.DumpTitle(aStringBuilderOutput, aTitle);
            DumpString(aStringBuilderOutput, aData, aStartIdx);
        }

        /// <summary>
        /// dump a message of its structure array of DetectionInfo02 and Xyz88
        /// </summary>
        /// <param name="stbr">A StringBuilder containing information</param>
        /// <param name="aObject">An array of object type</param>
        /// <param name="title1">Title name of object</param>
        /// <param name="title2">2nd title name of obejct</param>
        private unsafe void DumpArrayInformation(StringBuilder stbr, object aObject, string title1, string title2)
        {
            // Each fixed-buffer field is split into halves: the first half goes to title1's group
            // and the second to title2's. For example, a buffer of 8 elements sends elements 0-3
            // and 4-7; with an odd length the last element is dropped.
            Type type = aObject.GetType();
            string strEnvNewLine = Environment.NewLine;

            // StringBuilder array for two object
            string[] asElementStr = { string.Format("{0}{1}: {2}", strEnvNewLine, title1, strEnvNewLine), string.Format("{0}{1}: {2}", strEnvNewLine, title2, strEnvNewLine) };

            // Iterates member variable
            foreach (var fi in type.GetFields())
            {
                // Get member value
                var objValue = fi.GetValue(aObject);

                // Expect attributes for arrays
                var attrs = fi.GetCustomAttributes(typeof(System.Runtime.CompilerServices.FixedBufferAttribute), false);
                // A field without a fixed buffer ends the method before anything is appended to
                // stbr.
                if (attrs == null || attrs.Length == 0)
                    return;

                // Iterate each element in an array of attributes of u lines
                foreach (var attr in attrs)
                {
                    var fieldBufferAttr = (System.Runtime.CompilerServices.FixedBufferAttribute)attr;

                    // Create pinned byte array
                    System.Runtime.InteropServices.GCHandle gchHandle = System.Runtime.InteropServices.GCHandle.Alloc(objValue, System.Runtime.InteropServices.GCHandleType.Pinned);

                    // Handle Int16 or UInt16 array
                    if (fieldBufferAttr.ElementType == typeof(Int16) || fieldBufferAttr.ElementType == typeof(UInt16))
                    {

                        // Cast an array to the type of Int16 or UInt16
                        Int16* pI16Array = (Int16*)gchHandle.AddrOfPinnedObject();
                        // Two groups of arrays: Detection or Xyz
                        for (Int32 n = 0; n < 2; n++)
                        {
                            asElementStr[n] += (string.Format("{0} : ", fi.Name));
                            asElementStr[n] += (string.Format("{0}[{1}]{2}", fieldBufferAttr.ElementType.Name.ToString(), (fieldBufferAttr.Length / 2), strEnvNewLine));

                            for (Int32 i = 0; i < (fieldBufferAttr.Length / 2); i++)
                            {
                                asElementStr[n] += (string.Format("{0}{1}", pI16Array[i + n * (fieldBufferAttr.Length / 2)].ToString(), " "));
                            }
                        }
                    }
                    else
                    // Handle Int32 or UInt32 array
                    if (fieldBufferAttr.ElementType == typeof(Int32) || fieldBufferAttr.ElementType == typeof(UInt32))
                    {

                        // Cast an array to the type of Int32 or UInt32
                        Int32* pI32Array = (Int32*)gchHandle.AddrOfPinnedObject();
                        //Two groups of arrays: Detection or Xyz
                        for (Int32 n = 0; n < 2; n++)
                        {
                            asElementStr[n] += (string.Format("{0} : ", fi.Name));
                            asElementStr[n] += (string.Format("{0}[{1}]{2}", fieldBufferAttr.ElementType.Name.ToString(), (fieldBufferAttr.Length / 2), strEnvNewLine));

                            for (Int32 i = 0; i < (fieldBufferAttr.Length / 2); i++)
                            {
                                asElementStr[n] += (string.Format("{0}{1}", pI32Array[i + n * (fieldBufferAttr.Length / 2)].ToString(), " "));
                            }
                        }
                    }
                    else
                    // Handle float array
                    if (fieldBufferAttr.ElementType == typeof(float))
                    {

                        // Cast an array to the type of float
                        float* pFloatArray = (float*)gchHandle.AddrOfPinnedObject();
                        //Two groups of arrays: Detection or Xyz
                        for (Int32 n = 0; n < 2; n++)
                        {
                            asElementStr[n] += (string.Format("{0} : ", fi.Name));
                            asElementStr[n] += (string.Format("{0}[{1}]{2}", fieldBufferAttr.ElementType.Name.ToString(), (fieldBufferAttr.Length / 2), strEnvNewLine));

                            for (Int32 i = 0; i < (fieldBufferAttr.Length / 2); i++)
                            {
                                asElementStr[n] += (string.Format("{0}{1}", pFloatArray[i + n * (fieldBufferAttr.Length / 2)].ToString(), " "));
                            }
                        }
                    }
                    else


                    // Handle byte[] array
                    if (fieldBufferAttr.ElementType == typeof(Byte))
                    {
                        // Cast array to byte[] type
                        byte* pByteArray = (byte*)gchHandle.AddrOfPinnedObject();
                        //Two groups of arrays: Detection or Xyz
                        Boolean bModelNumOrSerialNum;
                        // partNumber and serialNumber print as characters up to the first zero
                        // byte.
                        if (fi.Name == "partNumber" || fi.Name == "serialNumber")
                            bModelNumOrSerialNum = true;
                        else bModelNumOrSerialNum = false;

                        for (Int32 n = 0; n < 2; n++)
                        {
                            string strByte = "";
                            asElementStr[n] += (string.Format("{0} : ", fi.Name));
                            asElementStr[n] += (string.Format("{0}[{1}]{2}", fieldBufferAttr.ElementType.Name.ToString(), (fieldBufferAttr.Length / 2), strEnvNewLine));

                            for (Int32 i = 0; i < (fieldBufferAttr.Length / 2); i++)
                            {
                                strByte += (string.Format("{0}{1}", pByteArray[i + n * (fieldBufferAttr.Length / 2)].ToString(), " "));
                            }

                            // If model number or serial number
                            if (bModelNumOrSerialNum)
                            {
                                // The trailing space leaves an empty last token, and the appended
                                // 0 ends the loop before Convert.ToInt32 sees it. For example, 65
                                // 66 0 67 gives AB.
                                strByte += "0"; // Add 0 at end of bytes

                                // Split by space
                                char[] seps = { ' ' };
                                string[] strBytes = strByte.Split(seps);
                                strByte = "";
                                for (int n1 = 0; n1 < strBytes.Length; n1++)
                                {
                                    if (strBytes[n1] == "0")
                                        break;

                                    strByte += ((char)Convert.ToInt32(strBytes[n1])).ToString();

                                }

                            }

                            asElementStr[n] += strByte;

                        }
                    }

                    gchHandle.Free();

                    // Every fixed-buffer field ends with a line break in both groups, including
                    // element types not printed above.
                    asElementStr[0] += strEnvNewLine;
                    asElementStr[1] += strEnvNewLine;
                }
            }

            //Append text of data to StringBuilder instance.
            stbr.AppendLine(asElementStr[0] + asElementStr[1]);

        }

        #endregion
    }

}
