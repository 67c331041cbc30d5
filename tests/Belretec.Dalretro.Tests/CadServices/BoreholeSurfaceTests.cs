/*
 * Runs the plug-in's borehole and surface services against the new drawing and project database
 * that CadJob sets up. The tests store a small site, place its holes as points in the drawing, and
 * check the point groups, full stratum surfaces, lens surfaces and display settings that result.
 * Template styles are imported before any hole is placed: one test shows that placement fails
 * without them. The surface tests call the services in the same order as the presenters, and the
 * checks at the end show that the temporary data is gone.
 */
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Dialogs;
using Belretec.Dalretro.CADServices.Lensing;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using Xunit;

namespace Belretec.Dalretro.Tests.CadServices;

/// <summary>
/// xUnit makes a new instance for each test, so each test runs CadJob's constructor and gets its
/// own drawing and running transaction.
/// </summary>
public class BoreholeSurfaceTests : CadJob
{
    // Five boreholes at elevation 50; E, in the middle, also holds a sand lens (SA) from 1 to 3.
    internal static readonly (string, double, double, string)[] Site =
        { ("A", 0, 0, "TS:1 CL:6"), ("B", 100, 0, "TS:2 CL:8"), ("C", 0, 100, "TS:1.5 CL:7"), ("D", 100, 100, "TS:1 CL:5"), ("E", 50, 50, "TS:1 SA:3 CL:6") };

    /// <summary>
    /// Reads one named surface at a point and returns its elevation; a point outside the surface
    /// throws, as the last test shows.
    /// </summary>
    private double Elevation(string surfaceName, double x, double y) => Land.GetSurface(surfaceName).FindElevationAtXY(x, y);

    [Fact]
    public void InsertAllBoreholes_PlacesTheProjectsBoreholesAsPoints_ThenSyncsMovedAndDroppedOnes()
    {
        ImportStyles();
        // Only A, B and C are stored, so the second sync below has a point to drop.
        Store(Site.Take(3).ToArray());
        var stats = InsertBoreholes();

        Assert.Equal((3, 3), (stats.AddedCount, stats.TotalBoreholeCount));
        var points = Land.PointGroupManager.GetBoringIdCogoPointLookup(Land.PointGroupManager.GetPointGroup("GM - All Boreholes"));
        Assert.Equal(new[] { "A 0 0 50", "B 100 0 50", "C 0 100 50" }, points.Values.Select(p => $"{p.RawDescription} {p.Easting} {p.Northing} {p.Elevation}"));
        // Each depth is the base of the hole's last stratum, because Store sets TotalDepth to
        // where the last layer ends: A 6, B 8, C 7.
        Assert.Equal(new[] { 6d, 8, 7 }, Boreholes.GetBoreholeDepths());
        Assert.Equal(3u, Land.PointGroupManager.GetPointGroup("GM - Filtered Boreholes").PointsCount);

        // The locations come back fresh from the database, so moving B here changes only what is
        // passed to the sync, not the stored record.
        var locations = Repository.GetBoreholeLocations("P");
        locations[1].XCoord = 110;
        // Syncing with only A and a moved B leaves A as it was, updates B to x 110, adds nothing
        // and deletes C, which is absent from the list.
        stats = Boreholes.InsertAllBoreholes(locations.Take(2).ToList(), "");
        Assert.Equal((0, 1, 1, 1), (stats.AddedCount, stats.UpdatedCount, stats.UnmodifiedCount, stats.DeletedCount));
        points = Land.PointGroupManager.GetBoringIdCogoPointLookup();
        Assert.Equal(new[] { "A 0", "B 110" }, points.Values.Select(p => $"{p.RawDescription} {p.Easting}"));

        // Only A of the two locations has a point in the drawing; the unknown Z adds to the second
        // count only, and afterwards the filtered group holds just A.
        Assert.Equal((1, 2), Boreholes.ApplyFilterToBoreholes(new List<BoreholeLocation> { locations[0], new BoreholeLocation { BoringId = "Z" } }));
        Assert.Equal(new[] { "A" }, Land.PointGroupManager.GetBoringIdCogoPointLookup(Land.PointGroupManager.GetPointGroup("GM - Filtered Boreholes")).Keys);
    }

    [Fact]
    public void Boreholes_WithoutTheTemplateStyles_AreNotPlacedNorFiltered()
    {
        Store(Site[0]);
        // With no styles imported and no hole placed, filtering finds nothing to count and gives
        // (0, 0).
        Assert.Equal((0, 0), Boreholes.ApplyFilterToBoreholes(Repository.GetBoreholeLocations("P")));
        // Placing fails before any point is added, and the message names the missing 'GM - Hidden'
        // label style.
        var error = Assert.Throws<Exception>(() => InsertBoreholes());
        Assert.StartsWith("The Point Label style named 'GM - Hidden' has not been copied", error.Message);
    }

    // As BuildSurfacesPresenter.BuildFullStratumSurfaces, with or without a dynamic differential against
    // an existing ground surface at elevation 60; then the display settings as the stratum display sets them.
    [Theory]
    [InlineData(false, 50)]
    [InlineData(true, 60)]
    public void FullStratumSurfaces_AreBuiltFromTheBoreholeStrata_AndTakeTheirDisplaySettings(bool dynamicDifferential, double ground)
    {
        ImportStyles();
        Store(Site);
        InsertBoreholes();
        if (dynamicDifferential)
        {
            // The EG surface is a flat square from -10 to 110 at elevation 60, which covers every
            // hole, so with the differential on, the top of the strata follows 60 and not the
            // holes' 50.
            var eg = (TinSurface)TinSurface.Create(Doc.Database, "EG").GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
            eg.BreaklinesDefinition.AddStandardBreaklines(new Autodesk.AutoCAD.Geometry.Point3dCollection(new[] { (-10, -10), (110, -10), (110, 110), (-10, 110) }
                .Select(p => new Autodesk.AutoCAD.Geometry.Point3d(p.Item1, p.Item2, 60)).ToArray()), 1, 1, 1, 0);
            eg.Rebuild();
        }
        var boreholes = Repository.GetBoreholes("P");
        AssignHatchStyles(boreholes);
        var visibility = new StratumVisibilityService(Land);
        var before = visibility.GetStratumVisibilitySettings();
        if (!dynamicDifferential)
            Boreholes.CreateTopSurfaceFromAllBoreholes(false, 0);
        var graphService = new Belretec.Dalretro.CADServices.StratumServices.GraphServices.GraphService(Land, boreholes);
        var stratumService = new StratumService(DocService, Land, graphService, Map);
        // Old stratum surfaces are cleared first so that the names checked below come from this
        // build alone.
        stratumService.DeleteExistingStratumSurfacesAndData();
        graphService.BuildSubstrataGraphs("LegendCode", true, dynamicDifferential);
        var surfaces = stratumService.BuildStratumSurfaces(true);
        if (dynamicDifferential)
            stratumService.BuildDynamicDifferentialSurfaces(Land.GetSurface("EG"), surfaces, new FormProgress());
        // Erasing the temporary data is what removes the graph surface and the triangle points
        // checked below.
        graphService.EraseTemporarySurfaceData();
        visibility.ApplyStratumVisibilitySettings(before, GmSurfaceType.FullStratum);

        // SA, which only E holds, gives no full stratum surface; only TS and CL do.
        Assert.Equal(new[] { "GM - Stratum - TS.1", "GM - Stratum - CL.1" }, Land.GetStratumAndLensSurfaces().FullStratumSurfaces.Select(s => s.Name));
        Assert.Equal(Site.Select(_ => ground), Site.Select(h => Elevation("GM - Stratum - TS.1", h.Item2, h.Item3)));
        // The CL surface sits at ground less the depth where clay starts in each hole: with ground
        // 50, A gives 49 and B 48; E gives 47, since its clay begins below the sand at 3.
        Assert.Equal(new[] { 1, 2, 1.5, 1, 3 }.Select(depth => ground - depth), Site.Select(h => Elevation("GM - Stratum - CL.1", h.Item2, h.Item3)));
        Assert.Null(Land.GetSurface("GM - Subsurface Triangles Graph"));
        Assert.Null(Land.PointGroupManager.GetPointGroup("GM - Subsurface Triangle Points"));

        var settings = visibility.GetStratumVisibilitySettings();
        // Flipping the first plan entry's triangles and turning on a threefold exaggeration checks
        // that both settings are written to the drawing and read back.
        settings.FullStratumPlan[0].Triangles = !settings.FullStratumPlan[0].Triangles;
        settings.UseVerticalExaggeration = true;
        settings.VerticalExag = 3;
        visibility.ApplyStratumVisibilitySettings(settings, GmSurfaceType.FullStratum);
        var after = visibility.GetStratumVisibilitySettings();
        Assert.Equal(settings.FullStratumPlan.Select(o => (o.SurfaceName, o.Triangles)), after.FullStratumPlan.Select(o => (o.SurfaceName, o.Triangles)));
        var style = (Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle)Land.GetSurface("GM - Stratum - CL.1").StyleId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
        // The exaggeration ends up in the triangle component of CL.1's own surface style.
        Assert.Equal((3d, Autodesk.Civil.DatabaseServices.Styles.SurfaceDisplay3dType.ExaggerateElevation), (style.TriangleStyle.ExaggerateElevationBy, style.TriangleStyle.DisplayMode));
        Assert.Equal((true, 3d), (after.UseVerticalExaggeration, after.VerticalExag));

        // GM_3DExport of a stratum surface, though the drawing still names the erased temporary point group.
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dwg");
        Assert.Equal((1, false), new Export3DService(Land).ExportObjectsToNewDrawing(path, "", false, new List<string> { "GM - Stratum - CL.1" }, new StratumVisibilityDisplaySettings { Triangles = true }));
        File.Delete(path);
    }

    // As BuildSurfacesPresenter.BuildLensSurfaces, twice (the second run replaces the first run's surfaces).
    [Fact]
    public void LensSurfaces_AreBuiltAroundTheBoreholesHoldingTheStratum()
    {
        ImportStyles();
        Store(Site);
        InsertBoreholes();
        var boreholes = Repository.GetBoreholes("P");
        AssignHatchStyles(boreholes);
        // XX is held by no hole, and the lens extension is set to 50 percent.
        var settings = new BuildLensSurfaceSettings { GeologyField = "LegendCode", StratumNames = new List<string> { "SA", "XX" }, LensExtensionPercent = 50,
            TopSurfaceName = Boreholes.CreateTopSurfaceFromAllBoreholes(false, 0) };
        // Two runs end with the same two surfaces, so the second run does not leave duplicates
        // behind.
        for (int run = 0; run < 2; run++)
        {
            var lensing = new LensingService(Land, boreholes, settings, System.Diagnostics.Stopwatch.StartNew(), new StatusDialog("Build Stratum Surfaces", "Building surfaces..."));
            lensing.GenerateLensSurfaces(new EscapeKeyFilter());
            lensing.RemoveEmptySurfaceFolders();
        }

        var lenses = Land.GetStratumAndLensSurfaces().LensSurfaces;
        Assert.Equal(new[] { "GM - Lens - SA > E_base", "GM - Lens - SA > E_top" }, lenses.Select(s => s.Name).OrderBy(n => n));
        // At E, whose surface is at 50, the sand lies from depth 1 to 3, so its top is at 49 and
        // its base at 47.
        Assert.Equal((49d, 47d), (Elevation("GM - Lens - SA > E_top", 50, 50), Elevation("GM - Lens - SA > E_base", 50, 50)));
        // The point (1, 1), near A, lies outside the lens built around E, so the surface has no
        // elevation there and throws.
        Assert.Throws<Autodesk.Civil.PointNotOnEntityException>(() => Elevation("GM - Lens - SA > E_top", 1, 1));
        // After empty folders are removed, only SA's folder is left; XX leaves none.
        Assert.Equal(new[] { "SA" }, Land.GetOrCreateGeotechModelerLensSurfaceFolder(false).GetSubFolders().Cast<Autodesk.AutoCAD.DatabaseServices.ObjectId>()
            .Select(id => ((Autodesk.Civil.DatabaseServices.Folder)id.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Name));
    }
}
