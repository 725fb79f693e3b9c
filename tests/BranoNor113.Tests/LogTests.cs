/*
 * Exercises the Log control on a shown form. The constructor makes a temp folder and adds the
 * control to a form, then shows the form. It then sets the control up with a new Model and a
 * localization that has no file, and sets the saved property so that exactly one LogForm window
 * opens, which the Rows helper reads. The tests check where the window sits and which rows it
 * lists. They also check how the property filters or hides the window, how the CSV file is
 * written, appended or replaced, and how CSLocalization reads a message file and relabels
 * controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using pelnovel;
using Tekla.Structures.Model;
using Xunit;

namespace BranoNor113.Tests
{
    /// <summary>The Log control on a form, as a tool dialog holds it.</summary>
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own GUID-named
        /// folder and its log files never meet another test's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Form form = new Form();
        private readonly Log log;
        private readonly LogForm window;

        public LogTests()
        {
            Directory.CreateDirectory(folder);
            log = new Log { FileName = "run", FilePath = folder };
            form.Controls.Add(log);
            form.Show();
            log.SetBasicParametersAndEvetns(new Model(), new CSLocalization(""));
            // As a dialog restores its saved values, once the window exists.
            log.SaveLoadProperty = "1;0;0";
            // Single fails the constructor if setting the property opened no log window or more
            // than one.
            window = Application.OpenForms.OfType<LogForm>().Single();
        }

        public void Dispose() => form.Close();

        /// <summary>
        /// Each list row is flattened to its subitem texts joined by '|', such as
        /// "albl_Info|g1|info text|s1". The rows are read again on every use, so they show the
        /// current filter.
        /// </summary>
        private string[] Rows => window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
            .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();

        private void AddThreeEvents()
        {
            log.AddEvent(Log.EventType.INFO, "g1", "info text", "s1");
            log.AddEvent(Log.EventType.ERROR, "g2", "error text", "s2");
            log.AddEvent(Log.EventType.WARNING, "g3", "warning text", "s3");
        }

        [Fact]
        public void ShowsTheEventsBesideTheForm()
        {
            Assert.True(window.Visible);
            // The window's left edge lies on the form's right edge and the two tops match.
            Assert.Equal(form.Location.X + form.Size.Width, window.Location.X);
            Assert.Equal(form.Location.Y, window.Location.Y);

            AddThreeEvents();
            // The message keys show as they are, since the control's localization has no file.
            Assert.Equal(new[] { "Log_event_type", "Log_process_guid", "Log_event", "Log_summary" },
                window.Controls.OfType<ListView>().Single().Columns.Cast<ColumnHeader>().Select(column => column.Text));
            // The first row is a start entry the control adds itself, with an empty process id, so
            // the added events begin at index 1.
            Assert.StartsWith("albl_Info||Log_started", Rows[0]);
            Assert.Equal(new[] { "albl_Info|g1|info text|s1", "albl_Error|g2|error text|s2", "albl_Warning|g3|warning text|s3" }, Rows.Skip(1));

            // With the middle field 2 only the error event remains, and the start row is hidden as
            // well.
            log.SaveLoadProperty = "1;2;0";
            Assert.Equal(new[] { "albl_Error|g2|error text|s2" }, Rows);

            log.SaveLoadProperty = "1;0;0";
            // Clearing with true leaves one start row rather than an empty list.
            log.ClearLogText(true);
            Assert.Single(Rows);
            Assert.StartsWith("albl_Info||Log_started", Rows[0]);

            // A first field of 0 hides the window.
            log.SaveLoadProperty = "0;0;0";
            Assert.False(window.Visible);
        }

        [Fact]
        public void WritesTheLogFileAndAppendsOrReplacesIt()
        {
            AddThreeEvents();
            // The file is FileName with a leading underscore and a .csv extension, placed in
            // FilePath.
            string file = Path.Combine(folder, "_run.csv");
            log.WriteLogFile();
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Log_event_type;Log_process_guid;Log_event;Log_summary", lines[0]);
            Assert.Equal(new[] { "albl_Info;g1;info text;s1;", "albl_Error;g2;error text;s2;", "albl_Warning;g3;warning text;s3;" }, lines.Skip(3).Take(3));

            log.SaveLoadProperty = "1;0;1";
            log.WriteLogFile();
            // With the third field 1 the write appends, so the file holds the first content twice.
            Assert.Equal(2 * lines.Length, File.ReadAllLines(file).Length);

            log.SaveLoadProperty = "1;0;0";
            log.WriteLogFile();
            // With the third field back to 0 the write replaces the file, leaving exactly the
            // first content.
            Assert.Equal(lines, File.ReadAllLines(file));

            // A file that cannot be written is a failure the caller sees.
            log.FilePath = Path.Combine(folder, "missing");
            Assert.ThrowsAny<IOException>(() => log.WriteLogFile());
        }

        [Fact]
        public void LocalizationReadsTheMessageFile()
        {
            // The file holds one string block with an entry for each language code.
            string file = Path.Combine(folder, "messages.ail");
            File.WriteAllText(file, "string albl_Info\n{\n    entry = (\"enu\", \"Information\");\n    entry = (\"deu\", \"Hinweis\");\n};\n");
            CSLocalization localization = new CSLocalization(file);
            // The enu entry's text is returned, not the deu one.
            Assert.Equal("Information", localization.GetText("albl_Info"));
            // An unknown key comes back unchanged, and null gives an empty string.
            Assert.Equal("albl_Error", localization.GetText("albl_Error"));
            Assert.Equal(string.Empty, localization.GetText(null));

            ComboBox box = new ComboBox { Text = "albl_Info" };
            box.Items.AddRange(new object[] { "albl_Error", "albl_Info" });
            Label label = new Label { Text = "albl_Info" };
            box.Controls.Add(label);
            // Localize replaces the matching combo items and also reaches child controls, as the
            // nested label shows. Items with no entry stay as they are.
            localization.Localize(box);
            Assert.Equal(new object[] { "albl_Error", "Information" }, box.Items.Cast<object>());
            Assert.Equal("Information", label.Text);
        }
    }
}
