/*
 * Holds one GEOL row. Unlike the string-only groups, GEOL_TOP and GEOL_BASE are nullable doubles,
 * so a row may leave either bound out. Every other heading is an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class GEOL
{
    public string LOCA_ID { get; set; }
    public double? GEOL_TOP { get; set; }
    public double? GEOL_BASE { get; set; }
    public string GEOL_DESC { get; set; }
    public string GEOL_LEG { get; set; }
    public string GEOL_GEOL { get; set; }
    public string GEOL_GEO2 { get; set; }
    public string GEOL_STAT { get; set; }
    public string GEOL_BGS { get; set; }
    public string GEOL_FORM { get; set; }
    public string GEOL_REM { get; set; }
    public string FILE_FSET { get; set; }
}
