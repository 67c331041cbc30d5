/*
 * Holds one LLIN row as unparsed strings. LOCA_ID through SPEC_PREP repeat the sample and specimen
 * columns used by GRAG and LDEN. Nothing here checks that those keys refer to an existing sample
 * or location.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class LLIN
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
    public string LLIN_LS { get; set; }
    public string LLIN_425 { get; set; }
    public string LLIN_PREP { get; set; }
    public string LLIN_REM { get; set; }
    public string LLIN_METH { get; set; }
    public string LLIN_LAB { get; set; }
    public string LLIN_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
}
