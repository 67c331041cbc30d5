/*
 * Groups one project record with its boreholes, strata and samples in lists. Only the lists are
 * created up front, so Project and CSCode stay null until assigned.
 */
using Belretec.Dalretro.Domain.AGM;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain.AGS
{
    public class BoreholeProject
    {
        public string CSCode { get; set; }
        public DbProject Project { get; set; }
        public List<DbBorehole> Boreholes { get; set; }
        public List<DbStratum> Strata { get; set; }
        public List<DbSample> Samples { get; set; }
        /// <summary>
        /// Starting the three lists empty lets callers add to them at once without null checks.
        /// </summary>
        public BoreholeProject()
        {
            Boreholes = new List<DbBorehole>();
            Strata = new List<DbStratum>();
            Samples = new List<DbSample>();
        }
    }
}
