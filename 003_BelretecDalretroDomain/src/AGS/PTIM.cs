/*
 * Stores one AGS PTIM row, with PTIM_DTIM, PTIM_DPTH, PTIM_CAS and PTIM_WAT all kept as unparsed
 * strings.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class PTIM
    {
        public string LOCA_ID { get; set; }
        public string PTIM_DTIM { get; set; }
        public string PTIM_DPTH { get; set; }
        public string PTIM_CAS { get; set; }
        public string PTIM_WAT { get; set; }
        public string PTIM_REM { get; set; }
        public string FILE_FSET { get; set; }
    }
}
