/*
 * Counts inserted and updated boreholes, strata and samples for one import, each count starting at
 * zero, plus a free-text Report.
 */
namespace Belretec.Dalretro.Domain.AGM
{
    public class InsertBoreholeProjectResult
    {
        public int BoreholesInserted { get; set; } = 0;
        public int StratumsInserted { get; set; } = 0;
        public int SamplesInserted { get; set; } = 0;

        public int BoreholesUpdated { get; set; } = 0;
        public int StratumsUpdated { get; set; } = 0;
        public int SamplesUpdated { get; set; } = 0;

        public string Report { get; set; }
    }
}
