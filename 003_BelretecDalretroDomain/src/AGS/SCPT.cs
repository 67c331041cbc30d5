/*
 * Declares a plain property bag for cone readings: every property is an auto-implemented string
 * with no parsing or checks, so the code reading these rows has to convert and validate each
 * value.
 */
namespace Belretec.Dalretro.Domain.AGS
{
    /// <summary>
    /// Holds one cone reading at a given depth, linked to its header by LOCA_ID and SCPG_TESN. All
    /// values are text.
    /// </summary>
    public class SCPT
    {
        /// <summary>
        /// LOCA_ID and SCPG_TESN together match one SCPG header row, and SCPG also keeps both as
        /// strings, so linking a reading to its header needs no conversion.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string SCPG_TESN { get; set; }
        /// <summary>
        /// Depth is text, so ordering readings by this string puts "10.0" before "2.0"; parse it to
        /// a number before sorting or comparing depths.
        /// </summary>
        public string SCPT_DPTH { get; set; }
        public string SCPT_RES { get; set; }
        public string SCPT_FRES { get; set; }
        public string SCPT_PWP1 { get; set; }
        public string SCPT_PWP2 { get; set; }
        public string SCPT_PWP3 { get; set; }
        public string SCPT_CON { get; set; }
        public string SCPT_TEMP { get; set; }
        public string SCPT_PH { get; set; }
        public string SCPT_SLP1 { get; set; }
        public string SCPT_SLP2 { get; set; }
        public string SCPT_REDX { get; set; }
        public string SCPT_MAGT { get; set; }
        public string SCPT_MAGX { get; set; }
        public string SCPT_MAGY { get; set; }
        public string SCPT_MAGZ { get; set; }
        public string SCPT_SMP { get; set; }
        public string SCPT_NGAM { get; set; }
        public string SCPT_REM { get; set; }
        public string SCPT_FRR { get; set; }
        public string SCPT_QT { get; set; }
        public string SCPT_FT { get; set; }
        public string SCPT_QE { get; set; }
        public string SCPT_BDEN { get; set; }
        public string SCPT_CPO { get; set; }
        public string SCPT_CPOD { get; set; }
        public string SCPT_QNET { get; set; }
        public string SCPT_FRRC { get; set; }
        public string SCPT_EXPP { get; set; }
        public string SCPT_BQ { get; set; }
        public string SCPT_ISPP { get; set; }
        public string SCPT_NQT { get; set; }
        public string SCPT_NFR { get; set; }
        public string FILE_FSET { get; set; }
    }
}
