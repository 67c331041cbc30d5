/*
 * Copies one AGS HORN row into a HoleOrientation table row and tags it with the caller's project
 * id; azimuth comes from HORN_ORNT, inclination from HORN_INCL, and nulls carry over unchanged.
 */
using Belretec.Dalretro.Domain.AGS;
using Dapper.Contrib.Extensions;

namespace Belretec.Dalretro.Domain.AGM
{
    [TableAttribute("HoleOrientation")]
    public class DbHoleOrientation
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public string BoringId { get; set; }
        public double? Azimuth { get; set; }
        public double? Inclination { get; set; }

        public DbHoleOrientation()
        {

        }

        public DbHoleOrientation(string projectId, HORN agsHorn)
        {
            ProjectId = projectId;
            BoringId = agsHorn.LOCA_ID;
            Azimuth = agsHorn.HORN_ORNT;
            Inclination = agsHorn.HORN_INCL;
        }
    }
}
