/*
 * Represents one edge of a TIN surface graph as a link between two Node objects, with up to two
 * adjacent Face objects. Face1 and Face2 start null and are filled in later, as Graph.GetCopy
 * does.
 */
using System;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class Edge : IDisposable
    {
        bool _disposedValue;
        public string Id { get; set; }
        public TinSurfaceEdge? TinEdge { get; set; }
        public Node Node1 { get; set; }
        public Node Node2 { get; set; }
        public Face? Face1 { get; set; }
        public Face? Face2 { get; set; }

        public Edge(TinSurfaceEdge tinEdge, Node node1, Node node2)
        {
            // Node order matters: nodes with ids 3 and 7 give "3,7", while the reversed pair gives
            // "7,3", so lookups must use the same order.
            this.Id = node1.Id + "," + node2.Id;
            this.TinEdge = tinEdge;
            this.Node1 = node1;
            this.Node2 = node2;
            this.Face1 = null;
            this.Face2 = null;
            var angle = node1.TopLocation.GetVectorTo(node2.TopLocation).GetAngleTo(Vector2d.XAxis);
        }
        /// <summary>
        /// The segment runs in plan view between the two nodes' TopLocation points.
        /// </summary>
        public LineSegment2d CreateLineSegment(){
            return new LineSegment2d(this.Node1.TopLocation, this.Node2.TopLocation);
        }
        protected virtual void Dispose(bool isDisposing)
        {
            // Only references are released; a second call finds the flag set and does nothing.
            if (!_disposedValue)
            {
                TinEdge = null;
                Node1 = null;
                Node2 = null;
                Face1 = null;
                Face2 = null;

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
