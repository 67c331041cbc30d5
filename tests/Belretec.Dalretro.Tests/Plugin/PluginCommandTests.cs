using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.AutoCADPlugin;
using Belretec.Dalretro.AutoCADPlugin.Boreholes3D;
using Belretec.Dalretro.AutoCADPlugin.BuildSurfaces;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;
using Belretec.Dalretro.AutoCADPlugin.ManageData;
using Belretec.Dalretro.AutoCADPlugin.StickLogs2D;
using Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay;
using Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Xunit;

namespace Belretec.Dalretro.Tests.Plugin;

public class PluginCommandTests : PluginJob
{
    private IEnumerable<PresenterBase> GatedPresenters() => new PresenterBase[]
    {
        Open<IBuildSurfacesView, BuildSurfacesPresenter>().Presenter, Open<IStratumSurfaceDisplayView, StratumSurfaceDisplayPresenter>().Presenter,
        Open<ISubsurfaceProfilesView, SubsurfaceProfilesPresenter>().Presenter, Open<IStickLogs2DView, StickLogs2DPresenter>().Presenter,
        Open<IBoreholes3DView, Boreholes3DPresenter>().Presenter
    };

    private string FilteredBoreholes(string group = "GM - Filtered Boreholes") =>
        string.Join(" ", Land.PointGroupManager.GetBoringIdCogoPointLookup(Land.PointGroupManager.GetPointGroup(group)).Keys.OrderBy(k => k));

    // What each gated dialog command checks before it opens: the project saved in the drawing, its borehole
    // points, surfaces and alignments.
    [Fact]
    public void GetProjectStatus_ReportsTheProjectAndWhatTheDrawingHolds()
    {
        Assert.All(GatedPresenters(), p => Assert.Equal(new ProjectStatus(), p.GetProjectStatus()));

        Store(("A", 0, 0, "CL:5"), ("B", 100, 100, "CL:6"));
        ManageData("P");
        Assert.All(GatedPresenters(), p => Assert.Equal(new ProjectStatus { ProjectIsAssigned = true, BoreholePointsExist = true }, p.GetProjectStatus()));

        TinSurface.Create(Doc.Database, "EG");
        var pline = new Polyline();
        pline.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(0, 0), 0, 0, 0);
        pline.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(100, 100), 0, 0, 0);
        DocService.AppendEntity(pline);
        Alignment.Create(Land.CivilDoc, new PolylineOptions { PlineId = pline.ObjectId }, "AL", ObjectId.Null, ObjectId.Null, ObjectId.Null, ObjectId.Null);
        Assert.All(GatedPresenters(), p => Assert.Equal(new ProjectStatus { ProjectIsAssigned = true, BoreholePointsExist = true, SurfacesExist = true, AlignmentsExist = true }, p.GetProjectStatus()));
        Assert.Single(Boxes);
    }

    // A project id saved in the drawing but gone from the database stops the gated dialogs with a message,
    // and Manage Data asks whether to go on.
    [Fact]
    public void ProjectMissingFromTheDatabase_StopsTheDialogs_AndManageDataAsks()
    {
        Store(("A", 0, 0, "CL:5"));
        var manageData = ManageData("P").Presenter;
        Assert.DoesNotContain(GatedPresenters(), p => p.ProjectIsMissing());
        Assert.True(manageData.ContinueIfProjectIsMissing());
        Assert.Single(Boxes);

        Repository.DeleteProject("P");
        Assert.All(GatedPresenters(), p => Assert.True(p.ProjectIsMissing()));
        Answer = DialogResult.No;
        Assert.False(manageData.ContinueIfProjectIsMissing());
        Answer = DialogResult.Yes;
        Assert.True(Open<IManageDataView, ManageDataPresenter>().Presenter.ContinueIfProjectIsMissing());
        Assert.Equal(8, Boxes.Count);
        Assert.All(Boxes.Skip(1), b => Assert.StartsWith("The project 'P' assigned to this drawing was not found in the project database.", b));
    }

    // The filter's location types, begin date and minimum depth pick the boreholes left in the filtered group;
    // all types with no other condition clears the filter. The date filter, off for a project without dates,
    // comes back for one with them.
    [Fact]
    public void ApplyBoreholeFilter_ShowsOnlyTheBoreholesThatMatchTheViewsFilter()
    {
        Repository.InsertProject("N", "", "");
        Repository.InsertProject("P", "", "");
        var data = new BoreholeProject { Project = new DbProject { ProjectId = "P" } };
        data.Boreholes.AddRange(new[] { ("A", "BH", "2021-03-01", 4.0), ("B", "TP", "2021-03-01", 8.0), ("C", "BH", "2019-05-01", 9.0), ("D", "BH", "2022-01-01", 12.0) }
            .Select((b, i) => new DbBorehole { ProjectId = "P", BoringId = b.Item1, LocationType = b.Item2, StartDate = DateTime.Parse(b.Item3), TotalDepth = b.Item4, XCoord = 10 * i, YCoord = 0, Elevation = 50 }));
        Repository.InsertBoringProject(data);
        var (view, presenter) = ManageData("P", keepOpen: true);
        var dates = view.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<Control>()).Where(c => c is DateTimePicker || c.Text.EndsWith("date:")).ToList();
        presenter.OnFormLoad("N");
        Assert.Equal(4, dates.Count(c => !c.Enabled));
        presenter.OnFormLoad("P");
        Assert.All(dates, c => Assert.True(c.Enabled));

        view.SetSelectedLocationTypes(new List<string> { "BH" });
        (view.BeginDateChecked, view.BeginDate) = (true, new DateTime(2020, 1, 1));
        (view.MinimumDepthChecked, view.MinimumDepth) = (true, 5);
        presenter.ApplyBoreholeFilter(view.GetSelectedLocationTypes());
        Assert.Equal(("D", "A B C D"), (FilteredBoreholes(), FilteredBoreholes("GM - All Boreholes")));
        Assert.Single(Boxes);

        view.SetSelectedLocationTypes(new List<string> { "BH", "TP" });
        (view.BeginDateChecked, view.MinimumDepthChecked) = (false, false);
        presenter.ApplyBoreholeFilter(view.GetSelectedLocationTypes());
        Assert.Equal("A B C D", FilteredBoreholes());
    }

    // GM_DeleteProject: the names typed at the prompt are trimmed, blanks dropped, unknown ones listed apart;
    // after the "yes" confirmation the known ones are deleted and the alert counts what went with them.
    [Fact]
    public void DeleteProject_DeletesTheNamedProjectsThatExist()
    {
        new[] { "A", "B", "C" }.ToList().ForEach(p => Repository.InsertProject(p, "", ""));
        Repository.InsertBoringProject(new BoreholeProject { Project = new DbProject { ProjectId = "A" }, Boreholes = { new DbBorehole { ProjectId = "A", BoringId = "H1", TotalDepth = 5 } },
            Strata = { new DbStratum { ProjectId = "A", BoringId = "H1", TopDepth = 0, BaseDepth = 5, LegendCode = "CL" } } });
        var output = new StringWriter();
        Autodesk.AutoCAD.ApplicationServices.Core.Application.Start(new StringReader(" A, ,B, missing \n"), output);

        new CADController().GM_DeleteProject();

        Assert.Equal(new[] { "C" }, Repository.GetProjects().Select(p => p.ProjectId));
        Assert.Equal("The following projects will be deleted.\r\n\r\nA, B\r\n\r\n\r\nThe following projects do not exist.\r\n\r\nmissing\r\n\r\n\r\n\r\nEnter 'yes' to continue.", Boxes.Single());
        Assert.EndsWith("\nThe following projects were deleted successfully.\r\n\r\n\tName:\tBoreholes\tStratums\tOrientations\r\n\tA:\t1\t1\t0\r\n\tB:\t0\t0\t0", output.ToString());
    }

    // Turning the view out of plan shows the GM 3D layers and hides the GM 2D ones; back in plan it is the reverse.
    [Fact]
    public void ViewDirectionChange_SwitchesThe2dAnd3dLayers()
    {
        var layers = new[] { "GM-STICKLOG-2D", "GM-STICKLOG-3D", "Other" }.Select(n => (LayerTableRecord)DocService.GetLayerId(n, true).GetObject(OpenMode.ForRead)).ToList();
        new CADController().Initialize();

        Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("VIEWDIR", new Autodesk.AutoCAD.Geometry.Vector3d(1, -1, 1));
        Assert.Equal(new[] { true, false, false }, layers.Select(l => l.IsFrozen));
        Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("VIEWDIR", new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, 1));
        Assert.Equal(new[] { false, true, false }, layers.Select(l => l.IsFrozen));
    }

    // The site, F past the end of the alignment AL drawn across it and G before its start, in the drawing under a
    // top surface; GM_SubsurfaceProfiles opened with no transaction running, and the named boreholes' points
    // as typed at a selection prompt.
    private (Form View, SubsurfaceProfilesPresenter Presenter, string Typed) OpenSubsurfaceProfiles(params string[] ids)
    {
        Store(Belretec.Dalretro.Tests.CadServices.BoreholeSurfaceTests.Site);
        Store(("F", 200, 200, "XX:0"), ("G", -20, -20, "XX:0"));
        ManageData("P");
        Boreholes.CreateTopSurfaceFromAllBoreholes(false, 0);
        var pline = new Polyline();
        pline.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(-10, -10), 0, 0, 0);
        pline.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(110, 110), 0, 0, 0);
        DocService.AppendEntity(pline);
        Alignment.Create(Land.CivilDoc, new PolylineOptions { PlineId = pline.ObjectId }, "AL", ObjectId.Null, ObjectId.Null, ObjectId.Null, ObjectId.Null);
        var points = Land.PointGroupManager.GetBoringIdCogoPointLookup(Land.PointGroupManager.GetPointGroup("GM - All Boreholes"));
        DrawingTransaction.CommitTransaction();
        var (profilesView, presenter) = Open<ISubsurfaceProfilesView, SubsurfaceProfilesPresenter>();
        return ((Form)profilesView, presenter, string.Join(",", ids.Select(id => points[id].Handle.ToString())));
    }

    // GM_SubsurfaceProfiles with debug logging on, as a click comes, with no transaction running: Pick Start begins
    // the view at a typed point; Select Boreholes takes the typed boreholes along the dialog's alignment, leaving
    // out one past its end; Create Profile logs its steps and draws the profile
    // view at the typed point (its foot at elevation 41, 5 times exaggerated by default) with a stick log at each
    // one's station and ground elevation: a box per stratum and a header that names the borehole and its offset.
    // Copy to 3D, selecting automatically, stands the view, its ground profile and the logs up along the alignment.
    [Fact]
    public void SubsurfaceProfiles_SelectBoreholesThenCreateProfile_DrawsAStickLogForEachSelectedBorehole()
    {
        var (view, presenter, typed) = OpenSubsurfaceProfiles("A", "B", "E", "F");
        presenter.LoggingEnabled = true;
        view.Show();

        Doc.SendStringToExecute("-5,-5\n" + typed + "\n0,-200\n", true, false, false);
        Click(view, "Pick Start");
        Click(view, "Select Boreholes");
        Assert.Contains(view.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<Label>()), l => l.Text == "3 boreholes selected");
        Assert.Contains("F", Boxes.Last());
        Click(view, "Create Profile");
        Assert.Contains("Start: SubsurfaceProfilesPresenter.CreateSubsurfaceProfile2D", File.ReadAllText(IoC.Resolve<DebugLogger>().LogFilePathName));
        Doc.SendStringToExecute("S\n", true, false, false);
        Click(view, "Copy to 3D");

        DocService.StartTransaction(Doc);
        var copy = DocService.GetGroupLookup().Single(g => g.Key.StartsWith("GM - Profile - 3D - AL - ")).Value.GetAllEntityIds().Select(id => (Autodesk.AutoCAD.DatabaseServices.Entity)id.GetObject(OpenMode.ForRead)).ToList();
        Assert.Equal("TS CL A El:50 Offset 0.0 TS CL B El:50 Offset 70.7 TS SA CL E El:50 Offset 0.0", string.Join(" ", copy.OfType<DBText>().Select(t => t.TextString)));
        var lines = copy.OfType<Line>().ToList();
        Assert.All(lines.SelectMany(l => new[] { l.StartPoint, l.EndPoint }), p => Assert.Equal(p.X, p.Y, 6));
        // The ground profile's first piece, cut at the view's picked start station.
        Assert.Contains(lines, l => l.StartPoint.IsEqualTo(new Autodesk.AutoCAD.Geometry.Point3d(-5, -5, 250)) && l.EndPoint.IsEqualTo(new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 250)));
        var logs = DocService.GetGroupLookup().Where(g => g.Key.StartsWith("GM - Profile - 2D - StickLog ~ AL ~ ")).OrderBy(g => g.Key).ToList();
        Assert.Equal(new[] { "A", "B", "E" }, logs.Select(g => g.Key.Split('~').Last().Trim()));
        var blocks = logs.Select(g => g.Value.GetAllEntityIds().Select(id => (BlockReference)id.GetObject(OpenMode.ForRead)).ToList()).ToList();
        Assert.Equal(new[] { "7.07 -155", "77.78 -155", "77.78 -155" }, blocks.Select(l => $"{l[0].Position.X:0.00} {l[0].Position.Y}"));
        string Content(BlockReference block) => string.Join(" ", ((BlockTableRecord)block.BlockTableRecord.GetObject(OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => id.GetObject(OpenMode.ForRead)).Select(o => o is Polyline p ? $"{p.GeometricExtents.MinPoint.Y}" : o is DBText t ? t.TextString : null).Where(o => o != null));
        Assert.Equal("-5 TS -15 SA -30 CL", Content(blocks[2][0]));
        Assert.Equal("B El:50 Offset 70.7", Content(blocks[1][1]));
    }

    // GM_SubsurfaceProfiles with E's samples, the sample type and blow count axes on and on the right: Create
    // Profile, then Update Profile, draw each axis in its own block, right of the stick.
    [Fact]
    public void SubsurfaceProfiles_BothSampleAxesOnTheRight_EachInItsOwnBlock_OnCreateAndUpdate()
    {
        var (view, _, typed) = OpenSubsurfaceProfiles("E");
        Repository.InsertBoringProject(new BoreholeProject { Project = new DbProject { ProjectId = "P" }, Samples =
            { new DbSample { ProjectId = "P", BoringId = "E", SampleType = "U", TopDepth = 1, BottomDepth = 1.5, BlowCount = "12" } } });
        view.Show();
        var controls = view.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).ToList();
        controls.OfType<CheckBox>().Where(c => c.Text is "Sample type" or "Blow count").ToList().ForEach(c => c.Checked = true);
        controls.OfType<RadioButton>().Single(r => r.Text == "Axis on right").Checked = true;

        Doc.SendStringToExecute(typed + "\n0,-200\n", true, false, false);
        Click(view, "Select Boreholes");
        Click(view, "Create Profile");
        Click(view, "Update Profile");

        Assert.Equal(new[] { "1 sticklogs have been created.", "1 sticklogs have been created." }, Boxes.Skip(1));
        DocService.StartTransaction(Doc);
        var log = DocService.GetGroupLookup().Single(g => g.Key.StartsWith("GM - Profile - 2D - StickLog ~ AL ~ ")).Value.GetAllEntityIds()
            .Select(id => id.GetObject(OpenMode.ForRead)).OfType<BlockReference>().ToList();
        var axes = log.Where(b => b.Name.Contains(" ~ Axis")).Select(b => (b.Name, b.Position.X > log[0].Position.X));
        Assert.Equal(new[] { (log[0].Name + " ~ Axis BC", true), (log[0].Name + " ~ Axis ST", true) }, axes);
    }

    // GM_HatchStyleEditor: Save writes the grid back to the style file, its Default entry with the others.
    [Fact]
    public void HatchStyleEditor_Save_WritesBackEveryEntry_DefaultIncluded()
    {
        var path = Path.Combine(Environment.GetEnvironmentVariable("PROGRAMDATA"), "Autodesk", "C3D-GeoTechModeler-2026", "GeologyHatchStyle.config");
        string Entries() => string.Join(" ", File.ReadAllLines(path).Where(l => !l.StartsWith("#") && l.Contains(" = [")).Select(l => l.Split(' ')[0]).OrderBy(c => c));
        var before = Entries();
        var view = (Form)Open<IGeologyHatchStyleEditorView, GeologyHatchStyleEditorPresenter>().View;
        view.Show();
        var status = view.Controls.OfType<StatusStrip>().Single().Items[0];
        // A save that cannot write the file shows the error and does not say "saved".
        using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            Click(view, "Save");
        Assert.NotEqual("Hatch styles saved", status.Text);
        Assert.Single(Boxes);
        Click(view, "Save");

        Assert.Equal("Hatch styles saved", status.Text);
        Assert.Contains("Default", before);
        Assert.Equal(before, Entries());
        Assert.Contains("Default = [\"SOLID\", \"\", \"1.0000\", \"0.0000\", \"8\", \"\"]", File.ReadAllText(path));
        Assert.Single(Boxes);
    }
}
