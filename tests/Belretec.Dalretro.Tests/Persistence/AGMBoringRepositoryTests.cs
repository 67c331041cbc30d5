/*
 * Tests the repository against a fresh database: filtering locations by type, dates and minimum
 * depth, updating boreholes on a second import, deleting a single project, and querying geology
 * field values. Store gives each hole one stratum whose legend code equals its location type, so
 * the type also drives the field queries.
 */
using System.Data.SQLite;
using System.Globalization;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Dapper;
using Xunit;

namespace Belretec.Dalretro.Tests.Persistence;

public class AGMBoringRepositoryTests : TestDatabase
{
    /// <summary>
    /// C has no location type and a start time within its day, which the boundary cases below
    /// depend on.
    /// </summary>
    private static readonly (string, string, string, double) A = ("A", "CP", "2020-01-10", 5), B = ("B", "RC", "2020-02-10", 12), C = ("C", null, "2020-03-10 14:30", 20);

    /// <summary>
    /// Stores one stratum per borehole, from 0 to its depth, whose legend code is the location type.
    /// </summary>
    private InsertBoreholeProjectResult Store(string projectId, params (string id, string type, string start, double depth)[] holes)
    {
        // The project is only inserted when it is missing, so Store can be called twice for the
        // same project.
        if (Repository.GetProject(projectId) == null) Repository.InsertProject(projectId, "", "");
        var data = new BoreholeProject { Project = new DbProject { ProjectId = projectId } };
        foreach (var (id, type, start, depth) in holes)
        {
            data.Boreholes.Add(new DbBorehole { ProjectId = projectId, BoringId = id, LocationType = type, StartDate = DateTime.Parse(start, CultureInfo.InvariantCulture), TotalDepth = depth, Elevation = 50 });
            data.Strata.Add(new DbStratum { ProjectId = projectId, BoringId = id, TopDepth = 0, BaseDepth = depth, LegendCode = type });
        }
        return Repository.InsertBoringProject(data);
    }

    /// <summary>
    /// A null type list means all the default types. A null type is listed as "[undefined]", so "RC
    /// [undefined]" picks B and C. The end date of 2020-03-10 still keeps C at 14:30 that day, and
    /// a minimum depth of 12 keeps B at exactly 12.
    /// </summary>
    [Theory]
    [InlineData(null, null, null, null, "A B C")]
    [InlineData("CP", null, null, null, "A")]
    [InlineData("RC [undefined]", null, null, null, "B C")]
    [InlineData(null, "2020-02-01", "2020-03-10", null, "B C")]
    [InlineData(null, null, "2020-02-10", null, "A B")]
    [InlineData(null, null, null, 12d, "B C")]
    public void GetBoreholeLocations_FiltersByTypeDatesAndMinimumDepth(string? types, string? begin, string? end, double? minimumDepth, string expected)
    {
        Store("P", A, B, C);
        var defaults = Repository.GetManageDataDefaults("P");
        Assert.Equal(new[] { "[undefined]", "CP", "RC" }, defaults.LocationTypes);
        // With three holes, the earliest start is A's, and the depths range from 5 to 20.
        Assert.Equal((3, new DateTime(2020, 1, 10), 5d, 20d), (defaults.BoreholeCount, defaults.MinStartDate.Value, defaults.MinTotalDepth, defaults.MaxTotalDepth));

        var locations = Repository.GetBoreholeLocations("P", types?.Split(' ').ToList() ?? defaults.LocationTypes,
            begin == null ? null : DateTime.Parse(begin, CultureInfo.InvariantCulture), end == null ? null : DateTime.Parse(end, CultureInfo.InvariantCulture), minimumDepth);

        Assert.Equal(expected, string.Join(" ", locations.Select(l => l.BoringId)));
    }

    [Fact]
    public void InsertBoringProject_UpdatesExistingBoreholesAndReplacesTheirStrata()
    {
        Store("P", A, B);
        var result = Store("P", ("B", "RC", "2020-02-10", 15), C);

        // B already exists, so it and its stratum count as updated, while C counts as inserted.
        Assert.Equal((1, 1, 1, 1), (result.BoreholesUpdated, result.BoreholesInserted, result.StratumsUpdated, result.StratumsInserted));
        var boreholes = Repository.GetBoreholes("P");
        Assert.Equal(new[] { "A", "B", "C" }, boreholes.Select(b => b.BoringId));
        // Boreholes come back in id order, and B's depth and its single stratum's base both become
        // 15.
        Assert.Equal((15d, 15d), (boreholes[1].TotalDepth, boreholes[1].Strata.Single().BaseDepth));
    }

    [Fact]
    public void DeleteProject_DeletesThatProjectOnlyAndCountsItsRows()
    {
        Store("P", A, B);
        Store("Q", C);
        using (var c = new SQLiteConnection(ConnectionString))
        {
            // The orientation row is written directly so that the delete has one to count.
            c.Execute("INSERT INTO HoleOrientation (ProjectId, BoringId, Azimuth) VALUES ('P', 'A', 10)");
        }

        // The result is success followed by the counts of 2 boreholes, 2 strata and 1 orientation.
        Assert.Equal((true, 2, 2, 1), Repository.DeleteProject("P"));
        Assert.Null(Repository.GetProject("P"));
        Assert.Equal(new[] { "Q" }, Repository.GetProjects().Select(p => p.ProjectId));
        Assert.Equal("C", Repository.GetBoreholes("Q").Single().BoringId);
    }

    [Fact]
    public void GeologyFieldQueries_CountDistinctValuesOfTheGivenBoringsAndRejectUnknownFields()
    {
        Store("P", A, B, C);

        // The boring ids are given in lower case and still match the stored upper-case ids.
        Assert.Equal(new[] { ("LegendCode", 1, 2) }, Repository.GetGeologyFieldsCount("P", true, new List<string> { "a", "b", "c" }));
        Assert.Equal(new[] { "CP", "RC" }, Repository.GetStratumNames("P", "LegendCode"));
        // A field name that is not a known column throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Repository.GetStratumNames("P", "LegendCode FROM Stratum; --"));
    }
}
