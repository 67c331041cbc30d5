/*
 * Describes one lens: the stratum node at its center, set by the constructor, plus boundary and
 * bounding stratum node lists that start empty.
 */
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class Lens
    {
        #region Properties
        public List<Node> BoundaryNodes { get; set; } = new List<Node>();

        public Node CenterNode { get; set; }

        public List<Node> BoundingStratumNodes { get; set; } = new List<Node>();
        #endregion

        #region Constructor
        public Lens(Node stratumNodeAtCenter)
        {
            CenterNode = stratumNodeAtCenter;
        }
        #endregion
    }
}
