/*
 * Each test runs one importer on the sample file of its format, under a comma-decimal culture.
 * AssertSampleImported then checks the stored result against the two boreholes that every format
 * describes. Each test passes in the legend codes its format yields for BH1. Each test ends by
 * checking the fields only its format carries, such as samples, dates, descriptions or the report
 * lines for depths the importer had to calculate.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using Belretec.Dalretro.DomainPersistence.Importers;
using Xunit;

namespace Belretec.Dalretro.Tests.Persistence;

/// <summary>
/// Each importer as the plug-in calls it, on a small file of its format describing the same two
/// boreholes (BH1: two strata, azimuth 45, inclination 60; BH2: one stratum, 6.5 deep).
/// </summary>
public class ImporterTests : TestDatabase
{
    /// <summary>
    /// Sample paths are relative to the test data folder.
    /// </summary>
    private static string Data(string path) => Path.Combine(DataDir, path);

    /// <summary>
    /// Checks the error flag first, with the importer's message as the failure text. The counts
    /// expect a fresh project: 2 boreholes and 3 strata inserted, with nothing updated.
    /// </summary>
    private List<Borehole> AssertSampleImported(string projectId, bool error, string message, InsertBoreholeProjectResult result, params string[] bh1LegendCodes)
    {
        Assert.False(error, message);
        Assert.Equal((2, 3, 0, 0), (result.BoreholesInserted, result.StratumsInserted, result.BoreholesUpdated, result.StratumsUpdated));
        var boreholes = Repository.GetBoreholes(projectId);
        Assert.Equal(new[] { "BH1", "BH2" }, boreholes.Select(b => b.BoringId));
        var (bh1, bh2) = (boreholes[0], boreholes[1]);
        Assert.Equal((500000d, 200000d, 50d, 10d, 45d, 60d), (bh1.Location.X, bh1.Location.Y, bh1.Elevation, bh1.TotalDepth, bh1.Azimuth, bh1.Inclination));
        // BH1's last base depth of 10 matches its total depth.
        Assert.Equal(new[] { (0d, 0.3), (0.3, 10d) }, bh1.Strata.Select(s => (s.TopDepth, s.BaseDepth)));
        Assert.Equal(bh1LegendCodes, bh1.Strata.Select(s => s.LegendCode));
        Assert.Equal((49.5, 6.5, 6.5), (bh2.Elevation, bh2.TotalDepth, bh2.Strata.Single().BaseDepth));
        // BH2's bottom elevation is 49.5 - 6.5 = 43.
        Assert.Equal(43d, Repository.GetBoreholeLocations(projectId)[1].BottomElev);
        return boreholes;
    }

    // Runs an import on a machine whose decimal separator is a comma; the files use dots.
    private static T OnCommaDecimalMachine<T>(Func<T> import)
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal separator, so any culture-dependent parse of "0.3"
        // would give another value.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        // The finally block restores the previous culture even when the import throws, so later
        // tests run under it.
        try { return import(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void AGS_ImportsLocationsStrataNamesSamplesAndWater()
    {
        var (error, message, result) = OnCommaDecimalMachine(() => new AGSDataImporter(Repository).ImportBoreholesFromAGS(new Project("T1", "", "", "UTM-32N"), Data("AGS/Sample.ags")));

        var bh1 = AssertSampleImported("T1", error, message, result, "101", "203")[0];
        Assert.Equal(1, result.SamplesInserted);
        // The sample's boring bottom depth is invalid, so the importer uses the base depth of the
        // last stratum.
        Assert.Contains("Boring bottom depth is invalid, bottom depth will be calculated from last stratum's base depth.", result.Report);
        Assert.Equal(new[] { "Topsoil", "Clay" }, bh1.Strata.Select(s => s.LegendName));
        var sample = bh1.Samples.Single();
        Assert.Equal(("U", 1d, 1.45, "25"), (sample.SampleType, sample.TopDepth, sample.BottomDepth, sample.BlowCount));
        Assert.Equal((2.1, new DateTime(2020, 1, 15)), (bh1.DepthToWater, bh1.StartDate.Value));
        var project = Repository.GetProject("T1");
        Assert.Equal(("Test Project", "Test Town", "UTM-32N"), (project.ProjectName, project.ProjectLocation, project.CSCode));
    }

    [Fact]
    public void GintCsv_ImportsPointAndLithologyTables()
    {
        var importer = new GINTCSVDataImporter(Repository);
        // The delimiter found by the preview is passed on to the field map that the import uses.
        var delimiter = importer.RetrieveDataPreviewFromFile(Data("gINT/Sample.csv"), true).Tables[0].DataPreview.AutoDetectedDelimiter;

        var (error, message, result) = OnCommaDecimalMachine(() => importer.ImportBoreholesFromGintData(new Project("G1", "", "", ""), Data("gINT/Sample.csv"), FieldMapConfiguration.CreateForGintCsv(delimiter)));

        var bh1 = AssertSampleImported("G1", error, message, result, "OL", "CL")[0];
        Assert.Equal(new[] { "Topsoil", "Clay" }, bh1.Strata.Select(s => s.GeologyCode2));
        Assert.Equal((new DateTime(2020, 1, 15), new DateTime(2020, 1, 16)), (bh1.StartDate.Value, bh1.EndDate.Value));
    }

    [Fact]
    public void CustomCsv_DetectsDelimiterAndCalculatesMissingBaseDepth()
    {
        var importer = new CustomCSVDataImporter(Repository);
        var preview = new ProjectData();
        // The preview object is filled through the ref parameter; its first table carries the
        // detected delimiter.
        importer.RetrieveDataPreviewFromFile(Data("CustomCSV/Locations.csv"), ref preview, CustomCsvTableType.Location, false);
        var delimiter = preview.Tables[0].DataPreview.AutoDetectedDelimiter;
        var fieldMap = FieldMapConfiguration.CreateForGeotechnicalModelerCsv(Data("CustomCSV/Locations.csv"), Data("CustomCSV/Field Geological Descriptions.csv"), Data("CustomCSV/Orientation and Inclination.csv"), delimiter);

        var (error, message, result) = OnCommaDecimalMachine(() => importer.ImportBoreholesFromCustomCsvData(new Project("C1", "", "", "CS1"), fieldMap));

        Assert.Equal(";", delimiter);
        var bh1 = AssertSampleImported("C1", error, message, result, "101", "203")[0];
        // One base depth in the sample is missing or invalid, and the report says it was
        // calculated.
        Assert.Contains("Stratum base depth is invalid, stratum base depth will be calculated.", result.Report);
        // The description keeps its semicolon although semicolons delimit this file.
        Assert.Equal("Firm brown CLAY; sandy", bh1.Strata[1].Description);
    }

    [Fact]
    public void Csv_ImportsTheThreeFixedFiles()
    {
        // This importer takes the folder of the fixed files rather than a single file, plus the
        // project's name, location and coordinate system code.
        var (error, message, result) = OnCommaDecimalMachine(() => new CSVDataImporter(Repository).ImportBoreholesFromCSV("F1", "Fixed", "Town", Data("CSV"), "CS2"));

        var bh1 = AssertSampleImported("F1", error, message, result, "101", "203")[0];
        Assert.Equal(new[] { "TPSL", "LC" }, bh1.Strata.Select(s => s.BGSCode));
        Assert.Equal("Firm brown CLAY, sandy", bh1.Strata[1].Description);
        Assert.Equal(("Fixed", "CS2"), (Repository.GetProject("F1").ProjectName, Repository.GetProject("F1").CSCode));
    }
}
