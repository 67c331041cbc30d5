/*
 * A graph edge between two stratum nodes that carries a strata relationship scheme and re-exposes
 * its endpoints typed as StratumNode.
 */
using Autodesk.Civil.DatabaseServices;

using Belretec.Dalretro.CADServices.StratumServices.GraphServices;

using Point2d = Autodesk.AutoCAD.Geometry.Point2d;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class StratumEdge : SubsurfaceEdge
    {
        public StratumEdge(StratumNode node1, StratumNode node2, double weight) : base(node1, node2, weight)
        {

        }

        public StrataRelationshipScheme strataScheme { get; set; }

        /// <summary>
        /// These hide the base members with new, so code holding the edge as a SubsurfaceEdge still
        /// gets the untyped nodes.
        /// </summary>
        public new StratumNode Node1 { get { return (StratumNode)base.Node1; } }
        public new StratumNode Node2 { get { return (StratumNode)base.Node2; } }
    }
}
