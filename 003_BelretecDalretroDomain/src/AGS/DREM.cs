/*
 * Holds one DREM row: LOCA_ID, top, base and remark, all kept as unparsed strings.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class DREM
{
    public string LOCA_ID { get; set; }
    public string DREM_TOP { get; set; }
    public string DREM_BASE { get; set; }
    public string DREM_REM { get; set; }
    public string FILE_FSET { get; set; }
}
