/*
 * Holds one LDEN row as unparsed strings. Its first nine properties, LOCA_ID through SPEC_PREP,
 * are the same sample and specimen columns as on GRAG and LLIN, so a row can be matched to a
 * sample by comparing those strings. The LDEN headings, TEST_STAT and FILE_FSET follow them.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class LDEN
{
    public string LOCA_ID { get; set; }
    public string SAMP_TOP { get; set; }
    public string SAMP_REF { get; set; }
    public string SAMP_TYPE { get; set; }
    public string SAMP_ID { get; set; }
    public string SPEC_REF { get; set; }
    public string SPEC_DPTH { get; set; }
    public string SPEC_DESC { get; set; }
    public string SPEC_PREP { get; set; }
    public string LDEN_TYPE { get; set; }
    public string LDEN_COND { get; set; }
    public string LDEN_SMTY { get; set; }
    public string LDEN_MC { get; set; }
    public string LDEN_BDEN { get; set; }
    public string LDEN_DDEN { get; set; }
    public string LDEN_REM { get; set; }
    public string LDEN_METH { get; set; }
    public string LDEN_LAB { get; set; }
    public string LDEN_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
}
