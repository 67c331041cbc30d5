/*
 * Declares a plain property bag for vane test rows: every property is an auto-implemented string,
 * with no parsing, checks or behaviour, so any code reading it does the number conversions.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    /// <summary>
    /// Holds one laboratory vane test row. The peak and remoulded strengths are kept as unparsed
    /// text.
    /// </summary>
    public class LVAN
    {
        /// <summary>
        /// LOCA_ID through SPEC_PREP are the same nine sample key columns as the other lab test
        /// classes, so rows here are matched to samples the same way.
        /// </summary>
        public string LOCA_ID { get; set; }
        /// <summary>
        /// SAMP_TOP is text here but a nullable double in SAMP, so matching a vane row to its
        /// sample needs a conversion first.
        /// </summary>
        public string SAMP_TOP { get; set; }
        public string SAMP_REF { get; set; }
        public string SAMP_TYPE { get; set; }
        public string SAMP_ID { get; set; }
        public string SPEC_REF { get; set; }
        public string SPEC_DPTH { get; set; }
        public string SPEC_DESC { get; set; }
        public string SPEC_PREP { get; set; }
        public string LVAN_VNPK { get; set; }
        public string LVAN_VNRM { get; set; }
        public string LVAN_MC { get; set; }
        public string LVAN_SIZE { get; set; }
        public string LVAN_VLEN { get; set; }
        public string LVAN_REM { get; set; }
        public string LVAN_METH { get; set; }
        public string LVAN_LAB { get; set; }
        public string LVAN_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
