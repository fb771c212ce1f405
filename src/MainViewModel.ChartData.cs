/*
 * Builds the series for one chart by reading selected messages again from the loaded JSF file on
 * disk. It filters the in-memory header index by the chosen message id, seeks to each message's
 * recorded offset, reads it, unmarshals it into a typed structure and turns it into one point. A
 * switch on the message id picks the structure and what X and Y mean. Inside each case the chart
 * field name picks either a pseudo-field wrapped in dashes (time, average, RMS, max) or a real
 * struct field read by reflection. Three local lambdas hold the time-versus-count loops that the
 * device, bathymetric and multibeam cases share. The file stream, the header buffer and the out
 * variables for the current message are shared by every loop, so all reads happen one message at a
 * time inside the using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace JSFFileViewer
{
    public partial class MainViewModel: ViewModelBase
    {
        /// <summary>
        /// Requires a loaded file and its header index. Returns a ChartData whose Title, LabelX,
        /// LabelY and Values are filled by exactly one branch of the switch below. Points appear in
        /// the order of the matching descriptors in _collectionMessageHeaders, not sorted by X.
        /// Throws ArgumentException for missing arguments, for no loaded data or for a message id
        /// without a case. Exceptions from reading, unmarshalling, reflection or conversion pass
        /// through to the caller unhandled.
        /// </summary>
        private ChartData CreateChartData(ChartType aChartType, ChartField aChartField)
        {
            // Both arguments drive every later decision. The chart type's MessageId selects the
            // messages and the switch case. The field's Name selects the branch inside that case
            // and, for ordinary fields, the member read by reflection.
            if (aChartType == null || aChartField == null)
            {
                throw new ArgumentException("ChartType and ChartField must be specified.");
            }
            // _strLoadedFileName is opened again below for reading, and _collectionMessageHeaders
            // supplies the offsets to seek to. An empty but non-null collection passes this check:
            // with a supported message id it yields a chart with titles and labels but no points.
            if (string.IsNullOrEmpty(_strLoadedFileName) || _collectionMessageHeaders == null)
            {
                throw new ArgumentException("No data loaded.");
            }

            // Declared once at method scope so every loop and the lambdas below can pass them as
            // out arguments. Each ReadJSFMessage call overwrites both, so they only ever describe
            // the message currently being processed.
            SonarMessageHeader sonarMessageHeader;
            byte[] bytesSonarMessage;

            // Keeps only descriptors whose MessageId equals the chart type's id, in their existing
            // order, and does not filter by channel or subsystem. Those two values are copied into
            // each point instead. ToList builds the snapshot once, so whichever branch runs
            // iterates the same list.
            List<MessageHeaderDescriptor> listMessageHeaderDescriptors = _collectionMessageHeaders.Where(mh => mh.MessageId == aChartType.MessageId).ToList();
            // Starts empty. The branch chosen below sets its Title, both labels and a fresh Values
            // list.
            ChartData chartData = new ChartData();
            // One header buffer is created up front, and the same buffer object is handed to every
            // ReadJSFMessage call in every branch.
            byte[] bufferSonarMessageHeader = JSFUtils.CreateBufferSonarMessageHeader();
            // The stream is opened read-only for the whole switch. The lambdas capture fs, so they
            // only work while this block is running, and they are both defined and invoked inside
            // it. Every read starts with an absolute seek, so where the previous read left the
            // stream position never matters.
            using (FileStream fs = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
            {
                // Shared loop for the "- Time -" field of the device messages. X is a 1-based
                // running count of matching messages and Y is the DEVData timestamp. It sets
                // labels and a new Values list but never Title, so each caller assigns Title
                // before invoking it.
                Action createPlotFromTimeMsgCount = () =>
                {
                    chartData.LabelX = "Message Count";
                    chartData.LabelY = "Time (ms)";
                    chartData.Values = new List<ChartPoint>();
                    // Counting starts at 1, so the first matching message plots at X = 1 and the
                    // tenth at X = 10, whatever ping numbers or other messages lie between them in
                    // the file.
                    int nMessageCount = 1;
                    foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                    {
                        // Absolute seek to the offset stored in the header index. The following
                        // read fills both the header and the message body from that position.
                        fs.Seek(mhd.Offset, SeekOrigin.Begin);
                        // The error callback forwards each error text to AddLogRecord. The loop
                        // does not inspect it and goes on to unmarshal whatever bytesSonarMessage
                        // now holds.
                        JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                        // Device message bodies begin with a DEVData block, so its Timestamp is
                        // unmarshalled straight from the start of the body.
                        DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                        // Whole time plus milliseconds as a fraction: Time 5000 and Milliseconds
                        // 250 give a Y of 5000.25.
                        double dbTime = devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds;
                        // Each point keeps the descriptor's Channel and SubSystem next to its
                        // coordinates, so points of different channels stay distinguishable in one
                        // series list.
                        ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(nMessageCount, dbTime) };
                        chartData.Values.Add(chartPoint);
                        ++nMessageCount;
                    }
                };
                // Shared loop for the "- Time -" field of the bathymetric messages. X is the
                // 1-based running message count, and Y comes from two unsigned 32-bit values at
                // the very start of the body. Like the other helpers, it leaves Title to the
                // caller.
                Action createPlotFromTimeSec = () =>
                {
                    chartData.LabelX = "Message Count";
                    chartData.LabelY = "Time (sec)";
                    chartData.Values = new List<ChartPoint>();
                    int nMessageCount = 1;
                    foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                    {
                        fs.Seek(mhd.Offset, SeekOrigin.Begin);
                        JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                        // Reads the first eight body bytes as two UInt32 values, seconds at offset
                        // 0 and nanoseconds at offset 4, in the machine's byte order. A body
                        // shorter than eight bytes makes BitConverter throw, which aborts the
                        // whole chart.
                        uint nSeconds = BitConverter.ToUInt32(bytesSonarMessage, 0);
                        uint nNanoseconds = BitConverter.ToUInt32(bytesSonarMessage, 4);
                        double dbTime = 0;
                        // The two-argument GetTimeInSeconds overload receives seconds and
                        // nanoseconds, and its out value becomes the Y coordinate.
                        GetTimeInSeconds(nSeconds, nNanoseconds, out dbTime);
                        ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(nMessageCount, dbTime) };
                        chartData.Values.Add(chartPoint);
                        ++nMessageCount;
                    }
                };
                // Shared loop for the "- Time -" field of the multibeam messages. Y comes from a
                // single signed 64-bit count at offset 0 of the body and is passed to the
                // one-argument GetTimeInSeconds overload. X is again the 1-based message count.
                Action createPlotFromTime100ns = () =>
                {
                    chartData.LabelX = "Message Count";
                    chartData.LabelY = "Time (sec)";
                    chartData.Values = new List<ChartPoint>();
                    int nMessageCount = 1;
                    foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                    {
                        fs.Seek(mhd.Offset, SeekOrigin.Begin);
                        JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                        // Needs at least eight body bytes; BitConverter throws on a shorter body.
                        long nTime100ns = BitConverter.ToInt64(bytesSonarMessage, 0);
                        double dbTime = 0;
                        GetTimeInSeconds(nTime100ns, out dbTime);
                        ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(nMessageCount, dbTime) };
                        chartData.Values.Add(chartPoint);
                        ++nMessageCount;
                    }
                };

                // MessageId is stored as an int and cast to SonarMessageId here. Any int without a
                // matching case, including values outside the enum, falls through to default and
                // throws.
                switch ((SonarMessageId)aChartType.MessageId)
                {
                    // Sample messages offer the most derived fields. Every branch in this case
                    // unmarshals JSFData from the start of the body.
                    case SonarMessageId.SONAR_MESSAGE_SAMPLES:
                        // Names wrapped in dashes are pseudo-fields computed here, not struct
                        // members. They must be tested before the final else, which looks the name
                        // up as a JSFData field and would find nothing for them.
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [80-JSFData] Time(MessageCount)";
                            chartData.LabelX = "Message Count";
                            chartData.LabelY = "Time";
                            chartData.Values = new List<ChartPoint>();
                            // 1-based count, as in the shared lambdas: the n-th matching message
                            // plots at X = n.
                            int nMessageCount = 1;
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);

                                // Whole seconds plus the sub-second part of the time of day. With
                                // TimeSince1970 1000 and MillisecondsToday 12345, 12345 % 1000 =
                                // 345, so Y is 1000.345.
                                double dbTime = jsfData.TimeSince1970 + (jsfData.MillisecondsToday % 1000u) * 0.001;
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(nMessageCount, dbTime) };
                                chartData.Values.Add(chartPoint);
                                ++nMessageCount;
                            }
                        }
                        else if ("- Average -".Equals(aChartField.Name))
                        {
                            // From this branch on, X is the ping number stored in JSFData rather
                            // than a running count. Repeated or out-of-order ping numbers
                            // therefore plot at the same or an earlier X.
                            chartData.Title = "Plot: [80-JSFData] AverageSampleValue(PingNumber)";
                            chartData.LabelX = "Ping Number";
                            chartData.LabelY = "Average Sample Value";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                // GetSamplesFromAcousticMessage is given the raw body and the
                                // parsed JSFData and returns the samples as doubles. LINQ Average
                                // throws InvalidOperationException if that array is empty.
                                double dAvg = GetSamplesFromAcousticMessage(bytesSonarMessage, jsfData).Average();
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(jsfData.PingNumber, dAvg) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else if ("- RMS -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [80-JSFData] SamplesRMS(PingNumber)";
                            chartData.LabelX = "Ping Number";
                            chartData.LabelY = "Samples RMS";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                double[] samples = GetSamplesFromAcousticMessage(bytesSonarMessage, jsfData);
                                // Root of the mean square: samples 3 and 4 give (9 + 16) / 2 =
                                // 12.5, so Y is about 3.54. The lambda's s += v * v evaluates to
                                // the updated sum, which Aggregate carries forward. An empty array
                                // gives 0.0 / 0, which is NaN in double arithmetic rather than an
                                // exception.
                                double dRms = Math.Sqrt(samples.Aggregate(0.0, (s, v) => s += v * v) / samples.Length);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(jsfData.PingNumber, dRms) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else if ("- Max -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [80-JSFData] MaxSampleValue(PingNumber)";
                            chartData.LabelX = "Ping Number";
                            chartData.LabelY = "Max Sample Value";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                // Max on an empty sample array throws InvalidOperationException,
                                // just as Average does.
                                double dMax = GetSamplesFromAcousticMessage(bytesSonarMessage, jsfData).Max();
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(jsfData.PingNumber, dMax) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else if ("GroupCoordX".Equals(aChartField.Name)
                              || "GroupCoordY".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [80-JSFData] GroupCoordY(GroupCoordX)";
                            chartData.LabelX = "GroupCoordX";
                            chartData.LabelY = "GroupCoordY";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                // Both coordinates come from MessageUtil helpers applied to the
                                // parsed JSFData. Neither ping number nor time appears in these
                                // points.
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(MessageUtil.GetGroupCoordX(jsfData), MessageUtil.GetGroupCoordY(jsfData)) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else if ("PingNum".Equals(aChartField.Name))
                        {
                            // This branch swaps the usual roles: time goes on X and the ping
                            // number on Y.
                            chartData.Title = "Plot: [80-JSFData] PingNum(Time)";
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = "Ping Number";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                Timestamp timestamp = MessageUtil.GetTimeStamp(jsfData);
                                // X is Time plus Milliseconds / 1000 from
                                // MessageUtil.GetTimeStamp, so 2000 and 500 give X = 2000.5.
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(timestamp.Time + 0.001 * timestamp.Milliseconds, jsfData.PingNumber) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else
                        {
                            // Any other name is treated as a public JSFData field. Title embeds
                            // the raw field name, while LabelY uses DisplayName.
                            chartData.Title = string.Format("Plot: [80-JSFData] {0}(PingNum)", aChartField.Name);
                            chartData.LabelX = "Ping Number";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field is looked up once before the loop and reused for every
                            // message. If no public field has this exact name, GetField returns
                            // null and the first GetValue call throws NullReferenceException. With
                            // no matching messages the loop never runs and the chart comes back
                            // empty.
                            FieldInfo fieldInfo = typeof(JSFData).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                JSFData jsfData = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(jsfData.PingNumber, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // SAS messages are unmarshalled as SASData from the start of the body. Their
                    // times come from MessageUtil.GetTimeStamp rather than from raw bytes.
                    case SonarMessageId.SONAR_MESSAGE_SAS_DATA:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [86-SASData] Time(MessageCount)";
                            chartData.LabelX = "Message Count";
                            chartData.LabelY = "Time";
                            chartData.Values = new List<ChartPoint>();
                            // 1-based message count for X, as in the other time plots.
                            int nMessageCount = 1;
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                SASData sasData = (SASData)JSFUtils.GetJSFObject(typeof(SASData), bytesSonarMessage);

                                Timestamp timestamp = MessageUtil.GetTimeStamp(sasData);

                                // The same seconds-plus-milliseconds sum as elsewhere: Time 300
                                // and Milliseconds 40 give 300.04.
                                double dbTime = timestamp.Time + 0.001 * timestamp.Milliseconds;
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(nMessageCount, dbTime) };
                                chartData.Values.Add(chartPoint);
                                ++nMessageCount;
                            }
                        }
                        else if ("Latitude".Equals(aChartField.Name)
                            || "Longitude".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [86-SASData] Latitude(Longitude)";
                            chartData.LabelX = "Longitude";
                            chartData.LabelY = "Latitude";
                            chartData.Values = new List<ChartPoint>();
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                SASData sasData = (SASData)JSFUtils.GetJSFObject(typeof(SASData), bytesSonarMessage);
                                // Both coordinates are multiplied by 1000 before plotting, so a
                                // Longitude of 0.0125 lands at X = 12.5. The axis labels do not
                                // mention the scaling.
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(sasData.Longitude * 1000, sasData.Latitude * 1000) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        else
                        {
                            // Any other name is read as a public SASData field and plotted against
                            // the message timestamp.
                            chartData.Title = string.Format("Plot: [86-SASData] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up once on SASData. An unknown name leaves fieldInfo null,
                            // and the first GetValue call throws.
                            FieldInfo fieldInfo = typeof(SASData).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                SASData sasData = (SASData)JSFUtils.GetJSFObject(typeof(SASData), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(sasData));

                                Timestamp timestamp = MessageUtil.GetTimeStamp(sasData);
                                // X is the same Time + Milliseconds / 1000 sum, so every point of
                                // this branch is placed by time, not by count.
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(timestamp.Time + 0.001 * timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // All device cases share one pattern. "- Time -" uses
                    // createPlotFromTimeMsgCount. Other names read a field of the device-specific
                    // struct that follows the DEVData block, plotted against the DEVData
                    // timestamp.
                    case SonarMessageId.DEVICE_MESSAGE_PITCH_ROLL:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2020-DEVData (PitchRollData)] Time(MessageCount)";
                            // Title is set before the call because the helper only sets labels and
                            // values.
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2020-DEVData (PitchRollData)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field is looked up on PitchRollData, not DEVData, so the members
                            // of the DEVData prefix cannot be chosen from this branch.
                            FieldInfo fieldInfo = typeof(PitchRollData).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                // DEVData is unmarshalled here only for its timestamp, which
                                // becomes X.
                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The device payload starts right after the DEVData block.
                                // Skip(Marshal.SizeOf(typeof(DEVData))) drops exactly the
                                // marshalled size of that block, and ToArray copies the rest into
                                // a new array that begins with the payload. Any change to
                                // DEVData's layout moves this offset with it.
                                PitchRollData pitchRollData = (PitchRollData)JSFUtils.GetJSFObject(typeof(PitchRollData), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(pitchRollData));
                                // X is the DEVData timestamp as seconds plus a millisecond
                                // fraction; Y is the reflected payload field.
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern as pitch-roll, with DEVPressure as the payload type.
                    case SonarMessageId.DEVICE_MESSAGE_PRESSURE:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2060-DEVPressure (PressureSensor)] Time(MessageCount)";
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2060-DEVPressure (PressureSensor)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on DEVPressure, the type unmarshalled from the payload
                            // below. GetValue throws ArgumentException if the object is of a
                            // different type than the field's declaring type.
                            FieldInfo fieldInfo = typeof(DEVPressure).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The payload is read past the DEVData prefix, exactly as in the
                                // pitch-roll case.
                                DEVPressure pressureData = (DEVPressure)JSFUtils.GetJSFObject(typeof(DEVPressure), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(pressureData));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with DEVReflectionCoefficientType as the payload type.
                    case SonarMessageId.DEVICE_MESSAGE_REFLECTION_COEFFICIENT:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2071-Reflection Coefficient (DEVReflectionCoefficientType)] Time(MessageCount)";
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2071-Reflection Coefficient (DEVReflectionCoefficientType)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field name must belong to DEVReflectionCoefficientType for the
                            // lookup to succeed.
                            FieldInfo fieldInfo = typeof(DEVReflectionCoefficientType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The payload after the DEVData prefix is unmarshalled as
                                // DEVReflectionCoefficientType.
                                DEVReflectionCoefficientType reflectionCoefficientType = (DEVReflectionCoefficientType)JSFUtils.GetJSFObject(typeof(DEVReflectionCoefficientType), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(reflectionCoefficientType));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with DEVDVL as the payload type.
                    case SonarMessageId.DEVICE_MESSAGE_DOPPLER_VELOCITY_LOG:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2080-DEVDVL (DoplerVelocityLog)] Time(MessageCount)";
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2080-DEVDVL (DoplerVelocityLog)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field is looked up on DEVDVL, matching the struct unmarshalled
                            // in the loop.
                            FieldInfo fieldInfo = typeof(DEVDVL).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The DEVDVL payload is taken from the bytes after the DEVData
                                // prefix.
                                DEVDVL devDvl = (DEVDVL)JSFUtils.GetJSFObject(typeof(DEVDVL), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(devDvl));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with DEVETDVLType as the payload type, distinct from the
                    // DEVDVL case above.
                    case SonarMessageId.DEVICE_MESSAGE_ET_DOPPLER_VELOCITY_LOG:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2081-ETDEVDVL (DoplerVelocityLog)] Time(MessageCount)";
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2081-ETDEVDVL (DoplerVelocityLog)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The lookup uses DEVETDVLType, so names of DEVDVL fields do not
                            // resolve here unless both types declare them.
                            FieldInfo fieldInfo = typeof(DEVETDVLType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The payload after the DEVData prefix is unmarshalled as
                                // DEVETDVLType.
                                DEVETDVLType devEtDvl = (DEVETDVLType)JSFUtils.GetJSFObject(typeof(DEVETDVLType), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(devEtDvl));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with DEVSituation as the payload type.
                    case SonarMessageId.DEVICE_MESSAGE_SITUATION:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [2090-DEVSituation (Situation)] Time(MessageCount)";
                            createPlotFromTimeMsgCount();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [2090-DEVSituation (Situation)] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (ms)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field is looked up on DEVSituation, matching the object passed
                            // to GetValue below.
                            FieldInfo fieldInfo = typeof(DEVSituation).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), bytesSonarMessage);
                                // The DEVSituation payload is read from just past the DEVData
                                // prefix.
                                DEVSituation situation = (DEVSituation)JSFUtils.GetJSFObject(typeof(DEVSituation), bytesSonarMessage.Skip(Marshal.SizeOf(typeof(DEVData))).ToArray());
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(situation));
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(devData.Timestamp.Time + 0.001 * devData.Timestamp.Milliseconds, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Bathymetric messages carry their own TimeSince1970 and Nanoseconds fields,
                    // so no DEVData prefix is skipped: the whole body is unmarshalled as the
                    // message type. From here on X is time in seconds, not a count.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_DATA:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3000- Bathymetric Data] Time(MessageCount)";
                            // The "- Time -" plots for all bathymetric ids use
                            // createPlotFromTimeSec, which reads the first eight body bytes.
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [3000- Bathymetric Data] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on BathymetricDataMessageType, the same type unmarshalled
                            // in the loop.
                            FieldInfo fieldInfo = typeof(BathymetricDataMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                BathymetricDataMessageType jsfData = (BathymetricDataMessageType)JSFUtils.GetJSFObject(typeof(BathymetricDataMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // GetTimeInSeconds combines the message's TimeSince1970 and
                                // Nanoseconds, and its out value becomes X.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with AttitudeMessageType unmarshalled from the start of the
                    // body.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_ATTITUDE:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3001- Bathymetric Attitude] Time(MessageCount)";
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [3001- Bathymetric Attitude] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The field name must be a public field of AttitudeMessageType.
                            FieldInfo fieldInfo = typeof(AttitudeMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                AttitudeMessageType jsfData = (AttitudeMessageType)JSFUtils.GetJSFObject(typeof(AttitudeMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // X comes from the attitude message's own seconds and nanoseconds
                                // fields.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with PressureMessageType.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_PRESSURE:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3002- Bathymetric Pressure] Time(MessageCount)";
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [3002- Bathymetric Pressure] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on PressureMessageType, matching the struct read in the
                            // loop.
                            FieldInfo fieldInfo = typeof(PressureMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                PressureMessageType jsfData = (PressureMessageType)JSFUtils.GetJSFObject(typeof(PressureMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // X comes from the pressure message's own seconds and nanoseconds
                                // fields.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with AltitudeMessageType.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_ALTITUDE:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3003- Bathymetric Altitude] Time(MessageCount)";
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("plot: [3003- Bathymetric Altitude] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on AltitudeMessageType.
                            FieldInfo fieldInfo = typeof(AltitudeMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                AltitudeMessageType jsfData = (AltitudeMessageType)JSFUtils.GetJSFObject(typeof(AltitudeMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // X comes from the altitude message's TimeSince1970 and
                                // Nanoseconds.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with PositionMessageType.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_POSITION:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3004- Bathymetric Position] Time(MessageCount)";
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("plot: [3004- Bathymetric Position] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on PositionMessageType.
                            FieldInfo fieldInfo = typeof(PositionMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                PositionMessageType jsfData = (PositionMessageType)JSFUtils.GetJSFObject(typeof(PositionMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // X comes from the position message's own time fields.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Same pattern, with StatusMessageType.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_STATUS:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [3005- Bathymetric Status] Time(MessageCount)";
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [3005- Bathymetric Status] {0}(Time)", aChartField.Name);
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on StatusMessageType.
                            FieldInfo fieldInfo = typeof(StatusMessageType).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                StatusMessageType jsfData = (StatusMessageType)JSFUtils.GetJSFObject(typeof(StatusMessageType), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                double dbTime = 0;
                                // X comes from the status message's TimeSince1970 and Nanoseconds.
                                GetTimeInSeconds(jsfData.TimeSince1970, jsfData.Nanoseconds, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Two ids share one case. The message id is checked again inside to choose the
                    // title, the reflected type and the struct to unmarshal.
                    case SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY:
                    case SonarMessageId.BATHYMETRIC_MESSAGE_ATTITUDE_QUALITY:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            // The id picks which of the two fixed titles applies; the helper then
                            // fills labels and values.
                            if (aChartType.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY)
                                chartData.Title = "Plot: [3006- Bathymetric Position, Attitude, and Error Metrics] Time(MessageCount)";
                            else
                                chartData.Title = "Plot: [3007- Bathymetric Attitude and Error Metrics] Time(MessageCount)";
                            // Both ids use createPlotFromTimeSec here, reading the first eight
                            // body bytes as seconds and nanoseconds.
                            createPlotFromTimeSec();
                        }
                        else
                        {
                            // The title embeds the raw field name under whichever of the two ids
                            // is plotted.
                            if (aChartType.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY)
                                chartData.Title = string.Format("Plot: [3006- Bathymetric Position, Attitude, and Error Metrics] {0}(Time)", aChartField.Name);
                            else
                                chartData.Title = string.Format("Plot: [3007- Bathymetric Attitude and Error Metrics] {0}(Time)", aChartField.Name);
                            
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // The default lookup is on PositionAttitudeAndQualityMessageType and
                            // is replaced for the attitude-only id. This keeps fieldInfo on the
                            // same type that the loop unmarshals, which GetValue requires.
                            FieldInfo fieldInfo = typeof(PositionAttitudeAndQualityMessageType).GetField(aChartField.Name);
                            if (aChartType.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_ATTITUDE_QUALITY)
                                fieldInfo = typeof(AttitudeAndQualityMessageType).GetField(aChartField.Name);

                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                // Initialized so both are definitely assigned after the if/else;
                                // each branch overwrites them.
                                double dValue = 0;
                                double dbTime = 0;
                                if (aChartType.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_POSITION_ATTITUDE_QUALITY)
                                {
                                    PositionAttitudeAndQualityMessageType jsfData = (PositionAttitudeAndQualityMessageType)JSFUtils.GetJSFObject(typeof(PositionAttitudeAndQualityMessageType), bytesSonarMessage);
                                    dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                    // Time comes from timeReceipt100ns through the one-argument
                                    // GetTimeInSeconds overload, not from a seconds and
                                    // nanoseconds pair.
                                    GetTimeInSeconds(jsfData.timeReceipt100ns, out dbTime);
                                }
                                else
                                {
                                    AttitudeAndQualityMessageType jsfData = (AttitudeAndQualityMessageType)JSFUtils.GetJSFObject(typeof(AttitudeAndQualityMessageType), bytesSonarMessage);
                                    dValue = Convert.ToDouble(fieldInfo.GetValue(jsfData));
                                    // The attitude-only struct supplies the same timeReceipt100ns
                                    // field, so both ids place X the same way.
                                    GetTimeInSeconds(jsfData.timeReceipt100ns, out dbTime);
                                }
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Both multibeam beam ids share this case and unmarshal the same BeamData
                    // struct; only the title differs.
                    case SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA:
                    case SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA_SNIPPETS:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            // Two independent ifs. Since the case admits only these two ids,
                            // exactly one of them assigns Title.
                            if ((int)SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA == aChartType.MessageId)
                                chartData.Title = "Plot: [11000- MB Beam Data] Time(MessageCount)";
                            if ((int)SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA_SNIPPETS == aChartType.MessageId)
                                chartData.Title = "Plot: [11006- MB Beam Snippet Data] Time(MessageCount)";
                            
                            // The time-versus-count plot reads a signed 64-bit count from the
                            // first eight body bytes.
                            createPlotFromTime100ns();
                        }
                        else
                        {
                            if ((int)SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA == aChartType.MessageId)
                                chartData.Title = string.Format("Plot: [11000- MB Beam Data] {0}(Time)", aChartField.Name);
                            if ((int)SonarMessageId.MULTIBEAM_MESSAGE_BEAM_DATA_SNIPPETS == aChartType.MessageId)
                                chartData.Title = string.Format("Plot: [11006- MB Beam Snippet Data] {0}(Time)", aChartField.Name);
                            
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // BeamData serves both ids, so the field list is the same for plain
                            // beam data and snippet messages.
                            FieldInfo fieldInfo = typeof(BeamData).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                BeamData beamData = (BeamData)JSFUtils.GetJSFObject(typeof(BeamData), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(beamData));
                                double dbTime = 0;
                                // X comes from the BeamData timestamp100ns field through the
                                // one-argument overload.
                                GetTimeInSeconds(beamData.timestamp100ns, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Phased array data follows the multibeam pattern, with its own
                    // PhasedArrayData struct.
                    case SonarMessageId.MULTIBEAM_MESSAGE_PHASED_ARRAY_DATA:
                        if ("- Time -".Equals(aChartField.Name))
                        {
                            chartData.Title = "Plot: [11001- Phased Array Data] Time(MessageCount)";
                            createPlotFromTime100ns();
                        }
                        else
                        {
                            chartData.Title = string.Format("Plot: [11001- Phased Array Data] {0}(Time)", aChartField.Name);
                            
                            chartData.LabelX = "Time (sec)";
                            chartData.LabelY = aChartField.DisplayName;
                            chartData.Values = new List<ChartPoint>();
                            // Looked up on PhasedArrayData, matching the object read in the loop.
                            FieldInfo fieldInfo = typeof(PhasedArrayData).GetField(aChartField.Name);
                            foreach (MessageHeaderDescriptor mhd in listMessageHeaderDescriptors)
                            {
                                fs.Seek(mhd.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(fs, out sonarMessageHeader, out bytesSonarMessage, errMsg => { AddLogRecord(errMsg); }, bufferSonarMessageHeader);

                                PhasedArrayData phasedArrayData = (PhasedArrayData)JSFUtils.GetJSFObject(typeof(PhasedArrayData), bytesSonarMessage);
                                double dValue = Convert.ToDouble(fieldInfo.GetValue(phasedArrayData));
                                double dbTime = 0;
                                // X comes from timestamp100ns, just as for beam data.
                                GetTimeInSeconds(phasedArrayData.timestamp100ns, out dbTime);
                                ChartPoint chartPoint = new ChartPoint { Channel = mhd.Channel, Subsystem = mhd.SubSystem, Point = new System.Windows.Point(dbTime, dValue) };
                                chartData.Values.Add(chartPoint);
                            }
                        }
                        break;
                    // Any message id without a case ends here with an ArgumentException naming the
                    // id and its MessageType. The using block still closes the file stream as the
                    // exception leaves it.
                    default:
                        throw new ArgumentException(string.Format("Cannot plot diagramm for this ChartType: {0} - {1}", aChartType.MessageId, aChartType.MessageType.ToString()));
                }
            }
            
            // If no descriptors matched, the chosen branch has still set Title and the labels, and
            // Values is an empty list.
            return chartData;
        }
    }
}
