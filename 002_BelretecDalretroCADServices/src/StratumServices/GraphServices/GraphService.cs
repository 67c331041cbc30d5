/*
 * Builds a triangulated graph over the boreholes and picks a matching of their strata along its
 * edges. The constructor loads point-number and borehole lookups from the filtered borehole point
 * group. BuildSubstrataGraphs then makes a hidden TIN surface whose point elevations carry point
 * numbers, turns each triangle into a face of the master graph, copies that graph for the filtered
 * point numbers, and sets a strata scheme on the edges returned by GetEdgesByWeight before
 * building the stratum graphs. The public properties are only filled after that call, and
 * EraseTemporarySurfaceData removes the helper surface and point group.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using static Belretec.Dalretro.CADServices.ValueObjects.GmSurfaceType;


namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices
{
    public class GraphService
    {
        private AcadDocumentService _docService;
        private LandServices _landServices;

        private Dictionary<uint, CogoPoint> _cogoPointLookup; //Lookup to get CogoPoint by PointNumber
        private Dictionary<uint, string> _boreholeNumberLookup; //Lookup to get borehole number from C3D Point Number
        private Dictionary<string, Borehole> _boreholeLookup; //Lookup that takes BoringId and returns Borehole object.
        private Dictionary<string, uint> _C3DPointNumberLookup; //Lookup to get Point Number from borehole Id

        /// <summary>
        /// Both lists are filled in the same loop, so index i in each refers to the same filtered
        /// point.
        /// </summary>
        private List<string> _boreholeNumbersToBuildGraphFrom;
        private List<uint> _C3DPointNumbersToBuildGraphFrom;

        private StratumDefinitionCollection _stratumDefColl;
        private TinSurface _masterSurface;
        /// <summary>
        /// _masterGraph holds a face for every triangle of the master surface; _workAreaGraph is
        /// made from it by GetCopy with the filtered point numbers.
        /// </summary>
        private SubsurfaceGraph _masterGraph;
        private SubsurfaceGraph _workAreaGraph;
        private List<StratumGraph> _stratumGraphs;

        public GraphService(LandServices landServices, List<Borehole> allBoreholes)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            var allPointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            _cogoPointLookup = _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(allPointGroup);
            _boreholeNumberLookup = _landServices.PointGroupManager.GetPointNumberLookup(allPointGroup);
            // Boreholes are keyed by BoringId ignoring case; when several share an id, only the
            // first in allBoreholes is kept, so ToDictionary never meets a duplicate key.
            _boreholeLookup = allBoreholes.GroupBy(o => o.BoringId, StringComparer.InvariantCultureIgnoreCase).ToDictionary(o => o.Key, o => o.First(), StringComparer.InvariantCultureIgnoreCase);
            // Inverts the point-number lookup so a borehole number gives its point number; these
            // string keys compare by default ordinal rules, and a borehole number held by two
            // points makes ToDictionary throw.
            _C3DPointNumberLookup = _boreholeNumberLookup.ToDictionary(o => o.Value, o => o.Key);

            // Determine how to create the graph and strata sets.  Generally, this is filtered
            var filteredPointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            _boreholeNumbersToBuildGraphFrom = new List<string>();
            _C3DPointNumbersToBuildGraphFrom = new List<uint>();
            foreach (var cp in _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(filteredPointGroup))
            {
                _C3DPointNumbersToBuildGraphFrom.Add(cp.Key);
                // The point's raw description is taken as its borehole number.
                _boreholeNumbersToBuildGraphFrom.Add(cp.Value.RawDescription);
            }
        }

        /// <summary>
        /// These properties stay null until BuildSubstrataGraphs has run.
        /// </summary>
        public SubsurfaceGraph MasterGraph { get { return _masterGraph; } }
        public SubsurfaceGraph WorkAreaGraph { get { return _workAreaGraph; } }
        public List<StratumGraph> StratumGraphs { get { return _stratumGraphs; } }
        public StratumDefinitionCollection StratumDefinitionCollection { get { return _stratumDefColl; } }

        /// <summary>
        /// Removes the helper TIN surface and point group made by
        /// CreateMasterSurfaceFromPointGroup; each part is handled only when found, so with neither
        /// present the call does nothing.
        /// </summary>
        public void EraseTemporarySurfaceData()
        {
            //Erase existing Triangle Graph surface
            var surface = _landServices.GetSurface("GM - Subsurface Triangles Graph");
            if (surface != null)
            {
                if (surface.IsWriteEnabled == false)
                {
                    surface.UpgradeOpen();
                }

                surface.Erase();
            }
            //Erase existing Triangle Graph PointGroup
            var surfacePointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Subsurface Triangle Points");
            if (surfacePointGroup != null)
            {
                _landServices.CivilDoc.PointGroups.Remove(surfacePointGroup.ObjectId);
            }
            if (surfacePointGroup != null)
            {
                _landServices.PointGroupManager.EmptyPointGroup(surfacePointGroup, true);
                if (surfacePointGroup.IsWriteEnabled == false)
                {
                    surfacePointGroup.UpgradeOpen();
                }
                surfacePointGroup.Erase();
            }
        }

        /// <summary>
        /// Builds the stratum (substrata) graphs that represent triangles along our lateral borehole edges.
        /// </summary>
        /// <param name="geologyField"></param>
        /// <param name="createBottomOfBoreholeSurface"></param>
        /// <param name="isDynamicDifferential"></param>
        public void BuildSubstrataGraphs(string geologyField, bool createBottomOfBoreholeSurface, bool isDynamicDifferential)
        {
            // The master graph must be built first because CreateWorkAreaGraph copies
            // _masterGraph; every call rebuilds both, along with the helper surface and point
            // group.
            CreateMasterGraph();
            CreateWorkAreaGraph(_masterGraph);

            //Add "Borehole Bottom" stratum at max length from all boreholes
            if (createBottomOfBoreholeSurface == true)
            {
                // The bottom stratum is added only when the deepest borehole reaches at least
                // 0.01; Max throws on an empty sequence, so _boreholeLookup must hold at least one
                // borehole.
                if (_boreholeLookup.Values.Select(o => o.TotalDepth).Max() >= 0.01)
                {
                    foreach (var borehole in _boreholeLookup.Values)
                    {
                        if (borehole.Strata != null)
                        {
                            // The stratum starts at the borehole's total depth and is appended to
                            // its Strata list, changing the caller's Borehole objects, so each
                            // call with the flag set appends another; boreholes with null Strata
                            // are skipped.
                            Stratum stratum = new Stratum
                            {
                                ProjectId = borehole.ProjectId,
                                BoringId = borehole.BoringId,
                                TopDepth = borehole.TotalDepth,
                                LegendCode = "Borehole Bottom",
                                GeologyCode1 = "Borehole Bottom",
                                GeologyCode2 = "Borehole Bottom",
                                BGSCode = "Borehole Bottom",
                                HatchStyle = new GeologyHatchStyle { HatchColor = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255) }
                            };
                            borehole.Strata.Add(stratum);
                        }
                    }
                }
            }

            // GenerateStrataSchemes reads _stratumDefColl, so this assignment has to come before
            // it.
            _stratumDefColl = new StratumDefinitionCollection(_boreholeLookup, _workAreaGraph, geologyField, isDynamicDifferential);
            GenerateStrataSchemes(_workAreaGraph);
            // Stratum graphs are built from the work area graph only after its edges have had
            // their strataScheme set.
            var strataGraphBuilder = new StratumGraphBuilder(_workAreaGraph);
            _stratumGraphs = strataGraphBuilder.BuildStratumGraphs();

            // Remove .1 suffix if exists (ASFW-3794)
            string bottomOfBoreholeSurfaceName = "Borehole Bottom.1";
            // Only the first stratum graph with that exact name is renamed; if none has it,
            // nothing changes.
            var stratumGraph = _stratumGraphs.Where(o => o.Name == bottomOfBoreholeSurfaceName).FirstOrDefault();
            if (stratumGraph != null)
            {
                stratumGraph.Name = "Borehole Bottom";
            }

        }





        /// <summary>
        /// Master Graph: Triangles created from GeologyCodes.
        /// </summary>
        /// <returns></returns>
        SubsurfaceGraph CreateMasterGraph()
        {
            var hiddenStyle = _landServices.GetHiddenSurfaceStyle();
            // The master surface gets the hidden style, and its triangles become the faces of the
            // graph.
            _masterSurface = CreateMasterSurfaceFromPointGroup(hiddenStyle);

            _masterGraph = new SubsurfaceGraph();
            foreach (TinSurfaceTriangle triangle in _masterSurface.Triangles)
            {

                var vertex1 = triangle.Vertex1;
                uint pointId1 = (uint)vertex1.Location.Z; //Z is used to store PointId
                // CreateMasterSurfaceFromPointGroup sets each copied point's elevation to its
                // source point number, so casting Z back gives a key of _boreholeNumberLookup; for
                // example a vertex at Z 1042 maps through entry 1042 to its borehole number, and a
                // Z with no entry makes the indexer throw KeyNotFoundException.
                var boringId1 = _boreholeNumberLookup[pointId1];
                SubsurfaceNode node1 = new SubsurfaceNode(vertex1.Location.X, vertex1.Location.Y, pointId1, boringId1);

                var vertex2 = triangle.Vertex2;
                uint pointId2 = (uint)vertex2.Location.Z; //Z is used to store PointId
                var boringId2 = _boreholeNumberLookup[pointId2];
                SubsurfaceNode node2 = new SubsurfaceNode(vertex2.Location.X, vertex2.Location.Y, pointId2, boringId2);

                var vertex3 = triangle.Vertex3;
                uint pointId3 = (uint)vertex3.Location.Z; //Z is used to store PointId 
                var boringId3 = _boreholeNumberLookup[pointId3];
                SubsurfaceNode node3 = new SubsurfaceNode(vertex3.Location.X, vertex3.Location.Y, pointId3, boringId3);

                //Create edges and face
                SubsurfaceEdge 
                    edge1 = CreateEdge(node1, node2), 
                    edge2 = CreateEdge(node2, node3), 
                    edge3 = CreateEdge(node3, node1);
                // The edges follow the vertex order 1→2, 2→3, 3→1, closing the face over its three
                // nodes.
                SubsurfaceFace face = new SubsurfaceFace(edge1, edge2, edge3);

                _masterGraph.InsertFace(face);
            }

            return _masterGraph;
        }

        /// <summary>
        /// Rebuilds the helper point group and TIN surface from scratch: the group is created or
        /// emptied, filled with fresh copies of the borehole points, and any surface of that name
        /// is erased and created again from the group, then styled, put in the root folder and
        /// tagged in xdata.
        /// </summary>
        public TinSurface CreateMasterSurfaceFromPointGroup(SurfaceStyle surfaceStyle)
        {
            var pointGroupName = "GM - Subsurface Triangle Points";
            const int r = 173, g = 173, b = 173;
            var hiddenPointStyle = _landServices.PointGroupManager.GetHiddenPointStyle();
            var hiddenLabelStyle = _landServices.PointGroupManager.GetHiddenPointLabelStyle();

            var pointGroupTriangles = _landServices.PointGroupManager.GetPointGroup(pointGroupName);

            if (pointGroupTriangles == null) //If it doesn't exist, create it.
            {
                // The name contains no ':', so the Replace leaves it unchanged.
                pointGroupTriangles = _landServices.PointGroupManager.CreatePointGroup(pointGroupName, hiddenPointStyle.Name, hiddenLabelStyle.Name, pointGroupName.Replace(':', '-'), r, g, b, true);
            }
            else //If it does exist, purge existing points
            {
                _landServices.PointGroupManager.EmptyPointGroup(pointGroupTriangles, true);
            }

            CogoPointCollection cogoPoints = _landServices.CivilDoc.CogoPoints;

            var newCogoPointList = new List<uint>(); //Flat list of uint with point numbers.

            //Add all CogoPoints for all boreholes to PointGroup
            foreach (var kvp in _boreholeNumberLookup)
            {
                // Only create a cogo point if it exists, if the borehole wasn't included it won't exist.
                if (_cogoPointLookup.TryGetValue(kvp.Key, out CogoPoint  cogoPoint))
                {
                    // The copy keeps the source point's easting and northing but takes the source
                    // point number as its elevation, which is what CreateMasterGraph later reads
                    // back from the triangle vertices.
                    var newCogoPointId = cogoPoints.Add(new Point3d(cogoPoint.Easting, cogoPoint.Northing, cogoPoint.PointNumber), false);
                    CogoPoint newCogoCopy = (CogoPoint)newCogoPointId.GetObject(global::Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false);
                    newCogoCopy.StyleId = global::Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
                    newCogoCopy.LabelStyleId = global::Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
                    // The copy's own point number is collected, not the source's, because the
                    // helper group must hold the copies.
                    newCogoPointList.Add(newCogoCopy.PointNumber);
                }
            }

            _landServices.PointGroupManager.SetPointGroupPoints(pointGroupTriangles, newCogoPointList);

            var tinSurfaceName = "GM - Subsurface Triangles Graph";
            // Any earlier surface with this name is erased before a new one is created under the
            // same name.
            var masterTrianglesGraph = _landServices.GetSurface(tinSurfaceName);
            if (masterTrianglesGraph != null)
            {
                if (masterTrianglesGraph.IsWriteEnabled == false)
                {
                    masterTrianglesGraph.UpgradeOpen();
                }
                masterTrianglesGraph.Erase();
            }

            masterTrianglesGraph = _landServices.CreateSurface(tinSurfaceName, pointGroupTriangles);

            masterTrianglesGraph.StyleId = surfaceStyle.Id;
            //To view these surfaces in Prospector, we need to call the overload that accepts a folder. This will put the surface in the root.
            var rootFolder = _landServices.GetOrCreateGeotechModelerRootSurfaceFolder(true);
            rootFolder.AddEntity(masterTrianglesGraph.ObjectId);
            // Records the TrianglesGraph surface type and the style name in the surface's xdata.
            XDataRepository.SaveTinSurfaceProperties(_docService, masterTrianglesGraph, new GmSurfaceProperties(TrianglesGraph, surfaceStyle.Name));

            return masterTrianglesGraph;
        }



        /// <summary>
        /// Filtered Graph: This is the master graph that has had points removed that are outside of the filtered boreholes.
        /// </summary>
        SubsurfaceGraph CreateWorkAreaGraph(SubsurfaceGraph masterGraph)
        {
            // Depends on CreateMasterGraph having run, and it replaces _workAreaGraph as well as
            // returning it.
            _workAreaGraph = masterGraph.GetCopy(_C3DPointNumbersToBuildGraphFrom);
            return _workAreaGraph;
        }


        /// <summary>
        /// Calculates Cartesian distance between Nodes 1 and 2
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        private SubsurfaceEdge CreateEdge(SubsurfaceNode node1, SubsurfaceNode node2)
        {
            // Only X and Y are used, so the weight is plan distance: nodes at (0,0) and (3,4) give
            // sqrt(9 + 16) = 5.
            var deltaXSquared = Math.Pow(node1.XCoord - node2.XCoord, 2);
            var deltaYSquared = Math.Pow(node1.YCoord - node2.YCoord, 2);
            double weight = Math.Sqrt(deltaXSquared + deltaYSquared);
            return new SubsurfaceEdge(node1, node2, weight);
        }

        private void GenerateStrataSchemes(SubsurfaceGraph workAreaGraph)
        {
            // For each edge, the strata of its two boreholes are paired by equal Name, with
            // indices rising on both sides, into every possible scheme; GetBestMatch keeps the
            // first scheme with the most pairs, or null when no names match.
            foreach (var edge in workAreaGraph.GetEdgesByWeight())
            {
                //Get stratums for edge
                List<StratumDefinition> stratums1 = _stratumDefColl.GetStratums(edge.Node1.BoringId);
                List<StratumDefinition> stratums2 = _stratumDefColl.GetStratums(edge.Node2.BoringId);

                //Build scheme builder object
                var ssb = new StrataSchemeBuilder(stratums1, stratums2);

                //Build Schemes
                ssb.BuildSchemes();

                //Get Best Match
                edge.strataScheme = ssb.GetBestMatch();
            }
        }


    }
}
