/*
 * Holds one GCHM row. LOCA_ID, SAMP_TOP, SAMP_REF, SAMP_TYPE, SAMP_ID, SPEC_REF and SPEC_DPTH
 * repeat the key columns found on GRAG, GRAT, LDEN and LLIN, so rows can be matched to the same
 * sample by comparing these strings. GCHM_RESL and GCHM_UNIT stay separate unparsed strings.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class GCHM
{
    public string LOCA_ID { get; set; }
    public string SAMP_TOP { get; set; }
    public string SAMP_REF { get; set; }
    public string SAMP_TYPE { get; set; }
    public string SAMP_ID { get; set; }
    public string SPEC_REF { get; set; }
    public string SPEC_DPTH { get; set; }
    public string GCHM_CODE { get; set; }
    public string GCHM_METH { get; set; }
    public string GCHM_TTYP { get; set; }
    public string GCHM_RESL { get; set; }
    public string GCHM_UNIT { get; set; }
    public string GCHM_NAME { get; set; }
    public string SPEC_DESC { get; set; }
    public string SPEC_PREP { get; set; }
    public string GCHM_REM { get; set; }
    public string GCHM_LAB { get; set; }
    public string GCHM_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
}
