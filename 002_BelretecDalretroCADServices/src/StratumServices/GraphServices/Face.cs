/*
 * Describes a triangle by three edges that are expected to span three distinct nodes between them.
 * Graph.InsertFace may swap these edges for the graph's stored ones, which is why the edge setters
 * are public.
 */
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices
{
    public class Face
    {
        public Edge Edge1 { get; set; }
        public Edge Edge2 { get; set; }
        public Edge Edge3 { get; set; }

        public Face(Edge edge1, Edge edge2, Edge edge3)
        {
            Edge1 = edge1;
            Edge2 = edge2;
            Edge3 = edge3;
        }

        /// <summary>
        /// Takes Edge1's two nodes plus whichever end of Edge2 is not one of them, then sorts the
        /// three IDs and joins them with '-'; for example, IDs 7, 3 and 5 give "3-5-7", whatever
        /// the edge order.
        /// </summary>
        public string GetFaceID()
        {
            Node n1 = Edge1.Node1;
            Node n2 = Edge1.Node2;
            Node n3 = Edge2.Node1;

            if (n1.GraphNodeId == n3.GraphNodeId || n2.GraphNodeId == n3.GraphNodeId)
                n3 = Edge2.Node2;

            return GetFaceId(n1, n2, n3);
        }

        private string GetFaceId(Node node1, Node node2, Node node3)
        {
            List<string> nodeIds = new List<string>() { node1.GraphNodeId, node2.GraphNodeId, node3.GraphNodeId };
            nodeIds.Sort();

            return string.Join("-", nodeIds);
        }

        /// <summary>
        /// Finds the third node the same way but starts from Edge2.Node2; the order returned is
        /// Edge1.Node1, Edge1.Node2, then the third node.
        /// </summary>
        public IList<Node> GetNodes()
        {
            Node n1 = Edge1.Node1;
            Node n2 = Edge1.Node2;

            Node n3 = Edge2.Node2;

            if (n3.GraphNodeId == n1.GraphNodeId || n3.GraphNodeId == n2.GraphNodeId)
                n3 = Edge2.Node1;

            return new List<Node>() { n1, n2, n3 };
        }
    }
}
