/*
 * Holds the surface type and style name that are serialized to JSON and stored on a TIN surface.
 */
namespace Belretec.Dalretro.CADServices.ValueObjects
{
    public class GmSurfaceProperties
    {
        public GmSurfaceType SurfaceType { get; set; }

        public string SurfaceStyleName { get; set; }

        public GmSurfaceProperties(GmSurfaceType surfaceType, string surfaceStyleName)
        {
            SurfaceType = surfaceType;
            SurfaceStyleName = surfaceStyleName;
        }
    }
}
