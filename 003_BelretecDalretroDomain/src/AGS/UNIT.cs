/*
 * Holds one UNIT row: UNIT_UNIT, UNIT_DESC, UNIT_REM and FILE_FSET, all as strings.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class UNIT
{
    public string UNIT_UNIT { get; set; }
    public string UNIT_DESC { get; set; }
    public string UNIT_REM { get; set; }
    public string FILE_FSET { get; set; }
}
