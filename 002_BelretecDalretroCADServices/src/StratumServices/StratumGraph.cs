/*
 * Holds one stratum's surface as a graph of StratumNode points, StratumEdge links and triangular
 * StratumFace faces on top of SubsurfaceGraph, and writes it out as a LandXML TIN. The typed
 * wrappers cast what the base graph returns, so the base must hold only Stratum types. Edges are
 * inserted first. GenerateFaces then finds triangles among them, RemoveOrphanedNodesAndEdges drops
 * edges no face uses, and GetDisjunctSubGraphs splits the graph into per-group copies using the
 * node groups from GetDisjunctNodeGroups. SerializeToLandXml reads the current edge and face sets,
 * so it should run after faces exist.
 */
using Autodesk.AutoCAD.Colors;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class StratumGraph : SubsurfaceGraph
    {
        /// <summary>
        /// Filled only by RemoveOrphanedNodesAndEdges. Nodes listed here are recorded but stay in
        /// the graph.
        /// </summary>
        private List<StratumNode> _orphanedNodes;
        /// <summary>
        /// Edges listed here have already been removed from the graph by
        /// RemoveOrphanedNodesAndEdges.
        /// </summary>
        private List<StratumEdge> _orphanedEdges;

        /// <summary>
        /// Both orphan lists start empty, so their getters never return null before any cleanup has
        /// run.
        /// </summary>
        public StratumGraph(string name, Autodesk.AutoCAD.Colors.Color color)
        {
            Name = name;
            Color = color;
            _orphanedNodes = new List<StratumNode>();
            _orphanedEdges = new List<StratumEdge>();
        }

        public List<StratumNode> OrphanedNodes
        {
            get { return _orphanedNodes; }
        }

        public List<StratumEdge> OrphanedEdges
        {
            get { return _orphanedEdges; }
        }

        public string Name { get;  set; }

        public Autodesk.AutoCAD.Colors.Color Color { get; private set; }

        /// <summary>
        /// Takes only StratumEdge. The Cast&lt;StratumEdge&gt; calls below throw
        /// InvalidCastException if the base graph holds any other edge type.
        /// </summary>
        public bool InsertEdge(StratumEdge edgeToInsert)
        {
            return base.InsertEdge(edgeToInsert);
        }

        public List<StratumEdge> GetEdgesForNode(StratumNode node)
        {
            return base.GetEdgesForNode(node).Cast<StratumEdge>().ToList();
        }

        public List<StratumEdge> GetEdges()
        {
            return base.GetEdges().Cast<StratumEdge>().ToList();
        }

        public List<StratumEdge> GetEdgesByWeight()
        {
            return base.GetEdgesByWeight().Cast<StratumEdge>().ToList();
        }

        /// <summary>
        /// An edge used by exactly one face lies on the outer rim of the triangulation. Interior
        /// edges are shared by two faces.
        /// </summary>
        public List<StratumEdge> GetBoundaryEdges()
        {
            return GetEdges().Where(o => o.Faces.Count == 1).ToList();
        }

        /// <summary>
        /// The cast passes a null from the base straight through. StratumGraphBuilder relies on
        /// this to test whether a node id is present.
        /// </summary>
        public StratumNode GetNode(string graphNodeId)
        {
            return (StratumNode)base.GetNode(graphNodeId);
        }

        public List<StratumNode> GetNodes()
        {
            return base.GetNodes().Cast<StratumNode>().ToList();
        }

        public List<StratumFace> GetFacesForEdge(StratumEdge edge)
        {
            return base.GetFacesForEdge(edge).Cast<StratumFace>().ToList();
        }

        public List<StratumFace> GetFaces()
        {
            return base.GetFaces().Cast<StratumFace>().ToList();
        }

        public StratumGraph GetCopy()
        {
            StratumGraph copy = new StratumGraph(Name, Color);
            // Each edge receives its own copies of its two nodes. Edges that meet at a point
            // therefore hold separate node objects in the copy. Edges that belong to no face are
            // not copied, and neither are the orphan lists.
            foreach (var face in GetFaces())
            {
                // Deep copy...
                var copyEdge1 = new StratumEdge(face.Edge1.Node1.GetCopy(), face.Edge1.Node2.GetCopy(),
                                                face.Edge1.Weight);
                var copyEdge2 = new StratumEdge(face.Edge2.Node1.GetCopy(), face.Edge2.Node2.GetCopy(),
                                                face.Edge2.Weight);
                var copyEdge3 = new StratumEdge(face.Edge3.Node1.GetCopy(), face.Edge3.Node2.GetCopy(),
                                                face.Edge3.Weight);
                var copyFace = new StratumFace(copyEdge1, copyEdge2, copyEdge3);
                copy.InsertFace(copyFace);
            }

            return copy;
        }

        /// <summary>
        /// Creates a copy of the current instance for all faces having a set of three node IDs.
        /// </summary>
        /// <param name="graphNodeIds"></param>
        /// <returns></returns>
        public StratumGraph GetCopy(List<string> graphNodeIds)
        {
            StratumGraph result = new StratumGraph(Name, Color);
            foreach (StratumFace face in GetFaces())
            {
                // Indexes 0 to 2 assume every face reports three nodes. A face is kept only when
                // all three ids are in graphNodeIds. For example, with ids {a,b,c,d}, face a-b-c
                // is kept and face c-d-e is dropped.
                List<StratumNode> faceNodes = face.GetNodes();
                if (graphNodeIds.Contains(faceNodes[0].GraphNodeId) &&
                    graphNodeIds.Contains(faceNodes[1].GraphNodeId) &&
                    graphNodeIds.Contains(faceNodes[2].GraphNodeId))
                {
                    // Unlike GetCopy(), the new edges point at this graph's own node objects, so
                    // the copy and this graph share nodes.
                    var copyEdge1 = new StratumEdge(face.Edge1.Node1, face.Edge1.Node2, face.Edge1.Weight);
                    var copyEdge2 = new StratumEdge(face.Edge2.Node1, face.Edge2.Node2, face.Edge2.Weight);
                    var copyEdge3 = new StratumEdge(face.Edge3.Node1, face.Edge3.Node2, face.Edge3.Weight);
                    var copyFace = new StratumFace(copyEdge1, copyEdge2, copyEdge3);
                    result.InsertFace(copyFace);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends a stratum graph to this instance, inserting all of its faces and edges.
        /// </summary>
        /// <param name="graphToAppend"></param>
        public void Append(StratumGraph graphToAppend)
        {
            // Append faces...
            foreach (StratumFace face in graphToAppend.GetFaces())
            {
                // Faces and edges are inserted as the same objects, not copies, so afterwards both
                // graphs refer to them.
                InsertFace(face);
            }

            // Append edges...
            foreach (StratumEdge boundaryEdge in graphToAppend.GetEdges())
            {
                // Inserting every edge, not only face edges, also carries over edges that have no
                // face yet. This matters because StratumGraphBuilder merges graphs before
                // GenerateFaces runs.
                InsertEdge(boundaryEdge);
            }
        }

        /// <summary>
        /// Looks for triangles using the edge matrix, which maps each node id to the ids of its
        /// neighbours and the connecting edge.
        /// </summary>
        public void GenerateFaces()
        {
            foreach (var firstEdge in GetEdges())
            {
                var targetNode = firstEdge.Node1;
                var comparisonNode = firstEdge.Node2;

                // These lookups throw KeyNotFoundException if an edge's node has no row in
                // _edgeMatrix.
                var columnDictionaryForTargetNode = this._edgeMatrix[targetNode.GraphNodeId];
                Edge secondEdge;
                Edge thirdEdge;
                var columnDictionaryForComparisonNode = this._edgeMatrix[comparisonNode.GraphNodeId];
                foreach (KeyValuePair<string, Edge> columnForTargetNode in columnDictionaryForTargetNode)
                {
                    secondEdge = columnForTargetNode.Value;

                    // A third node C closes a triangle when A links to C and B also links to C.
                    // For example, with edges A-B, B-C and A-C, processing A-B skips neighbour B
                    // and finds C through B's row, giving face ABC.
                    if (columnForTargetNode.Key != comparisonNode.GraphNodeId &&
                        columnDictionaryForComparisonNode.TryGetValue(columnForTargetNode.Key, out thirdEdge))
                    {
                        // The casts assume every edge in the matrix is a StratumEdge.
                        StratumFace face = new StratumFace((StratumEdge)firstEdge, (StratumEdge)secondEdge, (StratumEdge)thirdEdge);

                        // Define id...
                        string faceID = face.GetFaceID();

                        // Insert face...
                        if (!_faceList.ContainsKey(faceID))
                        {
                            _faceList.Add(faceID, face);
                            // The face count is kept in step by hand because faces are added to
                            // _faceList directly, bypassing InsertFace.
                            _faceCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A node or edge counts as used when it appears in any face's three edges. Each lookup is
        /// a linear List.Contains scan.
        /// </summary>
        public void RemoveOrphanedNodesAndEdges()
        {
            var usedNodes = new List<StratumNode>();
            var usedEdges = new List<StratumEdge>();
            foreach (StratumFace face in _faceList.Values)
            {
                if (!usedNodes.Contains(face.Edge1.Node1))
                {
                    usedNodes.Add(face.Edge1.Node1);
                }

                if (!usedNodes.Contains(face.Edge1.Node2))
                {
                    usedNodes.Add(face.Edge1.Node2);
                }

                if (!usedNodes.Contains(face.Edge2.Node1))
                {
                    usedNodes.Add(face.Edge2.Node1);
                }

                if (!usedNodes.Contains(face.Edge2.Node2))
                {
                    usedNodes.Add(face.Edge2.Node2);
                }

                if (!usedNodes.Contains(face.Edge3.Node1))
                {
                    usedNodes.Add(face.Edge3.Node1);
                }

                if (!usedNodes.Contains(face.Edge3.Node2))
                {
                    usedNodes.Add(face.Edge3.Node2);
                }

                if (!usedEdges.Contains(face.Edge1))
                {
                    usedEdges.Add(face.Edge1);
                }

                if (!usedEdges.Contains(face.Edge2))
                {
                    usedEdges.Add(face.Edge2);
                }

                if (!usedEdges.Contains(face.Edge3))
                {
                    usedEdges.Add(face.Edge3);
                }
            }

            // Both orphan lists are rebuilt on every call, so they reflect only the most recent
            // cleanup.
            _orphanedNodes = new List<StratumNode>();
            foreach (var node in GetNodes())
            {
                if (!usedNodes.Contains(node))
                {
                    _orphanedNodes.Add(node);
                }
            }

            _orphanedEdges = new List<StratumEdge>();
            // GetEdges returns a new list, so removing edges inside this loop does not disturb the
            // enumeration.
            foreach (var edge in GetEdges())
            {
                if (!usedEdges.Contains(edge))
                {
                    _orphanedEdges.Add(edge);
                    RemoveEdge(edge, false);
                }
            }
        }

        /// <summary>
        /// Returns a list of disjunct stratum graphs within this stratum graph.
        /// </summary>
        /// <returns></returns>
        public List<StratumGraph> GetDisjunctSubGraphs()
        {
            List<StratumGraph> result = new List<StratumGraph>();
            List<List<string>> disjunctNodeGroups = GetDisjunctNodeGroups();
            // Returning an empty list, rather than a one-item list, tells the caller to keep this
            // graph as it is. StratumGraphBuilder replaces a graph only when the count is above
            // zero.
            if (disjunctNodeGroups.Count < 2)
            {
                // Nothing to do since there aren't any disjunct node groups.
                return result;
            }

            // Otherwise, for each disjunctNodeGroup, create a sub-stratum graph...
            foreach (List<string> nodeGroup in disjunctNodeGroups)
            {
                // Each group becomes a graph with the same Name. StratumGraphBuilder adds a
                // numeric suffix to tell them apart.
                result.Add(GetCopy(nodeGroup));
            }

            return result;
        }

        /// <summary>
        /// Builds the document as text and then parses it. A malformed result makes LoadXml throw
        /// XmlException.
        /// </summary>
        public XmlDocument SerializeToLandXml(string surfaceName)
        {
            // Create dictionary for tagging which points have been inserted.
            Dictionary<long, StratumNode> usedPointNumbers = new Dictionary<long, StratumNode>();

            // Enumerate through each edge and add points to dictionary...
            foreach (var edge in GetEdges())
            {
                // Add endpoint 1...
                if (!usedPointNumbers.ContainsKey((long)edge.Node1.Civil3DPointNumber))
                {
                    // Points are keyed by Civil3DPointNumber, and the first node seen for a number
                    // wins. A node that sits only on a face and never on an edge gets no point
                    // entry.
                    usedPointNumbers.Add((long)edge.Node1.Civil3DPointNumber, edge.Node1);
                }

                // Add endpoint 2...
                if (!usedPointNumbers.ContainsKey((long)edge.Node2.Civil3DPointNumber))
                {
                    usedPointNumbers.Add((long)edge.Node2.Civil3DPointNumber, edge.Node2);
                }
            }

            // Header XML...
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder xmlBuilder = new StringBuilder();
            xmlBuilder.AppendLine("<?xml version=\"1.0\"?>" + "");
            xmlBuilder.AppendLine(
                "<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.landxml.org/schema/LandXML-1.2 http://www.landxml.org/schema/LandXML-1.2/LandXML-1.2.xsd\" date=\"2010-05-25\" time=\"16:41:30\" version=\"1.2\" language=\"English\" readOnly=\"false\">" +
                "");
            xmlBuilder.AppendLine("<Units>" + "");
            xmlBuilder.AppendLine(
                "<Imperial areaUnit=\"squareFoot\" linearUnit=\"foot\" volumeUnit=\"cubicYard\" temperatureUnit=\"fahrenheit\" pressureUnit=\"inchHG\" diameterUnit=\"inch\" angularUnit=\"decimal degrees\" directionUnit=\"decimal degrees\"></Imperial>" +
                "");
            xmlBuilder.AppendLine("</Units>" + "");
            xmlBuilder.AppendLine(
                "<Application name=\"AutoCAD Civil 3D\" desc=\"Civil 3D\" manufacturer=\"Autodesk, Inc.\" version=\"2010\" manufacturerURL=\"www.autodesk.com/civil\" timeStamp=\"2010-05-25T16:41:30\"></Application>" +
                "");
            xmlBuilder.AppendLine("<Surfaces>" + "");
            // Escape turns characters such as quotes and angle brackets in the surface name into
            // entities, so the name cannot break the attribute.
            xmlBuilder.AppendLine("<Surface name=\"" + System.Security.SecurityElement.Escape(surfaceName) + "\" desc=\"\">" + "");
            xmlBuilder.AppendLine("<Definition surfType=\"TIN\">" + "");

            // Points...
            xmlBuilder.AppendLine("<Pnts>" + "");
            foreach (KeyValuePair<long, StratumNode> usedPointNumber in usedPointNumbers)
            {
                StratumNode node = usedPointNumber.Value;
                // LandXML lists points northing first, so Y comes before X. InvariantCulture keeps
                // the decimal point as '.' whatever the machine's locale.
                xmlBuilder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "<P id=\"{0}\">{1} {2} {3}</P>",
                    node.Civil3DPointNumber, node.YCoord, node.XCoord, node.TopElevation) + "");
            }

            xmlBuilder.AppendLine("</Pnts>" + "");

            // Faces...
            xmlBuilder.AppendLine("<Faces>" + "");
            foreach (StratumFace face in GetFaces())
            {
                // Each point number is prefixed with a space, so the label starts with one. For
                // example, nodes 4, 7 and 9 give " 4 7 9", and Substring(1) below trims it to "4 7
                // 9".
                string faceLabel = "";
                foreach (var node in face.GetNodes())
                {
                    faceLabel = faceLabel + " " + node.Civil3DPointNumber.ToString();
                }

                xmlBuilder.AppendLine("<F>" + faceLabel.Substring(1) + "</F>" + "");
            }

            xmlBuilder.AppendLine("</Faces>" + "");

            // Footer XML...
            xmlBuilder.AppendLine("</Definition>" + "");
            xmlBuilder.AppendLine("</Surface>" + "");
            xmlBuilder.AppendLine("</Surfaces>" + "");
            xmlBuilder.AppendLine("</LandXML>" + "");


            // Load XML into the XML document.
            xmlDoc.LoadXml(xmlBuilder.ToString());

            return xmlDoc;
        }
    }
}
