/*
 * Shows a list of log events in a details list view, one column for each visible property and one
 * row for each event that passes the type filter. The event list, the visible properties and the
 * allowed type are shared state. Changing the columns or the filter rebuilds every column and row
 * through RefreshLogFormText. AddLogFormText appends only the newest event, so the caller calls it
 * once after each event it adds to the list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace pelnovel
{
    /// <summary>
    /// The log window of the Log control: one row an event of the list it is given, which the
    /// control keeps adding to, and one column an event property.
    /// </summary>
    public class LogForm : Form
    {
        private readonly CSLocalization localization;
        private readonly List<Log.LogEvent> events;
        private readonly ListView listView;
        private List<Log.EventProperties> visibleProperties;
        private Log.EventType allowedTypes;

        /// <summary>
        /// The model is the one the control works on; the window itself does not read it.
        /// </summary>
        public LogForm(Tekla.Structures.Model.Model model, CSLocalization localization, List<Log.LogEvent> events, Log.EventType allowedTypes)
        {
            this.localization = localization;
            // The list is kept by reference, so events the caller appends later appear on the next
            // refresh or add.
            this.events = events;
            this.allowedTypes = allowedTypes;
            // Every property starts visible, in the enum's declared order.
            visibleProperties = new List<Log.EventProperties>((Log.EventProperties[])System.Enum.GetValues(typeof(Log.EventProperties)));

            listView = new ListView();
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            Controls.Add(listView);
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Size = new Size(600, 300);
            RefreshLogFormText();
        }

        /// <summary>
        /// Shows the events of this type only; All shows every event.
        /// </summary>
        public Log.EventType SetAllowedTypes
        {
            set
            {
                allowedTypes = value;
                RefreshLogFormText();
            }
        }

        /// <summary>
        /// Shows these columns only, in this order.
        /// </summary>
        public void SetColumnsVisibility(List<Log.EventProperties> properties)
        {
            // Copied, so later changes to the caller's list change nothing until it is set again.
            visibleProperties = new List<Log.EventProperties>(properties);
            RefreshLogFormText();
        }

        /// <summary>
        /// Shows the event last added to the list.
        /// </summary>
        public void AddLogFormText()
        {
            // Each call adds the last event once, so calling it twice for one event shows that row
            // twice.
            if (events.Count > 0)
            {
                AddRow(events[events.Count - 1]);
            }
        }

        public void ClearLogText()
        {
            // Only rows go; the event list is untouched, so RefreshLogFormText brings them back.
            listView.Items.Clear();
        }

        /// <summary>
        /// Shows the whole list anew.
        /// </summary>
        public void RefreshLogFormText()
        {
            // Drawing is suspended until EndUpdate, so the view is not redrawn for each column and
            // row.
            listView.BeginUpdate();
            // Columns are rebuilt because the visible properties may have changed in count or
            // order.
            listView.Columns.Clear();
            foreach (Log.EventProperties property in visibleProperties)
            {
                // GetText gives the key itself where the message file has no entry, so an
                // untranslated title reads like "Log_event".
                listView.Columns.Add(localization.GetText(TitleKey(property)), 120);
            }
            listView.Items.Clear();
            foreach (Log.LogEvent logEvent in events)
            {
                AddRow(logEvent);
            }
            listView.EndUpdate();
        }

        private void AddRow(Log.LogEvent logEvent)
        {
            // Applies to refreshes and single adds alike, so a new event of another type adds no
            // row.
            if (allowedTypes != Log.EventType.All && logEvent.Type != allowedTypes)
            {
                return;
            }
            List<string> values = new List<string>();
            foreach (Log.EventProperties property in visibleProperties)
            {
                // Values follow visibleProperties, the same order used to build the columns.
                values.Add(Value(logEvent, property));
            }
            listView.Items.Add(new ListViewItem(values.ToArray()));
        }

        private static string TitleKey(Log.EventProperties property)
        {
            switch (property)
            {
                case Log.EventProperties.EVENT_TYPE: return "Log_event_type";
                case Log.EventProperties.PROCESS_GUID: return "Log_process_guid";
                case Log.EventProperties.EVENT: return "Log_event";
                case Log.EventProperties.PARENT_GUID: return "Log_parent_guid";
                case Log.EventProperties.PARENT_NAME: return "Log_parent_name";
                case Log.EventProperties.PARENT_PROFILE: return "Log_parent_profile";
                // The summary property and any value not listed above both fall through to here.
                default: return "Log_summary";
            }
        }

        private static string Value(Log.LogEvent logEvent, Log.EventProperties property)
        {
            switch (property)
            {
                case Log.EventProperties.EVENT_TYPE: return logEvent.TypeString;
                case Log.EventProperties.PROCESS_GUID: return logEvent.GUID;
                case Log.EventProperties.EVENT: return logEvent.Message;
                case Log.EventProperties.PARENT_GUID: return logEvent.ParentGUID;
                case Log.EventProperties.PARENT_NAME: return logEvent.ParentName;
                case Log.EventProperties.PARENT_PROFILE: return logEvent.ParentProfile;
                default: return logEvent.Summary;
            }
        }
    }
}
