/*
 * Acts as a passive form for subsurface profiles: the presenter pushes values through the
 * interface setters and reads them back through the getters, while button and combo box events
 * call into the presenter. Numeric text boxes read back a fallback instead of throwing on bad
 * text: 0, or -1 for vertical exaggeration. Combo box filling and code-driven selection run inside
 * Populate, which raises IsComboboxesBeingPopulated and puts back its earlier value afterwards. A
 * typed profile view name reaches the presenter only after it passes validation. EnableControls
 * recomputes which buttons are usable from the current alignment, profile view name, geology field
 * and profile view state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ApplicationSettings;

namespace Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles
{
    /// <summary>
    /// Subsurface profile dialog. Station boxes show the presenter's station strings; the raw
    /// stations are kept beside them. Combo boxes filled or selected by code are flagged through
    /// IsComboboxesBeingPopulated so the presenter ignores their change events.
    /// </summary>
    public class SubsurfaceProfilesView : DialogView, ISubsurfaceProfilesView, IViewBase
    {
        private ISubsurfaceProfilesPresenter _presenter;
        /// <summary>
        /// Set only through IsMetric; it chooses the format of the vertical scale caption.
        /// </summary>
        private bool _isMetric;
        /// <summary>
        /// Set only through ProfileViewExists; EnableControls reads it to enable the three 3D
        /// buttons.
        /// </summary>
        private bool _profileViewExists;
        /// <summary>
        /// True once the user types in the profile view box. It is cleared when a list item is
        /// selected or when a typed name is passed on during validation.
        /// </summary>
        private bool _profileViewNameTyped;
        /// <summary>
        /// Read from the presenter each time VerticalExaggeration is set; while it is 0 the
        /// vertical scale caption is not updated.
        /// </summary>
        private double _drawingScale;

        private GroupBox gbLocation;
        private ComboBox cbxTopSurface;
        private ComboBox cbxAlignment;
        private ComboBox cbxProfileView;
        private TextBox tbAlignmentStationStart;
        private TextBox tbAlignmentStationEnd;
        private TextBox tbProfileViewStationStart;
        private TextBox tbProfileViewStationEnd;
        private Button btnPickStationStart;
        private Button btnPickStationEnd;
        private Button btnSelectBoreholes;
        private Button btnClearBoreholeSelection;
        private Label lblBoreholesSelected;
        private GroupBox gbProfile;
        private CheckBox cbStratumProfiles;
        private CheckBox cbWaterTableProfile;
        private TextBox tbVerticalExaggeration;
        private Label lblVerticalScale;
        private ComboBox cbxDiagramDirection;
        private GroupBox gbLocationLine;
        private CheckBox cbLocationLabelVisible;
        private CheckBox cbLocationLineVisible;
        private TextBox tbLocationLineWidth;
        private TextBox tbLocationLineColor;
        private Button btnLocationLineColor;
        private GroupBox gbStickLog;
        private ComboBox cbxGeologyField;
        private ComboBox cbxStratumType;
        private TextBox tbStickLogWidth;
        private TextBox tbStickLogLabelHeight;
        private CheckBox cbSolidFilledStrata;
        private CheckBox cbWaterTableLevelVisible;
        private CheckBox cbMaterialSymbolVisible;
        private CheckBox cbMaterialColorVisible;
        private CheckBox cbMaterialNameVisible;
        private CheckBox cbMaterialDepthVisible;
        private TextBox tbMaterialLabelHeight;
        private TextBox tbMaterialLabelSpace;
        private GroupBox gbSamples;
        private CheckBox cbSampleTypeVisible;
        private CheckBox cbSampleCodesVisible;
        private CheckBox cbGridLinesVisible;
        private CheckBox cbWaterContentVisible;
        private CheckBox cbBlowCountVisible;
        private CheckBox cbNValueVisible;
        private TextBox tbAxisTickLabelHeight;
        private TextBox tbAxisTickLength;
        private TextBox tbAxisSpacing;
        private RadioButton rbSamplesAxisLeft;
        private RadioButton rbSamplesAxisRight;
        private Label lblDrawingMeasurement;
        private Button btnCreateProfile;
        private Button btnCopyTo3D;
        private Button btnErase3D;
        private Button btnReverseText;
        private Button btnClose;
        private Button btnHelp;

        public SubsurfaceProfilesView()
        {
            InitializeComponent();
        }

        public Document ActiveDocument { get; set; }

        public void SetPresenter(ISubsurfaceProfilesPresenter presenter)
        {
            _presenter = presenter;
        }

        private void SubsurfaceProfilesView_Load(object sender, EventArgs e)
        {
            _presenter.OnFormLoad();
        }

        public void SaveApplicationSettings()
        {
            _presenter.SaveApplicationSettings(ActiveDocument);
        }

        #region ISubsurfaceProfilesView

        public bool IsMetric
        {
            // Only the unit caption changes here; the vertical scale caption keeps its old format
            // until VerticalScale is set again.
            set
            {
                _isMetric = value;
                lblDrawingMeasurement.Text = value ? "All values are in plotted millimeters" : "All values are in plotted inches";
            }
        }

        public bool WaterTableProfile { get => cbWaterTableProfile.Checked; set => cbWaterTableProfile.Checked = value; }

        public bool StratumProfiles { get => cbStratumProfiles.Checked; set => cbStratumProfiles.Checked = value; }

        /// <summary>
        /// Unparsable text reads as -1, the presenter's "not set" marker. Setting it also reads the
        /// drawing scale that the vertical scale caption is computed from.
        /// </summary>
        public double VerticalExaggeration
        {
            get => ReadDouble(tbVerticalExaggeration, -1);
            set
            {
                // Read before the text is set, because setting the text raises TextChanged, whose
                // handler divides this scale by the exaggeration. If the new text equals the old
                // one, no TextChanged fires and the caption stays as it was.
                _drawingScale = _presenter.GetDrawingScale();
                tbVerticalExaggeration.Text = value.ToString();
            }
        }

        public double VerticalScale
        {
            // "0.##" keeps up to two decimals: metric 100 gives "Vertical Scale 1:100", imperial
            // 8.333 gives "Vertical Scale 1" = 8.33'".
            set => lblVerticalScale.Text = _isMetric ? $"Vertical Scale 1:{value:0.##}" : $"Vertical Scale 1\" = {value:0.##}'";
        }

        public DiagramDirectionType DiagramDirection
        {
            // With no selection (-1), Math.Max makes this read as enum value 0. The setter needs a
            // value that is a list index, 0 or 1; other values make SelectedIndex throw.
            get => (DiagramDirectionType)Math.Max(0, cbxDiagramDirection.SelectedIndex);
            set => cbxDiagramDirection.SelectedIndex = (int)value;
        }

        /// <summary>
        /// The four raw stations are plain stored values; setting them does not touch the station
        /// text boxes, which the Set...String methods fill separately.
        /// </summary>
        public double AlignmentStationStart { get; set; }

        public double AlignmentStationEnd { get; set; }

        public double ProfileViewStationStart { get; set; }

        public double ProfileViewStationEnd { get; set; }

        public void SetAlignmentStationStartString(string station) => tbAlignmentStationStart.Text = station;

        public void SetAlignmentStationEndString(string station) => tbAlignmentStationEnd.Text = station;

        public void SetProfileViewStationStartString(string station) => tbProfileViewStationStart.Text = station;

        public void SetProfileViewStationEndString(string station) => tbProfileViewStationEnd.Text = station;

        public bool SampleTypeVisible { get => cbSampleTypeVisible.Checked; set => cbSampleTypeVisible.Checked = value; }

        public bool GridLinesVisible { get => cbGridLinesVisible.Checked; set => cbGridLinesVisible.Checked = value; }

        public bool WaterContentVisible { get => cbWaterContentVisible.Checked; set => cbWaterContentVisible.Checked = value; }

        public bool BlowCountVisible { get => cbBlowCountVisible.Checked; set => cbBlowCountVisible.Checked = value; }

        public bool NValueVisible { get => cbNValueVisible.Checked; set => cbNValueVisible.Checked = value; }

        public bool LocationLabelVisible { get => cbLocationLabelVisible.Checked; set => cbLocationLabelVisible.Checked = value; }

        public bool LocationLineVisible { get => cbLocationLineVisible.Checked; set => cbLocationLineVisible.Checked = value; }

        public StratumType StratumType
        {
            // As with DiagramDirection, no selection reads as value 0, and the setter needs an
            // index of the two listed items.
            get => (StratumType)Math.Max(0, cbxStratumType.SelectedIndex);
            set => cbxStratumType.SelectedIndex = (int)value;
        }

        public bool SolidFilledStrata { get => cbSolidFilledStrata.Checked; set => cbSolidFilledStrata.Checked = value; }

        public bool MaterialSymbolVisible { get => cbMaterialSymbolVisible.Checked; set => cbMaterialSymbolVisible.Checked = value; }

        public bool MaterialColorVisible { get => cbMaterialColorVisible.Checked; set => cbMaterialColorVisible.Checked = value; }

        public bool MaterialDepthVisible { get => cbMaterialDepthVisible.Checked; set => cbMaterialDepthVisible.Checked = value; }

        public bool MaterialNameVisible { get => cbMaterialNameVisible.Checked; set => cbMaterialNameVisible.Checked = value; }

        public bool WaterTableLevelVisible { get => cbWaterTableLevelVisible.Checked; set => cbWaterTableLevelVisible.Checked = value; }

        /// <summary>
        /// Empty or unparsable text reads as 0.0, and both directions use the current culture's
        /// number format.
        /// </summary>
        public double AxisTickLabelHeight { get => ReadDouble(tbAxisTickLabelHeight, 0.0); set => tbAxisTickLabelHeight.Text = value.ToString(); }

        public double AxisTickLength { get => ReadDouble(tbAxisTickLength, 0.0); set => tbAxisTickLength.Text = value.ToString(); }

        public double AxisSpacing { get => ReadDouble(tbAxisSpacing, 0.0); set => tbAxisSpacing.Text = value.ToString(); }

        public bool SamplesAxisLeft
        {
            get => rbSamplesAxisLeft.Checked;
            set
            {
                // Setting the left button to false alone would leave neither checked, so the right
                // button is always set to the opposite.
                rbSamplesAxisLeft.Checked = value;
                rbSamplesAxisRight.Checked = !value;
            }
        }

        public bool SampleCodesVisible { get => cbSampleCodesVisible.Checked; set => cbSampleCodesVisible.Checked = value; }

        /// <summary>
        /// "R,G,B" text (or a color index), as ColorValidator reads it.
        /// </summary>
        public string LocationLineColor { get => tbLocationLineColor.Text; set => tbLocationLineColor.Text = value; }

        public double LocationLineWidth { get => ReadDouble(tbLocationLineWidth, 0.0); set => tbLocationLineWidth.Text = value.ToString(); }

        public double MaterialLabelSpace { get => ReadDouble(tbMaterialLabelSpace, 0.0); set => tbMaterialLabelSpace.Text = value.ToString(); }

        public double MaterialLabelHeight { get => ReadDouble(tbMaterialLabelHeight, 0.0); set => tbMaterialLabelHeight.Text = value.ToString(); }

        public double StickLogLabelHeight { get => ReadDouble(tbStickLogLabelHeight, 0.0); set => tbStickLogLabelHeight.Text = value.ToString(); }

        public double StickLogWidth { get => ReadDouble(tbStickLogWidth, 0.0); set => tbStickLogWidth.Text = value.ToString(); }

        public string ProfileGeologyField
        {
            // Null while nothing is selected, which also keeps Create disabled in EnableControls.
            get => ((GeologyField)cbxGeologyField.SelectedItem)?.Name;
            set
            {
                // A null or unknown name leaves the current selection as it is.
                var item = cbxGeologyField.Items.Cast<GeologyField>().FirstOrDefault(o => o.Name == value);
                // The name match is exact and case-sensitive, unlike SelectName.
                if (item != null)
                {
                    cbxGeologyField.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Lists the fields by name; the default is the field with the highest second value (the
        /// last one added).
        /// </summary>
        public void SetGeologyFields(List<(string EsriFieldName, int EsriFieldAlias, int EsriFieldOrder)> geologyFields)
        {
            cbxGeologyField.Items.Clear();
            // Items are listed sorted by name, independent of how the default is picked below.
            foreach (var (name, alias, order) in geologyFields.OrderBy(o => o.EsriFieldName))
            {
                cbxGeologyField.Items.Add(new GeologyField(name, alias, order));
            }
            if (geologyFields.Count > 0)
            {
                // OrderBy is stable, so among equal second values the one later in the input list
                // wins; for example, with values 2, 5, 5, the second 5 entry is picked. An empty
                // list leaves the box cleared with nothing selected.
                ProfileGeologyField = geologyFields.OrderBy(o => o.EsriFieldAlias).Last().EsriFieldName;
            }
        }

        public bool ProfileViewExists
        {
            set
            {
                _profileViewExists = value;
                // The caption changes here, but the 3D buttons only follow the new value once
                // EnableControls runs.
                btnCreateProfile.Text = value ? "Update Profile" : "Create Profile";
            }
        }

        public void DisplayBoreholesSelected(int selectedBoreholeCount)
        {
            // N0 adds group separators, for example 1234 shows as "1,234 boreholes selected" in an
            // English culture.
            lblBoreholesSelected.Text = $"{selectedBoreholeCount:N0} boreholes selected";
        }

        public void DisplaySurfaces(List<string> surfaces, string selectedSurfaceName = null)
        {
            FillComboBox(cbxTopSurface, surfaces, selectedSurfaceName);
        }

        public void DisplayAlignments(List<string> alignmentNames, string selectedAlignmentName = null)
        {
            FillComboBox(cbxAlignment, alignmentNames, selectedAlignmentName);
        }

        /// <summary>
        /// Without a selected name the typed or selected profile view name is kept.
        /// </summary>
        public void DisplayProfileViews(List<string> profileViewNames, string selectedProfileViewName = null)
        {
            // The box is editable, so a kept name missing from the new list stays as its text
            // instead of being dropped.
            FillComboBox(cbxProfileView, profileViewNames, selectedProfileViewName ?? cbxProfileView.Text);
        }

        public void SetDefaultAlignmentName()
        {
            // The change event still reaches the presenter, but with the populating flag raised.
            Populate(() => cbxAlignment.SelectedIndex = cbxAlignment.Items.Count > 0 ? 0 : -1);
        }

        /// <summary>
        /// The alignment's first profile view, or a new name derived from the alignment when it has
        /// none.
        /// </summary>
        public void SetDefaultProfileViewName()
        {
            Populate(() =>
            {
                if (cbxProfileView.Items.Count > 0)
                {
                    cbxProfileView.SelectedIndex = 0;
                }
                else
                {
                    // For example, alignment "North" gives "North - Subsurface Profile". Setting
                    // Text from code does not raise TextUpdate, so the name does not count as
                    // typed.
                    cbxProfileView.Text = GetSelectedAlignmentName() + " - Subsurface Profile";
                }
            });
        }

        public void SetSelectedTopSurfaceName(string topSurfaceName) => SelectName(cbxTopSurface, topSurfaceName);

        public void SetSelectedAlignmentName(string alignmentName) => SelectName(cbxAlignment, alignmentName);

        public void SetSelectedProfileViewName(string profileViewName) => SelectName(cbxProfileView, profileViewName);

        public string GetSelectedTopSurfaceName() => cbxTopSurface.Text;

        public string GetSelectedAlignmentName() => cbxAlignment.Text;

        /// <summary>
        /// Trimmed, unlike the other two getters, so spaces the user types around the name are not
        /// part of it.
        /// </summary>
        public string GetSelectedProfileViewName() => cbxProfileView.Text.Trim();

        /// <summary>
        /// Stations and boreholes need an alignment; creating also needs a profile view name and a
        /// geology field; the 3D commands need an existing profile view.
        /// </summary>
        public void EnableControls()
        {
            var hasAlignment = !string.IsNullOrWhiteSpace(GetSelectedAlignmentName());
            btnPickStationStart.Enabled = hasAlignment;
            btnPickStationEnd.Enabled = hasAlignment;
            btnSelectBoreholes.Enabled = hasAlignment;
            btnClearBoreholeSelection.Enabled = hasAlignment;
            btnCreateProfile.Enabled = hasAlignment && !string.IsNullOrWhiteSpace(GetSelectedProfileViewName()) && !string.IsNullOrWhiteSpace(ProfileGeologyField);
            // The 3D buttons depend only on whether a profile view exists, even when no alignment
            // is selected.
            btnCopyTo3D.Enabled = _profileViewExists;
            btnErase3D.Enabled = _profileViewExists;
            btnReverseText.Enabled = _profileViewExists;
        }

        #endregion

        private void Populate(Action action)
        {
            // The earlier value is restored instead of false, so a nested call (FillComboBox
            // calling SelectName) does not drop the flag while the outer call still runs. The
            // finally block restores it even if the action throws.
            var wasPopulating = IsComboboxesBeingPopulated;
            IsComboboxesBeingPopulated = true;
            try
            {
                action();
            }
            finally
            {
                IsComboboxesBeingPopulated = wasPopulating;
            }
        }

        private void FillComboBox(ComboBox comboBox, List<string> names, string selectedName)
        {
            Populate(() =>
            {
                comboBox.Items.Clear();
                // AddRange takes an object array, hence the Cast; a null list throws here.
                comboBox.Items.AddRange(names.Cast<object>().ToArray());
                if (selectedName != null)
                {
                    SelectName(comboBox, selectedName);
                }
            });
        }

        /// <summary>
        /// Selects the item matching the name, ignoring case; an editable combo box takes an
        /// unlisted name as its text.
        /// </summary>
        private void SelectName(ComboBox comboBox, string name)
        {
            Populate(() =>
            {
                // If several items match, FindStringExact returns the first. A drop-down list box
                // given an unlisted name keeps whatever it had selected.
                var index = comboBox.FindStringExact(name);
                if (index >= 0)
                {
                    comboBox.SelectedIndex = index;
                }
                else if (comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    comboBox.Text = name;
                }
            });
        }

        private static double ReadDouble(TextBox textBox, double fallback)
        {
            // Parses with the current culture; each caller chooses what bad text reads as.
            return double.TryParse(textBox.Text, out var value) ? value : fallback;
        }

        private void cbxAlignment_SelectedIndexChanged(object sender, EventArgs e)
        {
            _presenter.OnSelectedAlignmentChanged();
        }

        private void cbxProfileView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A list pick replaces any typed name, so validation does not report the name to the
            // presenter a second time.
            _profileViewNameTyped = false;
            _presenter.OnSelectedProfileViewNameChanged();
        }

        private void cbxProfileView_TextUpdate(object sender, EventArgs e)
        {
            // Typing only marks the name and refreshes the buttons; the presenter hears of it when
            // the box is validated.
            _profileViewNameTyped = true;
            EnableControls();
        }

        /// <summary>
        /// A typed name is refused while another alignment's profile view has it; an accepted typed
        /// name is handed to the presenter like a selected one.
        /// </summary>
        private void cbxProfileView_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.SetError(cbxProfileView, "");
            // e.Cancel is never set, so the error mark shows but focus still moves on.
            var (isValid, alignmentName, profileViewName) = _presenter.ValidateProfileViewName();
            if (!isValid)
            {
                errorProvider1.SetError(cbxProfileView, $"Profile view '{profileViewName}' is used by alignment '{alignmentName}'.");
            }
            else if (_profileViewNameTyped)
            {
                // Cleared before the call so that a later Validating pass does not report the same
                // name again.
                _profileViewNameTyped = false;
                _presenter.OnSelectedProfileViewNameChanged();
            }
        }

        private void cbxGeologyField_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void tbVerticalExaggeration_TextChanged(object sender, EventArgs e)
        {
            var verticalExaggeration = VerticalExaggeration;
            // For example, a drawing scale of 100 and an exaggeration of 10 give a vertical scale
            // of 10. Unparsable text (-1) or 0 leaves the caption as it is and avoids dividing by
            // zero.
            if (verticalExaggeration > 0 && _drawingScale > 0)
            {
                VerticalScale = _drawingScale / verticalExaggeration;
            }
        }

        private void btnPickStation_Click(object sender, EventArgs e)
        {
            // Both pick buttons share this handler. A null station means nothing was picked, so
            // neither the raw value nor the text changes.
            var (station, stationString) = _presenter.SelectStationOnAlignment(GetSelectedAlignmentName());
            if (station is null)
            {
                return;
            }

            // Any sender other than the start button sets the end station.
            if (sender == btnPickStationStart)
            {
                // The raw value and its display text are set together, so the box shows the
                // station just stored.
                ProfileViewStationStart = station.Value;
                SetProfileViewStationStartString(stationString);
            }
            else
            {
                ProfileViewStationEnd = station.Value;
                SetProfileViewStationEndString(stationString);
            }
        }

        private void btnSelectBoreholes_Click(object sender, EventArgs e)
        {
            // The label shows the count the presenter returns for the new selection.
            DisplayBoreholesSelected(_presenter.SelectStickLogBoreholes(GetSelectedAlignmentName()));
        }

        private void btnClearBoreholeSelection_Click(object sender, EventArgs e)
        {
            _presenter.ClearBoreholeSelection();
            // The label is reset to zero directly instead of asking the presenter for a count.
            DisplayBoreholesSelected(0);
        }

        private void btnCreateProfile_Click(object sender, EventArgs e)
        {
            _presenter.CreateSubsurfaceProfile2D();
            // Run afterwards so the buttons follow whatever the presenter changed, such as
            // ProfileViewExists.
            EnableControls();
        }

        private void btnCopyTo3D_Click(object sender, EventArgs e)
        {
            _presenter.CopySubsurfaceProfileTo3D();
        }

        private void btnErase3D_Click(object sender, EventArgs e)
        {
            _presenter.EraseStickLogProfile3D();
            // The status text is set once the presenter call returns, without a check of its
            // result.
            SetStripStatusText("The 3D subsurface profile was erased.", true);
        }

        private void btnReverseText_Click(object sender, EventArgs e)
        {
            _presenter.Reverse3DStickLogProfileText();
        }

        private void btnLocationLineColor_Click(object sender, EventArgs e)
        {
            using (var dlg = new ColorDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // The chosen color is stored as "R,G,B", for example pure red becomes
                    // "255,0,0", and alpha is dropped. Setting the text from code does not run
                    // Validating, so any old error is cleared here.
                    LocationLineColor = $"{dlg.Color.R},{dlg.Color.G},{dlg.Color.B}";
                    errorProvider1.SetError(tbLocationLineColor, "");
                }
            }
        }

        private void tbLocationLineColor_Validating(object sender, CancelEventArgs e)
        {
            var (isValid, error, _) = ColorValidator.ValidateColor(tbLocationLineColor.Text);
            // Only the validity flag and the message are used; the third tuple item is ignored.
            // The message follows the word "Color".
            errorProvider1.SetError(tbLocationLineColor, isValid ? "" : "Color " + error);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Settings are saved only on this path; closing the form some other way does not pass
            // through here.
            SaveApplicationSettings();
            Close();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_SUBSURFACE_PROFILES", "Civil3D_GeoTech_VisualizingBoreholeandSticklogData_GeneratingSubsurfaceProfiles_html");
        }

        /// <summary>
        /// The station boxes are created read-only, so stations change only through the pick
        /// buttons or the presenter. "Axis on left" starts checked, and the unit caption starts in
        /// inches until IsMetric is set.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            gbLocation = AddGroupBox(this, "Profile Location", 12, 12, 390, 226);
            AddLabel(gbLocation, "Top Surface:", 10, 22);
            cbxTopSurface = AddComboBox(gbLocation, 120, 19, 255, ComboBoxStyle.DropDownList);
            AddLabel(gbLocation, "Alignment:", 10, 49);
            cbxAlignment = AddComboBox(gbLocation, 120, 46, 255, ComboBoxStyle.DropDownList);
            cbxAlignment.SelectedIndexChanged += cbxAlignment_SelectedIndexChanged;
            AddLabel(gbLocation, "Profile View:", 10, 76);
            cbxProfileView = AddComboBox(gbLocation, 120, 73, 255, ComboBoxStyle.DropDown);
            cbxProfileView.SelectedIndexChanged += cbxProfileView_SelectedIndexChanged;
            cbxProfileView.TextUpdate += cbxProfileView_TextUpdate;
            cbxProfileView.Validating += cbxProfileView_Validating;
            AddLabel(gbLocation, "Alignment Stations:", 10, 105);
            tbAlignmentStationStart = AddTextBox(gbLocation, 120, 102, 100, true);
            tbAlignmentStationEnd = AddTextBox(gbLocation, 226, 102, 100, true);
            AddLabel(gbLocation, "Profile Stations:", 10, 132);
            tbProfileViewStationStart = AddTextBox(gbLocation, 120, 129, 100, true);
            tbProfileViewStationEnd = AddTextBox(gbLocation, 226, 129, 100, true);
            btnPickStationStart = AddButton(gbLocation, "Pick Start", 120, 156, 100, btnPickStation_Click);
            btnPickStationEnd = AddButton(gbLocation, "Pick End", 226, 156, 100, btnPickStation_Click);
            btnSelectBoreholes = AddButton(gbLocation, "Select Boreholes", 10, 190, 110, btnSelectBoreholes_Click);
            btnClearBoreholeSelection = AddButton(gbLocation, "Clear Selection", 126, 190, 100, btnClearBoreholeSelection_Click);
            lblBoreholesSelected = AddLabel(gbLocation, "0 boreholes selected", 236, 195);

            gbProfile = AddGroupBox(this, "Profile", 12, 244, 390, 108);
            cbStratumProfiles = AddCheckBox(gbProfile, "Stratum profiles", 10, 20);
            cbWaterTableProfile = AddCheckBox(gbProfile, "Water table profile", 200, 20);
            AddLabel(gbProfile, "Vertical Exaggeration:", 10, 48);
            tbVerticalExaggeration = AddNumberBox(gbProfile, 150, 45);
            tbVerticalExaggeration.TextChanged += tbVerticalExaggeration_TextChanged;
            lblVerticalScale = AddLabel(gbProfile, "", 220, 48);
            AddLabel(gbProfile, "Diagram Direction:", 10, 75);
            cbxDiagramDirection = AddComboBox(gbProfile, 150, 72, 150, ComboBoxStyle.DropDownList);
            cbxDiagramDirection.Items.AddRange(new object[] { "Left to Right", "Right to Left" });

            gbLocationLine = AddGroupBox(this, "Borehole Location", 12, 358, 390, 108);
            cbLocationLabelVisible = AddCheckBox(gbLocationLine, "Show location label", 10, 20);
            cbLocationLineVisible = AddCheckBox(gbLocationLine, "Show location line", 200, 20);
            AddLabel(gbLocationLine, "Line Width:", 10, 48);
            tbLocationLineWidth = AddNumberBox(gbLocationLine, 150, 45);
            AddLabel(gbLocationLine, "Line Color (R,G,B):", 10, 75);
            tbLocationLineColor = AddTextBox(gbLocationLine, 150, 72, 100, false);
            tbLocationLineColor.Validating += tbLocationLineColor_Validating;
            btnLocationLineColor = AddButton(gbLocationLine, "...", 256, 71, 30, btnLocationLineColor_Click);

            gbStickLog = AddGroupBox(this, "Sticklog", 414, 12, 394, 214);
            AddLabel(gbStickLog, "Geology Field:", 10, 22);
            cbxGeologyField = AddComboBox(gbStickLog, 130, 19, 250, ComboBoxStyle.DropDownList);
            cbxGeologyField.SelectedIndexChanged += cbxGeologyField_SelectedIndexChanged;
            AddLabel(gbStickLog, "Stratum Type:", 10, 49);
            cbxStratumType = AddComboBox(gbStickLog, 130, 46, 120, ComboBoxStyle.DropDownList);
            cbxStratumType.Items.AddRange(new object[] { "Stratum", "Geosample" });
            AddLabel(gbStickLog, "Width:", 10, 76);
            tbStickLogWidth = AddNumberBox(gbStickLog, 130, 73);
            AddLabel(gbStickLog, "Label Height:", 200, 76);
            tbStickLogLabelHeight = AddNumberBox(gbStickLog, 310, 73);
            cbSolidFilledStrata = AddCheckBox(gbStickLog, "Solid filled strata", 10, 102);
            cbWaterTableLevelVisible = AddCheckBox(gbStickLog, "Water table level", 200, 102);
            cbMaterialSymbolVisible = AddCheckBox(gbStickLog, "Material symbol", 10, 126);
            cbMaterialColorVisible = AddCheckBox(gbStickLog, "Material color", 200, 126);
            cbMaterialNameVisible = AddCheckBox(gbStickLog, "Material name", 10, 150);
            cbMaterialDepthVisible = AddCheckBox(gbStickLog, "Material depth", 200, 150);
            AddLabel(gbStickLog, "Material Label Height:", 10, 181);
            tbMaterialLabelHeight = AddNumberBox(gbStickLog, 130, 178);
            AddLabel(gbStickLog, "Label Space:", 200, 181);
            tbMaterialLabelSpace = AddNumberBox(gbStickLog, 310, 178);

            gbSamples = AddGroupBox(this, "Samples Axis", 414, 232, 394, 184);
            cbSampleTypeVisible = AddCheckBox(gbSamples, "Sample type", 10, 20);
            cbSampleCodesVisible = AddCheckBox(gbSamples, "Sample codes", 200, 20);
            cbGridLinesVisible = AddCheckBox(gbSamples, "Grid lines", 10, 44);
            cbWaterContentVisible = AddCheckBox(gbSamples, "Water content", 200, 44);
            cbBlowCountVisible = AddCheckBox(gbSamples, "Blow count", 10, 68);
            cbNValueVisible = AddCheckBox(gbSamples, "N value", 200, 68);
            AddLabel(gbSamples, "Tick Label Height:", 10, 98);
            tbAxisTickLabelHeight = AddNumberBox(gbSamples, 130, 95);
            AddLabel(gbSamples, "Tick Length:", 200, 98);
            tbAxisTickLength = AddNumberBox(gbSamples, 310, 95);
            AddLabel(gbSamples, "Axis Spacing:", 10, 125);
            tbAxisSpacing = AddNumberBox(gbSamples, 130, 122);
            rbSamplesAxisLeft = new RadioButton { AutoSize = true, Location = new Point(10, 152), Text = "Axis on left", Checked = true };
            rbSamplesAxisRight = new RadioButton { AutoSize = true, Location = new Point(200, 152), Text = "Axis on right" };
            gbSamples.Controls.AddRange(new Control[] { rbSamplesAxisLeft, rbSamplesAxisRight });

            lblDrawingMeasurement = AddLabel(this, "All values are in plotted inches", 414, 428);
            btnCreateProfile = AddButton(this, "Create Profile", 12, 478, 110, btnCreateProfile_Click);
            btnCopyTo3D = AddButton(this, "Copy to 3D", 128, 478, 100, btnCopyTo3D_Click);
            btnErase3D = AddButton(this, "Erase 3D", 234, 478, 100, btnErase3D_Click);
            btnReverseText = AddButton(this, "Reverse 3D Text", 340, 478, 110, btnReverseText_Click);
            btnClose = AddButton(this, "Close", 642, 478, 80, btnClose_Click);
            btnHelp = AddButton(this, "Help", 728, 478, 80, btnHelp_Click);

            LayOut("SubsurfaceProfilesView", "Subsurface Profiles", new Size(820, 535), SubsurfaceProfilesView_Load);
            ResumeLayout();
        }

        private static GroupBox AddGroupBox(Control parent, string text, int x, int y, int width, int height)
        {
            // TabStop is off so tabbing moves through the controls inside the group instead of
            // stopping on the frame.
            var groupBox = new GroupBox { Location = new Point(x, y), Size = new Size(width, height), Text = text, TabStop = false };
            parent.Controls.Add(groupBox);
            return groupBox;
        }

        private static Label AddLabel(Control parent, string text, int x, int y)
        {
            var label = new Label { AutoSize = true, Location = new Point(x, y), Text = text };
            parent.Controls.Add(label);
            return label;
        }

        private static ComboBox AddComboBox(Control parent, int x, int y, int width, ComboBoxStyle style)
        {
            var comboBox = new ComboBox { DropDownStyle = style, FormattingEnabled = true, Location = new Point(x, y), Size = new Size(width, 21) };
            parent.Controls.Add(comboBox);
            return comboBox;
        }

        private static TextBox AddTextBox(Control parent, int x, int y, int width, bool readOnly)
        {
            var textBox = new TextBox { Location = new Point(x, y), Size = new Size(width, 20), ReadOnly = readOnly };
            parent.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Not static because it hooks NumericTextBox_Validating, an instance handler of the base
        /// dialog. Every number box is 60 wide and right-aligned.
        /// </summary>
        private TextBox AddNumberBox(Control parent, int x, int y)
        {
            var textBox = AddTextBox(parent, x, y, 60, false);
            textBox.TextAlign = HorizontalAlignment.Right;
            textBox.Validating += NumericTextBox_Validating;
            return textBox;
        }

        private static CheckBox AddCheckBox(Control parent, string text, int x, int y)
        {
            var checkBox = new CheckBox { AutoSize = true, Location = new Point(x, y), Text = text, UseVisualStyleBackColor = true };
            parent.Controls.Add(checkBox);
            return checkBox;
        }

        private static Button AddButton(Control parent, string text, int x, int y, int width, EventHandler click)
        {
            var button = new Button { Location = new Point(x, y), Size = new Size(width, 23), Text = text, UseVisualStyleBackColor = true };
            // The handler is attached before the button is added; the Pick Start and Pick End
            // buttons share one handler.
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }
    }
}
