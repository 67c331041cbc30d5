/*
 * Builds a triangulated graph of boreholes. The constructor indexes the filtered CogoPoints and
 * boreholes by point number and boring id. CreateMasterGraph then builds a hidden TIN surface
 * whose vertex elevations hold the original point numbers, and turns its vertices, edges and
 * triangles into linked Node, Edge and Face objects in MasterGraph. Every graph key is made from
 * those elevations cast to uint, so nodes must exist before edges and faces, and faces must exist
 * before edges are joined to them. MasterGraph, MasterSurface and SurfaceBorderOffset stay null
 * until CreateMasterGraph runs.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.Labels;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using Belretec.Dalretro.Domain;
using GeometryExtensions;
using Belretec.Dalretro.CADServices.ValueObjects;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class GraphService
    {
        #region Fields
        private AcadDocumentService _docService;
        private LandServices _landServices;
        private TinSurface _topSurface;
        private BuildLensSurfaceSettings _buildSettings;
        #endregion

        #region Properties
        /// <summary>
        /// Filtered CogoPoints keyed by Civil 3D point number. Only point numbers found both here
        /// and in BoreholeNumberLookup get a vertex on the master surface.
        /// </summary>
        public Dictionary<uint, CogoPoint> CogoPointLookup { get; set; }

        /// <summary>
        /// Maps point number to borehole number. CreateNodeFromTinVertex throws
        /// KeyNotFoundException for any vertex whose number is missing here.
        /// </summary>
        public Dictionary<uint, string> BoreholeNumberLookup { get; set; }

        /// <summary>
        /// Keys are compared case-insensitively. When boreholes share a BoringId, the first one in
        /// the input list is kept.
        /// </summary>
        public Dictionary<string, Borehole> BoreholeLookup { get; set; }

        /// <summary>
        /// Built by inverting BoreholeNumberLookup, so if two point numbers share a borehole
        /// number, ToDictionary makes the constructor throw.
        /// </summary>
        public Dictionary<string, uint> C3DPointNumberLookup { get; set; }

        /// <summary>
        /// Filled from each filtered point's RawDescription in the same order as
        /// C3DPointNumbersToBuildGraphFrom, so equal indexes refer to the same point.
        /// </summary>
        public List<string> BoreholeNumbersToBuildGraphFrom { get; set; }

        public List<uint> C3DPointNumbersToBuildGraphFrom { get; set; }

        public TinSurface MasterSurface { get; set; }

        /// <summary>
        /// The closed 2D outline of the master surface, offset one drawing unit outward. It is
        /// registered with the document's object disposer.
        /// </summary>
        public Polyline SurfaceBorderOffset { get; set; }

        public Graph MasterGraph { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Prepares the borehole lookups used to build the master graph.
        /// </summary>
        /// <param name="landServices"></param>
        /// <param name="allBoreholes"></param>
        /// <param name="buildSettings"></param>
        public GraphService(LandServices landServices, List<Borehole> allBoreholes, BuildLensSurfaceSettings buildSettings)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _buildSettings = buildSettings;

            // The same filtered point group feeds both the lookups below and the build lists
            // further down.
            var pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            CogoPointLookup = _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(pointGroup); //get points that will be used for borehole filtering
            BoreholeNumberLookup = _landServices.PointGroupManager.GetPointNumberLookup(pointGroup); //get borehole numbers by point number from the points group
            BoreholeLookup = allBoreholes.GroupBy(o => o.BoringId, StringComparer.InvariantCultureIgnoreCase)
                                            .ToDictionary(o => o.Key, o => o.First(), StringComparer.InvariantCultureIgnoreCase);
            C3DPointNumberLookup = BoreholeNumberLookup.ToDictionary(o => o.Value, o => o.Key);

            //get the point group that will be used to build the graph
            pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            BoreholeNumbersToBuildGraphFrom = new List<string>();
            C3DPointNumbersToBuildGraphFrom = new List<uint>();
            foreach (var item in _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(pointGroup))
            {
                C3DPointNumbersToBuildGraphFrom.Add(item.Key);
                BoreholeNumbersToBuildGraphFrom.Add(item.Value.RawDescription);
            }
                
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a master graph that will be used to find the lens polylines.
        /// Starts with a master surface that is hidden.  Uses all the points (borings) from the filtered point group.
        /// Then creates a master graph using the algorithm from
        /// https://stackoverflow.com/questions/3706041/efficient-directed-graph-structure-for-both-edge-and-node-traversal
        /// </summary>
        public void CreateMasterGraph()
        {
            #region create master surface
            // The hidden style keeps the helper TIN out of sight; it is used only for its
            // triangulation.
            var primarySurfaceStyle = _landServices.GetHiddenSurfaceStyle();
            this.MasterSurface = CreateMasterSurfaceFromPointGroup(primarySurfaceStyle);
            #endregion

            #region create master graph structure
            Polyline3d masterHull = null;
            // Extracting the plan border can return several polylines. Each one is erased from the
            // drawing, and the longest is kept as the hull whose vertices trace the surface
            // outline.
            foreach (ObjectId id in this.MasterSurface.ExtractBorder(SurfaceExtractionSettingsType.Plan))
            {
                var borderPolyline = id.GetObject(OpenMode.ForRead) as Polyline3d;
                borderPolyline.UpgradeOpen();
                borderPolyline.Erase();

                if (masterHull == null || borderPolyline.Length > masterHull.Length)
                {
                    masterHull = borderPolyline;
                }
            }

            _docService.ObjectDisposer.Add(masterHull);

            var surfaceBorderPolyline = new Polyline();
            _docService.ObjectDisposer.Add(surfaceBorderPolyline);

            var j = 0;
            // Hull vertices may be enumerated as ObjectIds or as vertex objects, so both forms are
            // handled. Each vertex is flattened to 2D with zero bulge and width.
            foreach (var objVertex in masterHull)
            {
                PolylineVertex3d vertex = null;
                if (objVertex is ObjectId)
                {
                    var tempId = (ObjectId)objVertex;
                    vertex = tempId.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                }
                else
                {
                    vertex = objVertex as PolylineVertex3d;
                }

                surfaceBorderPolyline.AddVertexAt(j++, vertex.Position.Convert2d(), 0d, 0d, 0d);
            }

            surfaceBorderPolyline.Closed = true;

            // Offset can return more than one curve; only the first one is kept.
            this.SurfaceBorderOffset = surfaceBorderPolyline
                                            .Offset(1, PolylineExtensions.OffsetSide.Out)
                                            .First();
            _docService.ObjectDisposer.Add(this.SurfaceBorderOffset);

            // Nodes are created first because edge and face creation look up their end points in
            // NodeLookup.
            this.MasterGraph = new Graph("Master");
            //create the nodes
            foreach (TinSurfaceVertex tinVertex in this.MasterSurface.Vertices)
            {
                var newNode = this.CreateNodeFromTinVertex(tinVertex);
                this.MasterGraph.NodeLookup.Add(newNode.Id, newNode);

                //see if it is on the border
                var p3d1 = newNode.TopLocation.Convert3d();
                // The distance is measured against the hull before the offset. A vertex 0.005 off
                // the outline is marked as a border node, while one 0.02 inside is not.
                var p3d2 = surfaceBorderPolyline.GetClosestPointTo(p3d1, false);

                if (p3d2.DistanceTo(p3d1) < 0.01)
                {
                    newNode.IsBorderNode = true;
                }
            }

            // Each TIN vertex's neighbours become LinkedNodes, and the shortest distance to one of
            // them is kept. That distance stays null for a vertex with no neighbours.
            foreach (Node centerNode in this.MasterGraph.NodeLookup.Values)
            {
                double? nearestDistance = null;
                foreach (TinSurfaceVertex tinVertex in centerNode.TinVertex.Vertices)
                {
                    var linkedLocation = tinVertex.Location;
                    // The elevation holds the point number, so casting it to uint and formatting
                    // it gives the node key. For example, elevation 1057.0 gives "1057".
                    string id = ((uint)linkedLocation.Z).ToString();
                    var linkedNode = this.MasterGraph.NodeLookup[id];
                    centerNode.LinkedNodes.Add(linkedNode);

                    var distance = centerNode.TopLocation.GetDistanceTo(linkedNode.TopLocation);
                    if (!nearestDistance.HasValue || distance < nearestDistance)
                    {
                        nearestDistance = distance;
                    }
                }

                centerNode.NearestLinkedNodeDistance = nearestDistance;
            }

            //create edges
            foreach (TinSurfaceTriangle tinTriangle in this.MasterSurface.Triangles)
            {
                // A TIN edge shared by two triangles is met twice. On the second visit
                // GetCreateEdgeFromTinEdge returns the stored Edge, so each TIN edge becomes
                // exactly one Edge.
                var edge1 = this.GetCreateEdgeFromTinEdge(tinTriangle.Edge1);
                var edge2 = this.GetCreateEdgeFromTinEdge(tinTriangle.Edge2);
                var edge3 = this.GetCreateEdgeFromTinEdge(tinTriangle.Edge3);

                //create the face asscoiated with this triangle
                var face = this.GetCreateFaceFromTinTriangle(tinTriangle, edge1, edge2, edge3);
            }

            //create face connections
            foreach (Edge edge in this.MasterGraph.EdgeLookup.Values)
            {
                // Runs only after every face exists. Each edge's triangles are resolved with the
                // same Vertex1,Vertex2,Vertex3 key that GetCreateFaceFromTinTriangle stored, and a
                // key built in any other order would throw on lookup.
                var tinEdge = edge.TinEdge;
                var tinTriangle = tinEdge.Triangle1;
                var d = tinTriangle.Vertex1.Location;
                string id1 = ((uint)d.Z).ToString();
                d = tinTriangle.Vertex2.Location;
                string id2 = ((uint)d.Z).ToString();
                d = tinTriangle.Vertex3.Location;
                string id3 = ((uint)d.Z).ToString(); ;

                var faceId1 = string.Format("{0},{1},{2}", id1, id2, id3);
                var face1 = this.MasterGraph.FaceLookup[faceId1];
                edge.Face1 = face1;

                // Triangle2 is null on an outline edge that belongs to a single triangle, and
                // Face2 is left unset there.
                tinTriangle = tinEdge.Triangle2;
                if (tinTriangle != null)
                {
                    d = tinTriangle.Vertex1.Location;
                    id1 = ((uint)d.Z).ToString(); ;
                    d = tinTriangle.Vertex2.Location;
                    id2 = ((uint)d.Z).ToString(); ;
                    d = tinTriangle.Vertex3.Location;
                    id3 = ((uint)d.Z).ToString(); ;

                    var faceId2 = string.Format("{0},{1},{2}", id1, id2, id3);

                    var face2 = this.MasterGraph.FaceLookup[faceId2];
                    edge.Face2 = face2;
                }
            }

            // Ordering runs last, once every node's linked node, edge and face lists are complete.
            foreach (var node in this.MasterGraph.NodeLookup.Values)
            {
                node.SetObjectsInCCWOrder();
            }
            #endregion
        }

        /// <summary>
        /// Recovers the point number from the vertex elevation, then maps it to the borehole number
        /// and on to the Borehole. A missing key in either lookup throws.
        /// </summary>
        private Node CreateNodeFromTinVertex(TinSurfaceVertex tinVertex)
        {
            uint c3dPointNumber = (uint)tinVertex.Location.Z;
            var boringId = this.BoreholeNumberLookup[c3dPointNumber];
            var borehole = this.BoreholeLookup[boringId];
            var node = new Node(tinVertex, c3dPointNumber, borehole);
            return node;
        }

        /// <summary>
        /// Keys an edge as "a,b" in TIN vertex order and checks both directions. An edge stored as
        /// "1057,1060" is therefore found again when a neighbouring triangle reports it as 1060 to
        /// 1057. A new edge is added to the LinkedEdges of both end nodes.
        /// </summary>
        private Edge GetCreateEdgeFromTinEdge(TinSurfaceEdge tinEdge)
        {
            string id1, id2, edgeId1, edgeId2;
            var p = tinEdge.Vertex1.Location;
            id1 = ((uint)p.Z).ToString();

            p = tinEdge.Vertex2.Location;
            id2 = ((uint)p.Z).ToString();

            edgeId1 = id1 + "," + id2; //edge 1 will use the table key that the edge was saved with
            edgeId2 = id2 + "," + id1; //will also try to find the table key if saved in the reverse direction

            if (this.MasterGraph.EdgeLookup.ContainsKey(edgeId1))
            {
                return this.MasterGraph.EdgeLookup[edgeId1];
            }

            if (this.MasterGraph.EdgeLookup.ContainsKey(edgeId2))
            {
                return this.MasterGraph.EdgeLookup[edgeId2];
            }


            var node1 = this.MasterGraph.NodeLookup[id1];
            var node2 = this.MasterGraph.NodeLookup[id2];
            var edge = new Edge(tinEdge, node1, node2);
            this.MasterGraph.EdgeLookup.Add(edgeId1, edge);
            node1.LinkedEdges.Add(edge);
            node2.LinkedEdges.Add(edge);

            return edge;
        }

        /// <summary>
        /// Keys a face by its three point numbers in TIN vertex order. A repeated call for the same
        /// triangle returns the stored face. A new face is stored and added to the LinkedFaces of
        /// all three nodes.
        /// </summary>
        private Face GetCreateFaceFromTinTriangle(TinSurfaceTriangle tinTriangle, Edge edge1, Edge edge2, Edge edge3)
        {
            string id1, id2, id3, faceId;
            var p = tinTriangle.Vertex1.Location;
            id1 = ((uint)p.Z).ToString(); ;

            p = tinTriangle.Vertex2.Location;
            id2 = ((uint)p.Z).ToString(); ;

            p = tinTriangle.Vertex3.Location;
            id3 = ((uint)p.Z).ToString(); ;

            faceId = string.Format("{0},{1},{2}", id1, id2, id3);
            if (this.MasterGraph.FaceLookup.ContainsKey(faceId)) //do not look for other sequences of this face.  These triangles are oriented the same way thus ID1->ID2->ID3 will be the same
            {
                return this.MasterGraph.FaceLookup[faceId];
            }

            var node1 = this.MasterGraph.NodeLookup[id1];
            var node2 = this.MasterGraph.NodeLookup[id2];
            var node3 = this.MasterGraph.NodeLookup[id3];
            var face = new Face(tinTriangle, node1, node2, node3, edge1, edge2, edge3);
            this.MasterGraph.FaceLookup.Add(faceId, face);
            node1.LinkedFaces.Add(face);
            node2.LinkedFaces.Add(face);
            node3.LinkedFaces.Add(face);

            face.Edge1 = edge1;
            face.Edge2 = edge2;
            face.Edge3 = edge3;
            return face;
        }

        /// <summary>
        /// Rebuilds the helper point group and surface from scratch on each call. An existing group
        /// is emptied and an existing surface with the same name is erased, so repeated runs do not
        /// pile up points or surfaces.
        /// </summary>
        private Autodesk.Civil.DatabaseServices.TinSurface CreateMasterSurfaceFromPointGroup(SurfaceStyle surfaceStyle)
        {
            //create a point group for the surface
            string pointGroupName = "GM - Subsurface Triangle Points";
            var hiddenPointStyle = _landServices.PointGroupManager.GetHiddenPointStyle();
            var hiddenPointLabelStyle = _landServices.PointGroupManager.GetHiddenPointLabelStyle();
            var pointGroup = _landServices.PointGroupManager.GetPointGroup(pointGroupName);
            if (pointGroup == null)
            {
                pointGroup = _landServices.PointGroupManager.CreatePointGroup(pointGroupName, 
                                            hiddenPointStyle.Name, hiddenPointLabelStyle.Name, pointGroupName.Replace(':', '-'), 173, 173, 173, true);
            }
            else
            {
                _landServices.PointGroupManager.EmptyPointGroup(pointGroup, true);
            }

            //Add the points into the appropriate point group, create Cogo Borings using the original C3D CogoPoint so we can get that point number as Elevation
            //create cogo points on top of all filtered borings
            var points = _landServices.CivilDoc.CogoPoints;
            var pointsToAdd = new List<uint>();
            foreach (var item in BoreholeNumberLookup)
            {
                if (CogoPointLookup.TryGetValue(item.Key, out CogoPoint point)) //key should be the C3D cogo point number
                {
                    // Copies the filtered point's easting and northing but uses its point number
                    // as the elevation. The new point gets its own number, while the surface
                    // vertex still carries the original one.
                    var coordinates = new Point3d(point.Easting, point.Northing, point.PointNumber);
                    
                    var returnId = points.Add(coordinates, false); //overloads has the description option, but dont' want it to break so make new point
                    var newPoint = returnId.GetObject(OpenMode.ForWrite) as CogoPoint;
                    newPoint.StyleId = ObjectId.Null;
                    newPoint.LabelStyleId = ObjectId.Null;
                    pointsToAdd.Add(newPoint.PointNumber);
                }
            }

            //add new borings to point group
            _landServices.PointGroupManager.SetPointGroupPoints(pointGroup, pointsToAdd);

            #region create master surface and style
            string surfaceName = "GM - Subsurface Triangles Graph";
            var surface = _landServices.GetSurface(surfaceName);
            if (surface != null)
            {
                if (!surface.IsWriteEnabled)
                {
                    surface.UpgradeOpen();
                }

                surface.Erase();
            }

            // The surface is built from the refilled point group, so only points that matched both
            // lookups become vertices.
            surface = _landServices.CreateSurface(surfaceName, pointGroup);
            surface.StyleId = surfaceStyle.Id;

            // The surface is filed under the root surface folder and then tagged in xdata as the
            // triangles-graph surface, together with its style name.
            var geotechModelerRootSurfaceFolder = _landServices.GetOrCreateGeotechModelerRootSurfaceFolder(true);
            geotechModelerRootSurfaceFolder.AddEntity(surface.ObjectId);

            //set key elevation data to xdata
            XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.TrianglesGraph, surfaceStyle.Name));
            #endregion



            //only need to remove small triangles at the edge
            if (_buildSettings.TrimEdgeTriangles)
            {
                if (_buildSettings.EdgeTrianglesUseTrimmedMean)
                {
                    var edgeFilteredEdges = new List<double>();
                    var evalutedEdges = new List<TinSurfaceEdge>();
                    foreach (TinSurfaceTriangle triangle in surface.Triangles)
                    {
                        var edge = triangle.Edge1;
                        if (edge != null && !evalutedEdges.Contains(edge))
                        {
                            var p201 = edge.Vertex1.Location.Convert2d();
                            var p202 = edge.Vertex2.Location.Convert2d();
                            var vect = p201.GetVectorTo(p202);
                            edgeFilteredEdges.Add(vect.Length);
                        }
                    }

                    edgeFilteredEdges.Sort();
                    int count = edgeFilteredEdges.Count;
                    var averageEdgeTriangleLength = edgeFilteredEdges.Average(o => o);
                    var maxEdgeTriangleLength = edgeFilteredEdges.Last();
                    var middleIndex = (int)Math.Ceiling(edgeFilteredEdges.Count / 2.0);
                    
                    var trimmedEdgeFilteredEdges = new List<double>();
                    var discardedEdges = new List<double>();
                    foreach (var item in edgeFilteredEdges)
                    {
                        if (Math.Abs(averageEdgeTriangleLength - item) > count) //remove a value that is too far off the mean, an outlier
                        {
                            discardedEdges.Add(item);
                            continue;
                        }

                        trimmedEdgeFilteredEdges.Add(item);
                    }
                }
                else //calculate based on fixed value
                {
                    // Fixed-length trimming: once the surface is rebuilt below, triangles longer
                    // than EdgeTrianglesMaximumLength are left out.
                    surface.BuildOptions.MaximumTriangleLength = _buildSettings.EdgeTrianglesMaximumLength;
                    surface.BuildOptions.UseMaximumTriangleLength = true;
                }
            }

            // Rebuild applies the refilled point group and any build options set above. The
            // vertices, edges and triangles of the returned surface feed CreateMasterGraph.
            surface.Rebuild();
            return surface;
        }
        #endregion
    }
}
