/*
 * Holds one AGS WSTG row. Only WSTG_DPTH is parsed, as a nullable double; the date and the other
 * fields stay as text.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class WSTG //WSTG Water Strike General Data (WSTG)
    {
        public string LOCA_ID { get; set; }
        public double? WSTG_DPTH { get; set; }
        public string WSTG_DTIM { get; set; }
        public string WSTG_SEAL { get; set; }
        public string WSTG_CAS { get; set; }
        public string WSTG_REM { get; set; }
        public string FILE_FSET { get; set; }
    }
}
