/*
 * Edits stratum surface visibility in four grids. Each grid has a read-only stratum column and one
 * check box column per display component, bound to a list of the settings object the presenter
 * passes in. On load the presenter fills the view, shows the settings, then restores application
 * settings. Apply and the boundary buttons first commit grid edits and copy the exaggeration
 * controls into the held settings object, then give that same object back to the presenter.
 * Refresh has the presenter re-read the drawing and show the settings again, and Close saves
 * application settings before closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ValueObjects;

namespace Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay
{
    /// <summary>
    /// Stratum surface display dialog: one grid per settings list (full strata and lenses, plan
    /// and model), bound to the settings the presenter read, so ticking a cell edits them in place.
    /// </summary>
    public class StratumSurfaceDisplayView : DialogView, IStratumSurfaceDisplayView, IViewBase
    {
        /// <summary>
        /// Each name is both the bound property name and, once spaced, the column header; the array
        /// order sets the column order after the stratum column.
        /// </summary>
        private static readonly string[] ComponentNames = { "Points", "Triangles", "Borders", "MajorContours", "MinorContours", "UserContours", "Gridded", "Directions", "Elevations", "Slopes", "SlopeArrows", "Watersheds" };

        private IStratumSurfaceDisplayPresenter _presenter;
        /// <summary>
        /// Stays null until DisplayStratumVisibilitySettings runs; until then the Apply and
        /// boundary buttons do nothing.
        /// </summary>
        private IStratumVisibilitySettings _settings;

        private TabControl tabControl1;
        private DataGridView dgvFullStratumPlan;
        private DataGridView dgvFullStratumModel;
        private DataGridView dgvLensPlan;
        private DataGridView dgvLensModel;
        private CheckBox cbUseVerticalExaggeration;
        private Label lblVerticalExag;
        private TextBox tbVerticalExag;
        private Button btnAddBoundary;
        private Button btnRemoveBoundary;
        private Button btnRefresh;
        private Button btnApply;
        private Button btnClose;
        private Button btnHelp;

        public StratumSurfaceDisplayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the caller and passed to the presenter when application settings are saved.
        /// </summary>
        public Document ActiveDocument { get; set; }

        public void SetPresenter(IStratumSurfaceDisplayPresenter presenter)
        {
            _presenter = presenter;
        }

        private void StratumSurfaceDisplayView_Load(object sender, EventArgs e)
        {
            // Runs on Load, so SetPresenter must be called before the form is shown or _presenter
            // is still null here.
            _presenter.PopulateView();
            _presenter.DisplayStratumVisibilitySettings();
            _presenter.RestoreApplicationSettings();
        }

        public void SaveApplicationSettings()
        {
            _presenter.SaveApplicationSettings(ActiveDocument);
        }

        public void DisplayStratumVisibilitySettings(IStratumVisibilitySettings settings)
        {
            // Kept so that later button handlers edit and pass back the same instance the grids
            // are bound to.
            _settings = settings;
            cbUseVerticalExaggeration.Checked = settings.UseVerticalExaggeration;
            tbVerticalExag.Text = settings.VerticalExag.ToString();
            dgvFullStratumPlan.DataSource = settings.FullStratumPlan;
            dgvFullStratumModel.DataSource = settings.FullStratumModel;
            dgvLensPlan.DataSource = settings.LensPlan;
            dgvLensModel.DataSource = settings.LensModel;
            // Both counts come from the plan lists only, for example 5 and 2 gives "5 full stratum
            // and 2 lens entries".
            SetStripStatusText($"{settings.FullStratumPlan.Count} full stratum and {settings.LensPlan.Count} lens entries", true);
        }

        /// <summary>
        /// Commits pending grid edits and copies the exaggeration into the settings; false while no
        /// settings have been displayed.
        /// </summary>
        private bool UpdateSettingsFromView()
        {
            if (_settings == null)
            {
                return false;
            }
            foreach (var grid in new[] { dgvFullStratumPlan, dgvFullStratumModel, dgvLensPlan, dgvLensModel })
            {
                // Pushes any cell still in edit mode into its bound item, so a value typed last is
                // not left out of the settings.
                grid.EndEdit();
            }
            _settings.UseVerticalExaggeration = cbUseVerticalExaggeration.Checked;
            // Text that does not parse, such as "" or "x", is stored as 1.0 instead of raising an
            // error.
            _settings.VerticalExag = double.TryParse(tbVerticalExag.Text, out var verticalExag) ? verticalExag : 1.0;
            return true;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (UpdateSettingsFromView())
            {
                // The first two tabs hold the full stratum lists, the last two the lens lists.
                _presenter.ApplyStratumVisibilitySettings(_settings, tabControl1.SelectedIndex < 2 ? GmSurfaceType.FullStratum : GmSurfaceType.Lens);
            }
        }

        private void btnAddBoundary_Click(object sender, EventArgs e)
        {
            if (UpdateSettingsFromView())
            {
                _presenter.AddCustomStratumBoundary(_settings);
            }
        }

        private void btnRemoveBoundary_Click(object sender, EventArgs e)
        {
            if (UpdateSettingsFromView())
            {
                _presenter.RemoveCustomStratumBoundary(_settings);
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Unlike the other buttons, this does not commit grid edits before re-reading.
            _presenter.RefreshValuesFromDrawing();
            _presenter.DisplayStratumVisibilitySettings();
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
            HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_STRATUM_SURFACE_DISPLAY", "Civil3D_GeoTech_Displaying_Stratum_Surfaces_html");
        }

        private DataGridView AddGridPage(string text)
        {
            // AutoGenerateColumns is off, so only the columns added below appear, whatever other
            // properties the bound items have.
            var grid = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                Dock = DockStyle.Fill,
                RowHeadersVisible = false
            };
            // FillWeight 300 against the default 100 of each check column makes the name column
            // three times as wide as one check column.
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "StratumName", FillWeight = 300, HeaderText = "Stratum", ReadOnly = true });
            foreach (var name in ComponentNames)
            {
                // The pattern puts a space before each capital that follows a word character, so
                // "SlopeArrows" becomes "Slope Arrows".
                grid.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = name, HeaderText = Regex.Replace(name, "(\\B[A-Z])", " $1") });
            }
            // Commits a ticked box at once, so the bound settings change without leaving the cell.
            grid.CurrentCellDirtyStateChanged += (s, e) => grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            // Each call appends a tab, so the call order in InitializeComponent sets tab indexes 0
            // to 3, which btnApply_Click relies on.
            var page = new TabPage(text);
            page.Controls.Add(grid);
            tabControl1.TabPages.Add(page);
            return grid;
        }

        private void InitializeComponent()
        {
            tabControl1 = new TabControl { Location = new Point(12, 12), Size = new Size(876, 340) };
            dgvFullStratumPlan = AddGridPage("Full Stratum - Plan");
            dgvFullStratumModel = AddGridPage("Full Stratum - Model");
            dgvLensPlan = AddGridPage("Lens - Plan");
            dgvLensModel = AddGridPage("Lens - Model");
            cbUseVerticalExaggeration = new CheckBox { AutoSize = true, Location = new Point(12, 364), Text = "Use vertical exaggeration", UseVisualStyleBackColor = true };
            lblVerticalExag = new Label { AutoSize = true, Location = new Point(190, 365), Text = "Vertical Exaggeration:" };
            tbVerticalExag = new TextBox { Location = new Point(310, 362), Size = new Size(60, 20), TextAlign = HorizontalAlignment.Right };
            tbVerticalExag.Validating += NumericTextBox_Validating;
            btnAddBoundary = new Button { Location = new Point(12, 398), Size = new Size(150, 23), Text = "Add Custom Boundary", UseVisualStyleBackColor = true };
            btnRemoveBoundary = new Button { Location = new Point(168, 398), Size = new Size(150, 23), Text = "Remove Custom Boundary", UseVisualStyleBackColor = true };
            btnRefresh = new Button { Location = new Point(324, 398), Size = new Size(80, 23), Text = "Refresh", UseVisualStyleBackColor = true };
            btnApply = new Button { Location = new Point(636, 398), Size = new Size(80, 23), Text = "Apply", UseVisualStyleBackColor = true };
            btnClose = new Button { Location = new Point(722, 398), Size = new Size(80, 23), Text = "Close", UseVisualStyleBackColor = true };
            btnHelp = new Button { Location = new Point(808, 398), Size = new Size(80, 23), Text = "Help", UseVisualStyleBackColor = true };
            btnAddBoundary.Click += btnAddBoundary_Click;
            btnRemoveBoundary.Click += btnRemoveBoundary_Click;
            btnRefresh.Click += btnRefresh_Click;
            btnApply.Click += btnApply_Click;
            btnClose.Click += btnClose_Click;
            btnHelp.Click += btnHelp_Click;

            LayOut("StratumSurfaceDisplayView", "Stratum Surface Display", new Size(900, 455), StratumSurfaceDisplayView_Load, tabControl1, cbUseVerticalExaggeration, lblVerticalExag, tbVerticalExag, btnAddBoundary, btnRemoveBoundary, btnRefresh, btnApply, btnClose, btnHelp);
        }
    }
}
