/*
 * Declares GmSurfaceType with four surface kinds, and a struct holding three text fields for a
 * configuration error.
 */
namespace Belretec.Dalretro.CADServices.ValueObjects
{
    public enum GmSurfaceType
    {
        FullStratum,
        Lens,
        Top,
        TrianglesGraph
    }
}

namespace Belretec.Dalretro.CADServices
{
    public struct GeologyHatchStyleConfigurationError
    {
        public string Location;
        public string Type;
        public string Message;
    }
}
