/*
 * Filters lists of Tekla Structures model objects by a named object filter. The choice comes
 * either from saved text of the form "operation;filter" or from the operation and filter picked in
 * this user control. Every typed overload copies its list into a List<ModelObject>, runs the
 * shared filtering loop and copies the survivors back, so the caller's list is changed in place.
 * The control keeps its choice in a hidden text box whose text is the saved data: the combo box
 * handlers write that text, its TextChanged handler reads it back into the combo boxes, and one
 * bool flag stops the two from triggering each other. On load, the filter combo box is filled with
 * filter file names found in the advanced option directories and in the model's attributes folder.
 */
using Tekla.Structures.Model;
using Tekla.Structures.Model.Operations;
using Tekla.Structures;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.IO;

namespace pelnovel
{
	/// <summary>
    /// User control for filtering model objects.
    /// </summary>
    public class Filter : UserControl
    {
        /// <summary>
        /// Positions of the operation and filter name fields in the saved data after Split(';');
        /// for "1;standard", field 0 is "1" and field 1 is "standard".
        /// </summary>
        private const int COMBO_OPERATIONS = 0;
        private const int COMBO_FILTERS = 1;
        
        /// <summary>
        /// Compared against Path.GetExtension after ToUpper, so files ending in .sobjgrp or
        /// .SObjGrp also count.
        /// </summary>
        private const string FILTER_EXTENSION = ".SOBJGRP";
        /// <summary>
        /// Number of fields the saved data must split into; any other count is treated as having no
        /// saved choice.
        /// </summary>
        private const int MAX_FILTERS = 2;
        /// <summary>
        /// Operation index 0 means no filtering: lists are left unchanged and the filter combo box
        /// is disabled.
        /// </summary>
        private const int DEFAULT_OPERATION_INDEX = 0; 
        /// <summary>
        /// Guard shared by the three change handlers. It is false while one of them writes to the
        /// combo boxes or the hidden text box, so the event that this write raises in another
        /// handler does nothing instead of writing back in a loop.
        /// </summary>
        private bool _comboBoxOperationIsChanged;       
        
        /// <summary>
        /// Filter name placed first in the filter list on load and used in the constructor's
        /// initial saved data.
        /// </summary>
        private string _defaultFilter;
        
        private IContainer components;
        private Label operationsLabel;
        private Label filterLabel;
        private ComboBox operationsComboBox;
        private ComboBox filtersComboBox;
        /// <summary>
        /// Hidden text box holding the saved data; its text is what SaveLoadProperty gets and sets.
        /// </summary>
        private TextBox saveLoadTB;
        
        /// <summary>
        /// Used with Invoke so that list filtering runs on the control's UI thread when it is
        /// called from another thread.
        /// </summary>
        delegate void ModelObjectsFilterHandler(List<ModelObject> modelObjects);
        
		/// <summary>
		/// Same for the single object check; Invoke hands its bool result back as an object.
		/// </summary>
		delegate bool ObjectPassFilterHandler(ModelObject modelObject);
        
        #region Public

		/// <summary>
		/// The list's items are copied into a ModelObject list, the original is emptied, the copy
		/// is filtered and the original is refilled with the survivors. The foreach casts each item
		/// back to Part, which holds because the items came from the Part list. The Beam,
		/// ContourPlate, Assembly and BoltGroup overloads below work the same way.
		/// </summary>
		public static void ModelObjectsByFilterFromPlugin(List<Part> parts, string filterData)
		{
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Part part in parts) modelObjects.Add(part);
            // Clearing before refilling means the list ends up holding only the objects that
            // passed, still in their original order.
            parts.Clear();
            ModelObjectsByFilterFromPlugin(modelObjects, filterData);
            foreach (Part part in modelObjects) parts.Add(part);
		}
		public static void ModelObjectsByFilterFromPlugin(List<Beam> beams, string filterData)
		{
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Beam beam in beams) modelObjects.Add(beam);
            beams.Clear();
            ModelObjectsByFilterFromPlugin(modelObjects, filterData);
            foreach (Beam beam in modelObjects) beams.Add(beam);
		}
		public static void ModelObjectsByFilterFromPlugin(List<ContourPlate> contourPlates, string filterData)
		{
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (ContourPlate contourPlate in contourPlates) modelObjects.Add(contourPlate);
            contourPlates.Clear();
            ModelObjectsByFilterFromPlugin(modelObjects, filterData);
            foreach (ContourPlate contourPlate in modelObjects) contourPlates.Add(contourPlate);
		}
		public static void ModelObjectsByFilterFromPlugin(List<Assembly> assemblies, string filterData)
		{
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Assembly assembly in assemblies) modelObjects.Add(assembly);
            assemblies.Clear();
            ModelObjectsByFilterFromPlugin(modelObjects, filterData);
            foreach (Assembly assembly in modelObjects) assemblies.Add(assembly);
		}
		public static void ModelObjectsByFilterFromPlugin(List<BoltGroup> bolts, string filterData)
		{
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (BoltGroup bolt in bolts) modelObjects.Add(bolt);
            bolts.Clear();
            ModelObjectsByFilterFromPlugin(modelObjects, filterData);
            foreach (BoltGroup bolt in modelObjects) bolts.Add(bolt);
		}
		/// <summary>
		/// Shared filtering for plugin callers; it is driven by the saved data string instead of
		/// the combo boxes, so it needs no control instance.
		/// </summary>
		public static void ModelObjectsByFilterFromPlugin(List<ModelObject> modelObjects, string filterData)
		{
            // Saved data has the form "operation;filter", for example "2;standard" gives
            // operation 2 and filter "standard". Any other number of fields, or an operation that
            // is not an integer, leaves the list unchanged.
            string[] filters = filterData.Split(';');
            if (filters.Length == MAX_FILTERS)
            {
                int index;
                if (int.TryParse(filters[COMBO_OPERATIONS], out index))
                {
                    // Operation 0 or an empty filter name also leaves the list unchanged, matching
                    // the control's no filtering state.
                    if(index != DEFAULT_OPERATION_INDEX && !string.IsNullOrEmpty(filters[COMBO_FILTERS]))
                    {
	                    bool include = false;
	                    // Operation 1 removes the objects the named filter matches; any other
	                    // non-zero index keeps only the matched ones. For objects A (matches) and
	                    // B (no match), operation 2 leaves only A and operation 1 leaves only B.
	                    if (index == 1) include = true;
                        // Walks from the end so that RemoveAt never shifts an item that is still
                        // to be visited.
                        for (int i = (modelObjects.Count - 1); i >= 0; i--)
                        {
                            // A matching object is removed under operation 1 and otherwise kept by
                            // the empty middle branch; a non-matching object is removed only when
                            // the operation is not 1. The match test may run twice for one object.
                            if ((Operation.ObjectMatchesToFilter(modelObjects[i], filters[COMBO_FILTERS])) && include) modelObjects.RemoveAt(i);
                            else if (Operation.ObjectMatchesToFilter(modelObjects[i], filters[COMBO_FILTERS]));
                            else if (!include) modelObjects.RemoveAt(i);
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Gets filtered parts from Filter user control.
        /// </summary>
        /// <param name="parts"></param>
        public void ModelObjectsByFilterFromApp(List<Part> parts)
        {
            // Same copy, filter and copy back pattern as the plugin overloads, but the operation
            // and filter come from the combo boxes; the other typed overloads below do the same.
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Part part in parts) modelObjects.Add(part);
            parts.Clear();
            ModelObjectsByFilterFromApp(modelObjects);
            foreach (Part part in modelObjects) parts.Add(part);
        }
        
        /// <summary>
        /// Gets filtered beams from Filter user control.
        /// </summary>
        /// <param name="beams"></param>
        public void ModelObjectsByFilterFromApp(List<Beam> beams)
        {
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Beam beam in beams) modelObjects.Add(beam);
            beams.Clear();
            ModelObjectsByFilterFromApp(modelObjects);
            foreach (Beam beam in modelObjects) beams.Add(beam);
        }
        
        /// <summary>
        /// Gets filtered contour plates from Filter user control.
        /// </summary>
        /// <param name="contourPlates"></param>
        public void ModelObjectsByFilterFromApp(List<ContourPlate> contourPlates)
        {
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (ContourPlate contourPlate in contourPlates) modelObjects.Add(contourPlate);
            contourPlates.Clear();
            ModelObjectsByFilterFromApp(modelObjects);
            foreach (ContourPlate contourPlate in modelObjects) contourPlates.Add(contourPlate);
        }
        
        /// <summary>
        /// Gets filtered assemblies from Filter user control.
        /// </summary>
        /// <param name="assemblies"></param>
        public void ModelObjectsByFilterFromApp(List<Assembly> assemblies)
        {
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (Assembly assembly in assemblies) modelObjects.Add(assembly);
            assemblies.Clear();
            ModelObjectsByFilterFromApp(modelObjects);
            foreach (Assembly assembly in modelObjects) assemblies.Add(assembly);
        }
        
        /// <summary>
        /// Gets filtered bolt groups from Filter user control.
        /// </summary>
        /// <param name="bolts"></param>
        public void ModelObjectsByFilterFromApp(List<BoltGroup> bolts)
        {
            List<ModelObject> modelObjects = new List<ModelObject>();
            foreach (BoltGroup bolt in bolts) modelObjects.Add(bolt);
            bolts.Clear();
            ModelObjectsByFilterFromApp(modelObjects);
            foreach (BoltGroup bolt in modelObjects) bolts.Add(bolt);
        }
        
        /// <summary>
        /// Gets filtered model objects from Filter user control.
        /// </summary>
        /// <param name="modelObjects"></param>
        public void ModelObjectsByFilterFromApp(List<ModelObject> modelObjects)
        {
			// When called from another thread, the call is marshalled to the UI thread with
			// Invoke, which waits for it to finish. Because the same list object is passed, the
			// caller sees the removals.
			if (this.InvokeRequired)
                this.Invoke(new ModelObjectsFilterHandler(this.ModelObjectsByFilterFromApp), modelObjects);
			else
			{
				// Same rule as the plugin version, read from the combo boxes: index 0 or no filter
				// name leaves the list as is, index 1 removes matching objects, and any other
				// index keeps only matching ones.
				if(!string.IsNullOrEmpty(filtersComboBox.Text) && operationsComboBox.SelectedIndex != DEFAULT_OPERATION_INDEX)
                {
                    bool include = false;
                    if(operationsComboBox.SelectedIndex == 1) include = true;
                        for (int i = (modelObjects.Count - 1); i >= 0; i--)
                        {
                            if ((Operation.ObjectMatchesToFilter(modelObjects[i], filtersComboBox.Text)) && include) modelObjects.RemoveAt(i);
                            else if (Operation.ObjectMatchesToFilter(modelObjects[i], filtersComboBox.Text));
                            else if (!include) modelObjects.RemoveAt(i);
                        }
                }
			}
        }
        
        /// <summary>
        /// Tests one object with the same rule as the list filtering and returns true if it would
        /// stay in the list; with no operation or no filter name it returns true.
        /// </summary>
        public bool ObjectPassFilter(ModelObject modelObject)
        {
			bool passFilter = true;
			if (this.InvokeRequired)
				passFilter = bool.Parse(this.Invoke(new ObjectPassFilterHandler(this.ObjectPassFilter), modelObject).ToString());
            else
            {
				if (!string.IsNullOrEmpty(filtersComboBox.Text) && operationsComboBox.SelectedIndex != DEFAULT_OPERATION_INDEX)
	            {
	                bool filterIncludeSelected = false;
	                if (operationsComboBox.SelectedIndex == 1) filterIncludeSelected = true;
	                if (Operation.ObjectMatchesToFilter(modelObject, filtersComboBox.Text) && filterIncludeSelected) passFilter = false;
	                else if (Operation.ObjectMatchesToFilter(modelObject, filtersComboBox.Text));
	                else if (!filterIncludeSelected) passFilter = false;
	            }
            }       
            return passFilter;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets data from saveLoadTB (for save and load the control by form).
        /// </summary>
        [Category("pelnovel"), Description("Don´t change this"), DefaultValue("0;standard")]
        public string SaveLoadProperty
        {
            // Setting this raises the hidden text box's TextChanged, which loads the operation and
            // filter into the combo boxes; for example, "2;standard" selects operation 2 and
            // filter standard.
            get { return saveLoadTB.Text; }
            set { saveLoadTB.Text = value; }
        }
        
        /// <summary>
        /// Gets or sets default filter
        /// </summary>
        [Category("pelnovel"), Description("Gets or sets default filter"), DefaultValue("standard")]
        public string DefaultFilter
        {
            get { return _defaultFilter; }
            set { _defaultFilter = value; }
        }
        
        /// <summary>
        /// Gets or sets operation combo box position on X axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets operation combo box position on X axis"), DefaultValue(137)]
        public int OperationComboPosX
        {
            get { return operationsComboBox.Location.X;}
            set { operationsComboBox.Location = new Point(value, operationsComboBox.Location.Y); }
        }
        
        /// <summary>
        /// Gets or sets operation combo box position on Y axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets operation combo box position on Y axis"), DefaultValue(6)]
        public int OperationComboPosY
        {
            get { return operationsComboBox.Location.Y;}
            set
            { 
                operationsComboBox.Location = new Point(operationsComboBox.Location.X, value);
                // The label moves with the combo box, 3 pixels lower, so a value of 6 puts the
                // label at Y 9 as in the designer layout.
                operationsLabel.Location = new Point(operationsLabel.Location.X, value+3);
            }
        }
        
        /// <summary>
        /// Gets or sets filter combo box position on X axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets filter combo box position on X axis"), DefaultValue(438)]
        public int FiltersComboPosX
        {
            get { return filtersComboBox.Location.X;}
            set { filtersComboBox.Location = new Point(value, filtersComboBox.Location.Y); }
        }
        
        /// <summary>
        /// Gets or sets filter combo box position on Y axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets filter combo box position on Y axis"), DefaultValue(6)]
        public int FiltersComboPosY
        {
            get { return filtersComboBox.Location.Y;}
            set
            { 
                filtersComboBox.Location = new Point(filtersComboBox.Location.X, value);
                // Same pairing as for the operation box: the filter label sits 3 pixels below the
                // combo box top.
                filterLabel.Location = new Point(filterLabel.Location.X, value+3);
            }
        }
        
        /// <summary>
        /// Gets or sets operation label position on X axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets operation label position on X axis"), DefaultValue(3)]
        public int OperationLabelPositionX
        {
            get { return operationsLabel.Location.X;}
            set { operationsLabel.Location = new Point(value, operationsLabel.Location.Y); }
        }
        
        /// <summary>
        /// Gets or sets filter label position on X axis.
        /// </summary>
        [Category("Filter controls locations"), Description("Gets or sets filter label position on X axis"), DefaultValue(370)]
        public int FilterLabelPositionX
        {
            get { return filterLabel.Location.X;}
            set { filterLabel.Location = new Point(value, filterLabel.Location.Y); }
        }
        
        /// <summary>
        /// Gets or sets operation combo box width.
        /// </summary>
        [Category("Filter combo boxes width"), Description("Gets or sets operation combo box width"), DefaultValue(175)]
        public int OperationComboWidth
        {
            get { return operationsComboBox.Size.Width;}
            set { operationsComboBox.Size = new Size(value, operationsComboBox.Size.Height); }
        }
        
        /// <summary>
        /// Gets or sets filter combo box width.
        /// </summary>
        [Category("Filter combo boxes width"), Description("Gets or sets filter combo box width"), DefaultValue(175)]
        public int FiltersComboWidth
        {
            get { return filtersComboBox.Size.Width;}
            set { filtersComboBox.Size = new Size(value, filtersComboBox.Size.Height); }
        }
        #endregion
        
        #region Constructor
        public Filter()
        {
            InitializeComponent();
            
            // The guard must be true before the saved data is set below, or the text box handler
            // would skip loading it.
            this._comboBoxOperationIsChanged = true;
            DefaultFilter = "standard"; //Default value at start of plugin
            
            // Loads operation 0 into the combo box through the text box handler, which disables
            // the filter box; the position setters after it repeat the designer's values.
            SaveLoadProperty = "0;" + DefaultFilter;
	        OperationComboPosX = 137;
	        OperationComboPosY = 6;
	        FiltersComboPosX = 438;
	        FiltersComboPosY = 6;
	        OperationLabelPositionX = 3;
	        FilterLabelPositionX = 370;
        }
        #endregion

        #region Private Methods
        void SaveLoadTBTextChanged(object sender, EventArgs e)
        {
            // Loads saved data written from outside, such as through SaveLoadProperty. The guard
            // is set false first, so the combo box events that LoadFilter raises do not write the
            // text back.
            if (_comboBoxOperationIsChanged)
            {
	            _comboBoxOperationIsChanged = false;
	            
	            string[] filters = saveLoadTB.Text.Split(';');
	            LoadFilter(filters);
	            _comboBoxOperationIsChanged = true;
            }
        }

        void OperationsComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Enabling or disabling the filter box runs on every index change, even when the
            // change came from loading saved data.
            FilterControlUpdate();
            if (_comboBoxOperationIsChanged)
            {
                _comboBoxOperationIsChanged = false;
                
                string[] filters = saveLoadTB.Text.Split(';');
                // With two fields, only the operation field is replaced, so "0;standard" becomes
                // "2;standard" for index 2. Otherwise the text becomes the index followed by an
                // empty filter name, such as "2;".
                if (filters.Length == MAX_FILTERS) { filters[COMBO_OPERATIONS] = operationsComboBox.SelectedIndex.ToString(); SaveDataToTB(filters); }
                else { saveLoadTB.Text = operationsComboBox.SelectedIndex + ";"; }
                _comboBoxOperationIsChanged = true;
            }
        }
        
        void FiltersComboBoxTextChanged(object sender, EventArgs e)
        {
            // Runs on each selection change of the filter box. Only the filter field is replaced,
            // so "2;standard" becomes "2;beams"; without two fields it starts over with operation
            // 0, as in "0;beams".
            if (_comboBoxOperationIsChanged)
            {
                _comboBoxOperationIsChanged = false;
                
                string[] filters = saveLoadTB.Text.Split(';');
                if (filters.Length == MAX_FILTERS) { filters[COMBO_FILTERS] = filtersComboBox.Text; SaveDataToTB(filters); }
                else { saveLoadTB.Text = DEFAULT_OPERATION_INDEX + ";" + filtersComboBox.Text; }
                _comboBoxOperationIsChanged = true;
            }
        }

        /// <summary>
        /// Fields are joined with ";", so a later Split(';') gives them back as they were, for
        /// example "1;standard" gives "standard".
        /// </summary>
        void SaveDataToTB(string[] filters)
        {
            string saveData = string.Empty;
            bool first = true;
            foreach (string filter in filters)
            {
                // Each field after the first is preceded by ";", so an empty filter field still
                // gives "2;" and keeps the two fields.
                if (!first) saveData = saveData + ";" + filter;
                else { first = false; saveData = filter; }
            }
            saveLoadTB.Text = saveData;
        }
        
        void LoadFilter(string[] filters)
        {
            // The operation field must parse as an integer that is a valid item index of the
            // operations box, or int.Parse or the SelectedIndex setter throws.
            if (filters.Length == MAX_FILTERS)
            {
                operationsComboBox.SelectedIndex = int.Parse(filters[COMBO_OPERATIONS]);
                filtersComboBox.Text = filters[COMBO_FILTERS];
            }
            else { operationsComboBox.SelectedIndex = DEFAULT_OPERATION_INDEX; filtersComboBox.Text = string.Empty; }
        }
        
        void FilterControlUpdate()
        {
            // The filter name only matters when an operation other than 0 is chosen, so the box is
            // disabled for 0.
            if (operationsComboBox.SelectedIndex == DEFAULT_OPERATION_INDEX) filtersComboBox.Enabled = false;
            else filtersComboBox.Enabled = true;
        }
        
        void FilterControlLoad(object sender, EventArgs e)
        {
            // Runs when the control loads: it sets the filter box state and then fills in the
            // filter names.
            FilterControlUpdate();
            UpdateFilterSavedFilters();
        }
		#endregion
        
        #region Filter files
        void FilterBoxAutoAdjustWidth()
        {
            // The drop-down list grows to the widest item plus 15 pixels when that is wider than
            // the box; a widest item of 200 pixels in a box of 175 gives 215.
            if (TextWidth(filtersComboBox) > filtersComboBox.Size.Width)
            {
                filtersComboBox.DropDownWidth = TextWidth(filtersComboBox) + 15;
            }
            else
            {
                filtersComboBox.DropDownWidth = filtersComboBox.Size.Width;
            }
        }
        
        int TextWidth(ComboBox comboBox)
        {
            // Returns the width in pixels of the widest item text in the combo box's font, or 0
            // when there are no items.
            int maxWidth = 0;
            foreach (object obj in comboBox.Items)
            {
                Size size = TextRenderer.MeasureText(obj.ToString(), comboBox.Font);
                if (size.Width > maxWidth)
                {
                    maxWidth = size.Width;
                }
            }
            return maxWidth;
        }

        void UpdateFilterSavedFilters()
        {            
            Model model = new Model();
            // Filter names are read only while a model connection is running; without one the list
            // stays as it was and only the drop-down width is updated.
            if (model.GetConnectionStatus())
            {
                List<string> directoriesWithAdvance = new List<string>();
                
                //Get the directories that may hold filter files from the advanced options
                string filterDirectory = string.Empty;
                string xsDataPath = string.Empty;
                string preferenceFilterFile = string.Empty;
                TeklaStructuresSettings.GetAdvancedOption("XS_FILTER_DIRECTORY", ref filterDirectory);
                TeklaStructuresSettings.GetAdvancedOption("XS_DATA", ref xsDataPath);
                TeklaStructuresSettings.GetAdvancedOption("XS_PREFERENCES_FILTER_FILE", ref preferenceFilterFile);
                
                //Add advance option directory names to list for every advance option that include the directory names
                directoriesWithAdvance.AddRange(filterDirectory.Split(';'));
                directoriesWithAdvance.AddRange(xsDataPath.Split(';'));
                directoriesWithAdvance.AddRange(preferenceFilterFile.Split(';'));
                
                //Clear the filters combo box items
                filtersComboBox.Items.Clear();
                               
                //Add default filter as the first item to the combo box and then all the other items after it
                filtersComboBox.Items.Add(DefaultFilter);

                List<string> filtersList = ComboboxFilterBoxFileFilterListFromAppModel(directoriesWithAdvance, model);
                filtersList.Remove(DefaultFilter); //Remove first the default filter so that default filter remains as the first one
                filtersComboBox.Items.AddRange(filtersList.ToArray());
                
                // Setting Text selects the default item, which raises the filter box selection
                // handler and so writes the default name into the filter field of the saved data.
                filtersComboBox.Text = DefaultFilter;
            }
            FilterBoxAutoAdjustWidth();
        }

        /// <summary>
        /// Searches for filter files and creates a list from them and sorts the list, (Note: Must be filter files with .SOBJGRP extension)
        /// </summary>
        /// <param name="directoriesWithAdvance">A list that has directory names in it</param>
        /// <param name="model">Current model</param>
        /// <returns>A list with sorted filter names</returns>
        List<string> ComboboxFilterBoxFileFilterListFromAppModel(List<string> directoriesWithAdvance, Model model)
        {
            // The model folder whose attributes subfolder is searched after the option
            // directories.
            string modelPath = model.GetInfo().ModelPath;
            
            List<string> fileList = new List<string>();
            
            //Sort the directories and remove all duplicates from the list
            directoriesWithAdvance.Sort();
            // Duplicates are dropped so that each directory is read only once.
            List<string> allFiltersDistinct = directoriesWithAdvance.Distinct().ToList();
            directoriesWithAdvance.Clear();
            directoriesWithAdvance.AddRange(allFiltersDistinct);
            
            //Search all the filter files from the advanced options directories by file extension .SOBJGRP and place it in a temporary list
            foreach (string directory in directoriesWithAdvance)
            {
                // Errors are caught per directory, so an entry that cannot be listed is skipped
                // and the rest are still read; an example is an empty entry from an unset option,
                // which Directory.GetFiles rejects.
                try
                {
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        // ToUpper makes the extension test case-insensitive. Only the name without
                        // its folder and extension is kept, so a file named walls.sobjgrp gives
                        // "walls".
                        if (Path.GetExtension(file).ToUpper() == FILTER_EXTENSION)
                        {
                            fileList.Add(Path.GetFileNameWithoutExtension(file));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString(); //Error file reading file
                }
            }
            
            //Search all the filter files from model directory by file extension .SOBJGRP and place it in the temporary list
            try
            {
                // The model's attributes folder is searched last; a name found both there and in
                // an option directory appears only once after Distinct.
                foreach (string file in Directory.GetFiles(modelPath + @"\attributes\"))
                {
                    if (Path.GetExtension(file).ToUpper() == FILTER_EXTENSION)
                    {
                        fileList.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString(); //Error file reading file
            }
            // Sorting before Distinct gives a sorted list that holds each name once.
            fileList.Sort(); //Sort filter files
            
            //Finally remove all duplicates and return the list
            return fileList.Distinct().ToList();
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            // Only components is released here; the base class disposes the child controls through
            // its Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls, with names and label texts taken from ResourceStrings
        /// lookups. The operations box holds three items whose index is the operation code, and
        /// both boxes use DropDownList, so only listed values can be chosen. The hidden text box is
        /// added as well, because its TextChanged is how saved data reaches the combo boxes.
        /// </summary>
        private void InitializeComponent()
        {
            this.operationsLabel = new Label();
            this.filterLabel = new Label();
            this.operationsComboBox = new ComboBox();
            this.filtersComboBox = new ComboBox();
            this.saveLoadTB = new TextBox();
            this.SuspendLayout();
            // 
            // operationsLabel
            // 
            this.operationsLabel.AutoSize = true;
            this.operationsLabel.Location = new Point(3, 9);
            this.operationsLabel.Name = ResourceStrings.LookupString(82835);
            this.operationsLabel.Size = new Size(101, 13);
            this.operationsLabel.TabIndex = 34;
            this.operationsLabel.Text = ResourceStrings.LookupString(82819);
            // 
            // filterLabel
            // 
            this.filterLabel.AutoSize = true;
            this.filterLabel.Location = new Point(370, 9);
            this.filterLabel.Name = ResourceStrings.LookupString(82861);
            this.filterLabel.Size = new Size(51, 13);
            this.filterLabel.TabIndex = 33;
            this.filterLabel.Text = ResourceStrings.LookupString(82849);
            // 
            // operationsComboBox
            // 
            this.operationsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.operationsComboBox.FormattingEnabled = true;
            this.operationsComboBox.Items.AddRange(new object[] {
                ResourceStrings.LookupString(82901),
                ResourceStrings.LookupString(82941),
                ResourceStrings.LookupString(82913)});
            this.operationsComboBox.Location = new Point(137, 6);
            this.operationsComboBox.Name = ResourceStrings.LookupString(82696);
            this.operationsComboBox.Size = new Size(175, 21);
            this.operationsComboBox.TabIndex = 32;
            this.operationsComboBox.SelectedIndexChanged += new EventHandler(this.OperationsComboBoxSelectedIndexChanged);
            // 
            // filtersComboBox
            // 
            this.filtersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.filtersComboBox.FormattingEnabled = true;
            this.filtersComboBox.Location = new Point(438, 6);
            this.filtersComboBox.Name = ResourceStrings.LookupString(82741);
            this.filtersComboBox.Size = new Size(175, 21);
            this.filtersComboBox.TabIndex = 31;
            this.filtersComboBox.SelectedIndexChanged += new EventHandler(this.FiltersComboBoxTextChanged);
            // 
            // saveLoadTB
            // 
            this.saveLoadTB.Location = new Point(319, 27);
            this.saveLoadTB.Name = ResourceStrings.LookupString(82725);
            this.saveLoadTB.Size = new Size(51, 20);
            this.saveLoadTB.TabIndex = 35;
            this.saveLoadTB.Visible = false;
            this.saveLoadTB.TextChanged += new EventHandler(this.SaveLoadTBTextChanged);
            // 
            // Filter
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.saveLoadTB);
            this.Controls.Add(this.operationsLabel);
            this.Controls.Add(this.filterLabel);
            this.Controls.Add(this.operationsComboBox);
            this.Controls.Add(this.filtersComboBox);
            this.Name = ResourceStrings.LookupString(82777);
            this.Size = new Size(620, 32);
            this.Load += new EventHandler(this.FilterControlLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
