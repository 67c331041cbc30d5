// Stand-in for the civil add-on's TIN topology: a surface's vertices, edges and triangles and how they link up.
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public class TinSurfaceVertex
    {
        internal readonly List<TinSurfaceVertex> _neighbours = new List<TinSurfaceVertex>();

        internal TinSurfaceVertex(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }

        public IEnumerable<TinSurfaceVertex> Vertices => _neighbours;
    }

    public class TinSurfaceEdge
    {
        internal TinSurfaceEdge(TinSurfaceVertex vertex1, TinSurfaceVertex vertex2, TinSurfaceTriangle triangle1)
        {
            Vertex1 = vertex1;
            Vertex2 = vertex2;
            Triangle1 = triangle1;
            vertex1._neighbours.Add(vertex2);
            vertex2._neighbours.Add(vertex1);
        }

        public TinSurfaceVertex Vertex1 { get; }

        public TinSurfaceVertex Vertex2 { get; }

        public TinSurfaceTriangle Triangle1 { get; }

        // Null on the border of the surface.
        public TinSurfaceTriangle Triangle2 { get; internal set; }
    }

    // Vertices counter-clockwise; Edge1 joins Vertex1 and Vertex2, Edge2 Vertex2 and Vertex3, Edge3 Vertex3 and Vertex1.
    public class TinSurfaceTriangle
    {
        internal TinSurfaceTriangle(TinSurfaceVertex vertex1, TinSurfaceVertex vertex2, TinSurfaceVertex vertex3)
        {
            Vertex1 = vertex1;
            Vertex2 = vertex2;
            Vertex3 = vertex3;
        }

        public TinSurfaceVertex Vertex1 { get; }

        public TinSurfaceVertex Vertex2 { get; }

        public TinSurfaceVertex Vertex3 { get; }

        public TinSurfaceEdge Edge1 { get; internal set; }

        public TinSurfaceEdge Edge2 { get; internal set; }

        public TinSurfaceEdge Edge3 { get; internal set; }
    }
}
