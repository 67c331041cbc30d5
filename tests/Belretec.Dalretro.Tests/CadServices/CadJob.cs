using Autodesk.AutoCAD.ApplicationServices;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StyleImporter;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Tests.Persistence;

namespace Belretec.Dalretro.Tests.CadServices;

/// <summary>
/// A project database and a new drawing (in a running transaction) that can take the "GM - ..." styles, layers
/// and text styles from the shipped template drawings as CADController.ImportStyles does, with the services
/// built as the plug-in's container builds them.
/// </summary>
public abstract class CadJob : TestDatabase
{
    protected static readonly string ProgramData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData");
    protected readonly IApplicationConfig AppConfig;
    protected readonly Document Doc;
    protected readonly AcadDocumentService DocService = new AcadDocumentService();
    protected readonly MapServices Map = new MapServices();
    protected readonly DebugLogger Logger;
    protected readonly LandServices Land;
    protected readonly AcadTransactionManager DrawingTransaction;

    protected CadJob()
    {
        AppConfig = new Config
        {
            StyleTemplateDrawingPathMetric = Path.Combine(ProgramData, "StyleTemplateDrawing", "GM_Styles (Metric).dwt"),
            StyleTemplateDrawingPathImperial = Path.Combine(ProgramData, "StyleTemplateDrawing", "GM_Styles (Imperial).dwt"),
            GeologyHatchStyleConfigurationPath = Path.Combine(ProgramData, "GeologyHatchStyle.config"),
            LithologicPatternFilesPath = Path.Combine(ProgramData, "LithologicPatterns"),
            AGMConnectionString = ConnectionString,
            DebugLogFilePath = Path.GetTempPath()
        };
        Logger = new DebugLogger(AppConfig);
        Doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.Start(TextReader.Null, TextWriter.Null);
        DrawingTransaction = DocService.StartTransaction(Doc);
        Land = new LandServices(DocService, Logger);
    }

    protected void ImportStyles() => new StyleImporter(AppConfig, Land).ImportStylesFromTemplate(StyleImporter.StyleType.All, false);

    /// <summary>
    /// Stores boreholes of project "P" (surface elevation 50) with strata given as "code:baseDepth ...",
    /// each stratum starting where the one above ends.
    /// </summary>
    protected void Store(params (string id, double x, double y, string strata)[] holes)
    {
        if (Repository.GetProject("P") == null) Repository.InsertProject("P", "", "");
        var data = new BoreholeProject { Project = new DbProject { ProjectId = "P" } };
        foreach (var (id, x, y, strata) in holes)
        {
            double top = 0;
            foreach (var layer in strata.Split(' ').Select(s => s.Split(':')))
            {
                double bottom = double.Parse(layer[1], System.Globalization.CultureInfo.InvariantCulture);
                data.Strata.Add(new DbStratum { ProjectId = "P", BoringId = id, TopDepth = top, BaseDepth = bottom, LegendCode = layer[0] });
                top = bottom;
            }
            data.Boreholes.Add(new DbBorehole { ProjectId = "P", BoringId = id, LocationType = "BH", XCoord = x, YCoord = y, Elevation = 50, TotalDepth = top });
        }
        Repository.InsertBoringProject(data);
    }

    /// <summary>
    /// The project's boreholes placed into the drawing as ManageDataPresenter.AddBoreholesToDrawing does.
    /// </summary>
    protected BoreholeStatistics InsertBoreholes() => Boreholes.InsertAllBoreholes(Repository.GetBoreholeLocations("P"), "");

    protected BoreholeManager Boreholes => new BoreholeManager(Land, Map, Repository, null);

    /// <summary>
    /// The project's boreholes that are in the filtered group, placed where their points are, as the
    /// 2D/3D presenters take them.
    /// </summary>
    protected List<Borehole> FilteredBoreholes()
    {
        var points = Land.PointGroupManager.GetBoringIdCogoPointLookup(Land.PointGroupManager.GetPointGroup("GM - Filtered Boreholes"));
        var boreholes = Repository.GetBoreholes("P").Where(b => points.ContainsKey(b.BoringId)).ToList();
        boreholes.ForEach(b => (b.Location.X, b.Location.Y) = (points[b.BoringId].Easting, points[b.BoringId].Northing));
        return boreholes;
    }

    protected GeologyHatchStyleConfiguration AssignHatchStyles(List<Borehole> boreholes) =>
        GeologyHatchingService.AssignHatchStylesToBoreholeStrata(DocService, AppConfig.GeologyHatchStyleConfigurationPath, "P", boreholes, "LegendCode");
}
