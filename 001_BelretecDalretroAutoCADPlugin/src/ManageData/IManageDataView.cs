/*
 * Defines the data-management view that an IManageDataPresenter attaches to through SetPresenter.
 * It shows projects, borehole counts, filter results, depth range and location types, and exposes
 * filter inputs for dates, minimum depth and a boundary handle. Each enable method takes a bool,
 * so one call can turn a control either on or off.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.AutoCADPlugin.ManageData;

public interface IManageDataView : IViewBase
{
    public Form Form { get; }

    public bool IsProjectListBeingPopulated { get; set; }

    /// <summary>
    /// A coordinate system comes back as a numeric common code, a string code, or both; either
    /// element may be null.
    /// </summary>
    public (int? CommonCode, string? CSCode) GetProjectCoordinateSystem();

    /// <summary>
    /// All parameters are optional, so a call may set only the code form it knows, with the
    /// description alongside.
    /// </summary>
    public void SetProjectCoordinateSystem(int? EPSGCode = null, string? CSCode = null, string? description = null);

    public void SetDrawingCoordinateSystem(int? EPSGCode = null, string? CSCode = null, string? description = null);

    public void DisplayBoreholeCount(int databaseBoreholeCount, int drawingBoreholeCount);

    public void DisplayFilterResults(int totalBoreholeCount, int filteredBoreholeCount);

    /// <summary>
    /// Each date filter pairs a checked flag with a nullable date as separate properties.
    /// </summary>
    public bool BeginDateChecked { get; set; }

    public DateTime? BeginDate { get; set; }

    public bool EndDateChecked { get; set; }

    public DateTime? EndDate { get; set; }

    void DisplayDepthRange(double minDepth, double maxDepth);

    public bool MinimumDepthChecked { get; set; }

    public double? MinimumDepth { get; set; }

    public bool UseBoreholeBoundary { get; set; }

    public string? BoreholeBoundaryHandle { get; set; }

    /// <summary>
    /// Write-only: there is no getter to read the message back.
    /// </summary>
    public string? BoreholeBoundarySelectedMessage { set; }

    void DisplayLocationTypes(List<string> locationTypes);

    /// <summary>
    /// selectedProjectName, when given, names the project to select in the list.
    /// </summary>
    void DisplayProjects(List<Project> projects, string? selectedProjectName = null);

    public Project? GetSelectedProject();

    public List<string> GetSelectedLocationTypes();

    public void SetSelectedLocationTypes(List<string> locationTypes);

    public void ResetSelectedProject();

    public void EnableSetProjectCoordinateSystem(bool isEnabled);

    public void EnableProjectSelection(bool isEnabled);

    public void EnableImportBoreholesButton(bool isEnabled);

    public void EnableAddBoreholesToDrawingButton(bool isEnabled);

    public void EnableFilterControls(bool isEnabled);

    public void EnableBeginDate(bool isEnabled);

    public void EnableEndDate(bool isEnabled);

    public void SetPresenter(IManageDataPresenter presenter);

    public void SaveApplicationSettings();
}
