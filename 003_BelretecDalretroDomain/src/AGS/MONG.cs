/*
 * Holds one AGS MONG row with all fields as raw strings, including the date and the MONG_TRZ and
 * MONG_BRZ values, which need parsing before any numeric use.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class MONG //Monitoring Groups (MONG)
    {
        /// <summary>
        /// These first three fields recur at the head of MOND, so MOND rows can be matched to a
        /// MONG row by comparing them.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string MONG_ID { get; set; }
        public string MONG_DIS { get; set; }
        public string PIPE_REF { get; set; }
        public string MONG_DATE { get; set; }
        public string MONG_TYPE { get; set; }
        public string MONG_DETL { get; set; }
        public string MONG_TRZ { get; set; }
        public string MONG_BRZ { get; set; }
        public string MONG_BRGA { get; set; }
        public string MONG_BRGB { get; set; }
        public string MONG_BRGC { get; set; }
        public string MONG_INCA { get; set; }
        public string MONG_INCB { get; set; }
        public string MONG_INCC { get; set; }
        public string MONG_RSCA { get; set; }
        public string MONG_RSCB { get; set; }
        public string MONG_RSCC { get; set; }
        public string MONG_REM { get; set; }
        public string MONG_CONT { get; set; }
        public string FILE_FSET { get; set; }
    }
}
