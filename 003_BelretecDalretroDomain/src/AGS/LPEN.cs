/*
 * Stores one AGS LPEN row with every value, LPEN_PPEN and LPEN_MC included, as an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class LPEN
    {
        /// <summary>
        /// As in LPDN and LLPL, the first nine fields name the hole, sample and specimen, with
        /// SAMP_TOP as text.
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
        public string LPEN_PPEN { get; set; }
        public string LPEN_MC { get; set; }
        public string LPEN_REM { get; set; }
        public string LPEN_METH { get; set; }
        public string LPEN_LAB { get; set; }
        public string LPEN_CRED { get; set; }
        public string TEST_STAT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
