/*
 * Models one vertex of a triangulated lensing graph, usually a borehole placed on a TIN surface
 * vertex, with its neighbouring nodes, edges and faces. SetObjectsInCCWOrder and GetInteriorNodes
 * order neighbours by the angle of the vector from this node's TopLocation. GenerateBoundaryNodes
 * sorts the insert and extension nodes around the node into one or more BoundaryNodeCollection
 * rings. It splits the ring wherever a segment between consecutive nodes crosses a linked edge.
 * CalculateLensPoints places points part way along each linked edge. Dispose nulls the references,
 * so no list-based method should be called after it.
 */
namespace Belretec.Dalretro.CADServices.Lensing
{
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.Civil.DatabaseServices;

    using Belretec.Dalretro.Domain;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Node : IDisposable
    {

        private bool _disposedValue;

        public string Id { get; set; }
        public NodeType NodeType { get; set; }
        public TinSurfaceVertex TinVertex { get; set; }
        public bool IsBorderNode { get; set; }
        public string BoringId { get; set; }
        public Borehole Borehole { get; set; }
        public List<StratumDefinition> Strata { get; set; } = new List<StratumDefinition>();
        public double GroundElevation { get; set; }
        public Point2d TopLocation { get; set; }
        public Point2d BottomLocation { get; set; }
        public double TopDepth { get; set; }
        public double BottomDepth { get; set; }
        public bool IsDepthElevationCalculatedFromStratumSlope { get; set; }
        public StratumDefinition StratumDefinitionForLensing { get; set; }
        public double? NearestLinkedNodeDistance { get; set; }
        public int GroupNumber { get; set; }
        /// <summary>
        /// Kept parallel to LinkedEdges by SetObjectsInCCWOrder: after it runs, LinkedNodes[i] is
        /// the far end of LinkedEdges[i].
        /// </summary>
        public List<Node> LinkedNodes = new List<Node>();
        public List<Node> MatchedNodes { get; set; } = new List<Node>();
        public List<Node> InsertNodes { get; set; } = new List<Node>();
        public List<Node> ExtensionNodes = new List<Node>();
        /// <summary>
        /// GenerateBoundaryNodes appends one collection when there is no split, but replaces the
        /// whole list when the ring is split.
        /// </summary>
        public List<BoundaryNodeCollection> BoundaryNodes = new List<BoundaryNodeCollection>();
        public List<Edge> LinkedEdges = new List<Edge>();
        public List<Face> LinkedFaces = new List<Face>();

        public List<LensEdge2d> LensBoundaryEdges2d { get; set; } = new List<LensEdge2d>();

        public List<LensEdge> LensBoundaryEdges { get; set; } = new List<LensEdge>();

        /// <summary>
        /// For nodes not tied to a borehole: Id, TinVertex and Borehole stay null, and the top and
        /// bottom locations start equal.
        /// </summary>
        public Node(NodeType type, Point2d location)
        {
            NodeType = type;
            TopLocation = location;
            BottomLocation = location;
        }

        /// <summary>
        /// borehole is dereferenced, so it must not be null. Ground elevation comes from the
        /// borehole, not from the vertex Z.
        /// </summary>
        public Node(Autodesk.Civil.DatabaseServices.TinSurfaceVertex tinVertex, uint pointNumber, Borehole borehole)
        {
            Id = pointNumber.ToString();
            NodeType = NodeType.BoringNode;
            TinVertex = tinVertex;
            TopLocation = new Point2d(tinVertex.Location.X, tinVertex.Location.Y);
            BottomLocation = new Point2d(tinVertex.Location.X, tinVertex.Location.Y);
            BoringId = borehole.BoringId;
            Borehole = borehole;
            GroundElevation = borehole.Elevation;
        }

        /// <summary>
        /// Same as the point-number constructor but takes the id directly; GetCopy uses it.
        /// </summary>
        public Node(Autodesk.Civil.DatabaseServices.TinSurfaceVertex tinVertex, string id, Borehole borehole)
        {
            Id = id;
            NodeType = NodeType.BoringNode;
            TinVertex = tinVertex;
            TopLocation = new Point2d(tinVertex.Location.X, tinVertex.Location.Y);
            BottomLocation = new Point2d(tinVertex.Location.X, tinVertex.Location.Y);
            BoringId = borehole.BoringId;
            Borehole = borehole;
            GroundElevation = borehole.Elevation;
        }

        public void LoadStrata(string geologyField, string stratumName)
        {
            // Requires Borehole; keeps only strata whose Name equals stratumName exactly and
            // replaces any previous Strata list.
            Strata = Borehole.GetStrataByFieldName(geologyField, false).Where(o => o.Name == stratumName).ToList();
        }

        public string ToDebugHeaders()
        {
            // Column order matches the tab-separated fields produced by ToDebug.
            return "PointNumber\tBoringId\tXCoord\tYCoord\tLinkedNodes\tLinkedEdges\tLinkedFaces";
        }

        public string ToDebug()
        {
            // Neighbour ids are comma-separated; edges and faces are pipe-separated groups of
            // comma-joined boring ids.
            return $"{Id}\t" +
                $"{BoringId}\t" +
                $"{TopLocation.X:F2}\t" +
                $"{TopLocation.Y:F2}\t" +
                $"{string.Join(",", LinkedNodes.Select(o => o.BoringId))}\t" +
                $"{string.Join("|", LinkedEdges.Select(o => o.Node1.BoringId + "," + o.Node2.BoringId))}\t" +
                $"{string.Join("|", LinkedFaces.Select(o => $"{o.Node1.BoringId},{o.Node2.BoringId},{o.Node3.BoringId}"))}";
        }

        public void SetObjectsInCCWOrder()
        {
            // For each edge, the far end is whichever endpoint is not this node.
            List<(Edge Edge, Node Node, double Angle)> angleDict = new();
            foreach (Edge edge in LinkedEdges)
            {
                Node node = edge.Node1 == this ? edge.Node2 : edge.Node1;
                Vector2d vectorToNode = TopLocation.GetVectorTo(node.TopLocation);
                angleDict.Add((edge, node, vectorToNode.Angle));
            }

            // Ordered by ascending vector angle; OrderBy is stable, so equal angles keep their
            // edge order. LinkedNodes is rebuilt from the edges alone.
            var sortedDictionary = angleDict.OrderBy(o => o.Angle);
            LinkedEdges = sortedDictionary.Select(o => o.Edge).ToList();
            LinkedNodes = sortedDictionary.Select(o => o.Node).ToList();
        }

        public List<Node> GetInteriorNodes()
        {
            // Matched nodes first, then insert nodes; the combined list is sorted by angle and the
            // source lists stay unchanged.
            List<Node> interiorNodes = MatchedNodes.ToList();
            interiorNodes.AddRange(InsertNodes);
            List<(Vector2d Vector, Node Node, double Angle)> angleDict = new();
            foreach (Node node in interiorNodes)
            {
                Vector2d vectorToNode = TopLocation.GetVectorTo(node.TopLocation);
                angleDict.Add((vectorToNode, node, vectorToNode.Angle));
            }

            return angleDict.OrderBy(o => o.Angle).Select(o => o.Node).ToList();
        }

        public void GenerateBoundaryNodes(double startAngle, AcadDocumentService docService = null)
        {
            // Only insert and extension nodes form the ring; with neither, no boundary is added.
            BoundaryNodeCollection nodesToSort = new(this, InsertNodes);
            nodesToSort.AddRange(ExtensionNodes);
            if (nodesToSort.Count == 0)
            {
                return;
            }
            List<(Vector2d Vector, Node Node, double Angle)> angleDict = new();
            foreach (Node node in nodesToSort)
            {
                Vector2d vectorToNode = TopLocation.GetVectorTo(node.TopLocation);
                angleDict.Add((vectorToNode, node, vectorToNode.Angle));
            }

            List<(Vector2d Vector, Node Node, double Angle)> sortedDictionary = angleDict.OrderBy(o => o.Angle).ToList();
            List<(Node Node, double AngleToPrevious)> tempVectorDict = new();
            // Each entry records the angular gap back to the previous node, wrapping from the
            // first node to the last. Example: with angles 0.5 and 6.0, the node at 0.5 gets 0.5 +
            // (2π − 6.0) ≈ 0.78, and the node at 6.0 gets 5.5.
            for (int i = 0; i < sortedDictionary.Count(); i++)
            {
                (Vector2d Vector, Node Node, double Angle) current = sortedDictionary[i];
                (Vector2d Vector, Node Node, double Angle) previous = i == 0 ? sortedDictionary.Last() : sortedDictionary[i - 1];
                double angle = current.Angle - previous.Angle;
                if (Math.Sign(angle) == -1)
                {
                    angle = current.Angle + (Math.PI * 2 - previous.Angle);
                }

                tempVectorDict.Add((current.Node, angle));
            }

            int startNode = 0;
            double maxAngle = -1;
            Node newStartingNode = null;
            for (int i = 0; i < tempVectorDict.Count; i++)
            {
                var item = tempVectorDict[i];
                // The null check forces index 0 to be taken first. The strict > keeps the earliest
                // index on ties, so a single node (gap 0) starts at 0.
                if (newStartingNode == null || item.AngleToPrevious > maxAngle)
                {
                    startNode = i;
                    maxAngle = item.AngleToPrevious;
                    newStartingNode = item.Node;
                }

            }

            BoundaryNodeCollection newSorted = new(this, tempVectorDict.Select(x => x.Node));
            // Rotates the ring so it begins just after the widest empty gap; in the example above
            // the order becomes [6.0, 0.5].
            if (startNode != 0)
            {
                List<Node> subList = newSorted.GetRange(0, startNode);
                newSorted.RemoveRange(0, startNode);
                newSorted.AddRange(subList);
            }

            List<LineSegment2d> edgeSegments = LinkedEdges.Select(o => o.CreateLineSegment()).ToList();
            List<int> overlappingEdgeIndexes = new();
            // Only consecutive pairs are tested; the closing segment from last back to first is
            // not. Hits within 0.01 of either segment end count as touching, not crossing. One
            // index may be recorded several times.
            for (int i = 0; i < newSorted.Count - 1; i++)
            {
                LineSegment2d checkSegment = new(newSorted[i].TopLocation, newSorted[i + 1].TopLocation);
                foreach (LineSegment2d edgeSegment in edgeSegments)
                {
                    Point2d[] intersection = checkSegment.IntersectWith(edgeSegment);
                    if (intersection != null)
                    {
                        foreach (Point2d intersectionPt in intersection)
                        {
                            double distanceFromSource = intersectionPt.GetDistanceTo(checkSegment.StartPoint);
                            double distanceFromDest = intersectionPt.GetDistanceTo(checkSegment.EndPoint);
                            if (distanceFromSource <= 0.01d || distanceFromDest <= 0.01)
                            {
                                //We are at the end of the line segment
                                continue;
                            }
                            overlappingEdgeIndexes.Add(i);
                        }
                    }
                }
            }

            if (overlappingEdgeIndexes.Count == 0)
            {
                BoundaryNodes.Add(newSorted);
                return;
            }

            //Create a new boundary for the extra sections
            List<BoundaryNodeCollection> finalNodesToSort = new List<BoundaryNodeCollection>();
            // Cutting from the highest index down keeps the lower indexes valid. Example:
            // [A,B,C,D,E] with crossings at 1 and 3 cuts [E], then [C,D], leaving [A,B]; after
            // Reverse the result is [A,B],[C,D],[E]. A repeated index yields an empty Skip and is
            // ignored.
            overlappingEdgeIndexes.Reverse();
            foreach (int overlappingEdgeIndex in overlappingEdgeIndexes)
            {
                int startOfNewBoundaryIndex = overlappingEdgeIndex + 1;
                BoundaryNodeCollection newBoundary = new(this, newSorted.Skip(startOfNewBoundaryIndex));
                if (newBoundary.Count > 0)
                {
                    finalNodesToSort.Add(newBoundary);
                    newSorted.RemoveRange(startOfNewBoundaryIndex, newBoundary.Count);
                }
            }

            finalNodesToSort.Add(newSorted);
            finalNodesToSort.Reverse();

            BoundaryNodes = finalNodesToSort;
        }

        public void GetAllMatchedNodes(int groupNumber, ref List<Node> allMatchedNodes)
        {
            // Depth-first walk over matches. The Contains check stops cycles from recursing
            // forever, and this node is included only if some match links back to it.
            foreach (Node node in MatchedNodes)
            {
                if (!allMatchedNodes.Contains(node))
                {
                    allMatchedNodes.Add(node);
                    node.GetAllMatchedNodes(groupNumber, ref allMatchedNodes);
                }
            }
        }


        public List<Point2d> CalculateLensPoints(double lensExtensionPercent)
        {
            List<Point2d> lensPoints = new();
            foreach (Edge edge in LinkedEdges)
            {
                Node node = edge.Node1 == this ? edge.Node2 : edge.Node1;

                Vector2d vectorToNode = TopLocation.GetVectorTo(node.TopLocation);
                // Scaling the unit vector by the full length and the percent gives that fraction
                // of the edge. Example: a neighbour 10 units east with 25 gives a point 2.5 units
                // east.
                vectorToNode = vectorToNode.GetNormal() * vectorToNode.Length * (lensExtensionPercent / 100);
                Point2d lensPt = TopLocation.Add(vectorToNode);
                lensPoints.Add(lensPt);
            }
            return lensPoints;
        }

        public Node GetCopy(bool copyLinkedEdgesAndFaces)
        {
            // The constructor rebuilds TopLocation and BottomLocation from TinVertex, so moved
            // locations, Strata and the node lists are not copied. TinVertex and Borehole must be
            // set.
            Node copy = new(TinVertex, Id, Borehole)
            {
                GroundElevation = GroundElevation,
                IsBorderNode = IsBorderNode,
                NearestLinkedNodeDistance = NearestLinkedNodeDistance,
            };
            if (copyLinkedEdgesAndFaces)
            {
                // New lists that hold the same Edge and Face objects.
                copy.LinkedEdges = LinkedEdges.ToList();
                copy.LinkedFaces = LinkedFaces.ToList();
            }
            return copy;
        }

        // To make the Dispose pattern compliant, use this protected virtual method instead of Dispose!
        protected virtual void Dispose(bool isDisposing)
        {
            // Only drops references; later calls that touch these lists would throw
            // NullReferenceException.
            if (!_disposedValue)
            {
                TinVertex = null;
                Borehole = null;
                Strata = null;

                LinkedNodes = null;
                ExtensionNodes = null;
                MatchedNodes = null;
                BoundaryNodes = null;
                InsertNodes = null;
                LinkedEdges = null;
                LinkedFaces = null;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // !!! Do not change this code. Always put your clearing code in the Dispose(bool) above !!!
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
