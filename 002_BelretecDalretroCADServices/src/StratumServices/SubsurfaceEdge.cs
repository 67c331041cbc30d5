/*
 * An edge type for subsurface graphs that takes SubsurfaceNode endpoints and carries a strata
 * relationship scheme; Node1 and Node2 hide the base properties and cast their values back to
 * SubsurfaceNode.
 */
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;
using AtkPolyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class SubsurfaceEdge : Edge  
    {
        public SubsurfaceEdge(SubsurfaceNode node1, SubsurfaceNode node2, double weight) : 
            base(node1, node2, weight)
        {
            
        }

        public StrataRelationshipScheme strataScheme { get; set; }

        new public SubsurfaceNode Node1
        {
            get { return (SubsurfaceNode) base.Node1; }
        }

        new public SubsurfaceNode Node2
        {
            get { return (SubsurfaceNode) base.Node2; }
        }
    }
}
