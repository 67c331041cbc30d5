/*
 * Keeps one AGS SCPG row as raw strings: LOCA_ID names the hole, and SCPG_TESN, SCPG_REF and the
 * other values are left unparsed for the caller. Unlike LOCA and SAMP, it has no child lists and
 * no constructor.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class SCPG
    {
        public string LOCA_ID { get; set; }
        public string SCPG_TESN { get; set; }
        public string SCPG_TYPE { get; set; }
        public string SCPG_REF { get; set; }
        public string SCPG_CSA { get; set; }
        public string SCPG_RATE { get; set; }
        public string SCPG_FILT { get; set; }
        public string SCPG_FRIC { get; set; }
        public string SCPG_WAT { get; set; }
        public string SCPG_WATA { get; set; }
        public string SCPG_REM { get; set; }
        public string SCPG_ENV { get; set; }
        public string SCPG_CONT { get; set; }
        public string SCPG_METH { get; set; }
        public string SCPG_CRED { get; set; }
        public string SCPG_CAR { get; set; }
        public string SCPG_SLAR { get; set; }
        public string FILE_FSET { get; set; }
    }
}
