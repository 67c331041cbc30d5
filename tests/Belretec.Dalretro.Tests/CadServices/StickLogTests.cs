/*
 * Each test starts from a drawing that already holds the template styles and the inserted
 * boreholes of the stored site, plus borehole F at (200, 200), whose only stratum "XX:0" gives it
 * zero depth. The tests then take the filtered boreholes and give their strata hatch styles from
 * the style file, because the drawing services read those styles. After that they check what the
 * 2D stick-log, 3D borehole, export and hatching services leave in the drawing, the project
 * database or a written drawing. All tests share the drawing's running transaction and the project
 * database set up by the base class.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Borehole3D;
using Belretec.Dalretro.CADServices.StickLog;
using Belretec.Dalretro.Domain;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Xunit;
using AcadEntity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Belretec.Dalretro.Tests.CadServices;

public class StickLogTests : CadJob
{
    public StickLogTests()
    {
        ImportStyles();
        Store(BoreholeSurfaceTests.Site);
        Store(("F", 200, 200, "XX:0"));
        InsertBoreholes();
    }

    /// <summary>
    /// Opens each member of the named group for read, in the order the group returns its ids; the
    /// sequence assertions below compare in that order.
    /// </summary>
    private List<DBObject> Members(string group) => DocService.GetGroupLookup()[group].GetAllEntityIds().Select(id => id.GetObject(OpenMode.ForRead)).ToList();

    // As StickLogs2DPresenter.Create2DStickLogs, twice (the second run deletes the first run's logs).
    [Fact]
    public void StickLogs2D_DrawEachStratumOfTheFilteredBoreholes_HatchedAsTheStyleFileSays()
    {
        var boreholes = FilteredBoreholes();
        // Must run before any log is created: the services draw each stratum with the hatch style
        // this call sets on it.
        AssignHatchStyles(boreholes);
        var service = new StickLog2DService(Land);
        var settings = new StickLog2DSettings(DocService.GetIsMetric()) { GeologyField = "LegendCode", VerticalExaggeration = 2 };
        // Create between two deletes, so the counted run below starts from a drawing whose earlier
        // logs were removed.
        service.Delete2DStickLogs();
        service.Create2DStickLogs(boreholes, settings);
        service.Delete2DStickLogs();

        // The service reports 5 logs, but six groups exist: F gets a group of its own with no
        // members.
        Assert.Equal(5, service.Create2DStickLogs(boreholes, settings));
        Assert.Equal(6, DocService.GetGroupLookup().Keys.Count(k => k.StartsWith("GM - StickLog - 2D - ")));
        var e = Members("GM - StickLog - 2D - E");
        // One code and one base depth per stratum, the depth given to two decimals.
        Assert.Equal(new[] { "TS", "1.00", "SA", "3.00", "CL", "6.00" }, e.OfType<DBText>().Select(t => t.TextString));
        // Vertical exaggeration 2 from surface elevation 50: base depths 1, 3 and 6 give Y values
        // 48, 44 and 38.
        Assert.Equal(new[] { (50d, 48d), (48, 44), (44, 38) }, e.OfType<Polyline>().Select(p => (p.GeometricExtents.MaxPoint.Y, p.GeometricExtents.MinPoint.Y)));
        // Pattern name and colour index come from the style assigned to each stratum's code.
        Assert.Equal(new[] { "SOLID 34", "SOLID 8", "ANSI31 30" }, e.OfType<Hatch>().Select(h => $"{h.PatternName} {h.Color.ColorIndex}"));
        Assert.Empty(Members("GM - StickLog - 2D - F"));
        // Drawn in plan view, where the 2D layer shows, on the layer that the service freezes.
        Assert.All(e.Cast<Autodesk.AutoCAD.DatabaseServices.Entity>(), x => Assert.Equal("GM-STICKLOG-2D", x.Layer));
        // The layer is checked after creation and is not left frozen.
        Assert.False(((LayerTableRecord)DocService.GetLayerId("GM-STICKLOG-2D", false).GetObject(OpenMode.ForRead)).IsFrozen);
    }

    // As Boreholes3DPresenter.Create3DBoreholes; then Export3DPresenter.Export of the boreholes and the top
    // surface into a new drawing, read back.
    [Fact]
    public void Boreholes3D_AreStackedSolidsPerStratum_AndExportWithTheTopSurfaceToANewDrawing()
    {
        var boreholes = FilteredBoreholes();
        AssignHatchStyles(boreholes);
        var service = new Borehole3DService(Land);
        service.Delete3DBoreholes();
        // Returns 5 while the count below is 6, matching the 2D case, where F's group holds
        // nothing.
        Assert.Equal(5, service.Create3DBoreholes(boreholes, 0.1, 1, 2, "LegendCode"));
        Assert.Equal(6, service.Get3DBoreholesCount());
        var solids = Members("GM - StickLog - 3D - B").OfType<Solid3d>().ToList();
        // The top of B's first solid is at Z 100, twice the surface elevation of 50.
        Assert.Equal(new[] { (100d, 96d, 34), (96, 84, 30) }, solids.Select(s => (s.GeometricExtents.MaxPoint.Z, s.GeometricExtents.MinPoint.Z, (int)s.Color.ColorIndex)));
        Assert.Equal("B", Members("GM - StickLog - 3D - B").OfType<MText>().Single().Contents);

        var top = Boreholes.CreateTopSurfaceFromAllBoreholes(false, 0);
        var export = new Export3DService(Land);
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dwg");
        // With "None" as the only surface and false, nothing is exported and no file is written.
        Assert.Equal((0, false), export.ExportObjectsToNewDrawing(path, "", false, new List<string> { "None" }, new StratumVisibilityDisplaySettings()));
        Assert.False(File.Exists(path));
        // 17 exported objects: 11 solids, 5 MText labels and the one top surface, as counted after
        // reading back.
        Assert.Equal((17, false), export.ExportObjectsToNewDrawing(path, "", true, new List<string> { top }, new StratumVisibilityDisplaySettings { Triangles = true }));

        var db = new Database(false, true);
        // The file is read into a separate database, and then deleted; the later export reuses the
        // same path.
        db.ReadDwgFile(path, FileOpenMode.OpenTryForReadShare, false, null);
        File.Delete(path);
        using var tr = db.TransactionManager.StartTransaction();
        var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
        var entities = modelSpace.Cast<ObjectId>().Select(id => (AcadEntity)tr.GetObject(id, OpenMode.ForRead)).ToList();
        Assert.Equal((11, 5), (entities.OfType<Solid3d>().Count(), entities.OfType<MText>().Count()));
        var surface = entities.OfType<TinSurface>().Single();
        // The surface keeps its name and gives elevation 50 at (50, 50), the boreholes' surface
        // elevation.
        Assert.Equal(("GM - Top Surface", 50d), (surface.Name, surface.FindElevationAtXY(50, 50)));
        Assert.True(entities.All(o => !((LayerTableRecord)tr.GetObject(o.LayerId, OpenMode.ForRead)).IsFrozen));

        surface = (TinSurface)Land.GetSurface(top);
        surface.UpgradeOpen();
        // Adding a breakline to the top surface changes the export result: nothing is exported and
        // the flag becomes true.
        surface.BreaklinesDefinition.AddStandardBreaklines(new Point3dCollection(new[] { new Point3d(0, 0, 40), new Point3d(10, 0, 40) }), 1, 1, 1, 0);
        Assert.Equal((0, true), export.ExportObjectsToNewDrawing(path, "", true, new List<string> { top }, new StratumVisibilityDisplaySettings()));
    }

    // As ManageDataPresenter does after an import: codes that the style file lacks get a style of their own.
    [Fact]
    public void GeologyHatching_GeneratesStylesForTheProjectsUnstyledCodes_AndRefusesAnUnreadableStyleFile()
    {
        // Works on a copy in a fresh temp folder, so the test can add styles to the file and then
        // overwrite it.
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "GeologyHatchStyle.config");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.Copy(AppConfig.GeologyHatchStyleConfigurationPath, path);
        // Registers this test's repository instance in the container before the hatching service
        // call.
        IoC.Initialize(new WindsorContainer().Register(Component.For<Belretec.Dalretro.DomainPersistence.AGMBoringRepository>().Instance(Repository)));
        GeologyHatchingService.CreateHatchStylesForUnassignedGeologyNames(DocService, path, "P");

        var boreholes = Repository.GetBoreholes("P");
        var config = GeologyHatchingService.AssignHatchStylesToBoreholeStrata(DocService, path, "P", boreholes, "LegendCode");
        // SA and XX had no style in the shipped file, and XX comes only from borehole F.
        Assert.Equal(new[] { "SA", "XX" }, config.HatchStyleLookup.Keys.Except(new[] { "101", "203", "TS", "OL", "CL", "TPSL", "LC", "Topsoil", "Clay", "Default" }));
        // The stratum holds the very style object from the lookup, not a copy.
        Assert.Same(config.HatchStyleLookup["SA"], boreholes.Single(b => b.BoringId == "E").Strata[1].HatchStyle);

        // The bracket is never closed, so reading the file fails, and the error names its path.
        File.WriteAllText(path, "[HatchStyles]\nCL = [\"SOLID\"\n");
        var error = Assert.Throws<Exception>(() => GeologyHatchingService.AssignHatchStylesToBoreholeStrata(DocService, path, "P", boreholes, "LegendCode"));
        Assert.Contains(path, error.Message);
        Directory.Delete(Path.GetDirectoryName(path), true);
    }
}
