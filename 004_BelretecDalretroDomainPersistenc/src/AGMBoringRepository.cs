/*
 * Reads and writes a SQLite project database with Dapper, turning Project, BoreHole, Stratum and
 * Sample rows into domain objects. Each public method opens its own connection and disposes it
 * when it returns. Rows are read into Db* types whose null columns get defaults, mostly 0.
 * Multi-table writes run in one transaction, which is rolled back if it is disposed without being
 * committed. Insert and update column lists come from a [Table] class's properties by reflection.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Belretec.Dalretro.DomainPersistence
{
    /// <summary>
    /// Reads and writes projects, boreholes, strata and samples in the project database.
    /// </summary>
    public class AGMBoringRepository : BaseRepository
    {
        /// <summary>
        /// The stratum columns a geology field may name, in field order.
        /// </summary>
        private static readonly string[] GeologyFields = { "LegendCode", "LegendName", "GeologyCode1", "GeologyName1", "GeologyCode2", "GeologyName2", "BGSCode", "BGSName" };

        public AGMBoringRepository(IApplicationConfig appConfig) : base(appConfig)
        {
        }

        public Project GetProject(string projectId)
        {
            using var c = GetAGMDbConnection();
            // Yields null when no project has that ProjectId.
            return c.QueryFirstOrDefault<Project>("SELECT * FROM Project WHERE ProjectId = @projectId", new { projectId });
        }

        public List<Project> GetProjects()
        {
            using var c = GetAGMDbConnection();
            return c.Query<Project>("SELECT * FROM Project ORDER BY ProjectId").ToList();
        }

        public Project InsertProject(string projectId, string projectName, string projectLocation, string csCode = null)
        {
            var project = new DbProject { ProjectId = projectId, ProjectName = projectName, ProjectLocation = projectLocation, CSCode = csCode };
            using var c = GetAGMDbConnection();
            // Runs without a transaction; the id from last_insert_rowid is narrowed to int and set
            // on the returned project.
            return new Project(projectId, projectName, projectLocation, csCode) { Id = (int)Insert(c, project, null) };
        }

        public List<BoreholeLocation> GetBoreholeLocations(string projectId)
        {
            return GetBoreholeLocations(projectId, null, null, null, null);
        }

        /// <summary>
        /// Null arguments do not filter; a blank location type is matched as
        /// AppConstants.EmptyDatabaseValuePlaceHolder, the name GetManageDataDefaults lists it by.
        /// </summary>
        public List<BoreholeLocation> GetBoreholeLocations(string projectId, List<string> locationTypes, DateTime? beginDate, DateTime? endDate, double? minimumDepth)
        {
            // Each clause has the form "@x IS NULL OR …", so a null argument turns that filter
            // off. date() compares calendar days only, so a borehole started late on the end day
            // still passes.
            var sql = "SELECT * FROM BoreHole WHERE ProjectId = @projectId AND (@beginDate IS NULL OR date(StartDate) >= date(@beginDate))" +
                " AND (@endDate IS NULL OR date(StartDate) <= date(@endDate)) AND (@minimumDepth IS NULL OR TotalDepth >= @minimumDepth)";
            if (locationTypes != null)
            {
                // LocationType is trimmed, and a null or blank value becomes the placeholder
                // before the IN test, so " Rock " matches "Rock". Dapper expands the list into one
                // parameter per item.
                sql += " AND IFNULL(NULLIF(TRIM(LocationType), ''), @undefined) IN @locationTypes";
            }
            using var c = GetAGMDbConnection();
            // Null coordinates and depths become 0, and a null inclination becomes 90. BottomElev
            // is surface minus depth: Elevation 100 and TotalDepth 15 give 85, while a null
            // elevation with depth 15 gives -15.
            return c.Query<DbBorehole>(sql + " ORDER BY BoringId", new { projectId, beginDate, endDate, minimumDepth, locationTypes, undefined = AppConstants.EmptyDatabaseValuePlaceHolder })
                .Select(o => new BoreholeLocation(o.DepthToBedrock)
                {
                    Id = o.Id, ProjectId = o.ProjectId, BoringId = o.BoringId, LocationType = o.LocationType,
                    XCoord = o.XCoord ?? 0, YCoord = o.YCoord ?? 0, SurfElev = o.Elevation ?? 0, TotalDepth = o.TotalDepth ?? 0,
                    BottomElev = (o.Elevation ?? 0) - (o.TotalDepth ?? 0), StartDate = o.StartDate, EndDate = o.EndDate,
                    TopOfRock = o.ElevTopOfRock, DepthToWater = o.DepthToWater ?? 0, Azimuth = o.Azimuth ?? 0, Inclination = o.Inclination ?? 90
                }).ToList();
        }

        public ManageDataDefaults GetManageDataDefaults(string projectId)
        {
            var locations = GetBoreholeLocations(projectId);
            var starts = locations.Where(o => o.StartDate.HasValue).Select(o => o.StartDate.Value).ToList();
            // Works from the unfiltered list. The count checks are needed because Min and Max
            // throw on an empty sequence of non-nullable values, so a project with no dated
            // boreholes gets null dates and an empty one gets depths of 0. Distinct is
            // case-sensitive, so "Rock" and "rock" are listed separately.
            return new ManageDataDefaults
            {
                BoreholeCount = locations.Count,
                LocationTypes = locations.Select(o => string.IsNullOrWhiteSpace(o.LocationType) ? AppConstants.EmptyDatabaseValuePlaceHolder : o.LocationType.Trim()).Distinct().OrderBy(o => o).ToList(),
                MinStartDate = starts.Count > 0 ? starts.Min() : null,
                MaxStartDate = starts.Count > 0 ? starts.Max() : null,
                MinTotalDepth = locations.Count > 0 ? locations.Min(o => o.TotalDepth) : 0,
                MaxTotalDepth = locations.Count > 0 ? locations.Max(o => o.TotalDepth) : 0,
                CSCode = GetProject(projectId)?.CSCode
            };
        }

        /// <summary>
        /// In one transaction: stores the project's non-blank name, location and CS code, updates the
        /// boreholes that exist (replacing their strata and samples) and inserts the others.
        /// </summary>
        public InsertBoreholeProjectResult InsertBoringProject(BoreholeProject data)
        {
            var result = new InsertBoreholeProjectResult();
            var p = data.Project;
            using var c = GetAGMDbConnection();
            // Opened explicitly because BeginTransaction needs an open connection; it stays open
            // for every command below.
            c.Open();
            using var tx = c.BeginTransaction();
            // NULLIF turns an empty string into NULL and IFNULL then keeps the stored value, so
            // empty or null fields leave the column unchanged. The CS code comes from data.CSCode.
            // If no Project row has this ProjectId, nothing is created.
            c.Execute("UPDATE Project SET ProjectName = IFNULL(NULLIF(@ProjectName, ''), ProjectName), ProjectLocation = IFNULL(NULLIF(@ProjectLocation, ''), ProjectLocation)," +
                " CSCode = IFNULL(NULLIF(@CSCode, ''), CSCode) WHERE ProjectId = @ProjectId", new { p.ProjectId, p.ProjectName, p.ProjectLocation, data.CSCode }, tx);
            // Holds the BoringIds of the boreholes updated in this call; the counts below classify
            // strata and samples by it, matching case-sensitively.
            var updated = new HashSet<string>();
            foreach (var b in data.Boreholes)
            {
                var id = c.QueryFirstOrDefault<int?>("SELECT Id FROM BoreHole WHERE ProjectId = @ProjectId AND BoringId = @BoringId", b, tx);
                if (id == null)
                {
                    b.Id = (int)Insert(c, b, tx);
                    result.BoreholesInserted++;
                    continue;
                }
                b.Id = id.Value;
                // The SET list holds every DbBorehole column except Id and [Computed] ones, e.g.
                // "XCoord = @XCoord", with values read from b's properties of the same name.
                c.Execute($"UPDATE BoreHole SET {string.Join(", ", Columns<DbBorehole>().Select(o => o + " = @" + o))} WHERE Id = @Id", b, tx);
                // Deleting the existing strata and samples first makes the rows inserted below
                // replace them rather than add to them; a borehole with no strata in data ends up
                // with none.
                c.Execute("DELETE FROM Stratum WHERE ProjectId = @ProjectId AND BoringId = @BoringId; DELETE FROM Sample WHERE ProjectId = @ProjectId AND BoringId = @BoringId", b, tx);
                updated.Add(b.BoringId);
                result.BoreholesUpdated++;
            }
            // Every stratum and sample is inserted. Whether it counts as updated depends only on
            // its BoringId: three strata of an updated borehole add 3 to StratumsUpdated.
            foreach (var s in data.Strata)
            {
                s.Id = (int)Insert(c, s, tx);
                if (updated.Contains(s.BoringId)) result.StratumsUpdated++; else result.StratumsInserted++;
            }
            foreach (var s in data.Samples)
            {
                s.Id = (int)Insert(c, s, tx);
                if (updated.Contains(s.BoringId)) result.SamplesUpdated++; else result.SamplesInserted++;
            }
            // If an exception occurs before this point, the transaction is disposed uncommitted
            // and every change is rolled back, the project update included.
            tx.Commit();
            return result;
        }

        public List<Borehole> GetBoreholes(string projectId)
        {
            return LoadBoreholes(projectId, null);
        }

        public Borehole GetBorehole(string projectId, string boringId)
        {
            return LoadBoreholes(projectId, boringId).FirstOrDefault();
        }

        /// <summary>
        /// Per geology field: (field name, field order, distinct non-blank values among the given
        /// borings, matched ignoring case); with excludeEmptyFields, fields without values are left out.
        /// </summary>
        public List<(string, int, int)> GetGeologyFieldsCount(string projectId, bool excludeEmptyFields, List<string> boringIds)
        {
            using var c = GetAGMDbConnection();
            // Runs one COUNT query per geology field, eight in all, and the second tuple item is
            // the field's one-based position. NULL and blank values are not counted, and BoringId
            // is compared without case, so "b1" matches "B1".
            return GeologyFields
                .Select((f, i) => (f, i + 1, c.ExecuteScalar<int>($"SELECT COUNT(DISTINCT {f}) FROM Stratum WHERE ProjectId = @projectId AND TRIM({f}) <> '' AND BoringId COLLATE NOCASE IN @boringIds", new { projectId, boringIds })))
                .Where(o => !excludeEmptyFields || o.Item3 > 0).ToList();
        }

        public List<string> GetStratumNames(string projectId, string geologyField)
        {
            // geologyField is written straight into the SQL, so only names in GeologyFields are
            // accepted; any other name throws before a connection is opened.
            if (!GeologyFields.Contains(geologyField))
            {
                throw new ArgumentException("Unknown geology field: " + geologyField, nameof(geologyField));
            }
            using var c = GetAGMDbConnection();
            return c.Query<string>($"SELECT DISTINCT {geologyField} FROM Stratum WHERE ProjectId = @projectId AND TRIM({geologyField}) <> '' ORDER BY {geologyField}", new { projectId }).ToList();
        }

        public List<Stratum> GetStrata(string projectId)
        {
            using var c = GetAGMDbConnection();
            // The sort keeps each boring's strata together and in depth order.
            return c.Query<Stratum>("SELECT * FROM Stratum WHERE ProjectId = @projectId ORDER BY BoringId, TopDepth", new { projectId }).ToList();
        }

        /// <summary>
        /// On any exception, a failed connection included, the uncommitted transaction is rolled
        /// back on disposal and the method returns (false, 0, 0, 0).
        /// </summary>
        public (bool success, int boreholesDeleted, int stratumsDeleted, int orientationsDeleted) DeleteProject(string projectId)
        {
            try
            {
                using var c = GetAGMDbConnection();
                c.Open();
                using var tx = c.BeginTransaction();
                var args = new { projectId };
                // Child rows go first and the project row last. The counts are rows affected, and
                // deleted samples are not reported.
                var strata = c.Execute("DELETE FROM Stratum WHERE ProjectId = @projectId", args, tx);
                var orientations = c.Execute("DELETE FROM HoleOrientation WHERE ProjectId = @projectId", args, tx);
                c.Execute("DELETE FROM Sample WHERE ProjectId = @projectId", args, tx);
                var boreholes = c.Execute("DELETE FROM BoreHole WHERE ProjectId = @projectId", args, tx);
                c.Execute("DELETE FROM Project WHERE ProjectId = @projectId", args, tx);
                tx.Commit();
                return (true, boreholes, strata, orientations);
            }
            catch (Exception)
            {
                return (false, 0, 0, 0);
            }
        }

        /// <summary>
        /// Boreholes with their samples and their strata in depth order; a missing stratum base
        /// depth is taken as the next stratum's top or the total depth.
        /// </summary>
        private List<Borehole> LoadBoreholes(string projectId, string boringId)
        {
            // The shared clause ends in "ORDER BY " so that each query can append its own sort
            // column; a null boringId loads the whole project.
            const string where = " WHERE ProjectId = @projectId AND (@boringId IS NULL OR BoringId = @boringId) ORDER BY ";
            var args = new { projectId, boringId };
            using var c = GetAGMDbConnection();
            // Grouping by BoringId lets each borehole take its rows directly. A lookup yields an
            // empty sequence for a missing key, so a boring with no rows gets empty lists. Keys
            // must match exactly, case included.
            var strata = c.Query<DbStratum>("SELECT * FROM Stratum" + where + "TopDepth", args).ToLookup(o => o.BoringId);
            var samples = c.Query<Sample>("SELECT * FROM Sample" + where + "TopDepth", args).ToLookup(o => o.BoringId);
            return c.Query<DbBorehole>("SELECT * FROM BoreHole" + where + "BoringId", args).Select(o =>
            {
                var borehole = new Borehole(o.DepthToBedrock)
                {
                    Id = o.Id, ProjectId = o.ProjectId, BoringId = o.BoringId, LocationType = o.LocationType,
                    Elevation = o.Elevation ?? 0, TotalDepth = o.TotalDepth ?? 0, TopOfRock = o.ElevTopOfRock, DepthToWater = o.DepthToWater ?? 0,
                    Azimuth = o.Azimuth ?? 0, Inclination = o.Inclination ?? 90, StartDate = o.StartDate, EndDate = o.EndDate,
                    Location = new Location { X = o.XCoord ?? 0, Y = o.YCoord ?? 0, Elevation = o.Elevation ?? 0 },
                    Samples = samples[o.BoringId].ToList(),
                    Strata = strata[o.BoringId].Select(s => new Stratum
                    {
                        Id = s.Id, ProjectId = s.ProjectId, BoringId = s.BoringId, TopDepth = s.TopDepth ?? 0, BaseDepth = s.BaseDepth ?? double.NaN,
                        LegendCode = s.LegendCode, LegendName = s.LegendName, GeologyCode1 = s.GeologyCode1, GeologyName1 = s.GeologyName1,
                        GeologyCode2 = s.GeologyCode2, GeologyName2 = s.GeologyName2, BGSCode = s.BGSCode, BGSName = s.BGSName, Description = s.Description
                    }).ToList()
                };
                // Runs only once the whole Strata list exists, because GetStratumBottomDepth needs
                // the full list and the total depth to fill each gap.
                foreach (var s in borehole.Strata.Where(s => double.IsNaN(s.BaseDepth)))
                {
                    s.BaseDepth = Borehole.GetStratumBottomDepth(s, borehole.Strata, borehole.TotalDepth);
                }
                return borehole;
            }).ToList();
        }

        /// <summary>
        /// The columns of a [Table] class: its properties except Id and the [Computed] ones.
        /// </summary>
        private static IEnumerable<string> Columns<T>()
        {
            // Insert calls this twice and pairs the two lists by position, so both calls must
            // return the same order.
            return typeof(T).GetProperties().Where(o => o.Name != "Id" && o.GetCustomAttribute<ComputedAttribute>() == null).Select(o => o.Name);
        }

        private static long Insert<T>(IDbConnection c, T row, IDbTransaction tx)
        {
            // T is the static type of row and must carry [Table]; without it GetCustomAttribute
            // returns null and reading Name throws.
            var table = typeof(T).GetCustomAttribute<TableAttribute>().Name;
            // For a table Sample with columns A and B the command is "INSERT INTO Sample (A, B)
            // VALUES (@A, @B); SELECT last_insert_rowid();", which returns the new row's id.
            return c.ExecuteScalar<long>($"INSERT INTO {table} ({string.Join(", ", Columns<T>())}) VALUES ({string.Join(", ", Columns<T>().Select(o => "@" + o))}); SELECT last_insert_rowid();", row, tx);
        }
    }
}
