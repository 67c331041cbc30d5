/*
 * Narrows a three-edge subsurface face to stratum types, re-exposing its edges and nodes as
 * stratum edges and nodes by casting the base class's values.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class StratumFace : SubsurfaceFace
    {
        public StratumFace(StratumEdge edge1, StratumEdge edge2, StratumEdge edge3)
            : base(edge1, edge2, edge3) { }

        public new StratumEdge Edge1 => (StratumEdge)base.Edge1;
        public new StratumEdge Edge2 => (StratumEdge)base.Edge2;
        public new StratumEdge Edge3 => (StratumEdge)base.Edge3;

        /// <summary>
        /// Cast throws InvalidCastException if any base node is not a StratumNode.
        /// </summary>
        public List<StratumNode> GetNodes() => base.GetNodes().Cast<StratumNode>().ToList();
    }
}
