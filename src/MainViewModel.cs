/*
 * Backs the main window of a JSF message file viewer. It holds the open file path, which is saved
 * to user settings, along with the parsed message header collection, the current selection and the
 * chart options, and raises property-change notifications for the UI. Choosing a chart type
 * rebuilds the list of chartable fields by reflecting over the public numeric fields of that
 * type's message class. Each of the three filter lists (message id, subsystem, channel) is paired
 * with a tri-state select-all flag: setting the flag to true or false pushes that state onto every
 * item, and UpdateSelectAll* recomputes the flag from the items. A discontinuity scan rereads the
 * loaded file one message at a time and records message numbers where ping numbers or timestamps
 * jump, grouped by channel, subsystem or message source.
 */
using JSFFileViewer.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace JSFFileViewer
{
    /// <summary>
    /// MainViewModel - JSF Viewer main view model
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Full path of file being viewed
        /// </summary>
        private string _strFileName = string.Empty;

        /// <summary>
        /// Chart types
        /// </summary>
        private List<ChartType> _listChartTypes = BuildListChartTypes();

        /// <summary>
        /// Backing field for XWidth. It is compared with != on a double, so any change in value,
        /// however small, raises a notification.
        /// </summary>
        private double _xWidth = 0;
        
        /// <summary>
        /// XScaleFontSize, XScaleFont and YHeight are plain auto-properties. Assigning them after
        /// binding raises no PropertyChanged, unlike the backed properties further down.
        /// </summary>
        public double XScaleFontSize { get; set; } = 8;

        public string XScaleFont { get; set; } = "Segoe UI";

        public int YHeight { get; set; } = 300;

        /// <summary>
        /// Stays null until the UI picks a chart type, and until then ChartFields holds the initial
        /// empty list.
        /// </summary>
        private ChartType _chartTypeSelected = null;

        /// <summary>
        /// Chart fields
        /// </summary>
        private List<ChartField> _listChartFields = new List<ChartField>();

        /// <summary>
        /// Changing SelectedChartType rebuilds ChartFields but does not reset this field, so it can
        /// still refer to a field from the previous type's list.
        /// </summary>
        private ChartField _chartFieldSelected = null;

        /// <summary>
        /// Header descriptors for all of the messages found in the opened full
        /// </summary>
        private ObservableCollection<MessageHeaderDescriptor> _collectionMessageHeaders = new ObservableCollection<MessageHeaderDescriptor>();

        /// <summary>
        /// The SelectedMessageHeader setter ignores null, so once a header has been selected this
        /// field can only move to another non-null header through the setter.
        /// </summary>
        private MessageHeaderDescriptor _messageHeaderDescriptorSelected = null;
        /// <summary>
        /// Refreshed from UnitUtil.FieldUnit each time a new header is selected, keyed by that
        /// header's MessageId, before OnSelectedMessageHeaderChanged runs.
        /// </summary>
        private Dictionary<string, string> messageFieldUnit;

        /// <summary>
        /// Select all subsystem entries state
        /// </summary>
        private bool? _selectAllSS = false;

        /// <summary>
        /// Select all channel entries state
        /// </summary>
        private bool? _selectAllCh = false;

        /// <summary>
        /// Select all message ID entries state
        /// </summary>
        private bool? _selectAllId = false;

        /// <summary>
        /// List of messageId IDs that can be filtered in or out of the view
        /// </summary>
        private List<MessageFilterItem> _listFilterItemsId = new List<MessageFilterItem>();

        /// <summary>
        /// List of subsystem IDs that can be filtered in or out of the view
        /// </summary>
        private List<MessageFilterItem> _listFilterItemsSS = new List<MessageFilterItem>();

        /// <summary>
        /// List of channel IDs that can be filtered in or out of the view
        /// </summary>
        private List<MessageFilterItem> _listFilterItemsCh = new List<MessageFilterItem>();

        private string _strMessageDetails = string.Empty;

        /// <summary>
        /// FindTimePingDiscontinuity adds the message number of the later message of each pair
        /// whose ping numbers do not step by exactly one. That method only ever appends to this
        /// list.
        /// </summary>
        private readonly List<Int32> pingDiscontinuityMessageNumbers = new List<int>();
        private string _strPingDiscontinuity = string.Empty;

        /// <summary>
        /// Message numbers where consecutive sonar or bathymetric timestamps within one subsystem
        /// differ by more than one second or go backwards.
        /// </summary>
        private readonly List<Int32> timeDiscontinuityBySSMessageNumbers = new List<int>();
        private string _strTimeDiscontinuityBySS = string.Empty;

        /// <summary>
        /// Message numbers where consecutive timestamps from the same device message source differ
        /// by more than one or go backwards.
        /// </summary>
        private readonly List<Int32> timeDiscontinuityBySrcMessageNumbers = new List<int>();
        private string _strTimeDiscontinuityBySrc = string.Empty;

        private string _strMessageBinaryContent = string.Empty;

        /// <summary>
        /// Read-only access to the logger instance. There is no setter, so callers cannot replace
        /// it.
        /// </summary>
        public Logger Logger
        {
            get
            {
                return logger;
            }
        }

        public Logger ErrorLogger
        {
            get
            {
                return errorLogger;
            }
        }

        /// <summary>
        /// Initial legend strings shown before any chart values are produced. The setters below
        /// replace them and notify only when the text actually differs.
        /// </summary>
        private string _xAxisValues = "|";
        private string _yAxisValues = ".";

        /// <summary>
        /// Table of messageId IDs to filter boolean values
        /// </summary>
        private Dictionary<int, bool> _dictMessageFilterId = new Dictionary<int, bool>();

        /// <summary>
        /// Table of subsystem IDs to filter boolean values
        /// </summary>
        private Dictionary<int, bool> _dictMessageFilterSS = new Dictionary<int, bool>();

        /// <summary>
        /// Table of channel IDs to filter boolean values
        /// </summary>
        private Dictionary<int, bool> _dictMessageFilterCh = new Dictionary<int, bool>();
                               
        /// <summary>
        /// Last loaded filename with time stamp appended
        /// </summary>
        private string _strLoadedFileName = string.Empty;

        private WriteableBitmap _bitmapGraphicalMessageData;

        private LogWindow errorLogWin;

        private CommandRelay _commandBrowseFile;
        private CommandRelay _commandLoadFile;
        private CommandRelay _commandDisplayErrors;
        private CommandRelay _commandGenerateNMEAFile;
        private CommandRelay _commandDisplayDataChart;
        #endregion

        #region Properties

        /// <summary>
        /// Get/Set full path of file being viewed
        /// </summary>
        public string FileName
        {
            get { return _strFileName; }
            set
            {
                // The saved setting is only written when the value changes. When the constructor
                // restores a last file name that differs from the empty initial value, it takes
                // this path and saves that same name again.
                if (_strFileName != value)
                {
                    _strFileName = value;

                    // Remember the last file opened
                    Settings.Default.LastFileName = _strFileName;
                    Settings.Default.Save();

                    OnPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Get the list of chart types
        /// </summary>
        public List<ChartType> ChartTypes
        {
            get { return _listChartTypes; }
        }

        /// <summary>
        /// Get/Set the chart type selected in the UI
        /// </summary>
        public ChartType SelectedChartType
        {
            get { return _chartTypeSelected; }
            set
            {
                // Reference comparison, so reselecting the same ChartType instance does not
                // rebuild the field list.
                if (_chartTypeSelected != value)
                {
                    _chartTypeSelected = value;
                    OnPropertyChanged("SelectedChartType");
                    // If building the field list throws, the error is logged and ChartFields keeps
                    // its previous list. The exception does not reach the UI binding.
                    try
                    {
                        ChartFields = BuildListChartFields(_chartTypeSelected);
                    }
                    catch (Exception ex)
                    {
                        AddLogRecord("Cannot build list of chart fields: " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set a list of fields available for charting based on the 
        /// selected chart type
        /// </summary>
        public List<ChartField> ChartFields
        {
            get { return _listChartFields; }
            set
            {
                // Lists are compared by reference, so assigning a new list with the same contents
                // still raises ChartFields.
                if (_listChartFields != value)
                {
                    _listChartFields = value;
                    OnPropertyChanged("ChartFields");
                }
            }
        }

        /// <summary>
        /// Get/Set the chart field selected in the UI
        /// </summary>
        public ChartField SelectedChartField
        {
            get { return _chartFieldSelected; }
            set
            {
                if (_chartFieldSelected != value)
                {
                    _chartFieldSelected = value;
                    OnPropertyChanged("SelectedChartField");
                }
            }
        }

        /// <summary>
        /// Get/Set the header descriptors for all of the messages found in the opened full
        /// </summary>
        public ObservableCollection<MessageHeaderDescriptor> MessageHeaders
        {
            get { return _collectionMessageHeaders; }
            set
            {
                // Only replacing the whole collection instance reaches UpdateMessageProperties.
                // Adding or removing items in the existing collection does not pass through this
                // setter.
                if (_collectionMessageHeaders != value)
                {
                    _collectionMessageHeaders = value;
                    UpdateMessageProperties();
                }
            }
        }

        /// <summary>
        /// Get/Set the message header descriptor for the 
        /// selected JSF message
        /// </summary>
        public MessageHeaderDescriptor SelectedMessageHeader
        {
            get { return _messageHeaderDescriptorSelected; }
            set
            {
                // A null value is ignored, so the current selection cannot be cleared through this
                // property.
                if (_messageHeaderDescriptorSelected != value &&
                    value != null)
                {
                    _messageHeaderDescriptorSelected = value;

                    // The unit table is looked up before OnSelectedMessageHeaderChanged, so that
                    // handler already sees units for the new message id. The property-change
                    // notification is raised last, after the handler has run.
                    UnitUtil.FieldUnit.TryGetValue(_messageHeaderDescriptorSelected.MessageId, out messageFieldUnit);

                    OnSelectedMessageHeaderChanged();

                    OnPropertyChanged("SelectedMessageHeader");
                } 
            }
        }

        /// <summary>
        /// Get the count of all messages available in the loaded JSF file
        /// </summary>
        public int MessagesCount
        {
            // Counts every parsed header regardless of filters. No change notification is tied to
            // this property here.
            get { return _collectionMessageHeaders.Count; }
        }

        /// <summary>
        /// Get the count of filtered messages displayed in the UI 
        /// </summary>
        public int FilteredMessagesCount
        {
            get 
            {
                // Uses the default view that WPF creates for the bound collection, so the count
                // reflects the filter currently applied to that view. For example, 500 headers
                // with two message ids hidden could report 320.
                ListCollectionView collectionView =
                    (ListCollectionView)CollectionViewSource.GetDefaultView(MessageHeaders);

                // GetDefaultView returns null when MessageHeaders is null, which yields a count of
                // zero instead of an exception.
                if (collectionView == null)
                {
                    return 0;
                }

                return collectionView.Count;
            }
        }

        /// <summary>
        /// Get/Set select all subsystem entries state
        /// </summary>
        public bool? SelectAllSS
        {
            get { return _selectAllSS; }
            set
            {
                // The tri-state flag only touches the items when it becomes true or false. When it
                // becomes null (some active, some not), only the flag changes and the items keep
                // their individual states.
                if (_selectAllSS != value)
                {
                    _selectAllSS = value;
                    OnPropertyChanged("SelectAllSS");
                    // For example, setting true on a list of three items with one inactive makes
                    // all three active. The checkbox and the items then agree until an item is
                    // toggled and UpdateSelectAllSS recomputes the flag.
                    if (_selectAllSS == true)
                    {
                        SelectAll(_listFilterItemsSS, true);
                    }
                    else if (_selectAllSS == false)
                    {
                        SelectAll(_listFilterItemsSS, false);
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set select all channel entries state
        /// </summary>
        public bool? SelectAllCh
        {
            get { return _selectAllCh; }
            set
            {
                if (_selectAllCh != value)
                {
                    _selectAllCh = value;
                    OnPropertyChanged("SelectAllCh");
                    if (_selectAllCh == true)
                    {
                        SelectAll(_listFilterItemsCh, true);
                    }
                    else if (_selectAllCh == false)
                    {
                        SelectAll(_listFilterItemsCh, false);
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set select all message ID entries state
        /// </summary>
        public bool? SelectAllId
        {
            get { return _selectAllId; }
            set
            {
                if (_selectAllId != value)
                {
                    _selectAllId = value;
                    OnPropertyChanged("SelectAllId");
                    if (_selectAllId == true)
                    {
                        SelectAll(_listFilterItemsId, true);
                    }
                    else if (_selectAllId == false)
                    {
                        SelectAll(_listFilterItemsId, false);
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set list of message ID IDs that can be filtered in or out
        /// of the view
        /// </summary>
        public List<MessageFilterItem> FilterItemsId
        {
            get { return _listFilterItemsId; }
            set
            {
                if (_listFilterItemsId != value)
                {
                    // Replacing the list resynchronizes SelectAllId from the new items. Because
                    // the computed state already matches the items, the SelectAll call that this
                    // triggers leaves them unchanged.
                    _listFilterItemsId = value;
                    OnPropertyChanged("FilterItemsId");
                    UpdateSelectAllId();
                }
            }
        }

        /// <summary>
        /// Get/Set list of subsystem IDs that can be filtered in or out
        /// of the view
        /// </summary>
        public List<MessageFilterItem> FilterItemsSS
        {
            get { return _listFilterItemsSS; }
            set
            {
                if (_listFilterItemsSS != value)
                {
                    _listFilterItemsSS = value;
                    OnPropertyChanged("FilterItemsSS");
                    UpdateSelectAllSS();
                }
            }
        }

        /// <summary>
        /// Get/Set list of channel IDs that can be filtered in or out
        /// of the view
        /// </summary>
        public List<MessageFilterItem> FilterItemsCh
        {
            get { return _listFilterItemsCh; }
            set
            {
                if (_listFilterItemsCh != value)
                {
                    _listFilterItemsCh = value;
                    OnPropertyChanged("FilterItemsCh");
                    UpdateSelectAllCh();
                }
            }
        }

        /// <summary>
        /// Get/Set message details
        /// </summary>
        public string MessageDetails
        {
            get { return _strMessageDetails; }
            set
            {
                // Same pattern for each string property below: it compares by value, stores the
                // text and notifies only on an actual change, so assigning identical text raises
                // nothing.
                if (_strMessageDetails != value)
                {
                    _strMessageDetails = value;
                    OnPropertyChanged("MessageDetails");
                }
            }
        }

        /// <summary>
        /// Get/Set ping discontinuity
        /// </summary>
        public string PingDiscontinuity
        {
            get { return _strPingDiscontinuity; }
            set
            {
                if (_strPingDiscontinuity != value)
                {
                    _strPingDiscontinuity = value;
                    OnPropertyChanged("PingDiscontinuity");
                }
            }
        }

        /// <summary>
        /// Get/Set time discontinuity by subsystem
        /// </summary>
        public string TimeDiscontinuityBySS
        {
            get { return _strTimeDiscontinuityBySS; }
            set
            {
                if (_strTimeDiscontinuityBySS != value)
                {
                    _strTimeDiscontinuityBySS = value;
                    OnPropertyChanged("TimeDiscontinuityBySS");
                }
            }
        }

        /// <summary>
        /// Get/Set time discontinuity by messages sources
        /// </summary>
        public string TimeDiscontinuityBySrc
        {
            get { return _strTimeDiscontinuityBySrc; }
            set
            {
                if (_strTimeDiscontinuityBySrc != value)
                {
                    _strTimeDiscontinuityBySrc = value;
                    OnPropertyChanged("TimeDiscontinuityBySrc");
                }
            }
        }

        /// <summary>
        /// Get/Set message binary content
        /// </summary>
        public string MessageBinaryContent
        {
            get { return _strMessageBinaryContent; }
            set
            {
                if (_strMessageBinaryContent != value)
                {
                    _strMessageBinaryContent = value;
                    OnPropertyChanged("MessageBinaryContent");
                }
            }
        }

        /// <summary>
        /// Get/Set message header graphical image
        /// </summary>
        public WriteableBitmap GraphicalMessageData
        {
            get { return _bitmapGraphicalMessageData; }
            set
            {
                if (_bitmapGraphicalMessageData != value)
                {
                    _bitmapGraphicalMessageData = value;
                    OnPropertyChanged("GraphicalMessageData");
                }
            }
        }

        /// <summary>
        /// Get/Set x axis tic values
        /// </summary>
        public string XAxisLegendValues
        {
            get { return _xAxisValues; }
            set
            {
                if (_xAxisValues != value)
                {
                    _xAxisValues = value;
                    OnPropertyChanged("XAxisLegendValues");
                }
            }
        }

        /// <summary>
        /// Get/Set y axis tic values
        /// </summary>
        public string YAxisLegendValues
        {
            get { return _yAxisValues; }
            set
            {
                if (_yAxisValues != value)
                {
                    _yAxisValues = value;
                    OnPropertyChanged("YAxisLegendValues");
                }
            }
        }

        public double XWidth
        {
            get
            {
                return _xWidth;
            }
            set
            {
                // Exact double comparison. Values that differ only by rounding still count as a
                // change.
                if (_xWidth != value)
                {
                    _xWidth = value;
                    OnPropertyChanged("XWidth");
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Contructor
        /// </summary>
        public MainViewModel()
        {
            // Initialize the view model
            RestoreAppSettings();
        }

        #endregion

        #region App Settings
        /// <summary>
        /// Load previouly saved application user settings.
        /// </summary>
        private void RestoreAppSettings()
        {
            // Restore file last opened
            FileName = Settings.Default.LastFileName;
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Build the filtering table for messageId ids
        /// </summary>
        /// <param name="aMessageHeaderDescriptors"> Headers parsed from the JSF file dtata
        /// </param>
        /// <returns> Lookup table of message ids to message enabled flags (T/F)</returns>
        private static Dictionary<Int32, bool> BuildFilterTableById(
            IEnumerable<MessageHeaderDescriptor> aMessageHeaderDescriptors)
        {
            // Each distinct MessageId appears once and starts enabled. For example, headers with
            // ids 80, 80 and 3000 give {80: true, 3000: true}. The ContainsKey check keeps Add
            // from throwing on repeats.
            Dictionary<Int32, bool> filterTable = new Dictionary<Int32, bool>();

            foreach (MessageHeaderDescriptor desc in aMessageHeaderDescriptors)
            {
                if (!filterTable.ContainsKey(desc.MessageId))
                {
                    filterTable.Add(desc.MessageId, true);
                }
            }

            return filterTable;
        }

        /// <summary>
        /// Build the filtering table for subsystem ids
        /// </summary>
        /// <param name="aMessageHeaderDescriptors"> Headers parsed from the JSF file data
        /// </param>
        /// <returns> Lookup table of message ids to subsystem enabled flags (T/F)</returns>
        private static Dictionary<Int32, bool> BuildFilterTableBySS(
            IEnumerable<MessageHeaderDescriptor> aMessageHeaderDescriptors)
        {
            // Same construction keyed by SubSystem: every distinct subsystem seen in the headers
            // starts enabled.
            Dictionary<Int32, bool> filterTable = new Dictionary<Int32, bool>();

            foreach (MessageHeaderDescriptor desc in aMessageHeaderDescriptors)
            {
                if (!filterTable.ContainsKey(desc.SubSystem))
                {
                    filterTable.Add(desc.SubSystem, true);
                }
            }

            return filterTable;
        }

        /// <summary>
        /// Build the filtering table for channel ids
        /// </summary>
        /// <param name="aMessageHeaderDescriptors"> Headers parsed from the JSF file dtata
        /// </param>
        /// <returns>Lookup table of message ids to channel enabled flags (T/F)</returns>
        private static Dictionary<Int32, bool> BuildFilterTableByCh(
            IEnumerable<MessageHeaderDescriptor> aMessageHeaderDescriptors)
        {
            // Same construction keyed by Channel. An empty header sequence gives an empty table.
            Dictionary<Int32, bool> filterTable = new Dictionary<Int32, bool>();

            foreach (MessageHeaderDescriptor desc in aMessageHeaderDescriptors)
            {
                if (!filterTable.ContainsKey(desc.Channel))
                {
                    filterTable.Add(desc.Channel, true);
                }
            }

            return filterTable;
        }

        #endregion

        #region Chart capabilities

        /// <summary>
        /// Builds a list of chart types
        /// </summary>
        /// <returns> List of chart type instances</returns>
        private static List<ChartType> BuildListChartTypes()
        {
            // Builds a fresh list on each call. Each entry pairs a display name and message id
            // with the class whose public numeric fields BuildListChartFields reflects over. Two
            // entries share BeamData, so both offer the same fields.
            List<ChartType> chartTypes = new List<ChartType>()
            {
                new ChartType() { Name = "Sonar", MessageId = 80, MessageType = typeof(JSFData) },
                new ChartType() { Name = "SAS", MessageId = 86, MessageType = typeof(SASData) },
                new ChartType() { Name = "Pitch\\Roll Data", MessageId = 2020, MessageType = typeof(PitchRollData) },
                new ChartType() { Name = "Pressure Sensors", MessageId = 2060, MessageType = typeof(DEVPressure) },
                new ChartType() { Name = "Reflection Coefficient", MessageId = 2071, MessageType = typeof(DEVReflectionCoefficientType) },
                new ChartType() { Name = "Doppler Velocity Log", MessageId = 2080, MessageType = typeof(DEVDVL) },
                new ChartType() { Name = "ET Doppler Velocity Log", MessageId = 2081, MessageType = typeof(DEVETDVLType) },
                new ChartType() { Name = "Situation Message", MessageId = 2090, MessageType = typeof(DEVSituation) },
                new ChartType() { Name = "Bathymetric Data", MessageId = 3000, MessageType = typeof(BathymetricDataMessageType) },
                new ChartType() { Name = "Bathymetric Attitude", MessageId = 3001, MessageType = typeof(AttitudeMessageType) },
                new ChartType() { Name = "Bathymetric Pressure", MessageId = 3002, MessageType = typeof(PressureMessageType) },
                new ChartType() { Name = "Bathymetric Altitude", MessageId = 3003, MessageType = typeof(AltitudeMessageType) },
                new ChartType() { Name = "Bathymetric Position", MessageId = 3004, MessageType = typeof(PositionMessageType) },
                new ChartType() { Name = "Bathymetric Status", MessageId = 3005, MessageType = typeof(StatusMessageType) },
                new ChartType() { Name = "Bathymetric Position, Attitude, and Error Metrics", MessageId = 3006, MessageType = typeof(PositionAttitudeAndQualityMessageType) },
                new ChartType() { Name = "Bathymetric Attitude and Error Metrics", MessageId = 3007, MessageType = typeof(AttitudeAndQualityMessageType) },
                new ChartType() { Name = "MB Beam Data", MessageId = 11000, MessageType = typeof(BeamData) },
                new ChartType() { Name = "MB Phased Array Data", MessageId = 11001, MessageType = typeof(PhasedArrayData) },
                new ChartType() { Name = "MB Beam Data Snippets", MessageId = 11006, MessageType = typeof(BeamData) }
            };

            return chartTypes;
        }

        /// <summary>
        /// Build a list of chart fields based on chart user selected chart type
        /// </summary>
        /// <param name="aChartType"> User selected chart type instance </param>
        /// <returns> List of fields to chart values for </returns>
        private static List<ChartField> BuildListChartFields(ChartType aChartType)
        {
            // A null chart type or message type returns an empty list, without even the Time entry
            // that is added further down.
            List<ChartField> listChartFields = new List<ChartField>();

            if (aChartType == null || aChartType.MessageType == null)
            {
                return listChartFields;
            }

            // Only fields declared with exactly one of these primitive numeric types are
            // chartable. bool, enum, array and struct fields are skipped, because their FieldType
            // is not a key in the dictionary.
            List<Type> listValueTypes = new List<Type>()
            {
                typeof(byte),
                typeof(Int16),
                typeof(Int32),
                typeof(Int64),
                typeof(sbyte),
                typeof(UInt16),
                typeof(UInt32),
                typeof(UInt64),
                typeof(Single),
                typeof(decimal),
                typeof(Double)
            };

            // The dictionary maps each type to itself and serves only as a fast membership test.
            Dictionary<Type, Type> dictTypeFilter =
                listValueTypes.ToDictionary(t => t);

            // GetFields with no arguments returns only public fields, so private fields and
            // properties of the message class never appear as chart options.
            FieldInfo[] fiFields = aChartType.MessageType.GetFields();
            foreach (FieldInfo fi in fiFields)
            {
                if (dictTypeFilter.ContainsKey(fi.FieldType))
                {
                    // Case-sensitive Contains means "altitudeMilliseconds" contains "second" and
                    // is dropped by the name filter below. This branch adds it back for the
                    // reflection-coefficient message only. Because it does not stop the filter
                    // from running, the field is still checked again.
                    if (aChartType.MessageId == (int)SonarMessageId.DEVICE_MESSAGE_REFLECTION_COEFFICIENT)
                    {
                        if (fi.Name == "altitudeMilliseconds")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = fi.Name,
                                FieldInfo = fi
                            });
                        }
                    }

                    // Field names containing any of these case-sensitive fragments are excluded.
                    // For example, "TimeSince1970" is dropped by "1970", while "NMEASeconds"
                    // survives because it contains "Second" with a capital S, not "second".
                    if ( !(fi.Name.Contains("Flag")) && !(fi.Name.Contains("flag")) && !(fi.Name.Contains("LSB")) && !(fi.Name.Contains("MSB")) &&
                         !(fi.Name.Contains("Reserved")) && !(fi.Name.Contains("reserved")) && !(fi.Name.Contains("1970")) && !(fi.Name.Contains("second")) )
                    {
                        // The NMEA fields keep their field name in Name but get a readable
                        // DisplayName. Every other numeric field uses its own name for both.
                        if (fi.Name == "NMEACourse")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Course",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEASpeed")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Speed",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEAHour")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Position Fix Hour",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEAMinutes")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Position Fix Minutes",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEASeconds")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Position Fix Seconds",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEADay")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Position Fix Day",
                                FieldInfo = fi
                            });
                        }
                        else if (fi.Name == "NMEAYear")
                        {
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = "Position Fix Year",
                                FieldInfo = fi
                            });
                        }
                        else
                        {
                            // Default case: any other numeric field that passed the name filter is
                            // offered under its own name.
                            listChartFields.Add(new ChartField()
                            {
                                Name = fi.Name,
                                DisplayName = fi.Name,
                                FieldInfo = fi
                            });
                        }
                    }
                }
            }

            // Always allow charting by date\time
            listChartFields.Add(new ChartField()
            {
                Name = "- Time -",
                DisplayName = "- Time -"
            });

            // Allow charting by average, RMS, max for sonar data
            if (aChartType.MessageType.Equals(typeof(JSFData)))
            {
                // These synthetic entries have no FieldInfo, so whatever consumes a ChartField
                // must recognize them by Name instead of reading a field.
                listChartFields.Add(new ChartField()
                {
                    Name = "- Average -",
                    DisplayName = "- Average -"
                });
                listChartFields.Add(new ChartField()
                {
                    Name = "- RMS -",
                    DisplayName = "- RMS -"
                });
                listChartFields.Add(new ChartField()
                {
                    Name = "- Max -",
                    DisplayName = "- Max -"
                });
            }

            // Sorting uses Name, not DisplayName, with culture-sensitive string comparison.
            // Renamed NMEA fields are therefore placed by their field names, and the synthetic
            // entries are mixed in by their dashed names.
            listChartFields.Sort((ChartField cf1, ChartField cf2) => cf1.Name.CompareTo(cf2.Name));

            return listChartFields;
        }

        #endregion

        #region Filtering capabilities

        /// <summary>
        /// Select\deselect all filter entries in a given filter list
        /// </summary>
        /// <param name="filterList"> List of filter entries </param>
        /// <param name="select"> true or select all, false for deselect all
        private static void SelectAll(List<MessageFilterItem> filterList, bool select)
        {
            // Sets IsActive directly on each item in place. An empty list is left as it is.
            filterList.ForEach(i => i.IsActive = select);
        }

        /// <summary>
        /// Determine if all filters are active in a given filter list
        /// </summary>
        /// <param name="filterList"> List of filter entries </param>
        /// <returns> true if all items are active in the list otherwise false</returns>
        private static bool? IsFilterListActive(List<MessageFilterItem> filterList)
        {
            // Both checks scan the list. The non-short-circuit & is harmless because both values
            // are already computed booleans.
            bool anyIsActive = filterList.Any(i => i.IsActive);
            bool anyNotActive = filterList.Any(i => !i.IsActive);

            // A mix of active and inactive items gives null (indeterminate). All inactive gives
            // false, and all active gives true. For example, [on, off, on] gives null.
            if (anyIsActive & anyNotActive)
            {
                return null;
            }
            else if (anyNotActive)
            {
                return false;
            }

            // An empty list matches neither condition and returns true.
            return true;
        }

        /// <summary>
        /// Recomputes the subsystem select-all flag from the items, for example after one item was
        /// toggled. When the result is true or false, the setter's SelectAll call reapplies the
        /// state the items already have.
        /// </summary>
        public void UpdateSelectAllSS()
        {
            SelectAllSS = IsFilterListActive(_listFilterItemsSS);
        }

        public void UpdateSelectAllCh()
        {
            SelectAllCh = IsFilterListActive(_listFilterItemsCh);
        }

        public void UpdateSelectAllId()
        {
            SelectAllId = IsFilterListActive(_listFilterItemsId);
        }

        #endregion

        /// <summary>
        /// Highest discontinuity by ping number for deeper analysis 
        /// </summary>
        private void FindTimePingDiscontinuity(
            Dictionary<int, bool> aDictMessageFilterSS)
        {
            // Reparses every header from the last loaded file. Errors reported during this read go
            // to an empty handler and are discarded.
            List<MessageHeaderDescriptor> listHeaderDescriptors =
                JSFUtils.LoadJSFHeaders(_strLoadedFileName, new ReportErrorHandler((result) => { }));

            // The first two passes use these two message ids. The list is replaced before the
            // third pass.
            List<System.Int32> messageID = new List<Int32>() { 80,3000 };

            // Results are written only to the console and to the message-number lists. The
            // PingDiscontinuity text properties are not updated here.
            Console.WriteLine();
            Console.WriteLine("Ping number discontinuity: ");
            //Find PingNumber
            foreach (Int32 ID in messageID)
            {
                // FindAll keeps the order of listHeaderDescriptors. The consecutive-pair checks
                // below therefore compare messages in the order LoadJSFHeaders returned them.
                List<MessageHeaderDescriptor> listHeaderDescriptorsId = listHeaderDescriptors.FindAll((MessageHeaderDescriptor definition) => { return (definition.MessageId == ID); });

                // One buffer is created for each id and passed to every ReadJSFMessage call for
                // that id.
                byte[] headerBufferSonar = JSFUtils.CreateBufferSonarMessageHeader();

                if (listHeaderDescriptorsId.Count > 0)
                {
                    // Channels come from the keys of _dictMessageFilterCh, whatever their enabled
                    // flag is. Channels absent from that table are not scanned.
                    foreach (KeyValuePair<int, bool> ch in _dictMessageFilterCh)
                    {
                        List<Tuple<int,int>> pingNumbers = new List<Tuple<int, int>>();
                        foreach (MessageHeaderDescriptor headerDescriptor in listHeaderDescriptorsId.FindAll((MessageHeaderDescriptor definition) => { return (definition.Channel == ch.Key); }))
                        {
                            SonarMessageHeader sonarMessageHeader;
                            byte[] sonarMessageBlock;                          
                            // The file is opened and closed again for every message, then
                            // positioned at that message's recorded offset before reading.
                            using (FileStream inFile = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
                            {
                                inFile.Seek(headerDescriptor.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(inFile, out sonarMessageHeader, out sonarMessageBlock, new ReportErrorHandler((result) => { }), headerBufferSonar);
                            }

                            // Every block for both ids in this pass is read as JSFData, and
                            // PingNumber is fetched by reflection.
                            JSFData jsf = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), sonarMessageBlock);
                            object result = jsf.GetType().GetField("PingNumber").GetValue(jsf);
                            // Goes through ToString and Int32.Parse. A ping number beyond the
                            // Int32 range would throw OverflowException.
                            pingNumbers.Add(Tuple.Create<int, int>(headerDescriptor.MessageNumber, Int32.Parse(result.ToString())));
                        }
                        for(int i = 0; i < pingNumbers.Count - 1; i++)
                        {
                            int pingDif = pingNumbers[i + 1].Item2 - pingNumbers[i].Item2;
                            // Any step other than exactly +1 is flagged, including repeats and
                            // decreases. For example, pings 10, 11, 13, 13 flag the third message
                            // (step 2) and the fourth (step 0). The number recorded is that of the
                            // later message.
                            if(pingDif > 1 || pingDif < 1)
                            {
                                pingDiscontinuityMessageNumbers.Add(pingNumbers[i + 1].Item1);
                                Console.Write(pingNumbers[i + 1].Item1.ToString()+" ");
                            }
                        }
                    }
                }
            }

            //Find discontinuity by SS
            Console.WriteLine("time continuity by subsystem ");

            // Only the keys of the subsystem table are used. A subsystem marked false is still
            // scanned.
            foreach (KeyValuePair<Int32, bool> ss in aDictMessageFilterSS)
            {
                foreach (Int32 msgId in messageID)
                {
                    // Groups by subsystem and message id together, so timestamps of the two ids
                    // are never compared with each other.
                    List<MessageHeaderDescriptor> listHeaderDescriptorsSS = listHeaderDescriptors.FindAll((MessageHeaderDescriptor definition) => { return (definition.SubSystem == ss.Key && definition.MessageId == msgId); });
                    byte[] headerBufferSonar = JSFUtils.CreateBufferSonarMessageHeader();
                    if (listHeaderDescriptorsSS.Count > 0)
                    {
                        List<Tuple<int, double>> times = new List<Tuple<int, double>>();
                        foreach (MessageHeaderDescriptor headerDescriptor in listHeaderDescriptorsSS)
                        {
                            SonarMessageHeader sonarMessageHeader;
                            byte[] sonarMessageBlock;
                            using (FileStream inFile = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
                            {
                                inFile.Seek(headerDescriptor.Offset, SeekOrigin.Begin);
                                JSFUtils.ReadJSFMessage(inFile, out sonarMessageHeader, out sonarMessageBlock, new ReportErrorHandler((result) => { }), headerBufferSonar);
                            }
                        
                            if (headerDescriptor.MessageId == (int)SonarMessageId.SONAR_MESSAGE_SAMPLES)
                            {
                                var jsf = (JSFData)JSFUtils.GetJSFObject(typeof(JSFData), sonarMessageBlock);
                                Type jsfType = jsf.GetType();

                                // Whole seconds plus GetMilliSecond divided by 1000.0. For
                                // example, 1000 and 250 give 1000.25. A TimeSince1970 value above
                                // Int32.MaxValue would make Int32.Parse throw.
                                double seconds = Int32.Parse(jsfType.GetField("TimeSince1970").GetValue(jsf).ToString()) + GetMilliSecond(jsfType, jsf)/1000.0;
                                times.Add(Tuple.Create<int, double>(headerDescriptor.MessageNumber, seconds));
                            }
                            if (headerDescriptor.MessageId == (int)SonarMessageId.BATHYMETRIC_MESSAGE_DATA)
                            {
                                // The first four bytes of the block are read as seconds and the
                                // next four as nanoseconds, in the machine's byte order as
                                // BitConverter does. A block shorter than eight bytes throws.
                                UInt32 timeSince1970 = BitConverter.ToUInt32(sonarMessageBlock, 0);
                                UInt32 nanoseconds = BitConverter.ToUInt32(sonarMessageBlock, 4);

                                double sec = 0;
                                GetTimeInSeconds(timeSince1970, nanoseconds, out sec);

                                times.Add(Tuple.Create<int, double>(headerDescriptor.MessageNumber, sec));
                            }                       
                        }
                        for (int i = 0; i < times.Count - 1; i++)
                        {
                            double timeDif = times[i + 1].Item2 - times[i].Item2;
                            // A gap of more than one second, or any step backwards, is flagged.
                            // For example, times 100.0, 100.5 and 102.0 flag only the third
                            // message, because its gap is 1.5.
                            if (timeDif > 1 || timeDif < 0)
                            {
                                timeDiscontinuityBySSMessageNumbers.Add(times[i + 1].Item1);
                                Console.Write(times[i + 1].Item1.ToString() + " ");
                            }
                        }
                    }
                }
            }

            Console.WriteLine();
            Console.WriteLine("time continuity by message source ");
            // messageID is reassigned to a new list. The lambda in the FindAll below captures the
            // variable, so it sees these six ids.
            messageID.Clear();
            messageID = new List<Int32>() { 2000,2002,2020,2043,2060,2100 };          
            // Used as a set of the distinct MessageSource values met while reading. The bool
            // values are never consulted.
            Dictionary<UInt32, bool> dictMessageFilterSource = new Dictionary<UInt32, bool>();
            List<KeyValuePair<UInt32, Tuple<int, UInt32> >> sourceTimes = new List<KeyValuePair<UInt32, Tuple<int, UInt32> >>();

           List<MessageHeaderDescriptor> listHeaderDescriptorsSrc = listHeaderDescriptors.FindAll((MessageHeaderDescriptor definition) => { return (messageID.Contains(definition.MessageId)); });

            if (listHeaderDescriptorsSrc.Count > 0)
            {
                byte[] headerBufferSonar = JSFUtils.CreateBufferSonarMessageHeader();
               
                foreach (MessageHeaderDescriptor headerDescriptor in listHeaderDescriptorsSrc)
                {
                    SonarMessageHeader sonarMessageHeader;
                    byte[] sonarMessageBlock;

                    using (FileStream inFile = File.Open(_strLoadedFileName, FileMode.Open, FileAccess.Read))
                    {
                        inFile.Seek(headerDescriptor.Offset, SeekOrigin.Begin);
                        JSFUtils.ReadJSFMessage(inFile, out sonarMessageHeader, out sonarMessageBlock, new ReportErrorHandler((result) => { }), headerBufferSonar);
                    }

                    // Every block matched here is read as DEVData, and MessageSource and Timestamp
                    // are pulled by reflection.
                    DEVData devData = (DEVData)JSFUtils.GetJSFObject(typeof(DEVData), sonarMessageBlock);
                    Type jsfType = devData.GetType();
                    UInt32 msgSrc = UInt32.Parse(jsfType.GetField("MessageSource").GetValue(devData).ToString());
                    Timestamp timestamp = (Timestamp)jsfType.GetField("Timestamp").GetValue(devData);

                    // The dictionary is mutated in place, so the returned reference is not needed.
                    BuildFilterTableBySource(dictMessageFilterSource, msgSrc);
                    // Keeps the source, message number and Timestamp.Time of each message in file
                    // order, ready for grouping by source below.
                    sourceTimes.Add(new KeyValuePair<uint, Tuple<int, uint> >(msgSrc, Tuple.Create<int, UInt32>(headerDescriptor.MessageNumber, timestamp.Time)));
                }

                foreach (KeyValuePair<uint, bool> item in dictMessageFilterSource)
                {
                    List<Tuple<int, UInt32>> times = new List<Tuple<int, UInt32>>();
                    // Scans the whole list once per source to gather that source's times, keeping
                    // file order.
                    foreach (KeyValuePair<uint, Tuple<int, UInt32>> sourceTime in sourceTimes)
                    {
                        if (sourceTime.Key == item.Key)
                        {
                            times.Add(sourceTime.Value);                                   
                        }
                    }
                    for (int i = 0; i < times.Count - 1; i++)
                    {                       
                        // The subtraction is unsigned and then cast to int. A backwards step such
                        // as 5 followed by 3 wraps to 4294967294 and casts to -2, so it is still
                        // caught by the < 0 test.
                        int timeDif = (int)(times[i + 1].Item2 - times[i].Item2);
                        // A difference of more than one Timestamp.Time unit, or a backwards step,
                        // flags the later message.
                        if (timeDif > 1 || timeDif < 0)
                        {
                            timeDiscontinuityBySrcMessageNumbers.Add(times[i + 1].Item1);                           
                            Console.Write(times[i + 1].Item1.ToString() + " ");
                        }
                    }
                }                
            }
        }

        private static Dictionary<UInt32, bool> BuildFilterTableBySource(
           Dictionary<UInt32, bool> aDictMessageFilterSource, UInt32 aSource)
        {
            // Adds each source once, enabled. Repeated sources leave the table unchanged, and the
            // same dictionary instance is returned.
            if (!aDictMessageFilterSource.ContainsKey(aSource))
            {
                aDictMessageFilterSource.Add(aSource, true);
            }

            return aDictMessageFilterSource;
        }
    }
}
