/*
 * A graph node for a surface point, with X/Y coordinates, a point number and a boring ID. Its
 * graph ID is the point number as text, so two nodes with the same number count as one node in
 * Graph.
 */
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class SubsurfaceNode : Node
    {
        public uint Civil3DPointNumber { get; private set; }
        public string BoringId { get; set; }
        public double XCoord { get; private set; }
        public double YCoord { get; private set; }

        public SubsurfaceNode(double x, double y, uint civil3DPointNumber, string boringId) : base(civil3DPointNumber.ToString())
        {
            XCoord = x;
            YCoord = y;
            Civil3DPointNumber = civil3DPointNumber;
            BoringId = boringId;
        }

        /// <summary>
        /// Gets a copy of this node
        /// </summary>
        /// <returns></returns>
        public SubsurfaceNode GetCopy()
        {
            // Builds a separate node from the same values; BoringId refers to the same string.
            return new SubsurfaceNode(XCoord, YCoord, Civil3DPointNumber, BoringId);
        }
    }
}
