/*
 * Builds a Stratum table row from one AGS GEOL row, keeping each raw code next to a display name
 * for it. Each name starts as its code and is replaced only when abbrDict has both the matching
 * group key, such as GEOL_LEG, and that code.
 */
using Belretec.Dalretro.Domain.AGS;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain.AGM
{
    [TableAttribute("Stratum")]
    public class DbStratum
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public string BoringId { get; set; }
        public double? TopDepth { get; set; }
        public double? BaseDepth { get; set; }
        public string LegendCode { get; set; }
        public string LegendName { get; set; }
        public string GeologyCode1 { get; set; }
        public string GeologyName1 { get; set; }
        public string GeologyCode2 { get; set; }
        public string GeologyName2 { get; set; }
        public string BGSCode { get; set; }
        public string BGSName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The GEOL constructor does not set the colour components, so they stay null there.
        /// </summary>
        public int? Red { get; set; }
        public int? Green { get; set; }
        public int? Blue { get; set; }


        public DbStratum()
        {

        }

        /// <summary>
        /// abbrDict maps a group name to a code-to-name table; a missing group or a missing code is
        /// not an error.
        /// </summary>
        public DbStratum(string projectId, GEOL agsGeol, Dictionary<string, Dictionary<string, string>> abbrDict)
        {
            ProjectId = projectId;
            BoringId = agsGeol.LOCA_ID;
            TopDepth = agsGeol.GEOL_TOP;
            BaseDepth = agsGeol.GEOL_BASE;

            LegendCode = agsGeol.GEOL_LEG;
            LegendName = LegendCode;
            GeologyCode1 = agsGeol.GEOL_GEOL;
            GeologyName1 = GeologyCode1;
            GeologyCode2 = agsGeol.GEOL_GEO2;
            GeologyName2 = GeologyCode2;
            BGSCode = agsGeol.GEOL_BGS;
            BGSName = BGSCode;
            Description = agsGeol.GEOL_DESC;

            // Example: if abbrDict["GEOL_LEG"] maps "A1" to "Name A", a GEOL_LEG of "A1" gives
            // LegendName "Name A", while "B2" keeps LegendName "B2". The code must be non-null
            // whenever its group exists, because Dictionary rejects null keys.
            if (abbrDict.TryGetValue("GEOL_LEG", out var legVal))
            {
                if(legVal.TryGetValue(LegendCode, out var legv))
                {
                    LegendName = legv;
                }
            }

            if (abbrDict.TryGetValue("GEOL_GEOL", out var geol1Val))
            {
                if (geol1Val.TryGetValue(GeologyCode1, out var geol1V))
                {
                    GeologyName1 = geol1V;
                }
            }

            if (abbrDict.TryGetValue("GEOL_GEO2", out var geol2Val))
            {
                if (geol2Val.TryGetValue(GeologyCode2, out var geol2V))
                {
                    GeologyName2 = geol2V;
                }
            }

            if (abbrDict.TryGetValue("GEOL_BGS", out var bgsVal))
            {
                if (bgsVal.TryGetValue(BGSCode, out var bgsV))
                {
                    BGSName = bgsV;
                }
            }
        }
    }
}
