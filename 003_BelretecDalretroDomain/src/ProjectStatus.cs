/*
 * Value type holding four flags that report which parts of a project are present.
 */
namespace Belretec.Dalretro.Domain;

public struct ProjectStatus
{
    public bool ProjectIsAssigned { get; set; }

    public bool BoreholePointsExist { get; set; }

    public bool SurfacesExist { get; set; }

    public bool AlignmentsExist { get; set; }
}
