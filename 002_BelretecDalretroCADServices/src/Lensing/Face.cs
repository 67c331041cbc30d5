/*
 * Represents one triangle of a TIN surface graph, holding its three nodes, three edges and the
 * source TIN triangle, plus a plan-view centroid worked out once at construction. Dispose drops
 * these references, and Graph.Dispose calls it for every face.
 */
using System;

using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class Face : IDisposable
    {
        bool _disposedValue = false;
        public string Id { get; set; }
        public TinSurfaceTriangle? TinTriangle { get; set; }
        public Node Node1 { get; set; }
        public Node Node2 { get; set; }
        public Node Node3 { get; set; }
        public Edge Edge1 { get; set; }
        public Edge Edge2 { get; set; }
        public Edge Edge3 { get; set; }
        public Point2d Centroid { get; set; }
        public Face(TinSurfaceTriangle tinTriangle, Node node1, Node node2, Node node3, Edge edge1, Edge edge2, Edge edge3)
        {
            // The id lists the node ids in argument order, e.g. "3,7,9"; Graph.GetCopy passes
            // nodes in the same order, so copied faces keep the same ids.
            this.Id = $"{node1.Id},{node2.Id},{node3.Id}";
            this.TinTriangle = tinTriangle;
            this.Node1 = node1;
            this.Node2 = node2;
            this.Node3 = node3;
            this.Edge1 = edge1;
            this.Edge2 = edge2;
            this.Edge3 = edge3;
            // The centroid averages the TIN triangle's vertex X and Y rather than the nodes'
            // locations: vertices (0,0), (3,0) and (0,3) give (1,1). A null tinTriangle throws
            // here.
            this.Centroid = new Point2d((TinTriangle.Vertex1.Location.X + TinTriangle.Vertex2.Location.X + TinTriangle.Vertex3.Location.X) / 3, 
                                        (TinTriangle.Vertex1.Location.Y + TinTriangle.Vertex2.Location.Y + TinTriangle.Vertex3.Location.Y) / 3);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Once the flag is set, repeated calls do nothing.
            if (!_disposedValue)
            {
                TinTriangle = null;
                Node1 = null;
                Node2 = null;
                Node3 = null;
                Edge1 = null;
                Edge2 = null;
                Edge3 = null;
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
