/*
 * Drives the Filter control as a user and as a plugin would. Each test writes its own folder of
 * filter files, points XS_FILTER_DIRECTORY and TEKLA_MODEL_PATH at it, defines filter "a" to match
 * beams 1 and 3, and shows the control. It then sets the combo boxes or SaveLoadProperty and
 * checks which beams the filter calls leave in a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using pelnovel;
using Tekla.Structures.Model;
using Tekla.Structures.Model.Operations;
using Xunit;

namespace BranoNor113.Tests
{
    /// <summary>
    /// The Filter control on a form, with the filter files of a folder named by XS_FILTER_DIRECTORY
    /// and of the model's attributes folder.
    /// </summary>
    public class FilterTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly Filter filter = new Filter();
        private readonly List<Beam> beams = new List<Beam> { Shapes.Beam(), Shapes.Beam(), Shapes.Beam() };

        public FilterTests()
        {
            // A new GUID folder for each test, so no test lists another test's files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string filters = Path.Combine(folder, "filters"), attributes = Path.Combine(folder, "model", "attributes");
            Directory.CreateDirectory(filters);
            Directory.CreateDirectory(attributes);
            // The first test expects notes.txt to be skipped, B.sobjgrp to be listed despite its
            // lower-case extension, and "a", present in both folders, to be listed once.
            foreach (string file in new[] { "standard.SOBJGRP", "a.SOBJGRP", "B.sobjgrp", "notes.txt" }) File.WriteAllText(Path.Combine(filters, file), "");
            foreach (string file in new[] { "c.SOBJGRP", "a.SOBJGRP" }) File.WriteAllText(Path.Combine(attributes, file), "");
            Environment.SetEnvironmentVariable("XS_FILTER_DIRECTORY", filters);
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", Path.Combine(folder, "model"));
            // Only beams 1 and 3 match "a"; any other filter name matches no object.
            Operation.DefineFilter("a", beams[0], beams[2]);
            form.Controls.Add(filter);
            form.Show();
        }

        public void Dispose() => form.Dispose();

        // The controls are named by their hidden names, whose placeholders are the ids.
        private ComboBox Filters => (ComboBox)filter.Controls["82741"];

        private ComboBox Operations => (ComboBox)filter.Controls["82696"];

        /// <summary>
        /// Gives the kept objects as their 1-based places in beams; for example, beams[0] and
        /// beams[2] give "1,3".
        /// </summary>
        private string Numbers(IEnumerable<ModelObject> kept) => string.Join(",", kept.Select(o => beams.IndexOf((Beam)o) + 1));

        [Fact]
        public void ListsTheFilterFilesAndKeepsTheChoiceInSaveLoadProperty()
        {
            Assert.Equal(new object[] { "standard", "a", "B", "c" }, Filters.Items.Cast<object>());
            Assert.Equal("standard", Filters.Text);
            // The property is the operation index, a semicolon, then the filter name. When nothing
            // has been chosen, it holds the first operation and the first listed filter.
            Assert.Equal("0;standard", filter.SaveLoadProperty);

            filter.SaveLoadProperty = "2;B";
            Assert.Equal(2, Operations.SelectedIndex);
            Assert.Equal("B", Filters.Text);

            Filters.SelectedItem = "a";
            Assert.Equal("2;a", filter.SaveLoadProperty);
            Operations.SelectedIndex = 1;
            Assert.Equal("1;a", filter.SaveLoadProperty);
        }

        [Fact]
        public void FiltersListsByTheChosenOperation()
        {
            // Operation 2 keeps what "a" matches (1,3), operation 1 keeps the rest (2) and
            // operation 0 keeps all. The list is cut in place, and ObjectPassFilter agrees beam by
            // beam.
            filter.SaveLoadProperty = "2;a";
            List<ModelObject> objects = beams.Cast<ModelObject>().ToList();
            filter.ModelObjectsByFilterFromApp(objects);
            Assert.Equal("1,3", Numbers(objects));
            Assert.Equal(new[] { true, false, true }, beams.Select(filter.ObjectPassFilter));

            Operations.SelectedIndex = 1;
            List<Part> parts = beams.Cast<Part>().ToList();
            filter.ModelObjectsByFilterFromApp(parts);
            Assert.Equal("2", Numbers(parts));
            Assert.Equal(new[] { false, true, false }, beams.Select(filter.ObjectPassFilter));

            Operations.SelectedIndex = 0;
            objects = beams.Cast<ModelObject>().ToList();
            filter.ModelObjectsByFilterFromApp(objects);
            Assert.Equal("1,2,3", Numbers(objects));
            Assert.All(beams, beam => Assert.True(filter.ObjectPassFilter(beam)));
        }

        [Fact]
        public void FiltersFromAnotherThreadThroughTheUiThread()
        {
            filter.SaveLoadProperty = "1;a";
            List<Beam> fromThread = beams.ToList();
            // Starts true, so the false asserted below can only come from the worker: beam 1
            // matches "a" and so fails operation 1.
            bool passed = true;
            Thread thread = new Thread(() =>
            {
                filter.ModelObjectsByFilterFromApp(fromThread);
                passed = filter.ObjectPassFilter(beams[0]);
            });
            thread.Start();
            // This thread pumps messages instead of calling Join, so anything the worker hands to
            // the UI thread runs rather than waiting forever.
            while (thread.IsAlive)
            {
                Application.DoEvents();
            }
            Assert.Equal("2", Numbers(fromThread));
            Assert.False(passed);
        }

        /// <summary>
        /// The static call takes saved data with no control. Data without a readable index or
        /// filter name, or with operation 0, keeps all three beams.
        /// </summary>
        [Theory]
        [InlineData("1;a", "2")]
        [InlineData("2;a", "1,3")]
        [InlineData("x;a", "1,2,3")]
        [InlineData("1", "1,2,3")]
        [InlineData("0;a", "1,2,3")]
        [InlineData("1;", "1,2,3")]
        public void FiltersListsBySavedData(string data, string kept)
        {
            List<Beam> list = beams.ToList();
            Filter.ModelObjectsByFilterFromPlugin(list, data);
            Assert.Equal(kept, Numbers(list));
        }
    }
}
