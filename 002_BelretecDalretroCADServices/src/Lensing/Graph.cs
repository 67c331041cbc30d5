/*
 * Holds a TIN surface as three id-keyed dictionaries of nodes, edges and faces whose objects point
 * at each other. GetCopy rebuilds a new set of Node, Edge and Face objects with the same ids and
 * links. Dispose disposes every face, edge and node and then drops the dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.Domain;
using Autodesk.Civil;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class Graph : IDisposable
    {
        bool _disposedValue = false;
        /// <summary>
        /// Each key is the Id of the stored object, and GetCopy relies on this to resolve links
        /// across dictionaries.
        /// </summary>
        public Dictionary<string, Node>? NodeLookup { get; set; } = new Dictionary<string, Node>();
        public Dictionary<string, Edge>? EdgeLookup { get; set; } = new Dictionary<string, Edge>();

        public Dictionary<string, Face>? FaceLookup { get; set; } = new Dictionary<string, Face>();

        public Graph(string name, Autodesk.AutoCAD.Colors.Color color)
        {
        }

        public Graph(string name)
        {
        }

        public Graph()
        {

        }

        /// <summary>
        /// Work proceeds in dependency order: nodes first, then edges that need nodes, then faces
        /// that need edges, then back-links that need all three. Any id missing from its dictionary
        /// throws KeyNotFoundException.
        /// </summary>
        public Graph GetCopy()
        {
            var graph = new Graph();
            foreach (var nodeKV in NodeLookup.Values)
            {
                // The copied node goes in under its own Id, and its link lists are filled by a
                // later loop once edges and faces exist.
                var node = nodeKV.GetCopy(false);
                graph.NodeLookup.Add(node.Id, node);
            }
            foreach (var edgeKV in EdgeLookup.Values)
            {
                var node1 = graph.NodeLookup[edgeKV.Node1.Id];
                var node2 = graph.NodeLookup[edgeKV.Node2.Id];
                // The edge reuses the source TinEdge and gets the same id because it joins same-id
                // nodes in the same order. Its faces stay null until the last loop.
                var edge = new Edge(edgeKV.TinEdge, node1, node2);
                graph.EdgeLookup.Add(edge.Id, edge);

            }
            foreach (var faceKV in FaceLookup.Values)
            {
                var node1 = graph.NodeLookup[faceKV.Node1.Id];
                var node2 = graph.NodeLookup[faceKV.Node2.Id];
                var node3 = graph.NodeLookup[faceKV.Node3.Id];
                var edge1 = graph.EdgeLookup[faceKV.Edge1.Id];
                var edge2 = graph.EdgeLookup[faceKV.Edge2.Id];
                var edge3 = graph.EdgeLookup[faceKV.Edge3.Id];
                var face = new Face(faceKV.TinTriangle, node1, node2, node3, edge1, edge2, edge3);
                graph.FaceLookup.Add(face.Id, face);
            }
            // Now that every object exists, each copied node's links are mapped by id onto the new
            // objects.
            foreach (var nodeKV in NodeLookup.Values)
            {
                var newnode = graph.NodeLookup[nodeKV.Id];
                foreach (var node in nodeKV.LinkedNodes)
                {
                    var newNode = graph.NodeLookup[node.Id];
                    newnode.LinkedNodes.Add(newNode);
                }

                foreach (var edge in nodeKV.LinkedEdges)
                {
                    var newEdge = graph.EdgeLookup[edge.Id];
                    newnode.LinkedEdges.Add(newEdge);
                }
                foreach (var face in nodeKV.LinkedFaces)
                {
                    var newFace = graph.FaceLookup[face.Id];
                    newnode.LinkedFaces.Add(newFace);
                }
            }
            foreach (var edgeKV in EdgeLookup.Values)
            {
                var newEdge = graph.EdgeLookup[edgeKV.Id];
                // Face1 is read without a null check, so every edge must have Face1 set; Face2 may
                // be null.
                var newFace1 = graph.FaceLookup[edgeKV.Face1.Id];
                newEdge.Face1 = newFace1;
                if (edgeKV.Face2 is not null)
                {
                    var newFace2 = graph.FaceLookup[edgeKV.Face2.Id];
                    newEdge.Face2 = newFace2;
                }
            }
            return graph;
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!_disposedValue)
            {
                // Only an explicit Dispose call disposes the elements; the dictionaries are
                // dropped in both cases.
                if (isDisposing)
                {
                    // dispose managed state (managed objects)
                    foreach (var face in FaceLookup.Values)
                    {
                        face.Dispose();
                    }
                    foreach (var edge in EdgeLookup.Values)
                    {
                        edge.Dispose();
                    }
                    foreach (var node in NodeLookup.Values)
                    {
                        node.Dispose();
                    }
                }
                FaceLookup = null;
                EdgeLookup = null;
                NodeLookup = null;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



    }


}
