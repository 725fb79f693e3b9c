/*
 * Provides a small settings panel that drives a separate log window and writes the collected
 * events to a file. A caller first runs SetBasicParametersAndEvetns, which fixes the column set,
 * creates the shared event list and the LogForm that reads it, and hooks the parent form. AddEvent
 * then appends to that list and tells the window to update. Three drop-downs choose whether the
 * window is shown, which event type it lists, and whether the file is appended to. Their indices
 * are mirrored in a hidden text box as "display;filter;overwrite", which is the value saved and
 * restored through SaveLoadProperty. WriteLogFile writes the same events either through Excel
 * automation or as semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace pelnovel
{
    public class Log : UserControl
    {
        #region Fields
        /// <summary>
        /// File extensions added after "_" + FileName when the log file path is built.
        /// </summary>
        private const string csv = ".csv";
        private const string excel = ".xlsx";

        /// <summary>
        /// Localization keys that GetText turns into the type label stored on each event; the same
        /// raw keys are also the filter drop-down items.
        /// </summary>
        private const string info = "albl_Info";
        private const string error = "albl_Error";
        private const string warning = "albl_Warning";

        private const int excelCellId = 3;
        /// <summary>
        /// Width of the Excel data block: one column per EventProperties member (seven), so any
        /// combination of visible columns fits. It also sets how far the colouring of warning and
        /// error rows reaches.
        /// </summary>
        private const int excelCellMessage = 7;

        /// <summary>
        /// Only passed on to LogForm.
        /// </summary>
        private Tekla.Structures.Model.Model model;
        private CSLocalization localization;
        private LogForm logForm;

        /// <summary>
        /// Re-entrancy guard, true by default. A handler clears it while it rewrites the settings
        /// text or the drop-downs, so the change events this raises do not write the settings back
        /// again.
        /// </summary>
        private bool controlFormsChanged;

        /// <summary>
        /// Created in SetBasicParametersAndEvetns and handed to LogForm by reference, so events
        /// added or cleared here are what the window shows. It is null until that call.
        /// </summary>
        private List<LogEvent> events;

        /// <summary>
        /// Localization key for the window caption, looked up through the caller's localization
        /// rather than the control's own.
        /// </summary>
        private string logFormCaption;

        private string fileName;
        private string filePath;

        /// <summary>
        /// Selected index of the overwrite drop-down. At 0, each write replaces the file; any other
        /// value appends to an existing CSV file or opens an existing workbook.
        /// </summary>
        private int fileOverwrite;

        #region Columns

        /// <summary>
        /// Parallel lists built together by FormatToCorrectProperties. Position i in both names the
        /// same column, so the writers can index titles and values alike.
        /// </summary>
        List<EventProperties> visibleProperties;
        List<string> allEventTitles;

        /// <summary>
        /// Read only by FormatToCorrectProperties, so changes made after
        /// SetBasicParametersAndEvetns do not alter the columns.
        /// </summary>
        bool showEventType;
        bool showProcessGuid;
        bool showEvent;
        bool showParentGuid;
        bool showParentName;
        bool showParentProfile;
        bool showSummary;

        #endregion Columns

        #region Controls

        private IContainer components = null;
        private ComboBox comboBoxExcel;
        private Label labelExcel;
        private Label labelFilterType;
        private ComboBox comboBoxFilterType;
        private ComboBox comboBoxDisplayLog;
        private Label labelDisplayLog;
        private TextBox textBoxSettings;

        #endregion Controls
        #endregion Fields

        #region Enums

        public enum EventType
        {
            All,
            INFO,
            ERROR,
            WARNING
        }

        public enum EventProperties
        {
            EVENT_TYPE,
            PROCESS_GUID,
            EVENT,
            PARENT_GUID,
            PARENT_NAME,
            PARENT_PROFILE,
            SUMMARY
        }

        #endregion Enums

        #region Constructor
        /// <summary>
        /// The defaults give four columns: type, process GUID, event and summary. The control's own
        /// localization is created with an empty argument; the caller's localization is used only
        /// for the window caption.
        /// </summary>
        public Log()
        {
            InitializeComponent();

            fileOverwrite = 0;

            controlFormsChanged = true;

            ShowEventType = true;
            ShowProcessGuid = true;
            ShowEvent = true;
            ShowParentGuid = false;
            ShowParentName = false;
            ShowParentProfile = false;
            ShowSummary = true;

            localization = new CSLocalization("");
        }
        #endregion Constructor

        #region Properties

        #region Columns
        [Category("pelnovel log columns")]
        [Description("Gets or sets show event type")]
        [DefaultValue(true)]
        public bool ShowEventType
        {
            get { return showEventType; }
            set { showEventType = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show process guid")]
        [DefaultValue(true)]
        public bool ShowProcessGuid
        {
            get { return showProcessGuid; }
            set { showProcessGuid = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show event")]
        [DefaultValue(true)]
        public bool ShowEvent
        {
            get { return showEvent; }
            set { showEvent = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show parent GUID")]
        [DefaultValue(false)]
        public bool ShowParentGuid
        {
            get { return showParentGuid; }
            set { showParentGuid = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show parent name")]
        [DefaultValue(false)]
        public bool ShowParentName
        {
            get { return showParentName; }
            set { showParentName = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show parent profile")]
        [DefaultValue(false)]
        public bool ShowParentProfile
        {
            get { return showParentProfile; }
            set { showParentProfile = value; }
        }

        [Category("pelnovel log columns")]
        [Description("Gets or sets show summary")]
        [DefaultValue(true)]
        public bool ShowSummary
        {
            get { return showSummary; }
            set { showSummary = value; }
        }

        #endregion Columns

        [Category("pelnovel")]
        [Description("Gets or sets log form caption")]
        public string LogFormCaption
        {
            get { return logFormCaption; }
            set { logFormCaption = value; }
        }

        [Category("pelnovel")]
        [Description("Gets or sets log file name")]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        [Category("pelnovel")]
        [Description("Gets or sets log file path")]
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// Exposes the hidden settings text, e.g. "1;3;0". Assigning it fires
        /// textBoxSettings_TextChanged, which pushes the three indices into the drop-downs.
        /// </summary>
        [Category("pelnovel")]
        [Description("This must remain empty")]
        public string SaveLoadProperty
        {
            get { return textBoxSettings.Text; }
            set { textBoxSettings.Text = value; }
        }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Needs to be called before adding log events
        /// </summary>
        public void SetBasicParametersAndEvetns(Tekla.Structures.Model.Model model, CSLocalization toolLocalization)
        {
            // ParentForm must already be set, so this runs once the control sits on its form.
            // Order matters below: the column lists must exist before the window receives them,
            // and the event list must exist before LogForm is given it.
            ParentForm.FormClosing += new FormClosingEventHandler(LogForm_FormClosing);
            ParentForm.Resize += new EventHandler(ParentFormResize);

            this.model = model;

            FormatToCorrectProperties();

            events = new List<LogEvent>();

            // The window starts filtered by the filter drop-down index, cast straight to
            // EventType. The item order (all, info, error, warning) matches the enum.
            logForm = new LogForm(this.model, localization, events, (EventType)comboBoxFilterType.SelectedIndex);

            logForm.Text = toolLocalization.GetText(logFormCaption);

            logForm.SetColumnsVisibility(visibleProperties);

            localization.Localize(this);

            logForm.Show(Tekla.Structures.TeklaStructures.MainWindow);

            // Shows or hides the window according to the display drop-down.
            RefreshLogForm();
        }

        public void AddEvent(EventType type, String guid, String message, String summary, String parentGUID, String parentName, String parentProfile)
        {
            String typeString = "";

            // Each event keeps both its EventType and a localized label. EventType.All falls to
            // the default branch and is labelled as info.
            switch (type)
            {
                case EventType.INFO:
                    typeString = localization.GetText(info);
                    break;

                case EventType.ERROR:
                    typeString = localization.GetText(error);
                    break;

                case EventType.WARNING:
                    typeString = localization.GetText(warning);
                    break;

                default:
                    typeString = localization.GetText(info);
                    break;
            }


            // The first event of an empty log is preceded by a "Log_started" info row carrying the
            // current time, so after a clear the next event starts the log again. The window is
            // notified after each addition.
            if (events.Count == 0)
            {
                events.Add(new LogEvent(EventType.INFO, localization.GetText(info), string.Empty, localization.GetText("Log_started") + "     " + DateTime.Now.ToString(), string.Empty, string.Empty, string.Empty, string.Empty));
                logForm.AddLogFormText();
            }


            events.Add(new LogEvent(type, typeString, guid, message, summary, parentGUID, parentName, parentProfile));
            logForm.AddLogFormText();
        }

        /// <summary>
        /// The parent GUID, name and profile are stored as empty strings.
        /// </summary>
        public void AddEvent(EventType type, String guid, String message, String summary)
        {
            AddEvent(type, guid, message, summary, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Empties both the window and the shared list. With startNow the "Log_started" row is
        /// added at once; otherwise AddEvent adds it with the next event.
        /// </summary>
        public void ClearLogText(bool startNow = false)
        {
            logForm.ClearLogText();

            events.Clear();

            if (startNow)
            {
                events.Add(new LogEvent(EventType.INFO, localization.GetText(info), string.Empty, localization.GetText("Log_started") + "     " + DateTime.Now.ToString(), string.Empty, string.Empty, string.Empty, string.Empty));
                logForm.AddLogFormText();
            }
        }

        /// <summary>
        /// Writes the whole current event list in one go, to a file named from FilePath and
        /// FileName.
        /// </summary>
        public void WriteLogFile()
        {
            // Excel is used only when its COM ProgID is registered; otherwise the log is written
            // as semicolon-separated text. Where there is no COM at all (Mono), the lookup throws
            // NotImplementedException, which means the same.
            Type excelType = null;
            try { excelType = Type.GetTypeFromProgID("Excel.Application"); } catch (NotImplementedException) { }
            if (excelType == null)
            {
                WriteLogFileAsCSV();
            }
            else
            {
                WriteLogFileAsExcel();
            }
        }
        #endregion Public methods

        #region Private methods

        #region Control events

        /// <summary>
        /// Restores the drop-downs from the settings text. Setting SelectedIndex raises the
        /// drop-down handlers; with the guard cleared they skip rewriting the text but still apply
        /// window visibility, filter and overwrite mode.
        /// </summary>
        private void textBoxSettings_TextChanged(object sender, EventArgs e)
        {
            if (controlFormsChanged)
            {
                controlFormsChanged = false;

                string[] settings = textBoxSettings.Text.Split(';');

                SetControlsFromSettings(settings);

                controlFormsChanged = true;
            }
        }

        /// <summary>
        /// Rewrites only the first slot of the settings text. When the text does not have exactly
        /// three parts (for example, when empty), it is rebuilt with zeros: choosing index 1 gives
        /// "1;0;0". Setting the text raises textBoxSettings_TextChanged, which the cleared guard
        /// turns into a no-op.
        /// </summary>
        private void comboBoxDisplayLog_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (controlFormsChanged)
            {
                controlFormsChanged = false;

                string[] settings = textBoxSettings.Text.Split(';');

                if (settings.Length == 3)
                {
                    settings[0] = comboBoxDisplayLog.SelectedIndex.ToString();

                    SetSettingsFromControls(settings);
                }
                else
                {
                    textBoxSettings.Text = comboBoxDisplayLog.SelectedIndex.ToString() + ";0;0";
                }

                controlFormsChanged = true;
            }

            // Runs whether or not the guard was set, so a restore from settings also shows or
            // hides the window.
            RefreshLogForm();
        }

        /// <summary>
        /// Same slot update for the middle value: "1;0;0" with index 2 becomes "1;2;0".
        /// </summary>
        private void comboBoxFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (controlFormsChanged)
            {
                controlFormsChanged = false;

                string[] settings = textBoxSettings.Text.Split(';');

                if (settings.Length == 3)
                {
                    settings[1] = comboBoxFilterType.SelectedIndex.ToString();

                    SetSettingsFromControls(settings);
                }
                else
                {
                    textBoxSettings.Text = "0;" + comboBoxFilterType.SelectedIndex.ToString() + ";0";
                }

                controlFormsChanged = true;
            }

            // The index is cast to EventType, relying on the item order matching the enum, so
            // index 2 filters to ERROR.
            logForm.SetAllowedTypes = (EventType)comboBoxFilterType.SelectedIndex;
        }

        /// <summary>
        /// Third slot: "0;0;0" with index 1 becomes "0;0;1".
        /// </summary>
        private void comboBoxExcel_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (controlFormsChanged)
            {
                controlFormsChanged = false;

                string[] settings = textBoxSettings.Text.Split(';');

                if (settings.Length == 3)
                {
                    settings[2] = comboBoxExcel.SelectedIndex.ToString();

                    SetSettingsFromControls(settings);
                }
                else
                {
                    textBoxSettings.Text = "0;0;" + comboBoxExcel.SelectedIndex.ToString();
                }

                controlFormsChanged = true;
            }

            // Applied on every change, including during a restore, so the write mode follows the
            // loaded settings.
            fileOverwrite = comboBoxExcel.SelectedIndex;
        }

        #endregion Control events

        #region Form 

        /// <summary>
        /// Index 1 places the window flush against the right edge of the parent form, tops aligned,
        /// shows it and redraws its text. Every other index, including -1 for no selection, hides
        /// it.
        /// </summary>
        private void RefreshLogForm()
        {
            int state = comboBoxDisplayLog.SelectedIndex;

            // show
            if (state == 1)
            {
                logForm.Location = new Point(ParentForm.Location.X + ParentForm.Size.Width, ParentForm.Location.Y);
                logForm.Visible = true;

                logForm.RefreshLogFormText();
            }
            else
            {
                logForm.Visible = false;
            }
        }

        /// <summary>
        /// Keeps the window in step with the parent: it is minimized along with the parent and set
        /// back to normal when the parent is normal or maximized. The window itself is never
        /// maximized here.
        /// </summary>
        private void ParentFormResize(object sender, EventArgs e)
        {
            if (ParentForm.WindowState == FormWindowState.Minimized)
            {
                logForm.WindowState = FormWindowState.Minimized;
            }
            else if (ParentForm.WindowState == FormWindowState.Normal || ParentForm.WindowState == FormWindowState.Maximized)
            {
                logForm.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Hooked to the parent form's FormClosing, not to the log window's. The parent gets focus
        /// back before the window is disposed.
        /// </summary>
        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (logForm != null)
            {
                ParentForm.Focus();
                logForm.Dispose();
            }
        }

        #endregion Form 

        #region Columns

        /// <summary>
        /// Builds the columns in the enum's order, so SUMMARY, when on, is always the last column;
        /// WriteLogFileAsExcel relies on that to find it from the title count.
        /// </summary>
        private void FormatToCorrectProperties()
        {
            visibleProperties = new List<EventProperties>();
            allEventTitles = new List<string>();

            if (ShowEventType)
            {
                allEventTitles.Add(localization.GetText("Log_event_type"));
                visibleProperties.Add(EventProperties.EVENT_TYPE);
            }

            if (ShowProcessGuid)
            {
                allEventTitles.Add(localization.GetText("Log_process_guid"));
                visibleProperties.Add(EventProperties.PROCESS_GUID);
            }

            if (ShowEvent)
            {
                allEventTitles.Add(localization.GetText("Log_event"));
                visibleProperties.Add(EventProperties.EVENT);
            }

            if (ShowParentGuid)
            {
                allEventTitles.Add(localization.GetText("Log_parent_guid"));
                visibleProperties.Add(EventProperties.PARENT_GUID);
            }

            if (ShowParentName)
            {
                allEventTitles.Add(localization.GetText("Log_parent_name"));
                visibleProperties.Add(EventProperties.PARENT_NAME);
            }

            if (ShowParentProfile)
            {
                allEventTitles.Add(localization.GetText("Log_parent_profile"));
                visibleProperties.Add(EventProperties.PARENT_PROFILE);
            }

            if (ShowSummary)
            {
                allEventTitles.Add(localization.GetText("Log_summary"));
                visibleProperties.Add(EventProperties.SUMMARY);
            }
        }

        #endregion Columns

        #region Setting textBox and comboBox

        /// <summary>
        /// Only exactly three parts are parsed; any other count resets all three to 0. int.Parse
        /// throws on a non-numeric part. For example, "1;2;1" shows the window, filters to ERROR
        /// and appends.
        /// </summary>
        private void SetControlsFromSettings(String[] settings)
        {
            if (settings.Length == 3)
            {
                comboBoxDisplayLog.SelectedIndex = int.Parse(settings[0]);
                comboBoxFilterType.SelectedIndex = int.Parse(settings[1]);
                comboBoxExcel.SelectedIndex = int.Parse(settings[2]);
            }
            else
            {
                comboBoxDisplayLog.SelectedIndex = 0;
                comboBoxFilterType.SelectedIndex = 0;
                comboBoxExcel.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Joins the parts back with ";", as string.Join would. Assigning Text raises TextChanged,
        /// which the caller's cleared guard turns into a no-op.
        /// </summary>
        private void SetSettingsFromControls(string[] settings)
        {
            String newText = String.Empty;

            bool first = true;

            foreach (string setting in settings)
            {
                if (!first)
                {
                    newText = newText + ";" + setting;
                }
                else
                {
                    first = false;
                    newText = setting;
                }
            }

            textBoxSettings.Text = newText;
        }

        #endregion Setting textBox and comboBox

        #region Write excel and csv files
        /// <summary>
        /// The path is FilePath joined with "_" + FileName + ".csv". Create truncates an existing
        /// file; Append is used only when overwrite is non-zero and the file exists, in which case
        /// each write adds a header, the rows and a blank line after the earlier content.
        /// </summary>
        private void WriteLogFileAsCSV()
        {
            string fileNameWithSymbols = Path.Combine(filePath, String.Format("_{0}{1}", fileName, csv));

            using (var logFileStream = new FileStream(fileNameWithSymbols, fileOverwrite != 0 && File.Exists(fileNameWithSymbols) ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                using (var streamWriter = new StreamWriter(logFileStream, Encoding.UTF8))
                {
                    WriteCsvText(allEventTitles, streamWriter);

                    foreach (var ev in events)
                    {
                        WriteEventRowCsv(streamWriter, ev);
                    }

                    // This closing blank line separates this run from the next appended one.
                    streamWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Drives Excel through COM invisibly; with DisplayAlerts off, SaveAs replaces an existing
        /// file without asking. Overwrite 0, or a missing file, starts a new workbook; otherwise
        /// the existing one is opened and its active sheet is used.
        /// </summary>
        private void WriteLogFileAsExcel()
        {
            Microsoft.Office.Interop.Excel.Application excelApplication = new Microsoft.Office.Interop.Excel.Application();

            try
            {
                excelApplication.Visible = false;
                excelApplication.DisplayAlerts = false;

                string logFilePath = Path.Combine(filePath, String.Format("_{0}{1}", fileName, excel));

                if (fileOverwrite == 0 || !File.Exists(logFilePath))
                {
                    excelApplication.Workbooks.Add();
                }
                else
                {
                    excelApplication.Workbooks.Open(logFilePath);
                }

                Microsoft.Office.Interop.Excel._Worksheet workSheet = (Microsoft.Office.Interop.Excel._Worksheet)excelApplication.ActiveSheet;

                // SUMMARY is the last column, so its 1-based column number equals the title count.
                // With the default four columns, column 4 turns blue and its header cell in row 1
                // is set back to black.
                if (visibleProperties.Contains(EventProperties.SUMMARY))
                {
                    Microsoft.Office.Interop.Excel.Range summaryColumn = workSheet.Columns[allEventTitles.Count, Type.Missing];
                    summaryColumn.Font.Color = System.Drawing.Color.Blue;

                    Microsoft.Office.Interop.Excel.Range summaryTitle = workSheet.Cells[1, allEventTitles.Count];
                    summaryTitle.Font.Color = Color.Black;
                }

                // One title row plus one row per event, seven columns wide. Columns past the
                // visible count stay null and come out as empty cells.
                object[,] data = new object[events.Count + 1, excelCellMessage];

                WriteTitlesExcel(allEventTitles, data);

                // index is 1-based: it is the array row, the sheet row is index + 1 because titles
                // occupy row 1, and the event is events[index - 1].
                for (int index = 1; index <= events.Count; index++)
                {
                    WriteEventRowExcel(data, index);

                    switch (events[index - 1].Type)
                    {
                        case EventType.WARNING:

                            Microsoft.Office.Interop.Excel.Range cellWarningStart = workSheet.Cells[index + 1, 1];
                            // The whole row of the data block, excelCellMessage (7) columns, is
                            // coloured.
                            Microsoft.Office.Interop.Excel.Range cellWarningEnd = workSheet.Cells[index + 1, excelCellMessage];

                            workSheet.Range[cellWarningStart, cellWarningEnd].Font.Color = Color.Orange;

                            break;
                        case EventType.ERROR:
                            Microsoft.Office.Interop.Excel.Range cellErrorStart = workSheet.Cells[index + 1, 1];
                            Microsoft.Office.Interop.Excel.Range cellErrorEnd = workSheet.Cells[index + 1, excelCellMessage];

                            workSheet.Range[cellErrorStart, cellErrorEnd].Font.Color = Color.Red;
                            break;
                        default:
                            break;
                    }
                }

                // The range matches the array's size exactly, so the whole block is written in one
                // Value2 assignment rather than cell by cell. For example, 3 events fill A1:G4.
                Microsoft.Office.Interop.Excel.Range cellStart = workSheet.Cells[1, 1];
                Microsoft.Office.Interop.Excel.Range cellEnd = workSheet.Cells[events.Count + 1, excelCellMessage];

                workSheet.Range[cellStart, cellEnd].Value2 = data;

                workSheet.Columns.AutoFit();

                workSheet.SaveAs(logFilePath);
            }
            finally
            {
                // Quit runs even after a failure so no hidden Excel process is left behind; the
                // error still goes on to the caller.
                excelApplication.Quit();
            }
        }

        /// <summary>
        /// Fills array row eventIndex from events[eventIndex - 1]. Each value's column is the
        /// property's position in visibleProperties, matching the titles.
        /// </summary>
        private void WriteEventRowExcel(object[,] data, int eventIndex)
        {
            for (int index = 0; index < visibleProperties.Count; index++)
            {
                EventProperties rowType = visibleProperties[index];

                switch (rowType)
                {
                    case EventProperties.EVENT_TYPE:
                        data[eventIndex, index] = events[eventIndex - 1].TypeString;
                        break;
                    case EventProperties.PROCESS_GUID:
                        data[eventIndex, index] = events[eventIndex - 1].GUID;
                        break;
                    case EventProperties.EVENT:
                        data[eventIndex, index] = events[eventIndex - 1].Message;
                        break;
                    case EventProperties.PARENT_GUID:
                        data[eventIndex, index] = events[eventIndex - 1].ParentGUID;
                        break;
                    case EventProperties.PARENT_NAME:
                        data[eventIndex, index] = events[eventIndex - 1].ParentName;
                        break;
                    case EventProperties.PARENT_PROFILE:
                        data[eventIndex, index] = events[eventIndex - 1].ParentProfile;
                        break;
                    case EventProperties.SUMMARY:
                        data[eventIndex, index] = events[eventIndex - 1].Summary;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the visible values in column order, each followed by ";", so data rows end with a
        /// trailing separator that the header row does not have. Values are written as they are,
        /// without quoting.
        /// </summary>
        private void WriteEventRowCsv(StreamWriter streamWriter, LogEvent ev)
        {
            for (int indexProperty = 0; indexProperty < visibleProperties.Count; indexProperty++)
            {
                EventProperties rowType = visibleProperties[indexProperty];

                switch (rowType)
                {
                    case EventProperties.EVENT_TYPE:
                        streamWriter.Write(ev.TypeString);
                        break;
                    case EventProperties.PROCESS_GUID:
                        streamWriter.Write(ev.GUID);
                        break;
                    case EventProperties.EVENT:
                        streamWriter.Write(ev.Message);
                        break;
                    case EventProperties.PARENT_GUID:
                        streamWriter.Write(ev.ParentGUID);
                        break;
                    case EventProperties.PARENT_NAME:
                        streamWriter.Write(ev.ParentName);
                        break;
                    case EventProperties.PARENT_PROFILE:
                        streamWriter.Write(ev.ParentProfile);
                        break;
                    case EventProperties.SUMMARY:
                        streamWriter.Write(ev.Summary);
                        break;
                }

                streamWriter.Write(";");
            }

            streamWriter.Write(streamWriter.NewLine);
        }

        /// <summary>
        /// Titles go in array row 0, which becomes sheet row 1.
        /// </summary>
        private void WriteTitlesExcel(List<string> allTitles, object[,] data)
        {
            for (int indexTitle = 0; indexTitle < allTitles.Count; indexTitle++)
            {
                data[0, indexTitle] = allTitles[indexTitle];
            }
        }

        /// <summary>
        /// Titles are joined by ";". The last one is followed by a line break and then an empty
        /// line, leaving a blank line between the header and the rows. With no titles, nothing is
        /// written.
        /// </summary>
        private void WriteCsvText(List<string> allTitles, StreamWriter streamWriter)
        {
            for (int indexTitle = 0; indexTitle < allTitles.Count; indexTitle++)
            {
                if (indexTitle != allTitles.Count - 1)
                {
                    streamWriter.Write(allTitles[indexTitle] + ";");
                }
                else
                {
                    streamWriter.Write(allTitles[indexTitle] + streamWriter.NewLine);
                    streamWriter.WriteLine();
                }

            }
        }

        #endregion Write excel and csv file

        #region Designer

        /// <summary>
        /// Releases the designer-created components; the log window is disposed separately, when
        /// the parent form closes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three labelled drop-downs, plus the hidden settings text box, in a control
        /// fixed at 320 by 93 pixels. The filter items are listed in EventType order, which the
        /// index casts rely on.
        /// </summary>
        private void InitializeComponent()
        {
            comboBoxExcel = new ComboBox();
            labelExcel = new Label();
            labelFilterType = new Label();
            comboBoxFilterType = new ComboBox();
            comboBoxDisplayLog = new ComboBox();
            labelDisplayLog = new Label();
            textBoxSettings = new TextBox();
            SuspendLayout();
            // 
            // comboBoxExcel
            // 
            comboBoxExcel.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxExcel.FormattingEnabled = true;
            comboBoxExcel.Items.AddRange(new object[] {
                ResourceStrings.LookupString(82507),
                ResourceStrings.LookupString(82498)});
            comboBoxExcel.Location = new Point(187, 63);
            comboBoxExcel.Name = ResourceStrings.LookupString(82554);
            comboBoxExcel.Size = new Size(126, 21);
            comboBoxExcel.TabIndex = 31;
            comboBoxExcel.SelectedIndexChanged += new EventHandler(comboBoxExcel_SelectedIndexChanged);
            // 
            // labelExcel
            // 
            labelExcel.AutoSize = true;
            labelExcel.Location = new Point(3, 66);
            labelExcel.Name = ResourceStrings.LookupString(82539);
            labelExcel.Size = new Size(113, 13);
            labelExcel.TabIndex = 30;
            labelExcel.Text = ResourceStrings.LookupString(82535);
            // 
            // labelFilterType
            // 
            labelFilterType.AutoSize = true;
            labelFilterType.Location = new Point(3, 39);
            labelFilterType.Name = ResourceStrings.LookupString(85391);
            labelFilterType.Size = new Size(120, 13);
            labelFilterType.TabIndex = 29;
            labelFilterType.Text = ResourceStrings.LookupString(85383);
            // 
            // comboBoxFilterType
            // 
            comboBoxFilterType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxFilterType.FormattingEnabled = true;
            comboBoxFilterType.Items.AddRange(new object[] {
                ResourceStrings.LookupString(85425),
                info,
                error,
                warning});
            comboBoxFilterType.Location = new Point(187, 36);
            comboBoxFilterType.Name = ResourceStrings.LookupString(85416);
            comboBoxFilterType.Size = new Size(126, 21);
            comboBoxFilterType.TabIndex = 28;
            comboBoxFilterType.SelectedIndexChanged += new EventHandler(comboBoxFilterType_SelectedIndexChanged);
            // 
            // comboBoxDisplayLog
            // 
            comboBoxDisplayLog.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDisplayLog.FormattingEnabled = true;
            comboBoxDisplayLog.Items.AddRange(new object[] {
                ResourceStrings.LookupString(82498),
                ResourceStrings.LookupString(82507)});
            comboBoxDisplayLog.Location = new Point(187, 9);
            comboBoxDisplayLog.Name = ResourceStrings.LookupString(85464);
            comboBoxDisplayLog.Size = new Size(126, 21);
            comboBoxDisplayLog.TabIndex = 27;
            comboBoxDisplayLog.SelectedIndexChanged += new EventHandler(comboBoxDisplayLog_SelectedIndexChanged);
            // 
            // labelDisplayLog
            // 
            labelDisplayLog.AutoSize = true;
            labelDisplayLog.Location = new Point(3, 12);
            labelDisplayLog.Name = ResourceStrings.LookupString(85454);
            labelDisplayLog.Size = new Size(76, 13);
            labelDisplayLog.TabIndex = 26;
            labelDisplayLog.Text = ResourceStrings.LookupString(85443);
            // 
            // textBoxSettings
            // 
            textBoxSettings.Location = new Point(126, 88);
            textBoxSettings.Name = ResourceStrings.LookupString(82725);
            textBoxSettings.Size = new Size(51, 20);
            textBoxSettings.TabIndex = 32;
            textBoxSettings.Visible = false;
            textBoxSettings.TextChanged += new EventHandler(textBoxSettings_TextChanged);
            // 
            // Log
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(textBoxSettings);
            Controls.Add(comboBoxExcel);
            Controls.Add(labelExcel);
            Controls.Add(labelFilterType);
            Controls.Add(comboBoxFilterType);
            Controls.Add(comboBoxDisplayLog);
            Controls.Add(labelDisplayLog);
            MaximumSize = new Size(320, 93);
            MinimumSize = new Size(320, 93);
            Name = ResourceStrings.LookupString(85493);
            Size = new Size(320, 93);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Designer

        #endregion Private methods

        #region Nested types

        /// <summary>
        /// One log row that cannot change after construction. Type drives the Excel row colour,
        /// TypeString is the localized label written out, and the remaining fields fill whichever
        /// columns visibleProperties selects.
        /// </summary>
        public class LogEvent
        {
            public LogEvent(EventType type, string typeString, string guid, string message, string summary, string parentGuid, string parentName, string parentProfile)
            {
                Type = type;
                TypeString = typeString;
                GUID = guid;
                Message = message;
                Summary = summary;
                ParentGUID = parentGuid;
                ParentName = parentName;
                ParentProfile = parentProfile;
            }

            public EventType Type { get; private set; }

            public string TypeString { get; private set; }

            public string GUID { get; private set; }

            public string Message { get; private set; }

            public string Summary { get; private set; }

            public string ParentGUID { get; private set; }

            public string ParentName { get; private set; }

            public string ParentProfile { get; private set; }
        }

        #endregion Nested types
    }
}
