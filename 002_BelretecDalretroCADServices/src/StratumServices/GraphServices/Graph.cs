/*
 * Stores an undirected graph of nodes, edges and triangular faces as an adjacency map from each
 * node ID to its neighbours' IDs and the shared Edge. InsertFace inserts a face's three edges
 * through InsertEdge, which registers unknown nodes via AddNode. When a link already exists,
 * InsertFace swaps in the stored Edge, so adjacent faces share one Edge object and its Faces list.
 * All lookups go by GraphNodeId strings, so nodes with equal IDs count as one node, and the first
 * object inserted is the one kept. RemoveEdge and GetDisjunctNodeGroups are for subclasses.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices
{
    [System.Serializable]
    public class Graph
    {
        /// <summary>
        /// Each undirected link is stored twice, under both end IDs, pointing to the same Edge;
        /// linking 3 and 5 gives entries [3][5] and [5][3].
        /// </summary>
        protected Dictionary<string, Dictionary<string, Edge>> _edgeMatrix;
        /// <summary>
        /// Counts undirected edges: it rises once per InsertEdge call that adds a link and falls in
        /// RemoveEdge.
        /// </summary>
        int _edgeCount;
        /// <summary>
        /// Faces are keyed by Face.GetFaceID, so a triangle over the same three node IDs is stored
        /// once, however its edges are ordered.
        /// </summary>
        protected Dictionary<string, Face> _faceList;
        protected int _faceCount;
        /// <summary>
        /// Node objects by ID; a node enters only when AddNode creates its adjacency row, and
        /// leaves when RemoveEdge empties that row.
        /// </summary>
        Dictionary<string, Node> _nodes;

        public Graph()
        {
            _edgeMatrix = new Dictionary<string, Dictionary<string, Edge>>();
            _faceList = new Dictionary<string, Face>();
            _nodes = new Dictionary<string, Node>();
        }

        /// <summary>
        /// Gets the count of edges in the graph. Edges are un-directional.
        /// </summary>
        public int EdgeCount
        {
            get { return _edgeCount; }
        }

        /// <summary>
        /// Gets the count of faces in the graph.
        /// </summary>
        public int FaceCount
        {
            get { return _faceCount; }
        }

        /// <summary>
        /// Gets the count of nodes in the graph, where each node is a point.
        /// </summary>
        public int NodeCount
        {
            get { return _nodes.Count; }
        }

        /// <summary>
        /// Returns false without changes when a face over the same three node IDs exists. Otherwise
        /// each edge is inserted, and when InsertEdge reports the link already present, the face's
        /// edge is replaced with the stored Edge before the face is added to its Faces. As a
        /// result, triangles 1-2-3 and 2-3-4 both end up in the one 2-3 Edge, and GetAdjacentFace
        /// can find the neighbour.
        /// </summary>
        public bool InsertFace(Face faceToInsert)
        {
            string faceId = faceToInsert.GetFaceID();


            if (_faceList.ContainsKey(faceId))
                return false;


            Edge edge1 = faceToInsert.Edge1;

            var result = InsertEdge(edge1);

            // GetEdge looks only in Node1's row, which works for either orientation because both
            // directions are stored.
            if (result == false)
                faceToInsert.Edge1 = GetEdge(edge1.Node1, edge1.Node2);

            // Guards against listing the same face twice on one edge.
            if (!faceToInsert.Edge1.Faces.Contains(faceToInsert))
                faceToInsert.Edge1.Faces.Add(faceToInsert);

            Edge edge2 = faceToInsert.Edge2;

            result = InsertEdge(edge2);

            if (result == false)
                faceToInsert.Edge2 = GetEdge(edge2.Node1, edge2.Node2);

            if (!faceToInsert.Edge2.Faces.Contains(faceToInsert))
                faceToInsert.Edge2.Faces.Add(faceToInsert);

            Edge edge3 = faceToInsert.Edge3;

            result = InsertEdge(edge3);

            if (result == false)
                faceToInsert.Edge3 = GetEdge(edge3.Node1, edge3.Node2);

            if (!faceToInsert.Edge3.Faces.Contains(faceToInsert))
                faceToInsert.Edge3.Faces.Add(faceToInsert);

            _faceList.Add(faceId, faceToInsert);

            _faceCount++;

            return true;
        }

        /// <summary>
        /// Checks only the node1-to-node2 direction, while InsertEdge stores both.
        /// </summary>
        private bool EdgeMatrixContainsPair(Node node1, Node node2)
        {
            if (_edgeMatrix.ContainsKey(node1.GraphNodeId) == false)
                return false;

            if (_edgeMatrix[node1.GraphNodeId].ContainsKey(node2.GraphNodeId) == false)
                return false;

            return true;
        }

        public bool ContainsNode(Node node)
        {
            return _nodes.ContainsKey(node.GraphNodeId);
        }

        /// <summary>
        /// Returns null for an unknown ID rather than throwing.
        /// </summary>
        public Node GetNode(string graphNodeId)
        {
            if (_nodes.ContainsKey(graphNodeId))
                return _nodes[graphNodeId];
            else
                return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting the graph; the node
        /// objects themselves are shared.
        /// </summary>
        public List<Node> GetNodes()
        {
            return _nodes.Values.ToList();
        }

        /// <summary>
        /// Returns the faces of a given edge. An edge can at most have two faces
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        public List<Face> GetFacesForEdge(Edge edge)
        {
            // Scans every face and matches edges by reference, so the argument must be the Edge
            // object stored in the graph (the one InsertFace kept), not an equal copy. The scan
            // stops at the second match.
            int count = 0;

            List<Face> faces = new List<Face>();

            foreach (Face f in _faceList.Values)
            {
                if (f.Edge1 == edge || f.Edge2 == edge || f.Edge3 == edge)
                {
                    faces.Add(f);
                    count++;

                    if (count == 2)
                        break;
                }
            }

            return faces;
        }

        public List<Face> GetFaces()
        {
            return _faceList.Values.ToList();
        }

        /// <summary>
        /// Returns null if node1 has no row or no link to node2; for edges added by InsertEdge, the
        /// order of the two nodes does not matter.
        /// </summary>
        public Edge GetEdge(Node node1, Node node2)
        {
            Edge edge = null;
            Dictionary<string, Edge> rows = null;

            if (!_edgeMatrix.TryGetValue(node1.GraphNodeId, out rows))
                return null;

            if (!rows.TryGetValue(node2.GraphNodeId, out edge))
                return null;

            return edge;
        }

        /// <summary>
        /// Only the removeFace == false path runs; passing true throws. The edge is unlinked only
        /// when both directions exist, and an end node whose row becomes empty is dropped from the
        /// matrix and the node table; removing a leaf node's only edge deletes that node.
        /// </summary>
        protected void RemoveEdge(Edge edgeToRemove, bool removeFace)
        {
            if (removeFace)
                throw new System.Exception("Not Implemented");

            Node node1 = edgeToRemove.Node1;
            Node node2 = edgeToRemove.Node2;
            Dictionary<string, Edge> row1 = null;
            Dictionary<string, Edge> row2 = null;
            _edgeMatrix.TryGetValue(edgeToRemove.Node1.GraphNodeId, out row1);
            _edgeMatrix.TryGetValue(edgeToRemove.Node2.GraphNodeId, out row2);

            // A missing row means the edge is not in the graph, so nothing is changed.
            if (row1 == null || row2 == null)
                return;

            if (row1.ContainsKey(node2.GraphNodeId) && row2.ContainsKey(node1.GraphNodeId))
            {
                _edgeCount--;

                row1.Remove(node2.GraphNodeId);
                row2.Remove(node1.GraphNodeId);

                if (row1.Count == 0)
                {
                    _edgeMatrix.Remove(node1.GraphNodeId);
                    _nodes.Remove(node1.GraphNodeId);
                }

                if (row2.Count == 0)
                {
                    _edgeMatrix.Remove(node2.GraphNodeId);
                    _nodes.Remove(node2.GraphNodeId);
                }
            }
        }

        /// <summary>
        /// Inserts an edge, adding its nodes to the graph if needed
        /// </summary>
        /// <param name="edgeToInsert">A bi-directional edge between two nodes</param>
        /// <returns></returns>
        public bool InsertEdge(Edge edgeToInsert)
        {
            // Returns true if either direction was new, and then counts the edge once. Returns
            // false when both directions were already linked; in that case the passed Edge is not
            // stored and the existing one stays.
            bool result = false;

            // AddNode creates the row, registering the node, only if the ID is new.
            Dictionary<string, Edge> row1List = AddNode(edgeToInsert.Node1);
            result = AddNodeToList(row1List, edgeToInsert.Node2, edgeToInsert);

            Dictionary<string, Edge> row2List = AddNode(edgeToInsert.Node2);

            if (AddNodeToList(row2List, edgeToInsert.Node1, edgeToInsert))
                result = true;

            if (result)
                _edgeCount++;

            return result;
        }

        /// <summary>
        /// Adds the link only when the row has no entry for the node's ID, so an existing Edge is
        /// never overwritten.
        /// </summary>
        private bool AddNodeToList(Dictionary<string, Edge> rowList, Node node, Edge edge)
        {
            string node2Id = node.GraphNodeId;
            bool result = false;
            if (!rowList.ContainsKey(node2Id))
            {
                rowList.Add(node2Id, edge);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the node's adjacency row, creating an empty one and recording the node when the
        /// ID is first seen; a later node object with the same ID is ignored.
        /// </summary>
        private Dictionary<string, Edge> AddNode(Node node)
        {
            string node1Id = node.GraphNodeId;
            Dictionary<string, Edge> rowList = null;

            if (!_edgeMatrix.TryGetValue(node1Id, out rowList))
            {
                rowList = new Dictionary<string, Edge>();
                _edgeMatrix.Add(node1Id, rowList);

                _nodes.Add(node.GraphNodeId, node);
            }

            return rowList;
        }

        //Only returns the edges for the current node.
        public List<Edge> GetEdgesForNode(Node node)
        {
            // Returns null for a node that is not in the graph.
            Dictionary<string, Edge> rowList = null;

            if (!_edgeMatrix.TryGetValue(node.GraphNodeId, out rowList))
                return null;

            return rowList.Values.ToList();
        }

        public List<Edge> GetEdges()
        {
            // Each link appears in both end rows, so the reference-based Contains check keeps one
            // copy per Edge. That check is a linear search, which makes this method quadratic in
            // the edge count.
            List<Edge> edges = new List<Edge>();

            foreach (KeyValuePair<string, Dictionary<string, Edge>> row in _edgeMatrix)
            {
                foreach (KeyValuePair<string, Edge> col in row.Value)
                {
                    if (!edges.Contains(col.Value))
                        edges.Add(col.Value);
                }
            }

            return edges;
        }

        /// <summary>
        /// Gets the edges ordered by their weight
        /// </summary>
        /// <returns></returns>
        public List<Edge> GetEdgesByWeight()
        {
            // OrderBy is ascending and stable, so edges with equal weights keep their GetEdges
            // order.
            return GetEdges().OrderBy(e => e.Weight).ToList();
        }

        /// <summary>
        /// Splits node IDs into connected groups: each ID not yet processed starts a new group, and
        /// a recursive depth-first walk fills it with every node reachable from that ID. Edges 1-2
        /// and 3-4 give two groups, {1,2} and {3,4}, each led by the ID that started it.
        /// </summary>
        protected List<List<string>> GetDisjunctNodeGroups()
        {
            List<string> processedNodeIds = new List<string>();
            List<List<string>> disjunctNodeGroups = new List<List<string>>();

            foreach (string nodeId in _edgeMatrix.Keys)
            {
                if (!processedNodeIds.Contains(nodeId))
                {
                    processedNodeIds.Add(nodeId);

                    List<string> nodesIds = new List<string>();
                    nodesIds.Add(nodeId);
                    disjunctNodeGroups.Add(nodesIds);

                    GetConnectedNodeIds(nodeId, nodesIds, processedNodeIds);
                }
            }

            return disjunctNodeGroups;
        }

        /// <summary>
        /// Visits neighbours depth-first, using the group list as the visited set and recording
        /// each node in processedNodes so that GetDisjunctNodeGroups skips it later. Recursion
        /// depth grows with the length of the path walked.
        /// </summary>
        private void GetConnectedNodeIds(string graphNodeId, List<string> nodeList,
            List<string> processedNodes)
        {
            foreach (string nodeId in _edgeMatrix[graphNodeId].Keys)
            {
                if (!nodeList.Contains(nodeId))
                {
                    processedNodes.Add(nodeId);

                    nodeList.Add(nodeId);
                    GetConnectedNodeIds(nodeId, nodeList, processedNodes);
                }
            }
        }
    }
}
