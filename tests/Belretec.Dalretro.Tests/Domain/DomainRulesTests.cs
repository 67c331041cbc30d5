/*
 * Tests domain rules that need no drawing or database. It covers merging a borehole's strata by a
 * field and closing them at depth, a stratum's bottom from its neighbours, saving and rereading a
 * field map configuration, CSV splitting, perpendicular projection on a 2D line, and parsing hatch
 * style text.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.CustomCSV;
using Belretec.Dalretro.Domain.Geometry;
using Xunit;

namespace Belretec.Dalretro.Tests.Domain;

public class DomainRulesTests
{
    /// <summary>
    /// Strata are added in the order given, and the elevation of 100 is the base for the expected
    /// elevations below.
    /// </summary>
    private static Borehole MakeBorehole(double totalDepth, params (double top, double baseDepth, string code)[] layers)
    {
        var borehole = new Borehole { BoringId = "BH1", TotalDepth = totalDepth, Location = new Location { Elevation = 100 } };
        foreach (var (top, baseDepth, code) in layers)
        {
            borehole.Strata.Add(new Stratum { BoringId = "BH1", TopDepth = top, BaseDepth = baseDepth, LegendCode = code });
        }
        return borehole;
    }

    [Fact]
    public void GetStrataByFieldName_MergesRunsSkipsBlanksAndClosesAtLastBase()
    {
        // The blank layer 1–2 is skipped, so the two A layers merge into one A from 0 to 3. B runs
        // from 3 to 6.5 and closes at its own base, not at the total depth of 10. Its elevations
        // are 100 − 3 = 97 and 100 − 6.5 = 93.5.
        var borehole = MakeBorehole(10, (0, 1, "A"), (1, 2, ""), (2, 3, "A"), (3, 6.5, "B"));

        var definitions = borehole.GetStrataByFieldName("LegendCode");

        Assert.Equal(new[] { "A", "B" }, definitions.Select(d => d.Name));
        Assert.Equal(new[] { 0d, 3d }, definitions.Select(d => d.TopDepth));
        Assert.Equal(new[] { 3d, 6.5 }, definitions.Select(d => d.BottomDepth));
        Assert.Equal(97d, definitions[1].TopElevation);
        Assert.Equal(93.5, definitions[1].BottomElevation);
    }

    [Fact]
    public void GetStrataByFieldName_LastLayerWithoutThicknessUsesTotalDepthOrIsDropped()
    {
        // B has no thickness (2 to 2), so its bottom is taken from the total depth of 8.
        var closedByTotalDepth = MakeBorehole(8, (0, 2, "A"), (2, 2, "B")).GetStrataByFieldName("LegendCode");
        Assert.Equal(8d, closedByTotalDepth.Last().BottomDepth);

        // The only layer has no thickness and the total depth equals its top of 2, so nothing is
        // left.
        var dropped = MakeBorehole(2, (2, 2, "A")).GetStrataByFieldName("LegendCode");
        Assert.Empty(dropped);
        // No stratum has a BGSCode, so grouping by it gives nothing.
        Assert.Empty(MakeBorehole(5, (0, 5, "A")).GetStrataByFieldName("BGSCode"));
    }

    [Fact]
    public void GetStratumBottomDepth_IsNextDeeperTopOrTotalDepth()
    {
        // The strata are unsorted and all have base 0, so bottoms must come from the tops of the
        // other strata.
        var strata = MakeBorehole(9, (4, 0, "C"), (0, 0, "A"), (2, 0, "B"), (2, 0, "B2")).Strata;

        Assert.Equal(2d, Borehole.GetStratumBottomDepth(strata[1], strata, 9));
        // B2 shares B's top of 2 and is not deeper, so B ends at C's top of 4. C has nothing
        // deeper and ends at the total depth of 9.
        Assert.Equal(4d, Borehole.GetStratumBottomDepth(strata[2], strata, 9));
        Assert.Equal(9d, Borehole.GetStratumBottomDepth(strata[0], strata, 9));
    }

    [Fact]
    public void FieldMapConfiguration_SavedAndReadBack_KeepsMapsAndTypeButNotPaths()
    {
        // GetTempFileName creates an empty file, and the finally block removes it whatever the
        // outcome.
        var path = Path.GetTempFileName();
        try
        {
            var config = FieldMapConfiguration.CreateForGeotechnicalModelerCsv("loc.csv", "lith.csv", "ori.csv", ";");
            config.SaveToFile(path);
            // The data source type is written as its name, not as a number.
            Assert.Contains("\"CustomCSV\"", File.ReadAllText(path));

            var read = FieldMapConfiguration.LoadFromFile(path);

            Assert.Equal(ImportFileType.CustomCSV, read.DataSourceType);
            Assert.Equal(";", read.FieldDelimiter);
            Assert.Equal("Ground Level", read.LocationFields.Elevation);
            Assert.Equal("Depth Base", read.LithologyFields.DepthBottom);
            // The CSV file paths are not saved, so they read back as null.
            Assert.Null(read.LocationCsvFilePath);
            Assert.True(read.IsValid());

            // A field name that is only whitespace makes the configuration invalid.
            read.LithologyFields.DepthTop = " ";
            Assert.False(read.IsValid());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CSVSplitter_KeepsQuotedDelimitersAndRejectsBlankRowsAndDelimiters()
    {
        // The quoted comma stays inside one field, the quotes are removed, and " 3.5" is trimmed.
        Assert.Equal(new[] { "BH1", "Clay, soft", "3.5" }, "BH1,\"Clay, soft\", 3.5".SplitText(",", "\"", true, true));
        Assert.Equal(new[] { "a", "b" }, "a\tb".SplitText("\t", "", true, false));
        // A row with only blank fields gives null, and so does a space used as the delimiter.
        Assert.Null(" , ,".SplitText(",", "\"", true, true));
        Assert.Null("a b".SplitText(" ", "\"", true, true));
    }

    [Fact]
    public void StraightLine2d_ProjectsPerpendicularlyAndGivesNullForADegenerateLine()
    {
        var line = new StraightLine2d(new Point2d(0, 0), new Point2d(10, 10));

        // The foot of the perpendicular from (0,10) to the line y = x is ((0+10)/2, (10+0)/2) =
        // (5,5).
        var projection = line.GetPointProjection(new Point2d(0, 10));

        Assert.Equal(5, projection.X, 9);
        Assert.Equal(5, projection.Y, 9);
        // Two equal points give the line no direction, so there is no projection.
        Assert.Null(new StraightLine2d(new Point2d(1, 1), new Point2d(1, 1)).GetPointProjection(new Point2d(0, 10)));
    }

    /// <summary>
    /// A number is read as an ACI index and three numbers as RGB. In the case 256,0,1 the
    /// out-of-range part comes back as 0, while two numbers, letters or a blank give an empty
    /// string.
    /// </summary>
    [Theory]
    [InlineData("7", "7")]
    [InlineData("10,20,30", "10,20,30")]
    [InlineData("256,0,1", "0,0,1")]
    [InlineData("1,2", "")]
    [InlineData("x", "")]
    [InlineData(" ", "")]
    public void GeologyHatchStyle_ParsesAciAndRgbColours(string text, string expected)
    {
        // The scale "2.5" parses, the angle "bad" gives null, and a null background gives an empty
        // string.
        var style = new GeologyHatchStyle("CL", "SOLID", "2.5", "bad", text, null);

        Assert.Equal(expected, style.GetHatchColorString());
        Assert.Equal(2.5, style.HatchScale);
        Assert.Null(style.Angle);
        Assert.Equal("", style.GetBackgroundColorString());
    }
}
