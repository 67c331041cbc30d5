/*
 * Gathers the rows of one project: PROJ and TRAN as single objects, and ABBR, LOCA, HORN, GEOL,
 * SAMP and WSTG as lists.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class ProjectData
{
    public PROJ PROJ_data { get; set; }
    public List<ABBR> ABBR_data { get; set; }
    public TRAN TRAN_data { get; set; }
    public List<LOCA> LOCA_data { get; set; }
    public List<HORN> HORN_data { get; set; }
    public List<GEOL> GEOL_data { get; set; }
    public List<SAMP> SAMP_data { get; set; }
    public List<WSTG> WSTG_data { get; set; }

    /// <summary>
    /// Each list is created here so it starts empty rather than null. PROJ_data and TRAN_data stay
    /// null until they are assigned.
    /// </summary>
    public ProjectData()
    {
        ABBR_data = new List<ABBR>();
        LOCA_data = new List<LOCA>();
        HORN_data = new List<HORN>();
        GEOL_data = new List<GEOL>();
        SAMP_data = new List<SAMP>();
        WSTG_data = new List<WSTG>();
    }
}
