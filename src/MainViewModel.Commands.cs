/*
 * Drives the viewer's commands and file processing. Browsing or loading a JSF file clears the
 * shared logs, the discontinuity lists and MessageHeaders, reads every message header into
 * MessageHeaders, and builds three on/off tables keyed by message id, subsystem and channel. A
 * view filter on the header collection shows a header only when all three tables enable it, and
 * each MessageFilterItem created here writes its toggle back into its table and refreshes the
 * view. Other commands export the loaded file's NMEA strings to a text file and open a chart
 * window. Two static loggers are shared by every instance and receive timestamped lines through
 * AddLogRecord.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ValdeNex.JSF.SDK.Core;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

namespace JSFFileViewer
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so all MainViewModel instances and static helpers share them; AddLogRecord
        /// writes each line to both, AddErrRecord writes only to errorLogger, and OnLoadFile clears
        /// both.
        /// </summary>
        private static readonly Logger logger = new Logger();
        private static readonly Logger errorLogger = new Logger();

        /// <summary>
        /// Turns one acoustic message payload into sample magnitudes. The JSFData header struct
        /// sits at the start of data, and the remaining bytes are read as elements of the type
        /// chosen by DataFormat, with one or two elements per sample. Throws FormatException for an
        /// unknown format code, or when the element count disagrees with jsfData.Samples.
        /// </summary>
        private static unsafe double[] GetSamplesFromAcousticMessage(byte[] data, JSFData jsfData)
        {
            Type type;
            int typeMultiple;            
            int count;
            short dataFormat = jsfData.DataFormat;
            // Formats 1, 7 and 9 take two values per sample, and formats 0, 2, 3, 4, 5, 6 and 8
            // take one; element size follows the chosen type: short is 2 bytes, int and float are
            // 4, and byte is 1.
            switch (dataFormat)
            {
                case 0:
                    type = typeof(short);
                    typeMultiple = 1;
                    break;
                case 1:
                    type = typeof(short);
                    typeMultiple = 2;
                    break;
                case 2:
                    type = typeof(short);
                    typeMultiple = 1;
                    break;
                case 3:
                    type = typeof(short);
                    typeMultiple = 1;
                    break;
                case 4:
                    type = typeof(short);
                    typeMultiple = 1;
                    break;
                case 5:
                    type = typeof(byte);
                    typeMultiple = 1;
                    break;
                case 6:
                    type = typeof(int);
                    typeMultiple = 1;
                    break;
                case 7:
                    type = typeof(float);
                    typeMultiple = 2;
                    break;
                case 8:
                    type = typeof(float);
                    typeMultiple = 1;
                    break;
                case 9:
                    type = typeof(short);
                    typeMultiple = 2;
                    break;
                default:
                    throw new FormatException(string.Format("Unknown format {0}", jsfData.DataFormat));
            }
            // Takes the bytes after the header, divides them by element size, then by values per
            // sample, using integer division: 100 payload bytes in format 1 give 100 / 2 / 2 = 25
            // samples, and a leftover byte or two is dropped.
            count = (data.Length - Marshal.SizeOf(jsfData)) / Marshal.SizeOf(type) / typeMultiple;
            // Guards the pointer loops below: reading goes ahead only when the header's sample
            // count equals what the buffer can hold.
            if (count != jsfData.Samples)
            {
                throw new FormatException(string.Format("nsamples mismatch {0} != {1}", count, jsfData.Samples));
            }
            double[] samples = new double[count];
            // Pins data so the typed pointers below stay valid; each branch starts reading
            // sizeof(JSFData) bytes in, just past the header.
            fixed (byte* ptr = data)
            {
                if (type == typeof(short))
                {
                    short* p = (short*)(ptr + sizeof(JSFData));
                    // Each sample uses two consecutive values and stores their magnitude, so
                    // values 3 and -4 give 5.
                    if (typeMultiple == 2)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v1 = *p;
                            p++;
                            double v2 = *p;
                            p++;
                            samples[i] = Math.Sqrt(v1 * v1 + v2 * v2);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v = *p;
                            p++;
                            // Single-value samples keep only the absolute value, so -7 becomes 7.
                            samples[i] = Math.Abs(v);
                        }
                    }
                }
                else if (type == typeof(float))
                {
                    // Same layout as the short branch, but each value is a 4-byte float.
                    float* p = (float*)(ptr + sizeof(JSFData));
                    if (typeMultiple == 2)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v1 = *p;
                            p++;
                            double v2 = *p;
                            p++;
                            samples[i] = Math.Sqrt(v1 * v1 + v2 * v2);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v = *p;
                            p++;
                            samples[i] = Math.Abs(v);
                        }
                    }
                }
                else if (type == typeof(byte))
                {
                    // Bytes are unsigned, so Math.Abs returns them unchanged.
                    byte* p = ptr + sizeof(JSFData);
                    if (typeMultiple == 2)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v1 = *p;
                            p++;
                            double v2 = *p;
                            p++;
                            samples[i] = Math.Sqrt(v1 * v1 + v2 * v2);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v = *p;
                            p++;
                            samples[i] = Math.Abs(v);
                        }
                    }
                }
                else if (type == typeof(int))
                {
                    // Same layout as the short branch, using 4-byte signed ints.
                    int* p = (int*)(ptr + sizeof(JSFData));
                    if (typeMultiple == 2)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v1 = *p;
                            p++;
                            double v2 = *p;
                            p++;
                            samples[i] = Math.Sqrt(v1 * v1 + v2 * v2);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double v = *p;
                            p++;
                            samples[i] = Math.Abs(v);
                        }
                    }
                }
            }
            return samples;
        }

        /// <summary>
        /// Recreates GraphicalMessageData at the element's new size as a 96 DPI premultiplied BGRA
        /// bitmap, then lets RebuildImageIfRequired redraw. Math.Max keeps both dimensions at 1
        /// pixel or more, so a collapsed element of width 0 still yields a 1-pixel bitmap rather
        /// than a zero-sized one.
        /// </summary>
        internal void ImageSizeChanged(SizeChangedEventArgs e)
        {
            GraphicalMessageData = new WriteableBitmap(Math.Max(1, (int)e.NewSize.Width), Math.Max(1, (int)e.NewSize.Height), 96, 96, PixelFormats.Pbgra32, null);
            RebuildImageIfRequired();
        }

        #region BrowseFileCommand
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance; the
        /// command parameter is ignored.
        /// </summary>
        public CommandRelay BrowseFileCommand
        {
            get
            {
                if (_commandBrowseFile == null)
                {
                    _commandBrowseFile = new CommandRelay((param) => OnBrowseFile());
                }
                return _commandBrowseFile;
            }
        }
        private void OnBrowseFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "JSF Files|*.jsf";
            dlg.Title = "Select JSF File to Open";
            // ShowDialog returns a nullable bool, and only true means a file was picked; a
            // cancelled dialog leaves FileName and the loaded data untouched.
            if (dlg.ShowDialog() == true)
            {
                FileName = dlg.FileName;
                OnLoadFile();
            }
        }
        #endregion

        #region LoadFileCommand
        public CommandRelay LoadFileCommand
        {
            get
            {
                if (_commandLoadFile == null)
                {
                    // The can-execute check goes to CanLoadFile, which requires a non-empty
                    // FileName that names an existing file.
                    _commandLoadFile = new CommandRelay((param) => OnLoadFile(), (param) => CanLoadFile());
                }
                return _commandLoadFile;
            }
        }
        #endregion

        #region DisplayErrorsCommand
        public CommandRelay DisplayErrorsCommand
        {
            get
            {
                if (_commandDisplayErrors == null)
                {
                    _commandDisplayErrors = new CommandRelay((param) => OnDisplayErrorMessages());
                }
                return _commandDisplayErrors;
            }
        }
        #endregion

        #region GenerateNMEACommand
        public CommandRelay GenerateNMEAFileCommand
        {
            get
            {
                if (_commandGenerateNMEAFile == null)
                {
                    _commandGenerateNMEAFile = new CommandRelay((param) => OnGenerateNMEAFile());
                }
                return _commandGenerateNMEAFile;
            }
        }

        /// <summary>
        /// Writes one text line for each NMEAString message of the loaded file to a file next to it
        /// ending in -NMEA.txt, then logs whether that output file exists.
        /// </summary>
        private void OnGenerateNMEAFile()
        {
            // Headers are read again from _strLoadedFileName instead of being taken from
            // MessageHeaders, so the list filters do not affect the export; read errors go to the
            // log.
            List<MessageHeaderDescriptor> navigationMessages = JSFUtils.LoadJSFHeaders(_strLoadedFileName, (errMsg) => AddLogRecord(errMsg)).FindAll((a) => a.MessageId == (short)JSFMessageID.NMEAString);
            byte[] rdBuffer = JSFUtils.CreateBufferSonarMessageHeader();
            SonarMessageHeader header;
            byte[] data;
            // Each payload starts with a DEVData struct and the NMEA text follows it, so writing
            // starts at this byte offset.
            int offsetNavigationData = Marshal.SizeOf(typeof(DEVData));
            if (navigationMessages.Count > 0)
            {
                // The output name drops the last four characters of _strFileName and appends
                // -NMEA.txt, so survey.jsf becomes survey-NMEA.txt; FileMode.Create replaces any
                // earlier export.
                using (var fs = File.Open(_strFileName.Substring(0, _strFileName.Length - 4) + "-NMEA.txt", FileMode.Create, FileAccess.Write))
                {
                    foreach (MessageHeaderDescriptor currentNavigationMessage in navigationMessages)
                    {
                        // The source file is reopened and moved to each message's recorded offset
                        // before reading; rdBuffer is shared by every read.
                        using (FileStream fsread = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
                        {
                            fsread.Seek(currentNavigationMessage.Offset, SeekOrigin.Begin);
                            JSFUtils.ReadJSFMessage(fsread, out header, out data, (errMsg) => AddLogRecord(errMsg), rdBuffer);
                        }

                        DEVData currentNavigationData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), data);

                        string time = string.Empty;
                        GetDateTimeString(currentNavigationData.Timestamp, out time);

                        // Each output line is this ASCII time prefix, then the raw NMEA bytes,
                        // then CR LF.
                        var timeStamp = Encoding.ASCII.GetBytes(string.Format("ValdeNex Time {0}, ", time));
                        fs.Write(timeStamp, 0, timeStamp.Length);

                        fs.Write(data, offsetNavigationData, data.Length - offsetNavigationData);
                        fs.WriteByte(0x0D);
                        fs.WriteByte(0x0A);
                    }
                }
            }
            // When there are no NMEA messages nothing is opened or written above, so this check
            // reports only whether such a file already exists.
            string outfile = _strFileName.Substring(0, _strFileName.Length - 4) + "-NMEA.txt";
            if (File.Exists(outfile))
            {
                AddLogRecord("Generated " + outfile);
            }
            else
            {
                AddLogRecord("Could not Generate " + outfile);
            }
        }
        #endregion


        private bool CanLoadFile()
        {
            return !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
        }

        /// <summary>
        /// Installs the predicate on the default view of _collectionMessageHeaders. A message id,
        /// subsystem or channel missing from its table counts as disabled, so that header is
        /// hidden.
        /// </summary>
        private void UpdateMessageProperties()
        {
            ((ListCollectionView)CollectionViewSource.GetDefaultView(_collectionMessageHeaders)).Filter = item =>
            {
                var d = (MessageHeaderDescriptor)item;
                return _dictMessageFilterId.ContainsKey(d.MessageId)
                    && _dictMessageFilterId[d.MessageId]
                    && _dictMessageFilterSS.ContainsKey(d.SubSystem)
                    && _dictMessageFilterSS[d.SubSystem]
                    && _dictMessageFilterCh.ContainsKey(d.Channel)
                    && _dictMessageFilterCh[d.Channel];
            };

            // Notifies bindings so the list and both counts are read again under the new filter.
            OnPropertyChanged("MessageHeaders");
            OnPropertyChanged("MessagesCount");
            OnPropertyChanged("FilteredMessagesCount");
        }

        /// <summary>
        /// Logs, discontinuity lists and MessageHeaders are cleared first so results from a
        /// previously loaded file do not mix with the new one.
        /// </summary>
        private void OnLoadFile()
        {
            errorLogger.Clear();
            logger.Clear();
            pingDiscontinuityMessageNumbers.Clear();
            timeDiscontinuityBySrcMessageNumbers.Clear();
            timeDiscontinuityBySSMessageNumbers.Clear();
            MessageHeaders.Clear();

            try
            {
                _strLoadedFileName = FileName;
                AddLogRecord("Loading file: " + _strLoadedFileName);
                // Fills MessageHeaders in place; errors met while reading are sent to the log
                // instead of thrown here.
                JSFUtils.LoadJSFHeaders(_strLoadedFileName, (errMsg) => AddLogRecord(errMsg), MessageHeaders);
                AddLogRecord("Building filters: " + FileName);

                // The tables must exist before UpdateMessageProperties installs the filter that
                // reads them, and before FindTimePingDiscontinuity receives the subsystem table.
                _dictMessageFilterId = BuildFilterTableById(MessageHeaders);
                // Creates one filter item per table key, sorted by key; each item's callback
                // copies its IsActive back into this table.
                FilterItemsId = _dictMessageFilterId.Keys.Select(k => new MessageFilterItem(k, mfi => OnFilterIdChanged(mfi))).OrderBy(mfi => mfi.MessageId).ToList();

                _dictMessageFilterSS = BuildFilterTableBySS(MessageHeaders);
                // In this list an item's MessageId holds a subsystem number, and in the channel
                // list below it holds a channel number.
                FilterItemsSS = _dictMessageFilterSS.Keys.Select(k => new MessageFilterItem(k, mfi => OnFilterSSChanged(mfi))).OrderBy(mfi => mfi.MessageId).ToList();

                _dictMessageFilterCh = BuildFilterTableByCh(MessageHeaders);
                FilterItemsCh = _dictMessageFilterCh.Keys.Select(k => new MessageFilterItem(k, mfi => OnFilterChChanged(mfi))).OrderBy(mfi => mfi.MessageId).ToList();

                UpdateMessageProperties();
                FindTimePingDiscontinuity(_dictMessageFilterSS);
                AddLogRecord("OK!");
            }
            catch (Exception ex)
            {
                // Any failure is logged with its full text and not rethrown; whatever was loaded
                // before the failure stays in place.
                AddLogRecord("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// The three handlers differ only in the table they update. Keys absent from the table are
        /// ignored; otherwise Refresh runs the filter predicate again over all headers and the
        /// filtered count is announced again.
        /// </summary>
        private void OnFilterIdChanged(MessageFilterItem mfi)
        {
            if (_dictMessageFilterId.ContainsKey(mfi.MessageId))
            {
                _dictMessageFilterId[mfi.MessageId] = mfi.IsActive;
                ((ListCollectionView)CollectionViewSource.GetDefaultView(MessageHeaders)).Refresh();
                OnPropertyChanged("FilteredMessagesCount");
            }
        }

        private void OnFilterSSChanged(MessageFilterItem mfi)
        {
            if (_dictMessageFilterSS.ContainsKey(mfi.MessageId))
            {
                _dictMessageFilterSS[mfi.MessageId] = mfi.IsActive;
                ((ListCollectionView)CollectionViewSource.GetDefaultView(MessageHeaders)).Refresh();
                OnPropertyChanged("FilteredMessagesCount");
            }
        }

        private void OnFilterChChanged(MessageFilterItem mfi)
        {
            if (_dictMessageFilterCh.ContainsKey(mfi.MessageId))
            {
                _dictMessageFilterCh[mfi.MessageId] = mfi.IsActive;
                ((ListCollectionView)CollectionViewSource.GetDefaultView(MessageHeaders)).Refresh();
                OnPropertyChanged("FilteredMessagesCount");
            }
        }

        /// <summary>
        /// Prefixes the message with local time and writes it to both loggers. The format is chosen
        /// so milliseconds are padded to three digits: 7 ms prints .007, 45 ms prints .045 and 123
        /// ms prints .123. Hours, minutes and seconds are not padded, so 9:05:03.007 prints as
        /// 9:5:3.007.
        /// </summary>
        public static void AddLogRecord(string aLogMessage)
        {
            var now = DateTime.Now;
            string messageFormat = now.Millisecond < 10 ? "{0}:{1}:{2}.00{3} >> {4}" : now.Millisecond < 100 ? "{0}:{1}:{2}.0{3} >> {4}" : "{0}:{1}:{2}.{3} >> {4}";
            errorLogger.AddLogMessage(string.Format(messageFormat, now.Hour, now.Minute, now.Second, now.Millisecond, aLogMessage));
            logger.AddLogMessage(string.Format(messageFormat, now.Hour, now.Minute, now.Second, now.Millisecond, aLogMessage));
        }

        /// <summary>
        /// Goes only to errorLogger, with an Error: prefix and no timestamp.
        /// </summary>
        private void AddErrRecord(string aErrMessage)
        {
            var messageFormat = "Error: ";
            errorLogger.AddLogMessage(messageFormat + aErrMessage);
        }

        /// <summary>
        /// Members are numbered from 0; LAST_SITUATION_ID comes last with value 30, the count of
        /// members before it.
        /// </summary>
        public enum Situations
        {
            Altitude,
            CableAngle,
            CableOut,
            CableTension,
            CableVelocity,
            Course,
            Depth,
            Heading,
            Heave,
            IceDraft,
            KP,
            Layback,
            NavigationPosition,
            Pitch,
            Pressure,
            Roll,
            Salinity,
            SedimentSoundSpeed1,
            SedimentSoundSpeed2,
            Speed,
            WaterSoundSpeed,
            WaterTemperature,
            Clearance,
            StarboardVelocity,
            ForwardVelocity,
            DownVelocity,
            Yaw,
            ReflectionCoefficient,
            NorthingEastingPosition,
            HeaveCompensatedDepth,
            LAST_SITUATION_ID
        }

        #region DisplayDataChartCommand
        public CommandRelay DisplayDataChartCommand
        {
            get
            {
                if (_commandDisplayDataChart == null)
                {
                    _commandDisplayDataChart = new CommandRelay((param) => OnDisplayDataChart());
                }
                return _commandDisplayDataChart;
            }
        }

        /// <summary>
        /// Builds chart data for the selected chart type and field and shows it in a new window.
        /// With no values, a message box explains why and no window opens; any exception is logged
        /// and shown instead of being passed on.
        /// </summary>
        private void OnDisplayDataChart()
        {
            try
            {
                ChartData cd = CreateChartData(SelectedChartType, SelectedChartField);
                if (cd.Values.Count < 1)
                {
                    var msg = "There is not enough data to create diagram";
                    AddLogRecord(msg);
                    MessageBox.Show(msg);
                    return;
                }
                WindowChart window = new WindowChart();
                window.VM.SetChartData(cd);
                window.Show();
            }
            catch (Exception ex)
            {
                var msg = "Cannot display chart: " + ex.ToString();
                AddLogRecord(msg);
                MessageBox.Show(msg);
            }
        }

        #endregion


    }
}
