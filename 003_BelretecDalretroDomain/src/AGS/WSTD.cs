/*
 * Stores one AGS WSTD row as strings; its WSTG_DPTH is text, while WSTG types that field as
 * double?.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class WSTD
    {
        public string LOCA_ID { get; set; }
        public string WSTG_DPTH { get; set; }
        public string WSTD_NMIN { get; set; }
        public string WSTD_POST { get; set; }
        public string WSTD_REM { get; set; }
        public string FILE_FSET { get; set; }
    }
}
