/*
 * Scans the loaded JSF file for sonar status messages and reports changes in their health and
 * error flags. It also redraws the graphical view for the selected message: a time-against-angle
 * dot plot for bathymetric data, or a sample trace with text axis legends for acoustic samples.
 * Both paths reopen the file at `_strLoadedFileName` and seek to offsets stored in the message
 * header descriptors. `RebuildImageIfRequired` measures the font first and then builds the Y
 * legend, then the X legend, before writing the pixels. Two private helpers convert JSF time
 * stamps to seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using JSFFileViewer;

namespace JSFFileViewer
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Walks every indexed message in order and logs an error record whenever a status field
        /// differs from the value seen in the previous status message. The previous values are kept
        /// only for the length of one call.
        /// </summary>
        public void AddErrorMessage()
        {
            // Without a loaded file name or a header index there is nothing to seek into, so only
            // a log line is written.
            if (String.IsNullOrEmpty(_strLoadedFileName) || _collectionMessageHeaders == null)
            {
                AddLogRecord("Data file did not load");
                return;
            }
            

            byte[] itemBuffer;
            // One header buffer is made once and reused by each read in the loop.
            byte[] headerBuffer = JSFUtils.CreateBufferSonarMessageHeader();
            List<MessageHeaderDescriptor> messageHeaders = _collectionMessageHeaders.ToList();
            SonarMessageHeader header;

            // The file is held open across the whole scan so each status message costs only a seek
            // and a read.
            using (FileStream fs = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
            {
                 
                // These start as null so the first status message can be told apart from later
                // ones. Each later message is compared against these stored values.
                int? prevOverflowCount = null; 
                byte? prevSbPowerAmpTest = null;
                byte? prevHealthTemp = null;
                int? prevErrorStatus = null;

                foreach (MessageHeaderDescriptor messageHeader in messageHeaders)
                {
                    // `Enum.GetName` yields null for an id outside `SonarMessageId`, and
                    // interpolation then leaves the name blank.
                    var errMsgPrefix = $"Message Number: {messageHeader.MessageNumber} : {Enum.GetName(typeof(SonarMessageId), messageHeader.MessageId)} - ";
                    switch (messageHeader.MessageId)
                    {
                        case (int)SonarMessageId.SONAR_MESSAGE_STATUS:
                            Type messageType = typeof(SonarMessageStatus);
                            // The fields are looked up by name through reflection, and each value
                            // is then converted to int or byte.
                            FieldInfo overflow = messageType.GetField("OverflowCount");
                            FieldInfo sbPwrAmpTest = messageType.GetField("ServiceNeeded");
                            FieldInfo healthTemp = messageType.GetField("TemperatureStatus");
                            FieldInfo errorAlerts = messageType.GetField("RuntimeAlerts");

                            // Offsets come from the header index, so the stream is positioned at
                            // the start of this message before reading.
                            fs.Seek(messageHeader.Offset, SeekOrigin.Begin);
                            // Read errors are passed to the log through the callback.
                            JSFUtils.ReadJSFMessage(
                                fs,
                                out header,
                                out itemBuffer,
                                errMsg => { AddLogRecord(errMsg); return; },
                                headerBuffer);
                            // The buffer goes through `SkipKongsbergHeader` before it is decoded
                            // into a status structure.
                            itemBuffer = SkipKongsbergHeader(ref header, itemBuffer);
                            SonarMessageStatus status = (SonarMessageStatus)JSFUtils.GetJSFObject(typeof(SonarMessageStatus), itemBuffer);
                            int overflowCount = Convert.ToInt32(overflow.GetValue(status));
                            byte sbPowerAmpTest = Convert.ToByte(sbPwrAmpTest.GetValue(status));
                            byte temperatureStatus = Convert.ToByte(healthTemp.GetValue(status));
                            int errStatus = Convert.ToInt32(errorAlerts.GetValue(status));

                            // The first status message only records a baseline for the overflow
                            // count. Every later change is reported with the same text, whether
                            // the count rose or fell.
                            if (prevOverflowCount != overflowCount)
                            {
                                if (prevOverflowCount != null)
                                {
                                    AddErrRecord(errMsgPrefix + "overflow count increased, could be the result of a dropped ping or other internal events.");
                                }
                                prevOverflowCount = overflowCount;
                            }
                            // When the value first appears or changes, only the lowest set bit
                            // among 1, 2, 4, 8, 16, 32 and 128 is reported, because the checks
                            // form an else-if chain. For example, 6 (bits 2 and 4) gives only the
                            // secondary channel message. The later tests read
                            // `prevSbPowerAmpTest`, which was just set equal to `sbPowerAmpTest`.
                            if (prevSbPowerAmpTest == null || (prevSbPowerAmpTest != sbPowerAmpTest))
                            { 
                                prevSbPowerAmpTest = sbPowerAmpTest;
                                if ((sbPowerAmpTest & 1) == 1)
                                {
                                    AddErrRecord(errMsgPrefix + "SB Power amp feedback on channel 0 test failed.");
                                }
                                else if ((prevSbPowerAmpTest & 2) == 2)
                                {
                                    AddErrRecord(errMsgPrefix + "SB Power amp feedback on secondary channel (1) test failed.");
                                }
                                else if ((prevSbPowerAmpTest & 4) == 4)
                                {
                                    AddErrRecord(errMsgPrefix + "Interface card diagnostic failed.");
                                }
                                else if ((prevSbPowerAmpTest & 8) == 8)
                                {
                                    AddErrRecord(errMsgPrefix + "Health monitor sensors failed.");
                                }
                                else if ((prevSbPowerAmpTest & 16) == 16)
                                {
                                    AddErrRecord(errMsgPrefix + "Ambient temperature sensor check failed.");
                                }
                                else if ((prevSbPowerAmpTest & 32) == 32)
                                {
                                    AddErrRecord(errMsgPrefix + "Internal configuration error.");
                                }
                                else if ((prevSbPowerAmpTest & 128) == 128)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperature sensor failure suspected.");
                                }
                            }
                            // Bits 2, 4, 8, 16 and 32 are tested in rising order, and at most one
                            // message is written per change. A value of 0 or 1 writes nothing.
                            if (prevHealthTemp == null || prevHealthTemp != temperatureStatus)
                            {
                                prevHealthTemp = temperatureStatus;
                                if ((temperatureStatus & 2) == 2)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperature is below minimum possible value.");
                                }
                                else if ((temperatureStatus & 4) == 4)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperature is below recommended value.");
                                }
                                else if ((temperatureStatus & 8) == 8)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperture is above recommended value.");
                                }
                                else if ((temperatureStatus & 16) == 16)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperature is too high.");
                                }
                                else if ((temperatureStatus & 32) == 32)
                                {
                                    AddErrRecord(errMsgPrefix + "Temperature in above maximum possible value.");
                                }
                                
                            }
                            // Same change-only rule for the runtime alerts word, testing bits 1
                            // through 16384. When several are set, only the lowest is reported;
                            // for instance 0x0A gives "No network connection." and omits the
                            // recording file error.
                            if (prevErrorStatus == null || prevErrorStatus != errStatus)
                            {
                                prevErrorStatus = errStatus;
                                if ((prevErrorStatus & 1) == 1)
                                {
                                    AddErrRecord(errMsgPrefix + "Cannot find sonar acquisition device.");
                                }
                                else if ((prevErrorStatus & 2) == 2)
                                {
                                    AddErrRecord(errMsgPrefix + "No network connection.");
                                }
                                else if ((prevErrorStatus & 4) == 4)
                                {
                                    AddErrRecord(errMsgPrefix + "Password expired.");
                                }
                                else if ((prevErrorStatus & 8) == 8)
                                {
                                    AddErrRecord(errMsgPrefix + "Data recording file error.");
                                }
                                else if ((prevErrorStatus & 16) == 16)
                                {
                                    AddErrRecord(errMsgPrefix + "Serial port error.");
                                }
                                else if ((prevErrorStatus & 32) == 32)
                                {
                                    AddErrRecord(errMsgPrefix + "Time sync not active.");
                                }
                                else if ((prevErrorStatus & 64) == 64)
                                {
                                    AddErrRecord(errMsgPrefix + "System is out of the water.");
                                }
                                else if ((prevErrorStatus & 128) == 128)
                                {
                                    AddErrRecord(errMsgPrefix + "One PPS trigger In Event not active or at wrong rate.");
                                }
                                else if ((prevErrorStatus & 256) == 256)
                                {
                                    AddErrRecord(errMsgPrefix + "Container message received with non-recent time stamp.");
                                }
                                else if ((prevErrorStatus & 512) == 512)
                                {
                                    AddErrRecord(errMsgPrefix + "Power amp fault detected.");
                                }
                                else if ((prevErrorStatus & 1024) == 1024)
                                {
                                    AddErrRecord(errMsgPrefix + "CRC fault.");
                                }
                                else if ((prevErrorStatus & 2048) == 2048)
                                {
                                    AddErrRecord(errMsgPrefix + "Eletronics hot.");
                                }
                                else if ((prevErrorStatus & 4096) == 4096)
                                {
                                    AddErrRecord(errMsgPrefix + "SSL preamp sense error.");
                                }
                                else if ((prevErrorStatus & 8192) == 8192)
                                {
                                    AddErrRecord(errMsgPrefix + "SSH preamp sense error.");
                                }
                                else if ((prevErrorStatus & 16384) == 16384)
                                {
                                    AddErrRecord(errMsgPrefix + "No bathymetry calibration file.");
                                }
                            }

                            break;
                        // All other message types are skipped without reading their payload.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws `_bitmapGraphicalMessageData` for the selected message. Only bathymetric data
        /// and sonar sample messages produce an image; every other id leaves the bitmap unchanged.
        /// </summary>
        private void RebuildImageIfRequired()
        {
            if (SelectedMessageHeader == null)
            {
                return;
            }
            // A changed `FileName` only triggers a warning. Reading still uses
            // `_strLoadedFileName`, the file the header offsets were taken from.
            if (!_strLoadedFileName.Equals(FileName))
            {
                AddLogRecord("Warning: Filename has been changed since last load. Please load file again.");
            }
            if (SelectedMessageHeader.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_DATA && _bitmapGraphicalMessageData != null)
            {
                // Beam angle against time, one dot per charted sample
                int bathyWidth = _bitmapGraphicalMessageData.PixelWidth;
                int bathyHeight = _bitmapGraphicalMessageData.PixelHeight;
                // A fresh zeroed buffer of four bytes per pixel means every redraw starts from a
                // blank image.
                byte[] bathyPixels = new byte[bathyWidth * bathyHeight * 4];
                if (_listBathyChartValues.Count > 0)
                {
                    // Both axes are scaled from the data's own minimum and range. A range under
                    // 1e-06 puts every point in column 0 or on the bottom row.
                    double timeMin = _listBathyChartValues.Min(v => v.Item1);
                    double timeRange = _listBathyChartValues.Max(v => v.Item1) - timeMin;
                    double angleMin = _listBathyChartValues.Min(v => v.Item2);
                    double angleRange = _listBathyChartValues.Max(v => v.Item2) - angleMin;
                    foreach (var value in _listBathyChartValues)
                    {
                        // The full time range maps onto columns 0 to width−1. With width 400 and
                        // times 10 to 20, a time of 15 lands at x = (int)(399 × 5 / 10) = 199.
                        int x = timeRange < 1e-06 ? 0 : (int)((bathyWidth - 1) * (value.Item1 - timeMin) / timeRange);
                        // Row 0 is the top, so the scaled angle is subtracted from height−1 to put
                        // larger angles higher up.
                        int y = (bathyHeight - 1) - (angleRange < 1e-06 ? 0 : (int)((bathyHeight - 1) * (value.Item2 - angleMin) / angleRange));
                        // Only the first byte and the fourth byte of each four-byte pixel are set,
                        // to 127 and 255. The rest stay zero.
                        bathyPixels[4 * (x + y * bathyWidth)] = 127;
                        bathyPixels[4 * (x + y * bathyWidth) + 3] = 255;
                    }
                }
                // The whole buffer is written even when the list is empty, which clears the image.
                _bitmapGraphicalMessageData.WritePixels(new Int32Rect(0, 0, bathyWidth, bathyHeight), bathyPixels, bathyWidth * 4, 0, 0);
                return;
            }
            if (SelectedMessageHeader.MessageId != (int)SonarMessageId.SONAR_MESSAGE_SAMPLES)
            {
                return;
            }
            if (_bitmapGraphicalMessageData == null)
            {
                return;
            }
            SonarMessageHeader header;
            byte[] itemBuffer;
            byte[] headerBuffer = JSFUtils.CreateBufferSonarMessageHeader();
            // The file is closed before decoding, since only the item buffer is needed afterwards.
            using (FileStream fs = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
            {
                fs.Seek(SelectedMessageHeader.Offset, SeekOrigin.Begin);
                JSFUtils.ReadJSFMessage(
                    fs,
                    out header,
                    out itemBuffer,
                    errMsg => { AddLogRecord(errMsg); return; },
                    headerBuffer);
            }

            // The same buffer is decoded as a `JSFData` header and then passed with it to
            // `GetSamplesFromAcousticMessage`.
            JSFData message = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), itemBuffer);

            double[] samples;
            // A decoding failure is logged and the current image is left as it was.
            try
            {
                samples = GetSamplesFromAcousticMessage(itemBuffer, message);
            }
            catch (Exception ex)
            {
                AddLogRecord(ex.Message);
                return;
            }

            double sampleMin = samples.Min();
            double sampleMax = samples.Max();
            int width = _bitmapGraphicalMessageData.PixelWidth;
            int height = _bitmapGraphicalMessageData.PixelHeight;
            XWidth = _bitmapGraphicalMessageData.Width;
            double range = sampleMax - sampleMin;
            // Vertical scale in pixels per sample unit. With height 200 and samples from 0 to
            // 1000, it is 199/1000, so the maximum reaches the top row.
            double sampleMultiplier = range < 1e-06 ? 0 : (height - 1) / range;
            // The factor is below width−1 over the sample count, so x stays under width−1 for the
            // last sample. With 399 columns of room and 798 samples, two samples share each
            // column.
            double samplesPerPixel = (width - 1) / (double)samples.Length;

            byte[] bufferPixel = new byte[width * height * 4];
            // Records the first sample index that falls on each new column. The X legend uses
            // these indices as its labels.
            List<int> sampleNumbers = new List<int>();
            int lastX = -1;
            for (int i = 0; i < samples.Length; i++)
            {
                int x = (int)(samplesPerPixel * i);
                if (lastX != x)
                {
                    sampleNumbers.Add(i);
                }
                lastX = x;

                // Flips the scaled value so that larger samples sit nearer the top. With the scale
                // above, a sample of 500 lands on row 199 − 99 = 100.
                int sampleHeight = (height - 1) - (int)(sampleMultiplier * (samples[i] - sampleMin));

                int pixelPos = 4 * (x + sampleHeight * width);
                bufferPixel[pixelPos] = 127;
                bufferPixel[pixelPos + 3] = 255;
            }

            // A "." and a bold "3" are measured in the legend font to get character cell sizes.
            // The X legend is padded with dots, and its numbers are sized by the width of one
            // digit.
            FontFamily font = new FontFamily(XScaleFont);

            FormattedText dotText = new FormattedText(".", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(font, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), XScaleFontSize, Brushes.Black, new NumberSubstitution(), 1);
            FormattedText ftBoldNumber = new FormattedText("3", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(font, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), XScaleFontSize, Brushes.Black, new NumberSubstitution(), 1);
            Size dotSize = new Size(dotText.Width, dotText.Height);
            // The number cell takes its height from the dot text, so both legends step by the same
            // line height.
            Size numberSize = new Size(ftBoldNumber.Width, dotText.Height);
                
            // The legends are text properties built alongside the pixels. The bitmap itself is
            // written last.
            AddYLegend(sampleMax, sampleMin, numberSize);
            AddXLegend(dotSize, numberSize, sampleNumbers);

            _bitmapGraphicalMessageData.WritePixels(new Int32Rect(0, 0, width, height), bufferPixel, width * 4, 0, 0);
        }

        /// <summary>
        /// Builds a one-line ruler string about as many dots wide as fit in the image. Every 40th
        /// position becomes "|" followed by a sample index.
        /// </summary>
        private void AddXLegend(Size dotSize, Size numberSize, List<int> sampleNumbers)
        {
            int imgWidth = _bitmapGraphicalMessageData.PixelWidth;
            int imgHeight = _bitmapGraphicalMessageData.PixelHeight;
            // The number of dot characters that span the bitmap. With a 800-pixel image and
            // 4-pixel dots, that is 200.
            double floatDivision = imgWidth / dotSize.Width;
            int intDivision = (int)Math.Round(floatDivision);
            // Column labels per dot position. With 500 recorded column starts and 200 dots, each
            // dot stands for 2.5 entries.
            double sampleNumberDivision = sampleNumbers.Count / floatDivision;
            // The width of one digit measured in dots. It sets how many trailing dots a label must
            // overwrite.
            double whiteDotNumberFactor = numberSize.Width / dotSize.Width;
            string ret = "";
            int sampleNumber = 0;
            for (int i = 0; i < intDivision; i++)
            {
                if (i % 40 == 0)
                {
                    // Picks the column-start entry under this dot. At i = 40 with a factor of 2.5,
                    // that is entry 100; past the end, the last entry is used instead.
                    sampleNumber = (int)Math.Round(i * sampleNumberDivision);
                    string txt;
                    if (sampleNumber < sampleNumbers.Count)
                    {
                        txt = sampleNumbers[sampleNumber].ToString();
                    }
                    else
                    {
                        txt = sampleNumbers.Last().ToString();
                    }
                    if (i > 0)
                    {
                        // Trailing dots are removed so the label takes about the same width as the
                        // dots it replaces. With a digit two dots wide, a three-digit label
                        // removes round(3 × 2) + 1 = 7 dots before "|" is added.
                        int replaceLength = (int)Math.Round((txt.Length * whiteDotNumberFactor)) + 1;
                        int substringStart = ret.Length - replaceLength;
                        ret = ret.Remove(substringStart, replaceLength) + "|" + txt;
                    }
                    else
                    {
                        // The ruler always starts with the first recorded sample index.
                        ret += "|" + sampleNumbers[0].ToString();
                    }
                }
                else
                {
                    ret += ".";
                }
            }

            // The finished string is stored in `XAxisLegendValues`.
            XAxisLegendValues = ret;
        }

        /// <summary>
        /// Builds a multi-line Y axis string from `high` down to `low`. Every third line is
        /// labelled, and the other lines carry a bare tick.
        /// </summary>
        private void AddYLegend(double high, double low, Size txtSize)
        {
            int totalTextNumbers = (int)Math.Round((YHeight / txtSize.Height));
            int maxYLegendNumbers = totalTextNumbers / 3;
            // The value step between labels. For high 100, low 40 and 6 steps, the step is 10.
            double ratio = maxYLegendNumbers == 0 ? 0 : (high - low) / maxYLegendNumbers;
            StringBuilder sb = new StringBuilder();
            double currentHigh = high;
            for (int i = 0; i < totalTextNumbers; i++)
            {
                if (i % 3 == 0)
                {
                    sb.AppendLine("-" + currentHigh.ToString());
                    currentHigh -= ratio;
                }
                else
                {
                    sb.AppendLine("-");
                }
            }
            // A final line carrying `low` closes the scale, whatever the loop's last label was.
            sb.AppendLine(low.ToString());

            YAxisLegendValues = sb.ToString();
        }

        /// <summary>
        /// Computes a time in seconds from a JSF time stamp.
        /// 
        /// The timeSince1970 parameter contains the seconds elapsed since January 1, 1970. It is essentially the Unix time stamp.
        /// The nanoSeconds parameter contains the number of nanoseconds in the current second, which is the fractional seconds.
        /// </summary>
        /// <param name="timeSince1970">Unix time stamp</param>
        /// <param name="nanoseconds">fractional seconds</param>
        private void GetTimeInSeconds(uint timeSince1970, uint nanoseconds, out double time)
        { 
            DateTime epoch=new DateTime(1970, 1, 1,0,0,0,0);// January 1, 1970
            long startTick = epoch.Ticks;// Gets the number of ticks that represent the date and time of this instance.
            // Epoch ticks divided by 10,000,000 give 62,135,596,800 whole seconds from 1 January
            // of year 1 to the Unix epoch. The result is therefore counted from year 1, not from
            // 1970.
            time = startTick/10000000;
            // Nanoseconds become a fraction of a second. For example, 500,000,000 gives 0.5, so a
            // stamp of 1 s plus that fraction yields 62,135,596,801.5.
            double nanoSecond = nanoseconds * Math.Pow(10, -9);
            time = time + (timeSince1970 + nanoSecond);
        }
        /// <summary>
        /// Computes a time in seconds from a time stamp given in units of 100 nanoseconds since January 1, 1970.
        /// </summary>
        /// <param name="timestamp100ns">time stamp in units of 100 nanoseconds</param>
        private void GetTimeInSeconds(long timestamp100ns, out double time)
        {
            DateTime epoch=new DateTime(1970, 1, 1,0,0,0,0);// January 1, 1970
            long startTick = epoch.Ticks;// Gets the number of ticks that represent the date and time of this instance.
            // Uses the same year-1 offset as the other overload, so results from both overloads
            // can be compared.
            time = startTick/10000000;
            // One unit is 100 ns, so 15,000,000 units are 1.5 seconds, added on top of the epoch
            // offset.
            double seconds = timestamp100ns * Math.Pow(10, -7);
            time = time + seconds;
        }
    }
}
