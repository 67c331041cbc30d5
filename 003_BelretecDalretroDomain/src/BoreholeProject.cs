/*
 * Groups a project's database records, meaning the project itself, its boreholes, strata and
 * samples, with a CSCode; the three lists start empty rather than null.
 */
using Belretec.Dalretro.Domain.AGM;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain;
public class BoreholeProject
{
    public BoreholeProject()
    {
        Boreholes = new List<DbBorehole>();
        Strata = new List<DbStratum>();
        Samples = new List<DbSample>();
    }

    public string CSCode { get; set; }

    public DbProject Project { get; set; }

    public List<DbBorehole> Boreholes { get; set; }

    public List<DbStratum> Strata { get; set; }

    public List<DbSample> Samples { get; set; }
}
