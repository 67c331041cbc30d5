/*
 * Holds one DETL row keyed by LOCA_ID, with its top, base and description kept as unparsed
 * strings.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class DETL
{
    public string LOCA_ID { get; set; }
    public string DETL_TOP { get; set; }
    public string DETL_BASE { get; set; }
    public string DETL_DESC { get; set; }
    public string DETL_REM { get; set; }
    public string FILE_FSET { get; set; }
}
