/*
 * Carries one AGS LLPL row with every field kept as raw text, so the limit values need parsing
 * before any arithmetic.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class LLPL //Liquid, Plastic Limits (Non Core) (LLPL)
    {
        /// <summary>
        /// The first nine fields match those of LNMC, LPDN, LPEN and LSLT and identify the hole,
        /// sample and specimen a result belongs to; unlike in SAMP, SAMP_TOP here is text.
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
        public string LLPL_LL { get; set; }
        public string LLPL_PL { get; set; }
        public string LLPL_PI { get; set; }
        public string LLPL_425 { get; set; }
        public string LLPL_PREP { get; set; }
        public string LLPL_STAB { get; set; }
        public string LLPL_STYP { get; set; }
        public string LLPL_REM { get; set; }
        public string LLPL_METH { get; set; }
        public string LLPL_LAB { get; set; }
        public string LLPL_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
