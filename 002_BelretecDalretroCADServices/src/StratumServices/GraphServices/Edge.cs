/*
 * Represents an undirected weighted link between two nodes, with a weight of 1 by default. It
 * keeps the faces that Graph.InsertFace attaches to it.
 */
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices
{
    [Serializable]
    public class Edge
    {
        public Node Node1 { get; private set; }
        public Node Node2 { get; private set; }
        public double Weight { get; private set; }
        public List<Face> Faces { get; private set; }

        public Edge(Node node1, Node node2) : this(node1, node2, 1) { }

        public Edge(Node node1, Node node2, double weight)
        {
            Node1 = node1;
            Node2 = node2;
            Weight = weight;
            Faces = new List<Face>();
        }

        /// <summary>
        /// Returns the first face in Faces that is not the given one, compared by reference, or
        /// null when no other face is listed.
        /// </summary>
        public Face GetAdjacentFace(Face faceToMatch)
        {
            foreach (Face f in Faces)
            {
                if (f != faceToMatch)
                    return f;
            }

            return null;
        }

    }
}
