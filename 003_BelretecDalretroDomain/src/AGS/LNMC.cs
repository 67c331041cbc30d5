/*
 * Carries one AGS LNMC row as raw strings; SAMP holds a list of these in LNMC_Data.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class LNMC
    {
        /// <summary>
        /// LOCA_ID, SAMP_TOP, SAMP_REF, SAMP_TYPE and SAMP_ID repeat fields of SAMP. SAMP_TOP is
        /// text here but double? there, so matching a row to its parent sample needs a conversion.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string SAMP_TOP { get; set; } //Depth to top of sample or test specimen
        public string SAMP_REF { get; set; }
        public string SAMP_TYPE { get; set; }
        public string SAMP_ID { get; set; }
        public string SPEC_REF { get; set; }
        public string SPEC_DPTH { get; set; }
        public string SPEC_DESC { get; set; }
        public string SPEC_PREP { get; set; }
        public string LNMC_MC { get; set; }
        public string LNMC_TEMP { get; set; }
        public string LNMC_STAB { get; set; }
        public string LNMC_STYP { get; set; }
        public string LNMC_ISNT { get; set; }
        public string LNMC_COMM { get; set; }
        public string LNMC_REM { get; set; }
        public string LNMC_METH { get; set; }
        public string LNMC_LAB { get; set; }
        public string LNMC_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
