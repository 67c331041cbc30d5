/*
 * Holds one ABBR row, with every heading, FILE_FSET included, kept as an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class ABBR
{
    public string ABBR_HDNG { get; set; }
    public string ABBR_CODE { get; set; }
    public string ABBR_DESC { get; set; }
    public string ABBR_LIST { get; set; }
    public string ABBR_REM { get; set; }
    public string FILE_FSET { get; set; }
}
