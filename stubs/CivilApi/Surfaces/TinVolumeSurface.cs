// Stand-in for the civil add-on's TIN volume surface: the elevation differences of two surfaces where both exist.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
    public class TinVolumeSurface : Surface
    {
        private ObjectId _baseSurfaceId;
        private ObjectId _comparisonSurfaceId;

        // Elevation = comparison surface minus base surface, over the area both cover.
        public static ObjectId Create(string surfaceName, ObjectId baseSurfaceId, ObjectId comparisonSurfaceId)
        {
            var surface = new TinVolumeSurface { _baseSurfaceId = baseSurfaceId, _comparisonSurfaceId = comparisonSurfaceId };
            var id = Add(baseSurfaceId.Database, surface, surfaceName, ObjectId.Null);
            surface.Rebuild();
            return id;
        }

        internal override TinMesh Compute() => TinMesh.Difference(MeshOf(_baseSurfaceId), MeshOf(_comparisonSurfaceId));

        private static TinMesh MeshOf(ObjectId id) => ((Surface)id.GetObject(OpenMode.ForRead, true)).Mesh;
    }
}
