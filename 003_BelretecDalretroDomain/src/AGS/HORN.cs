/*
 * Holds one HORN row. HORN_TOP and HORN_BASE are non-nullable doubles that default to 0, while
 * HORN_ORNT and HORN_INCL are nullable.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class HORN
{
    public string LOCA_ID { get; set; }
    public double HORN_TOP { get; set; }
    public double HORN_BASE { get; set; }
    public double? HORN_ORNT { get; set; }
    public double? HORN_INCL { get; set; }
    public string HORN_REM { get; set; }
    public string FILE_FSET { get; set; }
}
