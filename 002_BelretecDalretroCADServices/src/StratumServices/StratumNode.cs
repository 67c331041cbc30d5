using Belretec.Dalretro.Domain;
namespace Belretec.Dalretro.CADServices.StratumServices
{
    /// <summary>
    /// One boring's point carrying a single layer's elevations; several nodes can share an ID and
    /// differ only by layer.
    /// </summary>
    public class StratumNode : SubsurfaceNode
    {
        /// <summary>
        /// Represents the vertical position of this point (top of the strata block) on the Z-axis.
        /// </summary>
        public double TopElevation { get; set; }

        /// <summary>
        /// represents the vertical profile of this point (bottom of the strata block) on the Z-axis.
        /// </summary>
        public double BottomElevation { get; private set; }

        public StratumDefinition StratumDefinition { get; private set; }

        /// <summary>
        /// The elevations are read from the definition once; later edits to the definition do not
        /// reach this node.
        /// </summary>
        public StratumNode(double x, double y, uint civil3DPointNumber, string boringId,
            StratumDefinition stratumDefinition) : base(x, y, civil3DPointNumber, boringId)
        {
            StratumDefinition = stratumDefinition;
            TopElevation = stratumDefinition.TopElevation;
            BottomElevation = stratumDefinition.BottomElevation;
        }

        /// <summary>
        /// Gets a copy of the current node.
        /// </summary>
        /// <returns></returns>
        public StratumNode GetCopy()
        {
            var copy = new StratumNode(XCoord, YCoord, Civil3DPointNumber, BoringId, StratumDefinition);
            copy.TopElevation = TopElevation;
            copy.BottomElevation = BottomElevation;
            return copy;
        }

        /// <summary>
        /// Copies this instance of a StratumNode into a Point3d element.
        /// </summary>
        /// <param name="useTopElev"></param>
        /// <returns></returns>
        public Autodesk.AutoCAD.Geometry.Point3d ToPoint3d(bool useTopElev)
        {
            // Determine elevation to use - if false, then use 0 instead...
            double elevation = useTopElev ? TopElevation : 0;

            // Return point3d...
            return new Autodesk.AutoCAD.Geometry.Point3d(this.XCoord, this.YCoord, elevation);
        }

        /// <summary>
        /// Copies this instance of a StratumNode into a Point2d element.
        /// </summary>
        /// <returns></returns>
        public Autodesk.AutoCAD.Geometry.Point2d ToPoint2d()
        {
            // Return point2d...
            return new Autodesk.AutoCAD.Geometry.Point2d(this.XCoord, this.YCoord);
        }
    }
}
