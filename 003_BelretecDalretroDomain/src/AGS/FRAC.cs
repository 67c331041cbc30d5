/*
 * Holds one FRAC row keyed by LOCA_ID. The FRAC_FROM and FRAC_TO pair and every other heading are
 * strings and are never parsed here.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class FRAC
{
    public string LOCA_ID { get; set; }
    public string FRAC_FROM { get; set; }
    public string FRAC_TO { get; set; }
    public string FRAC_SET { get; set; }
    public string FRAC_IMAX { get; set; }
    public string FRAC_IAVE { get; set; }
    public string FRAC_IMIN { get; set; }
    public string FRAC_FI { get; set; }
    public string FRAC_REM { get; set; }
    public string FILE_FSET { get; set; }
}
