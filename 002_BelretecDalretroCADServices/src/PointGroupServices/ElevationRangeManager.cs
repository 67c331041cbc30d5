/*
 * Stores the land services and point group prefix passed to the constructor in protected fields
 * for derived classes; it adds no behaviour of its own.
 */
namespace Belretec.Dalretro.CADServices.PointGroupServices;

public class ElevationRangeManager
{
    protected LandServices _landServices;
    protected string _pointGroupPrefix;

    public ElevationRangeManager(LandServices landServices, string pointGroupPrefix)
    {
        _landServices = landServices;
        _pointGroupPrefix = pointGroupPrefix;
    }


}
