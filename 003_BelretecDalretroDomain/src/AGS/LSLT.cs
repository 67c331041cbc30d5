/*
 * Keeps one AGS LSLT row; all fields, LSLT_SLIM, LSLT_SHRA and LSLT_425 included, are raw strings
 * that the caller must parse.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class LSLT
    {
        /// <summary>
        /// The leading nine fields are the shared sample and specimen keys also found in LLPL,
        /// LNMC, LPDN and LPEN.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string SAMP_TOP { get; set; }
        public string SAMP_REF { get; set; }
        public string SAMP_TYPE { get; set; }
        public string SAMP_ID { get; set; }
        public string SPEC_REF { get; set; }
        public string SPEC_DPTH { get; set; }
        public string SPEC_DESC { get; set; }
        public string SPEC_PREP { get; set; }
        public string LSLT_SLIM { get; set; }
        public string LSLT_SHRA { get; set; }
        public string LSLT_IDEN { get; set; }
        public string LSLT_MCI { get; set; }
        public string LSLT_425 { get; set; }
        public string LSLT_REM { get; set; }
        public string LSLT_METH { get; set; }
        public string LSLT_LAB { get; set; }
        public string LSLT_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
