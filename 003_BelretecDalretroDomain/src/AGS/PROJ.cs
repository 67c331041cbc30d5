/*
 * Holds the PROJ row of a project. ProjectData stores it as a single object rather than a list,
 * and every heading is an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class PROJ
{
    public string PROJ_ID { get; set; }
    public string PROJ_NAME { get; set; }
    public string PROJ_LOC { get; set; }
    public string PROJ_CLNT { get; set; }
    public string PROJ_CONT { get; set; }
    public string PROJ_ENG { get; set; }
    public string PROJ_MEMO { get; set; }
    public string FILE_FSET { get; set; }
    public string PROJ_OFFC { get; set; }
}
