/*
 * Carries one AGS LPDN row as raw strings, density value included, so every value needs parsing
 * before use.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class LPDN //Particle Density (LPDN)
    {
        /// <summary>
        /// These first nine fields are the hole, sample and specimen fields that LLPL, LNMC, LPEN
        /// and LSLT also carry.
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
        public string LPDN_PDEN { get; set; }
        public string LPDN_TYPE { get; set; }
        public string LPDN_REM { get; set; }
        public string LPDN_METH { get; set; }
        public string LPDN_LAB { get; set; }
        public string LPDN_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
