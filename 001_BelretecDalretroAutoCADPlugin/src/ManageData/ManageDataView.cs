using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.CustomCSV;
using Autodesk.AutoCAD.ApplicationServices;

namespace Belretec.Dalretro.AutoCADPlugin.ManageData;

public class ManageDataView : DialogView, IManageDataView, IViewBase
{
    // The presenter starts the new-project dialog when the entry with this Id is selected.
    private const int NewProjectId = -9999;

    private IManageDataPresenter _presenter;
    private int? _projectEpsgCode;
    private string? _projectCsCode;
    private int _selectedProjectIndex = -1;

    private GroupBox groupBox1;
    private Label lblProject;
    private ComboBox cbxProject;
    private Label lblProjectCoordinateSystem;
    private TextBox tbProjectCoordinateSystem;
    private Button btnSetProjectCoordinateSystem;
    private Label lblDrawingCoordinateSystem;
    private TextBox tbDrawingCoordinateSystem;
    private Button btnSetDrawingCoordinateSystem;
    private Label lblBoreholeCount;
    private Button btnImportBoreholes;
    private ContextMenuStrip cmsImport;
    private Button btnAddBoreholesToDrawing;
    private GroupBox groupBox2;
    private Label lblLocationTypes;
    private CheckedListBox clbLocationTypes;
    private CheckBox cbBeginDate;
    private DateTimePicker dtpBeginDate;
    private CheckBox cbEndDate;
    private DateTimePicker dtpEndDate;
    private CheckBox cbMinimumDepth;
    private TextBox tbMinimumDepth;
    private Label lblDepthRange;
    private CheckBox cbUseBoreholeBoundary;
    private Button btnSelectBoundaryPolyline;
    private Label lblBoundarySelected;
    private Label lblFilterResults;
    private Button btnApplyFilter;
    private Button btnTurnOffFilter;
    private Button btnResetFilter;
    private Button btnClose;

    public ManageDataView()
    {
        InitializeComponent();
    }

    public Document ActiveDocument { get; set; }

    public bool IsProjectListBeingPopulated { get; set; }

    public void SetPresenter(IManageDataPresenter presenter)
    {
        _presenter = presenter;
    }

    private void ManageDataView_Load(object sender, EventArgs e)
    {
        _presenter.OnFormLoad();
    }

    public void SaveApplicationSettings()
    {
        _presenter.SaveApplicationSettings(ActiveDocument);
    }

    #region Project

    public void DisplayProjects(List<Project> projects, string? selectedProjectName = null)
    {
        // A blank entry (Id 0) stands for no project, so a selection always exists.
        cbxProject.Items.Clear();
        cbxProject.Items.Add(new Project());
        cbxProject.Items.Add(new Project { Id = NewProjectId, ProjectId = "<Create New Project>" });
        foreach (var project in projects.OrderBy(o => o.ProjectId))
        {
            cbxProject.Items.Add(project);
        }
        var selected = projects.FirstOrDefault(o => o.ProjectId == selectedProjectName);
        cbxProject.SelectedItem = (object)selected ?? cbxProject.Items[0];
        _selectedProjectIndex = cbxProject.SelectedIndex;
    }

    public Project? GetSelectedProject() => cbxProject.SelectedItem as Project;

    public void ResetSelectedProject()
    {
        // Reselecting the entry shown before raises the change again, so the presenter restores it.
        cbxProject.SelectedIndex = _selectedProjectIndex;
    }

    private void cbxProject_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (IsProjectListBeingPopulated)
        {
            return;
        }
        _presenter.OnSelectedProjectChanged();
        _selectedProjectIndex = cbxProject.SelectedIndex;
    }

    public void EnableProjectSelection(bool isEnabled)
    {
        cbxProject.Enabled = isEnabled;
    }

    public (int? CommonCode, string? CSCode) GetProjectCoordinateSystem() => (_projectEpsgCode, _projectCsCode);

    public void SetProjectCoordinateSystem(int? EPSGCode, string? CSCode, string? description)
    {
        _projectEpsgCode = EPSGCode;
        _projectCsCode = CSCode;
        tbProjectCoordinateSystem.Text = FormatCoordinateSystem(EPSGCode, CSCode, description);
    }

    public void SetDrawingCoordinateSystem(int? EPSGCode, string? CSCode, string? description)
    {
        tbDrawingCoordinateSystem.Text = FormatCoordinateSystem(EPSGCode, CSCode, description);
    }

    private static string FormatCoordinateSystem(int? epsgCode, string? csCode, string? description)
    {
        if (string.IsNullOrWhiteSpace(csCode))
        {
            return "(none)";
        }
        return csCode + (string.IsNullOrWhiteSpace(description) ? "" : " - " + description) + (epsgCode > 0 ? $" (EPSG {epsgCode})" : "");
    }

    public void EnableSetProjectCoordinateSystem(bool isEnabled)
    {
        btnSetProjectCoordinateSystem.Enabled = isEnabled;
    }

    private void btnSetProjectCoordinateSystem_Click(object sender, EventArgs e)
    {
        _presenter.SelectProjectCoordinateSystem();
    }

    private void btnSetDrawingCoordinateSystem_Click(object sender, EventArgs e)
    {
        _presenter.SelectDrawingCoordinateSystem();
    }

    // The presenter passes the drawing's count first and the database's second.
    public void DisplayBoreholeCount(int drawingBoreholeCount, int databaseBoreholeCount)
    {
        lblBoreholeCount.Text = $"Boreholes in project database: {databaseBoreholeCount:N0}     in drawing: {drawingBoreholeCount:N0}";
    }

    public void EnableImportBoreholesButton(bool isEnabled)
    {
        btnImportBoreholes.Enabled = isEnabled;
    }

    private void btnImportBoreholes_Click(object sender, EventArgs e)
    {
        cmsImport.Show(btnImportBoreholes, 0, btnImportBoreholes.Height);
    }

    public void EnableAddBoreholesToDrawingButton(bool isEnabled)
    {
        btnAddBoreholesToDrawing.Enabled = isEnabled;
    }

    private void btnAddBoreholesToDrawing_Click(object sender, EventArgs e)
    {
        _presenter.AddBoreholesToDrawing();
    }

    #endregion

    #region Filter

    public void EnableFilterControls(bool isEnabled)
    {
        groupBox2.Enabled = isEnabled;
    }

    public void DisplayLocationTypes(List<string> locationTypes)
    {
        clbLocationTypes.Items.Clear();
        foreach (var locationType in locationTypes)
        {
            clbLocationTypes.Items.Add(locationType, true);
        }
    }

    public List<string> GetSelectedLocationTypes() => clbLocationTypes.CheckedItems.Cast<string>().ToList();

    public void SetSelectedLocationTypes(List<string> locationTypes)
    {
        for (var i = 0; i < clbLocationTypes.Items.Count; i++)
        {
            clbLocationTypes.SetItemChecked(i, locationTypes?.Contains((string)clbLocationTypes.Items[i]) == true);
        }
    }

    public bool BeginDateChecked
    {
        get => cbBeginDate.Checked;
        set => cbBeginDate.Checked = value;
    }

    // Null unless the box is checked, so an unchecked date does not filter.
    public DateTime? BeginDate
    {
        get => cbBeginDate.Checked ? dtpBeginDate.Value.Date : null;
        set
        {
            // A project with dates enables the date filter that a project without them disabled.
            if (value.HasValue)
            {
                dtpBeginDate.Value = value.Value;
                EnableBeginDate(true);
            }
        }
    }

    public bool EndDateChecked
    {
        get => cbEndDate.Checked;
        set => cbEndDate.Checked = value;
    }

    public DateTime? EndDate
    {
        get => cbEndDate.Checked ? dtpEndDate.Value.Date : null;
        set
        {
            // A project with dates enables the date filter that a project without them disabled.
            if (value.HasValue)
            {
                dtpEndDate.Value = value.Value;
                EnableEndDate(true);
            }
        }
    }

    public void EnableBeginDate(bool isEnabled)
    {
        cbBeginDate.Enabled = isEnabled;
        dtpBeginDate.Enabled = isEnabled;
    }

    public void EnableEndDate(bool isEnabled)
    {
        cbEndDate.Enabled = isEnabled;
        dtpEndDate.Enabled = isEnabled;
    }

    public void DisplayDepthRange(double minDepth, double maxDepth)
    {
        lblDepthRange.Text = $"Total depths in project: {minDepth:N2} to {maxDepth:N2}";
    }

    public bool MinimumDepthChecked
    {
        get => cbMinimumDepth.Checked;
        set => cbMinimumDepth.Checked = value;
    }

    public double? MinimumDepth
    {
        get => cbMinimumDepth.Checked && double.TryParse(tbMinimumDepth.Text, out var minimumDepth) ? minimumDepth : null;
        set
        {
            if (value.HasValue)
            {
                tbMinimumDepth.Text = value.Value.ToString();
            }
        }
    }

    public bool UseBoreholeBoundary
    {
        get => cbUseBoreholeBoundary.Checked;
        set => cbUseBoreholeBoundary.Checked = value;
    }

    public string? BoreholeBoundaryHandle { get; set; }

    public string? BoreholeBoundarySelectedMessage
    {
        set => lblBoundarySelected.Text = value;
    }

    private void btnSelectBoundaryPolyline_Click(object sender, EventArgs e)
    {
        _presenter.SelectBoundaryPolyline();
    }

    // ApplyBoreholeFilter passes the boreholes shown and the total; clearing the filter passes the
    // total twice.
    public void DisplayFilterResults(int shownBoreholeCount, int totalBoreholeCount)
    {
        lblFilterResults.Text = $"{shownBoreholeCount:N0} of {totalBoreholeCount:N0} boreholes shown";
    }

    private void btnApplyFilter_Click(object sender, EventArgs e)
    {
        _presenter.ApplyBoreholeFilter(GetSelectedLocationTypes());
        SetStripStatusText("Filter applied", true);
    }

    private void btnTurnOffFilter_Click(object sender, EventArgs e)
    {
        _presenter.TurnOffBoreholeFilter();
        SetStripStatusText("Filter turned off", true);
    }

    private void btnResetFilter_Click(object sender, EventArgs e)
    {
        _presenter.ResetBoreholeFilter();
        SetStripStatusText("Filter settings reset to the project's values", true);
    }

    private void tbMinimumDepth_Validating(object sender, CancelEventArgs e)
    {
        errorProvider1.Clear();
        if (!string.IsNullOrWhiteSpace(tbMinimumDepth.Text) && !double.TryParse(tbMinimumDepth.Text, out _))
        {
            e.Cancel = true;
            errorProvider1.SetError(tbMinimumDepth, "Invalid number");
        }
    }

    #endregion

    private void btnClose_Click(object sender, EventArgs e)
    {
        SaveApplicationSettings();
        Close();
    }

    private static Label NewLabel(string text, int x, int y) => new Label { AutoSize = true, Location = new Point(x, y), Text = text };

    private static Button NewButton(string text, int x, int y, int width, EventHandler click)
    {
        var button = new Button { Location = new Point(x, y), Size = new Size(width, 23), Text = text, UseVisualStyleBackColor = true };
        button.Click += click;
        return button;
    }

    private void InitializeComponent()
    {

        lblProject = NewLabel("Project:", 10, 25);
        cbxProject = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(185, 22), Size = new Size(301, 21) };
        cbxProject.SelectedIndexChanged += cbxProject_SelectedIndexChanged;
        lblProjectCoordinateSystem = NewLabel("Project Coordinate System:", 10, 55);
        tbProjectCoordinateSystem = new TextBox { Location = new Point(185, 52), ReadOnly = true, Size = new Size(225, 22) };
        btnSetProjectCoordinateSystem = NewButton("Set...", 416, 51, 70, btnSetProjectCoordinateSystem_Click);
        lblDrawingCoordinateSystem = NewLabel("Drawing Coordinate System:", 10, 85);
        tbDrawingCoordinateSystem = new TextBox { Location = new Point(185, 82), ReadOnly = true, Size = new Size(225, 22) };
        btnSetDrawingCoordinateSystem = NewButton("Set...", 416, 81, 70, btnSetDrawingCoordinateSystem_Click);
        lblBoreholeCount = NewLabel("", 10, 115);
        groupBox1 = new GroupBox { Location = new Point(12, 12), Size = new Size(496, 142), TabStop = false, Text = "Project" };
        groupBox1.Controls.AddRange(new Control[] { lblProject, cbxProject, lblProjectCoordinateSystem, tbProjectCoordinateSystem, btnSetProjectCoordinateSystem,
            lblDrawingCoordinateSystem, tbDrawingCoordinateSystem, btnSetDrawingCoordinateSystem, lblBoreholeCount });

        cmsImport = new ContextMenuStrip(components);
        cmsImport.Items.Add("AGS File...", null, (s, e) => _presenter.ImportBoreholeDataFromFile(ImportFileType.AGS));
        cmsImport.Items.Add("CSV Files...", null, (s, e) => _presenter.ImportBoreholeDataFromFile(ImportFileType.CustomCSV));
        cmsImport.Items.Add("gINT CSV File...", null, (s, e) => _presenter.ImportBoreholeDataFromFile(ImportFileType.GintCSV));
        btnImportBoreholes = NewButton("Import Data From File  \u25BC", 12, 164, 180, btnImportBoreholes_Click);
        btnAddBoreholesToDrawing = NewButton("Add Boreholes to Drawing", 198, 164, 180, btnAddBoreholesToDrawing_Click);

        lblLocationTypes = NewLabel("Location Types:", 10, 22);
        clbLocationTypes = new CheckedListBox { CheckOnClick = true, Location = new Point(10, 40), Size = new Size(200, 154) };
        cbBeginDate = new CheckBox { AutoSize = true, Location = new Point(225, 40), Text = "Begin date:" };
        dtpBeginDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(340, 38), Size = new Size(146, 22) };
        cbEndDate = new CheckBox { AutoSize = true, Location = new Point(225, 68), Text = "End date:" };
        dtpEndDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(340, 66), Size = new Size(146, 22) };
        cbMinimumDepth = new CheckBox { AutoSize = true, Location = new Point(225, 96), Text = "Minimum depth:" };
        tbMinimumDepth = new TextBox { Location = new Point(340, 94), Size = new Size(80, 22), TextAlign = HorizontalAlignment.Right };
        tbMinimumDepth.Validating += tbMinimumDepth_Validating;
        lblDepthRange = NewLabel("", 225, 122);
        cbUseBoreholeBoundary = new CheckBox { AutoSize = true, Location = new Point(225, 150), Text = "Boundary polyline" };
        btnSelectBoundaryPolyline = NewButton("Select...", 406, 146, 80, btnSelectBoundaryPolyline_Click);
        lblBoundarySelected = NewLabel("No polyline selected", 242, 174);
        lblFilterResults = NewLabel("", 10, 204);
        btnApplyFilter = NewButton("Apply Filter", 10, 226, 110, btnApplyFilter_Click);
        btnTurnOffFilter = NewButton("Turn Off Filter", 126, 226, 110, btnTurnOffFilter_Click);
        btnResetFilter = NewButton("Reset", 242, 226, 110, btnResetFilter_Click);
        groupBox2 = new GroupBox { Enabled = false, Location = new Point(12, 198), Size = new Size(496, 260), TabStop = false, Text = "Borehole Filter" };
        groupBox2.Controls.AddRange(new Control[] { lblLocationTypes, clbLocationTypes, cbBeginDate, dtpBeginDate, cbEndDate, dtpEndDate, cbMinimumDepth, tbMinimumDepth,
            lblDepthRange, cbUseBoreholeBoundary, btnSelectBoundaryPolyline, lblBoundarySelected, lblFilterResults, btnApplyFilter, btnTurnOffFilter, btnResetFilter });

        btnClose = NewButton("Close", 428, 468, 80, btnClose_Click);

        LayOut("ManageDataView", "Manage Data", new Size(520, 524), ManageDataView_Load, groupBox1, btnImportBoreholes, btnAddBoreholesToDrawing, groupBox2, btnClose);
    }
}
