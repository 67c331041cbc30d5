/*
 * Maps one AGS LOCA row onto a BoreHole table row for Dapper.Contrib, then fills in orientation
 * and water-depth values that the caller has already gathered into dictionaries keyed by hole id.
 * Strata and Samples hold child rows in memory only and are left out of inserts and updates.
 */
using Belretec.Dalretro.Domain.AGS;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain.AGM
{
    [TableAttribute("BoreHole")]
    public class DbBorehole
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public string BoringId { get; set; }
        public string LocationType { get; set; }
        public double? XCoord { get; set; }
        public double? YCoord { get; set; }
        public double? Elevation { get; set; }
        public double? TotalDepth { get; set; }
        public double? DepthToBedrock { get; set; }
        public double? DepthToWater { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public double? Azimuth { get; set; }
        public double? Inclination { get; set; }
        /// <summary>
        /// This field is non-nullable, so it holds 0 unless set elsewhere; the AGS constructor does
        /// not set it.
        /// </summary>
        public double ElevTopOfRock { get; set; }
        /// <summary>
        /// [Computed] makes Dapper.Contrib skip this list on insert and update, so saving a
        /// borehole does not write its strata or samples.
        /// </summary>
        [Computed]
        public List<DbStratum>? Strata { get; set; }
        [Computed]
        public List<DbSample>? Samples { get; set; }

        public DbBorehole()
        {

        }

        /// <summary>
        /// LOCA_ID becomes the key for both dictionary lookups, so it must be non-null, because
        /// Dictionary rejects null keys.
        /// </summary>
        public DbBorehole(string projectId, LOCA loca, Dictionary<string, (double? azimuth, double? inclination)> orientDict, Dictionary<string, double?> waterStrikeDict)
        {
            ProjectId = projectId;
            BoringId = loca.LOCA_ID;
            XCoord = loca.LOCA_NATE;
            YCoord = loca.LOCA_NATN;
            Elevation = loca.LOCA_GL;
            TotalDepth = loca.LOCA_FDEP;
            // The water depth starts at null, so a hole with no water strike is
            // stored as null.
            DepthToWater = null;
            StartDate = loca.LOCA_STAR;
            EndDate = loca.LOCA_ENDD;
            LocationType = loca.LOCA_TYPE;

            // A hole with no orientation entry gets azimuth 0 and inclination 90. An entry
            // replaces both values, nulls included: (45, null) gives 45 and null.
            Azimuth = default(double);
            Inclination = 90;
            if (orientDict.TryGetValue(BoringId, out var wv))
            {
                Azimuth = wv.azimuth;
                Inclination = wv.inclination;
            }

            //waterstrike start
            if (waterStrikeDict.TryGetValue(BoringId, out var vWs))
            {
                // A null water strike depth leaves the null default in place.
                if (vWs.HasValue)
                    DepthToWater = vWs;
            }
        }
    }
}
