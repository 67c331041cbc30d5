/*
 * Groups nodes under a parent node: the constructor sets the parent and copies the given nodes
 * into the list, and the InUse flag lets callers mark the collection as taken.
 */
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class BoundaryNodeCollection : List<Node>
    {
        #region Properties
        public Node Parent { get; set; }

        public bool InUse { get; set; }
        #endregion

        #region Constructor
        public BoundaryNodeCollection(Node parent, IEnumerable<Node> nodes)
        {
            Parent = parent;
            this.AddRange(nodes);
        }
        #endregion
    }
}
