/*
 * Holds one AGS LOCA row together with the GEOL, ISPT and SAMP rows gathered under it. Positions,
 * depths and dates are typed as nullable values, while latitude and longitude stay as text.
 * DbBorehole reads the id, the type, LOCA_NATE, LOCA_NATN, LOCA_GL, LOCA_FDEP and the start and
 * end dates from it.
 */
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain.AGS
{
    public class LOCA
    {
        /// <summary>
        /// LOCA_ID is the hole key; DbBorehole uses it as BoringId and as the key into its
        /// orientation and water-strike dictionaries.
        /// </summary>
        public string LOCA_ID { get; set; }
        public string LOCA_TYPE { get; set; }
        public string LOCA_STAT { get; set; }
        public double? LOCA_NATE { get; set; }
        public double? LOCA_NATN { get; set; }
        public string LOCA_GREF { get; set; }
        public double? LOCA_GL { get; set; }
        public string LOCA_REM { get; set; }
        public double? LOCA_FDEP { get; set; }
        public DateTime? LOCA_STAR { get; set; }
        public string LOCA_PURP { get; set; }
        public string LOCA_TERM { get; set; }
        public DateTime? LOCA_ENDD { get; set; }
        public string LOCA_LETT { get; set; }
        public double? LOCA_LOCX { get; set; }
        public double? LOCA_LOCY { get; set; }
        public double? LOCA_LOCZ { get; set; }
        public string LOCA_LREF { get; set; }
        public string LOCA_DATM { get; set; }
        public double? LOCA_ETRV { get; set; }
        public double? LOCA_NTRV { get; set; }
        public double? LOCA_LTRV { get; set; }
        public double? LOCA_XTRL { get; set; }
        public double? LOCA_YTRL { get; set; }
        public double? LOCA_ZTRL { get; set; }
        public string LOCA_LAT { get; set; }
        public string LOCA_LON { get; set; }
        public string LOCA_ELAT { get; set; }
        public string LOCA_ELON { get; set; }
        public string LOCA_LLZ { get; set; }
        public string LOCA_LOCM { get; set; }
        public string LOCA_LOCA { get; set; }
        public string LOCA_CLST { get; set; }
        public string LOCA_ALID { get; set; }
        public double? LOCA_OFFS { get; set; }
        public string LOCA_CNGE { get; set; }
        public string LOCA_TRAN { get; set; }
        public string FILE_FSET { get; set; }
        public string LOCA_CHKG { get; set; }
        public string LOCA_APPG { get; set; }

        public List<GEOL> GEOL_Data { get; set; }
        public List<ISPT> ISPT_Data { get; set; }
        public List<SAMP> SAMP_Data { get; set; }

        /// <summary>
        /// All three child lists are created empty here, so rows can be added and counted without
        /// null checks, and a hole with no child rows yields empty lists.
        /// </summary>
        public LOCA()
        {
            GEOL_Data = new List<GEOL>();
            ISPT_Data = new List<ISPT>();
            SAMP_Data = new List<SAMP>();
        }
    }
}
