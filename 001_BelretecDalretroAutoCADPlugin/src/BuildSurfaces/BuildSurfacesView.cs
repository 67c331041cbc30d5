/*
 * Acts as the WinForms view of a presenter that builds stratum surfaces, relaying user choices to
 * it through properties and forwarding button clicks to its build methods. The presenter is
 * attached with SetPresenter before the form loads; Load then calls OnFormLoad, and Shown asks for
 * the stratum list once the combo boxes are filled. Two flags, _isFormLoaded and _isFormShown,
 * keep the grid and the geology combo from reacting to events raised while the form is still being
 * filled. CheckedChanged handlers chain into one another, so one tick can re-run
 * EnableNonLensingControls several times as the related check boxes follow it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices.ApplicationSettings;
using Belretec.Dalretro.CADServices.Lensing;

namespace Belretec.Dalretro.AutoCADPlugin.BuildSurfaces
{
    public partial class BuildSurfacesView : Form, IBuildSurfacesView, IViewBase
    {
        /// <summary>
        /// Size captured at load time, used by Shown to size the form back after a temporary grow.
        /// </summary>
        private System.Drawing.Size _designSize;
        /// <summary>
        /// Set in Shown; until then the geology combo's SelectedIndexChanged does not ask the
        /// presenter to reload stratum names.
        /// </summary>
        private bool _isFormLoaded;
        /// <summary>
        /// Set at the end of Shown; grid clicks before that are ignored.
        /// </summary>
        private bool _isFormShown;
        private IBuildSurfacesPresenter _presenter;

        public BuildSurfacesView()
		{
			InitializeComponent();
        }

        public System.Windows.Forms.Form Form => this;
        public bool IsComboboxesBeingPopulated { get; set; }

        /// <summary>
        /// Must be called before the form loads, because Load and Shown call into _presenter with
        /// no null check.
        /// </summary>
        public void SetPresenter(IBuildSurfacesPresenter presenter)
		{
			_presenter = presenter;
		}

        /// <summary>
        /// The KeyDown handler is attached here rather than in the designer code, after the
        /// presenter's OnFormLoad has run.
        /// </summary>
        private void BuildSurfacesView_Load(object sender, EventArgs e)
        {
            _designSize = this.Size;

            toolStripStatusLabel1.Text = "";

            SetToolTips();
            _presenter.OnFormLoad();

            this.dataGridView1.KeyDown += new KeyEventHandler(dataGridView1_KeyDown);
        }

        private void BuildSurfacesView_Shown(object sender, EventArgs e)
        {
            // Set before the presenter call so that later geology changes are passed on; selection
            // changes made while loading find it still false and do nothing.
            _isFormLoaded = true;

            _presenter.DisplayStratumNames();

            //Resize the form to force it to redraw properly
            var width = this.Size.Width > _designSize.Width ? this.Size.Width : _designSize.Width;
            // The form is first set to at least its design size in each direction, then back to
            // the design size. When the size is unchanged, the two assignments still differ, so a
            // layout and repaint happens.
            var height = this.Size.Height > _designSize.Height ? this.Size.Height : _designSize.Height;
            this.Size = new Size(width, height);
            this.Size = _designSize;

            _isFormShown = true;
        }

        private void SetToolTips()
        {
            // One ToolTip instance serves all controls; it is created once per load.
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(this.cbxStratumSurfaceGeologyField, "Select the field from the database to use for the stratum data.");
            toolTip.SetToolTip(this.cbBuildTopSurface, "Builds a surface using the top elevation of each borehole.");
            toolTip.SetToolTip(this.cbBuildStratumSurfaces, "Builds surfaces for all stratums found in the filtered boreholes.");
            toolTip.SetToolTip(this.cbDynamicDifferential, "Stratum surfaces will follow the shape of the top surface.");
            toolTip.SetToolTip(this.cbxTopSurfaceName, "The top surface used for generating dynamic differential surfaces. ");
            toolTip.SetToolTip(this.cbTrimEdgeTriangles, "Removes triangles along surface boundary");
            toolTip.SetToolTip(this.rbEdgeTrianglesUseTrimmedMean, "Removes all edge triangles with a length greater than % top mean.");
            toolTip.SetToolTip(this.tbEdgeTrianglesTrimmedMeanPercent, "Removes all edge triangles with a length greater than % top mean.");
            toolTip.SetToolTip(this.rbEdgeTrianglesUseMaximumLength, "Removes all edge triangles with a length greater than this value.");
            toolTip.SetToolTip(this.tbEdgeTrianglesMaximumLength, "Removes all edge triangles with a length greater than this value.");
        }

        public void DisplayProjectId(string projectId)
        {
            // Appends to the caption, so each call adds another project suffix.
            this.Text += " - Project: " + projectId;
        }

        /// <summary>
        /// With clearTextAfterDelay the label is blanked ten seconds later by ClearStripStatusText.
        /// </summary>
        public void SetStripStatusText(string text, bool clearTextAfterDelay)
        {
            this.toolStripStatusLabel1.Text = text;
            if (clearTextAfterDelay)
            {
                // Not awaited: the task returns at its first await, so this method returns at once
                // and the delay runs on the UI thread's context afterwards.
                ClearStripStatusText();
            }
        }

        /// <summary>
        /// After 10000 ms, whatever the label shows at that moment is cleared.
        /// </summary>
        private async Task ClearStripStatusText()
        {
            await Task.Delay(10000);
            toolStripStatusLabel1.Text = "";
        }

        public string StratumSurfaceGeologyField
        {
            get
            {
                // Returns null when nothing is selected, which EnableNonLensingControls treats as
                // "no field chosen".
                if (cbxStratumSurfaceGeologyField.SelectedItem == null)
                {
                    return null;
                }
                // Items are always GeologyField objects, added by DisplayGeologyFields.
                return ((GeologyField)cbxStratumSurfaceGeologyField.SelectedItem).Name;
            }
            set
            {
                // A null value leaves the current selection untouched. The loop selects the first
                // item whose Name equals the value; the Text assignment follows either way.
                if (value != null)
                {
                    foreach (var item in cbxStratumSurfaceGeologyField.Items)
                    {
                        if (((GeologyField)item).Name == value)
                        {
                            cbxStratumSurfaceGeologyField.SelectedItem = item;
                            break;
                        }
                    }

                    this.cbxStratumSurfaceGeologyField.Text = value;
                }
            }
        }

        public bool DynamicDifferential
        {
            get { return cbDynamicDifferential.Checked; }
            set { cbDynamicDifferential.Checked = value; }
        }

        public string ExistingGroundSurfaceName
        {
            get
            {
                // The placeholder entry is reported as an empty name, so callers checking for
                // blank text see "nothing selected".
                if (this.cbxTopSurfaceName.Text == "Select top surface...")
                {
                    return "";
                }
                else
                {
                    return this.cbxTopSurfaceName.Text;
                }
            }
            set
            {
                // Blank or whitespace values are ignored; otherwise the first item equal to the
                // value is selected.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    foreach (var item in cbxTopSurfaceName.Items)
                    {
                        if ((string)item == value)
                        {
                            cbxTopSurfaceName.SelectedItem = item;
                            break;
                        }
                    }

                    this.cbxTopSurfaceName.Text = value;
                }
            }
        }

        public bool TrimEdgeTriangles
        {
            get { return cbTrimEdgeTriangles.Checked; }
            set
            {
                cbTrimEdgeTriangles.Checked = value;
                EnableTrimTriangleControls();
            }
        }

        public bool EdgeTrianglesUseTrimmedMean
        {
            get { return rbEdgeTrianglesUseTrimmedMean.Checked; }
            set { rbEdgeTrianglesUseTrimmedMean.Checked = value; }
        }

        public double EdgeTrianglesTrimmedMeanPercent
        {
            get
            {
                double value;
                // Unparsable text falls back to 5; the Validating handler normally keeps the box
                // parseable.
                if (double.TryParse(tbEdgeTrianglesTrimmedMeanPercent.Text, out value))
                {
                    return value;
                }
                return 5;
            }
            set { tbEdgeTrianglesTrimmedMeanPercent.Text = value.ToString(); }
        }

        public double EdgeTrianglesMaximumLength
        {
            get
            {
                double value;
                if (double.TryParse(tbEdgeTrianglesMaximumLength.Text, out value))
                {
                    return value;
                }
                // An unparsable box yields -1, which lies outside the range the Validating handler
                // accepts (0 or more).
                return -1;
            }
            set { tbEdgeTrianglesMaximumLength.Text = value.ToString(); }
        }

        public MatchStrataMethod MatchStrataBy
        {
            get
            {
                // Only an explicit Elevation choice gives Elevation; any other state reads as
                // Depth.
                return this.rbMatchStrataByElevation.Checked ? MatchStrataMethod.Elevation : MatchStrataMethod.Depth;
            }
            set
            {
                if (value == MatchStrataMethod.Elevation)
                {
                    this.rbMatchStrataByElevation.Checked = true;
                }
                else
                {
                    this.rbMatchStrataByDepth.Checked = true;
                }
            }
        }

        public double LensExtensionPercent
        {
            get
            {
                double value;
                if (double.TryParse(tbLensExtensionPercent.Text, out value))
                {
                    return value;
                }
                // Unparsable text falls back to 50, the same as the designer's initial text.
                return 50;
            }
            set { tbLensExtensionPercent.Text = value.ToString(); }
        }

        public NodeElevationCalculationMethod InsertNodeElevationCalculation
        {
            get
            {
                // Checked in order slope, then elevation; if neither is checked the result is
                // CopyStratumDepth, which is also the designer default.
                if (this.rbInsertPointCalculateElevationFromStratumSlope.Checked)
                {
                    return NodeElevationCalculationMethod.CalculateFromStratumSlope;
                }
                else if (this.rbInsertPointCopyStratumElevation.Checked)
                {
                    return NodeElevationCalculationMethod.CopyStratumElevation;
                }
                else
                {
                    return NodeElevationCalculationMethod.CopyStratumDepth;
                }
            }
            set
            {
                // Any value other than the two named ones selects the depth button.
                if (value == NodeElevationCalculationMethod.CalculateFromStratumSlope)
                {
                    this.rbInsertPointCalculateElevationFromStratumSlope.Checked = true;

                }
                else if (value == NodeElevationCalculationMethod.CopyStratumElevation)
                {
                    this.rbInsertPointCopyStratumElevation.Checked = true;
                }
                else
                {
                    this.rbInsertPointCopyStratumDepth.Checked = true;
                }
            }
        }

        public NodeElevationCalculationMethod ExtensionNodeElevationCalculation
        {
            get
            {
                // Only two results are possible here; every value that is not
                // CalculateFromStratumSlope reads and writes as CopyStratumElevation.
                if (this.rbExtensionPointCalculateElevationFromStratumSlope.Checked)
                {
                    return NodeElevationCalculationMethod.CalculateFromStratumSlope;
                }
                else
                {
                    return NodeElevationCalculationMethod.CopyStratumElevation;
                }
            }
            set
            {
                if (value == NodeElevationCalculationMethod.CalculateFromStratumSlope)
                {
                    this.rbExtensionPointCalculateElevationFromStratumSlope.Checked = true;

                }
                else
                {
                    this.rbExtensionPointCopyStratumElevation.Checked = true;
                }
            }
        }

        public ExtensionPointDistanceType ExtensionPointDistanceMethod
        {
            get
            {
                // Relative unless the user-defined button is checked; Relative is the designer
                // default.
                if (this.rbExtensionPointDistanceUserDefined.Checked)
                {
                    return ExtensionPointDistanceType.UserDefined;
                }
                else
                {
                    return ExtensionPointDistanceType.Relative;
                }
            }
            set
            {
                if (value == ExtensionPointDistanceType.UserDefined)
                {
                    this.rbExtensionPointDistanceUserDefined.Checked = true;
                }
                else
                {
                    this.rbExtensionPointDistanceRelative.Checked = true;
                }
            }
        }

        public double ExtensionPointDistance
        {
            get
            {
                double value;
                if (double.TryParse(tbExtensionPointDistance.Text, out value))
                {
                    return value;
                }
                // -1 is returned for unparsable text, a value the Validating handler rejects.
                return -1;
            }
            set { tbExtensionPointDistance.Text = value.ToString(); }
        }


        public bool ShowLensPolylines
        {
            get { return cbShowLensPolylines.Checked; }
            set { cbShowLensPolylines.Checked = value; }
        }

        public LensBoundaryPolylineType LensBoundaryPolylineType
        {
            // 3D is returned unless the 2D button is checked, matching the designer default of 3D.
            get { return rbLensPolylines2d.Checked ? LensBoundaryPolylineType.Polyline2d : LensBoundaryPolylineType.Polyline3d; }
            set
            {
                // Any value other than Polyline3d selects the 2D button.
                if (value == LensBoundaryPolylineType.Polyline3d)
                {
                    rbLensPolylines3d.Checked = true;
                }
                else
                {
                    rbLensPolylines2d.Checked = true;
                }
            }
        }

        public bool BuildTopSurface
        {
            get { return cbBuildTopSurface.Checked; }
            set { cbBuildTopSurface.Checked = value; }
        }

        public bool BuildStratumSurfaces
        {
            get { return cbBuildStratumSurfaces.Checked; }
            set { cbBuildStratumSurfaces.Checked = value; }
        }

        /// <summary>
        /// The default is the name with the highest FieldOrder. For example, fields A(order 2),
        /// B(order 1), C(order 3) are listed A, B, C and C is selected. An empty list adds nothing
        /// and selects nothing.
        /// </summary>
        public void DisplayGeologyFields(List<(string FieldName, int FieldOrder, int SurfaceCount)> geologyFields)
        {
            //note:  select last stratum field by default
            var defaultGeologyField = geologyFields
                                            .OrderBy(o => o.FieldOrder)
                                            .Select(o => o.FieldName)
                                            .LastOrDefault();

            // Items are shown sorted by name, independent of the order used to pick the default.
            foreach (var item in geologyFields.OrderBy(o => o.FieldName))
            {
                var geologyField = new GeologyField(item.FieldName, item.FieldOrder, item.SurfaceCount);
                cbxStratumSurfaceGeologyField.Items.Add(geologyField);

                // If names repeat, each matching item is selected in turn and the last one added
                // stays selected.
                if (geologyField.Name == defaultGeologyField)
                {
                    cbxStratumSurfaceGeologyField.SelectedItem = geologyField;
                }
            }
        }

        private void cbxStratumSurfaceGeologyField_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selections made while the form is still loading, such as the default chosen in
            // DisplayGeologyFields, do not reach the presenter.
            if (_isFormLoaded)
            {
	            _presenter.DisplayStratumNames();
            }
        }

        public void DisplayTopSurfaceNames(List<string> surfaces, string selectedSurfaceName = null)
        {
            // Raised for the duration of the refill so other code can tell programmatic changes
            // from user ones.
            IsComboboxesBeingPopulated = true;

            // Surfaces this tool produces itself, the top surface and the "GM - Stratum - " ones,
            // are excluded. The query is deferred, so each Count() and the loop below enumerate it
            // again.
            var newSurfaces = surfaces.Where(o => o != "GM - Top Surface" && !o.StartsWith("GM - Stratum - ")).OrderBy(o => o);

            //if selectedSurfaceName is supplied use that.
            //else if there is a selected item use that.
            
            var selectedItem = "";
            // The explicit argument wins; otherwise the current selection is kept across the
            // refill.
            if (!string.IsNullOrWhiteSpace(selectedSurfaceName))
            {
                selectedItem = selectedSurfaceName;
            }
            else if (this.cbxTopSurfaceName.SelectedItem != null)
            {
                selectedItem = (string)this.cbxTopSurfaceName.SelectedItem;
            }

            // Items are cleared before the check box changes below, so
            // cbBuildTopSurface_CheckedChanged sees an empty list and unchecks and disables the
            // dynamic differential controls.
            this.cbxTopSurfaceName.Items.Clear();
            // With no usable surfaces only a top surface can be built, so that option is forced on
            // and dynamic differential is switched off.
            if (newSurfaces.Count() == 0)
            {
                cbBuildTopSurface.Checked = true;

                this.cbDynamicDifferential.Enabled = false;
                this.cbxTopSurfaceName.Enabled = false;
            }
            else
            {
                cbBuildTopSurface.Checked = false;

                // Re-enabled after the check box handler may have disabled it while the list was
                // still empty.
                this.cbDynamicDifferential.Enabled = true;

                this.cbxTopSurfaceName.Enabled = false;
                this.lblTopSurfaceName.Enabled = false;

                // The placeholder is added only when there is a real choice; with one surface that
                // surface is selected directly.
                if (newSurfaces.Count() > 1)
                {
                    this.cbxTopSurfaceName.Items.Add("Select top surface...");
                }
                
                foreach (var item in newSurfaces)
                {
                    this.cbxTopSurfaceName.Items.Add(item);

                    if (!string.IsNullOrWhiteSpace(selectedItem))
                    {
                        if (item == selectedItem)
                        {
                            this.cbxTopSurfaceName.SelectedItem = item;
                        }
                    }
                    else
                    {
                        //if top surface is not already selected we'll select the default top surface
                        if (item == "GM - Top Surface")
                        {
                            this.cbxTopSurfaceName.SelectedItem = item;
                        }
                    }
                }

                // Nothing matched, so the first entry is taken. Example: inputs "EG", "Design",
                // "GM - Top Surface", "GM - Stratum - Clay" leave "Design", "EG" plus the
                // placeholder, and with no prior selection the placeholder is shown, so
                // ExistingGroundSurfaceName reads "".
                if (this.cbxTopSurfaceName.SelectedItem == null && this.cbxTopSurfaceName.Items.Count > 0)
                {
                    this.cbxTopSurfaceName.SelectedIndex = 0;
                }
            }

            IsComboboxesBeingPopulated = false;
        }

        public void DisplayStratumNames(List<string> stratumNames)
        {
            // Every row starts unticked. The click and key handlers cast column 0 to bool, so rows
            // always need a value there.
            dataGridView1.Rows.Clear();

            foreach (var stratumName in stratumNames)
            {
                int index = dataGridView1.Rows.Add();
                dataGridView1.Rows[index].SetValues(false, stratumName);
            }
        }

        private void BuildSurfacesView_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void btnBuildSurfaces_Click(object sender, EventArgs e)
        {
            // Focus moves to the tab control after the build starts.
            _presenter.BuildFullStratumSurfaces();
            this.tabControl1.Focus();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Opens help by a context id and a topic name passed to HelpHelper.
            HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_BUILD_STRATUM_SURFACES", "Civil3D_GeoTech_Creating_Surfaces_from_Borehole_Data_html");
        }

        private void cbBuildTopSurface_CheckedChanged(object sender, EventArgs e)
        {
            // With no top surfaces listed, dynamic differential cannot be used, so it is unchecked
            // and its controls disabled.
            if (this.cbxTopSurfaceName.Items.Count == 0)
            {
                this.cbDynamicDifferential.Checked = this.cbDynamicDifferential.Enabled = this.cbxTopSurfaceName.Enabled = this.lblTopSurfaceName.Enabled = false;
            }
            else
            {
                // Building a new top surface and following an existing one are exclusive, so
                // ticking this unticks dynamic differential.
                if (cbBuildTopSurface.Checked)
                {
                    this.cbDynamicDifferential.Checked = false;
                }

                this.cbxTopSurfaceName.Enabled = this.lblTopSurfaceName.Enabled = !cbBuildTopSurface.Checked;
            }

            EnableNonLensingControls();
        }

        private void cbDynamicDifferential_CheckedChanged(object sender, EventArgs e)
        {
            // Dynamic differential needs stratum surfaces and an existing top surface, so it
            // forces the stratum option on and the top-surface option off; each change raises its
            // own handler.
            if (cbDynamicDifferential.Checked)
            {
                cbBuildTopSurface.Checked = false;
                cbBuildStratumSurfaces.Checked = true;
            }

            // Runs after the chained handlers so the top-surface combo ends up enabled exactly
            // when dynamic differential is on.
            this.cbxTopSurfaceName.Enabled = cbDynamicDifferential.Checked;
            this.lblTopSurfaceName.Enabled = cbDynamicDifferential.Checked;

            EnableNonLensingControls();
        }

        private void cbxTopSurface_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            EnableNonLensingControls();
        }

        private void cbBuildStratumSurfaces_CheckedChanged(object sender, EventArgs e)
        {
            EnableNonLensingControls();
        }

        private void cbTrimEdgeTriangles_CheckedChanged(object sender, EventArgs e)
        {
            EnableTrimTriangleControls();
        }

        private void EnableTrimTriangleControls()
        {
            // Both the trimmed-mean pair and the maximum-length pair follow the trim check box.
            this.rbEdgeTrianglesUseTrimmedMean.Enabled = this.tbEdgeTrianglesTrimmedMeanPercent.Enabled = this.cbTrimEdgeTriangles.Checked;
            this.rbEdgeTrianglesUseMaximumLength.Enabled = this.tbEdgeTrianglesMaximumLength.Enabled = this.cbTrimEdgeTriangles.Checked;
        }

        private void rbExtensionPointDistance_CheckedChanged(object sender, EventArgs e)
        {
            EnableExtensionPointDistanceControls();
        }

        private void EnableExtensionPointDistanceControls()
        {
            // The distance box is editable only in user-defined mode; the relative mode ignores
            // it.
            this.tbExtensionPointDistance.Enabled = this.rbExtensionPointDistanceUserDefined.Checked;
        }

        /// <summary>
        /// The full-surface build button needs a geology field, at least one of the two build
        /// options, and, when building stratum surfaces with dynamic differential, a named top
        /// surface. Failing any one disables it.
        /// </summary>
        public void EnableNonLensingControls()
        {
            bool enabled = true;
            if (string.IsNullOrWhiteSpace(StratumSurfaceGeologyField))
            {
                enabled = false;
            }
            else if (!cbBuildTopSurface.Checked && !cbBuildStratumSurfaces.Checked)
            {
                enabled = false;
            }
            else if (cbBuildStratumSurfaces.Checked && cbDynamicDifferential.Checked && string.IsNullOrWhiteSpace(ExistingGroundSurfaceName))
            {
                enabled = false;
            }

            this.btnBuildSurfaces.Enabled = enabled;
        }

        private void cbShowLensPolylines_CheckedChanged(object sender, EventArgs e)
        {
            // The 2D/3D choice only matters when polylines are shown.
            this.rbLensPolylines2d.Enabled = this.rbLensPolylines3d.Enabled = cbShowLensPolylines.Checked;
        }

        public void EnableLensPolylinesControls()
        {
            this.rbLensPolylines2d.Enabled = this.rbLensPolylines3d.Enabled = cbShowLensPolylines.Checked;
        }

        #region Build Lens Surfaces
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Column 0 is the Build check box column.
                row.Cells[0].Value = true;
            }
        }

        private void btnSelectNone_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                row.Cells[0].Value = false;
            }
        }

        public void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            errorProvider1.Clear();

            // Space toggles the row's tick only when the current cell is outside column 0; within
            // column 0 the check box cell handles Space on its own.
            if (e.KeyCode != Keys.Space || dataGridView1.CurrentCell == null || dataGridView1.CurrentCell.ColumnIndex == 0)
                return;

            int currentRow = dataGridView1.CurrentRow.Index;
            // The cast needs a bool in column 0, which DisplayStratumNames and the select buttons
            // always store.
            dataGridView1[0, currentRow].Value = !(bool)dataGridView1[0, currentRow].Value;
        }

        private void tbLensExtensionPercent_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.Clear();

            double value;
            // Setting e.Cancel keeps focus in the box until the text parses.
            if (double.TryParse(tbLensExtensionPercent.Text, out value) == false)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }

            // Accepted range is 0 to 100 inclusive.
            if (value < 0 || value > 100)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Value must be between 1 to 100");
                return;
            }
        }

        private void tbExtensionPointDistance_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.Clear();

            double value;
            if (double.TryParse(tbExtensionPointDistance.Text, out value) == false)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }

            // Any non-negative distance is accepted; there is no upper limit.
            if (value < 0)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }
        }

        private void tbEdgeTrianglesTrimmedMeanPercent_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.Clear();

            double value;
            if (double.TryParse(tbEdgeTrianglesTrimmedMeanPercent.Text, out value) == false)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }

            // Accepted range is 0 to 100 inclusive.
            if (value < 0 || value > 100)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Value must be between 1 to 100");
                return;
            }
        }

        private void tbEdgeTrianglesMaximumLength_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.Clear();

            double value;
            if (double.TryParse(tbEdgeTrianglesMaximumLength.Text, out value) == false)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }

            if (value < 0)
            {
                e.Cancel = true;
                errorProvider1.SetError(sender as Control, "Invalid number");
                return;
            }
        }

        /// <summary>
        /// Both checks run before returning so that all problems are shown in one message box, each
        /// control also getting its own error mark.
        /// </summary>
        private void btnBuildLensSurfaces_Click(object sender, EventArgs e)
        {
            errorProvider1.Clear();
            var errorMessages = new List<string>();

            if (cbDynamicDifferential.Checked && string.IsNullOrWhiteSpace(ExistingGroundSurfaceName))
            {
                errorProvider1.SetError(this.cbxTopSurfaceName, "Existing Ground Surface not selected");
                errorMessages.Add("Existing Ground Surface not selected.");
            }

            var surfaceNames = new List<string>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if ((bool)row.Cells[0].Value == true)
                {
                    // Column 1 holds the stratum name added by DisplayStratumNames.
                    surfaceNames.Add(row.Cells[1].Value.ToString());
                }
            }
            if (surfaceNames.Count == 0)
            {
                errorProvider1.SetError(this.dataGridView1, "Surface Names not selected");
                errorMessages.Add("Surface Names not selected.");
            }
            if (errorMessages.Any())
            {
                var message = "\r\n" + string.Join("\r\n", errorMessages);
                MessageHelper.ShowMessageBox(this, message);
                return;
            }

            _presenter.BuildLensSurfaces(surfaceNames);
            this.tabControl1.Focus();
        }

        private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Ignores clicks until the form has been shown.
            if (!_isFormShown)
            {
                return;
            }

            var cell = dataGridView1.CurrentCell;

            //don't setting the cell value if it is the header or column 1
            if (e.RowIndex < 0 || e.ColumnIndex == 1)
            {
                return;
            }
            // The clicked row's new state is applied to every selected row. Example: three rows
            // selected, the clicked row's box unticked, so all three become ticked.
            var value = !(bool)cell.Value;

            foreach (DataGridViewRow row in dataGridView1.SelectedRows)
            {
                row.Cells[0].Value = value;
            }
        }
        #endregion
    }
}
