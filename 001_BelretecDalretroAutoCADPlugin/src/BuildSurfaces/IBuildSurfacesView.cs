/*
 * Defines the surface-building view, paired with IBuildSurfacesPresenter through SetPresenter. It
 * exposes the options a build reads and writes: geology field, existing ground surface,
 * edge-triangle trimming, strata matching, lens extension, node elevation methods and which
 * surfaces to build. The alias pins ApplicationSettings to the CADServices type.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Lensing;
using ApplicationSettings = Belretec.Dalretro.CADServices.ApplicationSettings;

namespace Belretec.Dalretro.AutoCADPlugin.BuildSurfaces;

public interface IBuildSurfacesView : IViewBase
{
    public Form Form { get; }

    public string? StratumSurfaceGeologyField { get; set; }

    public bool DynamicDifferential { get; set; }

    public string? ExistingGroundSurfaceName { get; set; }

    public bool TrimEdgeTriangles { get; set; }

    public bool EdgeTrianglesUseTrimmedMean { get; set; }

    /// <summary>
    /// Plain double, not nullable, so the view always returns a value even when trimming or the
    /// trimmed mean is off.
    /// </summary>
    public double EdgeTrianglesTrimmedMeanPercent { get; set; }

    public double EdgeTrianglesMaximumLength { get; set; }

    public ApplicationSettings.MatchStrataMethod MatchStrataBy { get; set; }

    public double LensExtensionPercent { get; set; }

    /// <summary>
    /// Insert and extension nodes each have their own NodeElevationCalculationMethod, so the two
    /// can differ.
    /// </summary>
    public NodeElevationCalculationMethod InsertNodeElevationCalculation { get; set; }

    public NodeElevationCalculationMethod ExtensionNodeElevationCalculation { get; set; }

    public ExtensionPointDistanceType ExtensionPointDistanceMethod { get; set; }

    public double ExtensionPointDistance { get; set; }

    public bool ShowLensPolylines { get; set; }

    public LensBoundaryPolylineType LensBoundaryPolylineType { get; set; }

    public bool BuildTopSurface { get; set; }

    public bool BuildStratumSurfaces { get; set; }

    /// <summary>
    /// Each tuple pairs a field name with its order and a surface count.
    /// </summary>
    public void DisplayGeologyFields(List<(string FieldName, int FieldOrder, int SurfaceCount)> geologyFields);

    /// <summary>
    /// selectedSurfaceName is optional; null passes no preferred selection.
    /// </summary>
    public void DisplayTopSurfaceNames(List<string> surfaces, string? selectedSurfaceName = null);

    void DisplayStratumNames(List<string> stratumNames);

    void SetPresenter(IBuildSurfacesPresenter presenter);

    void DisplayProjectId(string projectId);

    void SetStripStatusText(string text, bool clearTextAfterDelay);

    void EnableNonLensingControls();
}
