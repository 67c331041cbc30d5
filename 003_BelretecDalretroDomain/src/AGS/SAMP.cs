/*
 * Holds one AGS SAMP row plus the GRAG and LNMC rows gathered under it. Depths and several
 * measurements are nullable doubles and times are nullable DateTimes, while references and
 * descriptions stay as text. DbSample copies LOCA_ID, SAMP_TYPE, SAMP_TOP, SAMP_BASE and SAMP_UBLO
 * from it.
 */
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain.AGS
{
    public class SAMP
    {
        public string LOCA_ID { get; set; }
        /// <summary>
        /// SAMP_TOP is double? here but a string in LNMC and the other test records, so comparing
        /// the two needs a conversion.
        /// </summary>
        public double? SAMP_TOP { get; set; }
        public string SAMP_REF { get; set; }
        public string SAMP_TYPE { get; set; }
        public string SAMP_ID { get; set; }
        public double? SAMP_BASE { get; set; }
        public DateTime? SAMP_DTIM { get; set; }
        public string SAMP_UBLO { get; set; }
        public string SAMP_CONT { get; set; }
        public string SAMP_PREP { get; set; }
        public double? SAMP_SDIA { get; set; }
        public double? SAMP_WDEP { get; set; }
        public double? SAMP_RECV { get; set; }
        public string SAMP_TECH { get; set; }
        public string SAMP_MATX { get; set; }
        public string SAMP_TYPC { get; set; }
        public string SAMP_WHO { get; set; }
        public string SAMP_WHY { get; set; }
        public string SAMP_REM { get; set; }
        public string SAMP_DESC { get; set; }
        public DateTime? SAMP_DESD { get; set; }
        public string SAMP_LOG { get; set; }
        public string SAMP_COND { get; set; }
        public string SAMP_CLSS { get; set; }
        public double? SAMP_BAR { get; set; }
        public double? SAMP_TEMP { get; set; }
        public double? SAMP_PRES { get; set; }
        public double? SAMP_FLOW { get; set; }
        public DateTime? SAMP_ETIM { get; set; }
        public DateTime? SAMP_DURN { get; set; }
        public string SAMP_CAPT { get; set; }
        public string SAMP_LINK { get; set; }
        public string GEOL_STAT { get; set; }
        public string FILE_FSET { get; set; }
        public double? SAMP_RECL { get; set; }

        public List<GRAG> GRAG_Data { get; set; }
        public List<LNMC> LNMC_Data { get; set; }

        /// <summary>
        /// Both child lists start empty, so a sample with no attached rows still gives lists that
        /// can be iterated.
        /// </summary>
        public SAMP()
        {
            GRAG_Data = new List<GRAG>();
            LNMC_Data = new List<LNMC>();
        }
    }
}
