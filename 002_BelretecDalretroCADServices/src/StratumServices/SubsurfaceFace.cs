using Belretec.Dalretro.CADServices.StratumServices.GraphServices;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    /// <summary>
    /// Represents a triangular subsurface mesh face
    /// </summary>
    /// <param name="edge1">First edge of the triangle</param>
    /// <param name="edge2">Second edge of the triangle</param>
    /// <param name="edge3">Third edge of the triangle</param>
    public class SubsurfaceFace(
        SubsurfaceEdge edge1,
        SubsurfaceEdge edge2,
        SubsurfaceEdge edge3) : Face(edge1, edge2, edge3)
    {
        /// <summary>
        /// Gets the first edge of the triangle
        /// </summary>
        public new SubsurfaceEdge Edge1 => (SubsurfaceEdge)base.Edge1;

        /// <summary>
        /// Gets the second edge of the triangle
        /// </summary>
        public new SubsurfaceEdge Edge2 => (SubsurfaceEdge)base.Edge2;

        /// <summary>
        /// Gets the third edge of the triangle
        /// </summary>
        public new SubsurfaceEdge Edge3 => (SubsurfaceEdge)base.Edge3;
        /// <summary>
        /// Each call returns a new list of the base nodes. Cast throws InvalidCastException on
        /// enumeration if any node is not a SubsurfaceNode, so the edges must only link
        /// SubsurfaceNode instances.
        /// </summary>
        public List<SubsurfaceNode> GetNodes() => [.. ((IEnumerable)base.GetNodes()).Cast<SubsurfaceNode>()];
    }
}
