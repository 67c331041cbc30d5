/*
 * Holds one GRAT row. Its seven key columns, LOCA_ID through SPEC_DPTH, are the same as GRAG's,
 * which lets it be matched to a parent GRAG row.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class GRAT
{
    public string LOCA_ID { get; set; }
    public string SAMP_TOP { get; set; }
    public string SAMP_REF { get; set; }
    public string SAMP_TYPE { get; set; }
    public string SAMP_ID { get; set; }
    public string SPEC_REF { get; set; }
    public string SPEC_DPTH { get; set; }
    public string GRAT_SIZE { get; set; }
    public string GRAT_PERP { get; set; }
    public string GRAT_TYPE { get; set; }
    public string GRAT_REM { get; set; }
    public string FILE_FSET { get; set; }
}
