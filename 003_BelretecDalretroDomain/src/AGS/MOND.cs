/*
 * Carries one AGS MOND row as raw strings, time stamp and reading included, so neither is parsed
 * or checked here.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    public class MOND //Monitoring Records (MOND)
    {
        /// <summary>
        /// LOCA_ID, MONG_ID and MONG_DIS are the same three fields that MONG begins with.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string MONG_ID { get; set; }
        public string MONG_DIS { get; set; }
        public string MOND_DTIM { get; set; }
        public string MOND_TYPE { get; set; }
        public string MOND_REF { get; set; }
        public string MOND_INST { get; set; }
        public string MOND_RDNG { get; set; }
        public string MOND_UNIT { get; set; }
        public string MOND_METH { get; set; }
        public string MOND_LIM { get; set; }
        public string MOND_ULIM { get; set; }
        public string MOND_NAME { get; set; }
        public string MOND_CRED { get; set; }
        public string MOND_CONT { get; set; }
        public string MOND_REM { get; set; }
        public string FILE_FSET { get; set; }
    }
}
