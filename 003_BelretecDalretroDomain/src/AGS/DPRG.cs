/*
 * Holds one DPRG row for a location, keyed by LOCA_ID. Every property is a string, including
 * DPRG_DATE and the headings that look numeric. Nothing is parsed, range-checked or converted
 * here, and an absent value is simply null. TEST_STAT and FILE_FSET follow the DPRG headings, as
 * on the other test rows in this namespace.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class DPRG
{
    public string LOCA_ID { get; set; }
    public string DPRG_TESN { get; set; }
    public string DPRG_DATE { get; set; }
    public string DPRG_TYPE { get; set; }
    public string DPRG_METH { get; set; }
    public string DPRG_MASS { get; set; }
    public string DPRG_DROP { get; set; }
    public string DPRG_CONE { get; set; }
    public string DPRG_ROD { get; set; }
    public string DPRG_TANV { get; set; }
    public string DPRG_DAMP { get; set; }
    public string DPRG_TIP { get; set; }
    public string DPRG_REM { get; set; }
    public string DPRG_ANG { get; set; }
    public string DPRG_RMSS { get; set; }
    public string DPRG_PARF { get; set; }
    public string DPRG_PDIU { get; set; }
    public string DPRG_BCF { get; set; }
    public string DPRG_GW { get; set; }
    public string DPRG_REET { get; set; }
    public string DPRG_ENV { get; set; }
    public string DPRG_CONT { get; set; }
    public string DPRG_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
}
