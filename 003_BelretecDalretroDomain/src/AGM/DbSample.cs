/*
 * Turns one AGS SAMP row into a Sample table row keyed by project id and hole id; depths stay
 * nullable, and SAMP_UBLO is copied into BlowCount as text without parsing.
 */
using Belretec.Dalretro.Domain.AGS;
using Dapper.Contrib.Extensions;

namespace Belretec.Dalretro.Domain.AGM
{
    [TableAttribute("Sample")]
    public class DbSample
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public string BoringId { get; set; }
        public string SampleType { get; set; }
        public double? TopDepth { get; set; }
        public double? BottomDepth { get; set; }
        public string BlowCount { get; set; }

        public DbSample()
        {

        }

        public DbSample(string projectId, SAMP agsSamp)
        {
            ProjectId = projectId;
            // LOCA_ID links the sample to the DbBorehole whose BoringId has the same value.
            BoringId= agsSamp.LOCA_ID;
            SampleType = agsSamp.SAMP_TYPE;
            TopDepth = agsSamp.SAMP_TOP;
            BottomDepth = agsSamp.SAMP_BASE;
            BlowCount = agsSamp.SAMP_UBLO;
        }
    }
}
