/*
 * Builds geological lens outlines and stratum surfaces in Civil 3D from borehole points. The
 * second constructor indexes the filtered borehole point group. CreateMasterGraph then
 * triangulates copies of those points into a hidden TIN whose vertex Z holds each source point
 * number, and mirrors it as a node, edge and face graph. Each public builder copies that graph,
 * loads one stratum onto its nodes, links boring nodes to matched neighbours or adds insert and
 * extension nodes, and groups connected nodes. It then either traces each group's outline from
 * cells made of edge midpoints and triangle centroids (the GenerateLensBoundaries methods) or
 * chains boundary nodes into feature lines that bound top and base TIN surfaces built from
 * breaklines (BuildStratumSurfaces). Builders set _buildSettings and _topSurface before
 * CreateMasterGraph runs, and first erase earlier output whose names start with the stratum
 * prefix.
 */
using Belretec.Dalretro.CADServices.Dialogs;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using GeometryExtensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Belretec.Dalretro.CADServices.Lensing
{
    /// <summary>
    /// Holds one build's state: lookups filled by the second constructor, the settings and top
    /// surface set by whichever builder runs, and the master TIN, border offset and graph made by
    /// CreateMasterGraph. Every builder overwrites these fields at its start, so calls share and
    /// replace them rather than keeping separate copies.
    /// </summary>
    public class LensingService_Ver1
    {
        private AcadDocumentService _docService;
        private LandServices _landServices;
        /// <summary>
        /// Set at the start of each builder; CreateMasterSurfaceFromPointGroup and the node
        /// calculators read it, so it must be assigned before CreateMasterGraph runs.
        /// </summary>
        private BuildLensSurfaceSettings _buildSettings;
        /// <summary>
        /// Optional ground surface used by CalculateInsertNode for the elevation at a new point;
        /// when it is null or its lookup throws, the start node's stratum ground elevation is used
        /// instead.
        /// </summary>
        private TinSurface _topSurface = null;
        /// <summary>
        /// Point number to CogoPoint for the filtered borehole group;
        /// CreateMasterSurfaceFromPointGroup copies each listed point's easting and northing from
        /// it.
        /// </summary>
        private Dictionary<uint, CogoPoint> _cogoPointLookup;
        /// <summary>
        /// Point number to borehole id; its values must be keys of _boreholeLookup, since
        /// CreateNodeFromTinVertex chains the two lookups and throws KeyNotFoundException on a
        /// miss.
        /// </summary>
        private Dictionary<uint, string> _boreholeNumberLookup;
        /// <summary>
        /// Borehole id to Borehole, compared without regard to case; where ids repeat, the first
        /// borehole in the input list wins.
        /// </summary>
        private Dictionary<string, Borehole> _boreholeLookup;
        /// <summary>
        /// Inverse of _boreholeNumberLookup, from borehole id back to point number.
        /// </summary>
        private Dictionary<string, uint> _C3DPointNumberLookup;
        /// <summary>
        /// Raw descriptions of the borehole group's points, filled in the same order as the point
        /// numbers in the next list, so index i in both lists refers to one point.
        /// </summary>
        private List<string> _boreholeNumbersToBuildGraphFrom;
        private List<uint> _C3DPointNumbersToBuildGraphFrom;
        /// <summary>
        /// Hidden TIN built from copies of the borehole points whose vertex Z holds the source
        /// point number, not an elevation; the graph reads node ids back from that Z.
        /// </summary>
        private TinSurface _masterSurface;
        /// <summary>
        /// Plan outline of _masterSurface offset outward by one unit; CalculateExtensionNode drops
        /// any extension point that lands inside it.
        /// </summary>
        private Polyline _surfaceBorderOffset;
        /// <summary>
        /// Node, edge and face graph of _masterSurface; builders take GetCopy() of it, load stratum
        /// data onto the copy, and dispose that copy when done.
        /// </summary>
        private Graph _masterGraph;
        /// <summary>
        /// _stopwatch and _statusDiag come only from the second constructor; BuildStratumSurfaces
        /// reads both, so it needs that constructor.
        /// </summary>
        private Stopwatch _stopwatch;
        /// <summary>
        /// Start mark of the step being timed; status lines print the stopwatch's elapsed time
        /// minus this mark.
        /// </summary>
        private TimeSpan _elapsedTime;
        private StatusDialog _statusDiag;
        /// <summary>
        /// Stays ObjectId.Null when the lens boundary feature line style is missing; new feature
        /// lines then keep their default style.
        /// </summary>
        private ObjectId _featureLineStyleId = ObjectId.Null;

        /// <summary>
        /// Sets only the document and land services; the lookups stay null, so building nodes
        /// through this instance throws until they are filled, which only the other constructor
        /// does.
        /// </summary>
        public LensingService_Ver1(LandServices landServices)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
        }

        /// <summary>
        /// Indexes the borehole points and boreholes the graph is built from. Every point in the
        /// filtered group must map to a borehole id present in allBoreholes, or
        /// CreateNodeFromTinVertex throws later.
        /// </summary>
        public LensingService_Ver1(LandServices landServices, List<Borehole> allBoreholes, Stopwatch stopwatch, StatusDialog statusDiag)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _stopwatch = stopwatch;
            _statusDiag = statusDiag;

            // Both lookups are keyed by point number, the same value CreateMasterGraph later reads
            // back from TIN vertex Z.
            var pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            _cogoPointLookup = _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(pointGroup);
            _boreholeNumberLookup = _landServices.PointGroupManager.GetPointNumberLookup(pointGroup);

            // GroupBy then First keeps one borehole per id under a case-insensitive comparer, so
            // duplicate ids do not make ToDictionary throw.
            _boreholeLookup = allBoreholes.GroupBy(o => o.BoringId, StringComparer.InvariantCultureIgnoreCase).ToDictionary(o => o.Key, o => o.First(), StringComparer.InvariantCultureIgnoreCase);
            // Swaps key and value; if two points carry the same borehole id, ToDictionary throws
            // ArgumentException here.
            _C3DPointNumberLookup = _boreholeNumberLookup.ToDictionary(o => o.Value, o => o.Key);

            var boreholePointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            _boreholeNumbersToBuildGraphFrom = new List<string>();
            _C3DPointNumbersToBuildGraphFrom = new List<uint>();

            // Walks the same group, fetched again, adding each point's number and raw description
            // in step so the two lists stay aligned.
            foreach (var cogoPoint in _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(boreholePointGroup))
            {
                _C3DPointNumbersToBuildGraphFrom.Add(cogoPoint.Key);
                _boreholeNumbersToBuildGraphFrom.Add(cogoPoint.Value.RawDescription);
            }
        }

        /// <summary>
        /// Draws plan-only lens outlines for the first stratum in the settings: builds a fresh
        /// master graph, loads the stratum onto a copy, links boring nodes to matched or insert
        /// nodes, groups them, and traces each group's outer and inner rings as 2D polylines. No
        /// surface is built; with ShowLensPolylines each node's own cell is drawn as well.
        /// </summary>
        public void GenerateLensBoundaries2d(BuildLensSurfaceSettings buildSettings)
        {
            // Only the first stratum name is used; an empty list makes First throw
            // InvalidOperationException.
            var stratumName = buildSettings.StratumNames.First();
            var dataName = "GM - Stratum - " + stratumName + ".Test";

            _buildSettings = buildSettings;
            // Assigned before CreateMasterGraph and CalculateInsertNode, which read these fields.
            _topSurface = _landServices.GetSurface(_buildSettings.TopSurfaceName);

            //make the "GM - Lens Boundary" feature line style visible
            var fls = _landServices.GetFeatureLineStyle("GM - Lens Boundary");
            // The style is opened for write only when needed so its plan display can be switched
            // on; when it is missing the stored id is left unchanged.
            if (fls != null)
            {
                _featureLineStyleId = fls.ObjectId;
                if (!fls.IsWriteEnabled) { fls.UpgradeOpen(); }
                fls.GetFeatureLineDisplayStylePlan().Visible = true;
            }

            DeleteExistingStratumSurfacesAndData(new List<string>() { dataName });

            // Rebuilds the master TIN and graph from scratch on every call, replacing the ones
            // held in the fields.
            CreateMasterGraph();

            // Strata, matched nodes and insert nodes go onto this copy so the master graph keeps
            // its built state.
            var surfaceGraph = _masterGraph.GetCopy();

            double lensExtensionPercent = _buildSettings.LensExtensionPercent;
            var insertNodeCalculation = _buildSettings.ExtensionNodeElevationCalculation;
            var matchStrataBy = _buildSettings.MatchStrataBy;
            GeologyHatchStyle hatchStyle = null;

            foreach (var node in surfaceGraph.NodeLookup.Values)
            {
                // Each node takes the stratum of this name from its borehole;
                // StratumDefinitionForLensing is the first match or null, and
                // AdjustNodeForAzimuthAndInclination leaves nodes with null unchanged.
                node.LoadStrata(_buildSettings.GeologyField, stratumName);
                node.StratumDefinitionForLensing = node.Strata.FirstOrDefault(); //should only be one
                AdjustNodeForAzimuthAndInclination(node);

                // The first node carrying the stratum supplies the hatch style.
                if (hatchStyle == null && node.StratumDefinitionForLensing != null)
                {
                    hatchStyle = node.StratumDefinitionForLensing.HatchStyle;
                }
            }

            // Lazy query: boring nodes are the nodes whose borehole has the stratum.
            var boringNodes = surfaceGraph.NodeLookup.Values.Where(o => o.Strata.Count > 0);

            //calculate any insert and matched nodes
            foreach (var boringNode in boringNodes)
            {
                // Each linked neighbour either also has the stratum and becomes a matched node, or
                // gets an insert node placed lensExtensionPercent of the way toward it with the
                // stratum depth copied, as traced in CalculateInsertNode.
                foreach (var linkedNode in boringNode.LinkedNodes)
                {
                    if (linkedNode.Strata.FirstOrDefault() != null)  //should only be one..
                    {
                        boringNode.MatchedNodes.Add(linkedNode);
                        continue;
                    }

                    var insertNode = CalculateInsertNode(boringNode, linkedNode, lensExtensionPercent, NodeElevationCalculationMethod.CopyStratumDepth);
                    boringNode.InsertNodes.Add(insertNode);
                }
            }

            //group the nodes so we only end up with a single feature line or surface...
            var nodesToProcess = surfaceGraph.NodeLookup.Values.Where(o => o.MatchedNodes.Count > 0 || o.InsertNodes.Count > 0 || o.ExtensionNodes.Count > 0).ToList();
            // No node has the stratum or any added node, so the method returns before a site is
            // created or anything is drawn.
            if (nodesToProcess.Count == 0)
            {
                return;
            }

            Dictionary<int, List<Node>> groupedNodes = new Dictionary<int, List<Node>>();
            int groupIndex = 0;
            // Flood-fills groups: each pass seeds with the first unprocessed node, lets
            // GetAllMatchedNodes gather nodes connected to it, and removes them all from
            // nodesToProcess. The seed is placed in grp, so each pass removes at least that node
            // and the loop ends; each group becomes one outline.
            do
            {
                groupIndex++;
                Node firstNodeInGraph = nodesToProcess.First();
                List<Node> grp = new List<Node>() { firstNodeInGraph };
                firstNodeInGraph.GetAllMatchedNodes(groupIndex, ref grp);
                groupedNodes.Add(groupIndex, grp);
                foreach (Node nodeGrouped in grp)
                {
                    if (nodesToProcess.Contains(nodeGrouped))
                    {
                        nodesToProcess.Remove(nodeGrouped);
                    }
                }
            }
            while (nodesToProcess.Count > 0);

            var siteName = _landServices.CreateSite(dataName);

            //calculate 2d lens boundary lines...
            int fc = 0;
            foreach (var group in groupedNodes.Values)
            {
                fc++;

                // Per-group collections: every cell edge is indexed by its MidPoint so edges
                // produced by two neighbouring cells can be told apart from edges produced once.
                List<LensEdge2d> lensEdgeSegments2d = new List<LensEdge2d>();
                Dictionary<Point2d, List<Node>> midPointNodes = new Dictionary<Point2d, List<Node>>();
                Dictionary<Point2d, List<LensEdge2d>> midPointEdges = new Dictionary<Point2d, List<LensEdge2d>>();

                foreach (var node in group)
                {
                    // Neighbours are walked as a ring starting with the last one as the previous,
                    // so the first step covers the gap between the last and first neighbours; the
                    // cell shape therefore depends on the order of LinkedNodes.
                    var prevAdjacentNode = node.LinkedNodes.Last();
                    // Midpoint between the node and the previous neighbour; for example (0,0) and
                    // (6,0) give (3,0).
                    Point2d prevMidPoint = (node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector())) / 2;

                    foreach (var adjacentNode in node.LinkedNodes)
                    {
                        // Two consecutive neighbours with no common face have no triangle between
                        // them, so the cell edge runs straight from the previous midpoint to the
                        // midpoint toward this neighbour.
                        if (adjacentNode.LinkedFaces.Where(o => prevAdjacentNode.LinkedFaces.Contains(o)).ToList().Count == 0)
                        {
                            //there is a break between the nodes, so just draw a line
                            var currentMidPoint = (node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector())) / 2;
                            var borderEdge = new LensEdge2d(node, prevMidPoint, currentMidPoint);

                            lensEdgeSegments2d.Add(borderEdge);
                            node.LensBoundaryEdges2d.Add(borderEdge);
                            prevMidPoint = currentMidPoint;

                            // Contains checks stop the same node or edge instance being listed
                            // twice under one key; a second cell producing an edge at the same key
                            // adds a second entry.
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge2d>() { borderEdge });
                            }
                        }
                        else
                        {
                            //there is no break between the nodes, so draw a piece wise linear connection
                            var currentMidPoint = node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector()) / 2;
                            // The segment from this neighbour to the midpoint of node and previous
                            // neighbour, and the one from the previous neighbour to the midpoint
                            // of node and this neighbour, are two medians of their triangle, so
                            // they meet at its centroid. Example: node (0,0), previous (6,0),
                            // neighbour (0,6) give medians (0,6)-(3,0) and (6,0)-(0,3), crossing
                            // at (2,2).
                            var borderEdge1 = new LineSegment2d(adjacentNode.TopLocation, currentMidPoint);

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var borderEdge2 = new LineSegment2d(prevAdjacentNode.TopLocation, currentMidPoint);

                            //find the intersection point of these 2 lines...
                            var intersectionPoints = borderEdge1.IntersectWith(borderEdge2);
                            // Takes the first crossing point, which assumes the two medians cross;
                            // that holds for any triangle whose three nodes are not collinear.
                            var intersectionPoint = intersectionPoints[0];

                            // The cell boundary bends at the centroid: one edge from the previous
                            // midpoint to the centroid, then one from the centroid to the midpoint
                            // toward this neighbour, e.g. (3,0)-(2,2) and (2,2)-(0,3).
                            var borderEdge = new LensEdge2d(node, prevMidPoint, intersectionPoint);

                            lensEdgeSegments2d.Add(borderEdge);
                            node.LensBoundaryEdges2d.Add(borderEdge);
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge2d>() { borderEdge });
                            }

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            borderEdge = new LensEdge2d(node, intersectionPoint, currentMidPoint);

                            lensEdgeSegments2d.Add(borderEdge);
                            node.LensBoundaryEdges2d.Add(borderEdge);
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge2d>() { borderEdge });
                            }

                            prevMidPoint = currentMidPoint;
                        }
                        // Advances the ring so the next neighbour is compared with this one.
                        prevAdjacentNode = adjacentNode;
                    }

                    // Draws the node's own cell for inspection: one vertex per edge start point,
                    // closed, with a hidden linetype.
                    if (_buildSettings.ShowLensPolylines)
                    {
                        var nodePolyline = new Polyline();
                        _docService.AppendEntity(nodePolyline);

                        int vtxIndex = 0;
                        foreach (var edge in node.LensBoundaryEdges2d)
                        {
                            nodePolyline.AddVertexAt(vtxIndex, edge.StartPoint, 0, 0, 0);
                            vtxIndex++;
                        }

                        nodePolyline.ColorIndex = 22;
                        nodePolyline.Linetype = "HIDDEN";
                        nodePolyline.LinetypeScale = 40;

                        nodePolyline.Closed = true;
                    }
                }

                //find lens edge segments that are not part of a collection of 2 edges
                var lensLines = midPointEdges.Values.Where(o => o.Count == 1).Select(o => o.First());

                //calculate the polyline(s) from the edges...
                var boundaryPlines = CreateLensAreaBoundaryPlines2d(lensLines);
                // An edge listed once under its key belongs to a single cell, so it lies on the
                // outline of the group's combined area; shared inner edges appear twice and were
                // filtered out before chaining. The rings come back unappended and are added to
                // the drawing here.
                if (boundaryPlines.Count > 0)
                {
                    //the outer most boundary has the most area
                    var outerboundary = boundaryPlines.OrderBy(o => o.Area).Last();
                    _docService.AppendEntity(outerboundary);
                    outerboundary.ColorIndex = 40;

                    //all other polyline boundaries are 180
                    foreach (var line in boundaryPlines.Where(o => o != outerboundary))
                    {
                        _docService.AppendEntity(line);
                        line.ColorIndex = 180;
                    }

                    var ids = boundaryPlines.Select(o => o.ObjectId).ToArray();
                    // Brings the rings above other entities in draw order.
                    _docService.MoveToTop(new ObjectIdCollection(ids));
                }
            }

            surfaceGraph.Dispose();
        }

        /// <summary>
        /// Uses the same node, grouping and cell tracing as GenerateLensBoundaries2d, but every
        /// cell edge also carries a depth at both ends and the outlines feed a TIN surface named
        /// after the stratum with a .Test suffix. Outline rings become breaklines in 2D or 3D form
        /// per LensBoundaryPolylineType, and afterwards every surface edge whose plan midpoint is
        /// neither inside nor on a ring is deleted.
        /// </summary>
        public void GenerateLensBoundaries1(BuildLensSurfaceSettings buildSettings)
        {
            var stratumName = buildSettings.StratumNames.First();
            var dataName = "GM - Stratum - " + stratumName + ".Test";

            _buildSettings = buildSettings;
            _topSurface = _landServices.GetSurface(_buildSettings.TopSurfaceName);

            //make the "GM - Lens Boundary" feature line style visible
            var fls = _landServices.GetFeatureLineStyle("GM - Lens Boundary");
            if (fls != null)
            {
                _featureLineStyleId = fls.ObjectId;
                if (!fls.IsWriteEnabled) { fls.UpgradeOpen(); }
                fls.GetFeatureLineDisplayStylePlan().Visible = true;
            }

            DeleteExistingStratumSurfacesAndData(new List<string>() { dataName });

            CreateMasterGraph();

            var surfaceGraph = _masterGraph.GetCopy();

            double lensExtensionPercent = _buildSettings.LensExtensionPercent;
            var insertNodeCalculation = _buildSettings.ExtensionNodeElevationCalculation;
            var matchStrataBy = _buildSettings.MatchStrataBy;
            GeologyHatchStyle hatchStyle = null;

            foreach (var node in surfaceGraph.NodeLookup.Values)
            {
                node.LoadStrata(_buildSettings.GeologyField, stratumName);
                node.StratumDefinitionForLensing = node.Strata.FirstOrDefault(); //should only be one
                AdjustNodeForAzimuthAndInclination(node);

                if (hatchStyle == null && node.StratumDefinitionForLensing != null)
                {
                    hatchStyle = node.StratumDefinitionForLensing.HatchStyle;
                }
            }

            var boringNodes = surfaceGraph.NodeLookup.Values.Where(o => o.Strata.Count > 0);

            //calculate any insert and matched nodes
            foreach (var boringNode in boringNodes)
            {
                foreach (var linkedNode in boringNode.LinkedNodes)
                {
                    if (linkedNode.Strata.FirstOrDefault() != null)  //should only be one..
                    {
                        boringNode.MatchedNodes.Add(linkedNode);
                        continue;
                    }

                    var insertNode = CalculateInsertNode(boringNode, linkedNode, lensExtensionPercent, NodeElevationCalculationMethod.CopyStratumDepth);
                    boringNode.InsertNodes.Add(insertNode);
                }
            }

            //group the nodes so we only end up with a single feature line or surface...
            var nodesToProcess = surfaceGraph.NodeLookup.Values.Where(o => o.MatchedNodes.Count > 0 || o.InsertNodes.Count > 0 || o.ExtensionNodes.Count > 0).ToList();
            if (nodesToProcess.Count == 0)
            {
                return;
            }

            // Same flood-fill grouping as in GenerateLensBoundaries2d.
            Dictionary<int, List<Node>> groupedNodes = new Dictionary<int, List<Node>>();
            int groupIndex = 0;
            do
            {
                groupIndex++;
                Node firstNodeInGraph = nodesToProcess.First();
                List<Node> grp = new List<Node>() { firstNodeInGraph };
                firstNodeInGraph.GetAllMatchedNodes(groupIndex, ref grp);
                groupedNodes.Add(groupIndex, grp);
                foreach (Node nodeGrouped in grp)
                {
                    if (nodesToProcess.Contains(nodeGrouped))
                    {
                        nodesToProcess.Remove(nodeGrouped);
                    }
                }
            }
            while (nodesToProcess.Count > 0);

            var siteName = _landServices.CreateSite(dataName);
            int groupCount = 0;
            // Kept across groups: node cells for the final draw-order move, and every outline ring
            // for the edge trimming after the loop.
            var nodePolylines = new List<Polyline>();
            var boundaryPolylines = new List<Polyline>();

            // Created empty and tagged as a lens surface; each group's rings are added to it as
            // breaklines inside the loop.
            var surface = _landServices.CreateSurface(dataName, null);
            XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.Lens, ""));

            foreach (var group in groupedNodes.Values)
            {
                groupCount++;

                List<LensEdge> lensEdgeSegments = new List<LensEdge>();
                Dictionary<Point2d, List<Node>> midPointNodes = new Dictionary<Point2d, List<Node>>();
                Dictionary<Point2d, List<LensEdge>> midPointEdges = new Dictionary<Point2d, List<LensEdge>>();

                foreach (var node in group)
                {
                    var prevAdjacentNode = node.LinkedNodes.Last();
                    Point2d prevMidPoint = node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector()) / 2;
                    // Depth at a midpoint is the mean of the two nodes' TopDepth values, e.g. 4
                    // and 8 give 6.
                    double prevDepth = (node.TopDepth + prevAdjacentNode.TopDepth) / 2;

                    foreach (var adjacentNode in node.LinkedNodes)
                    {
                        if (adjacentNode.LinkedFaces.Where(o => prevAdjacentNode.LinkedFaces.Contains(o)).ToList().Count == 0)
                        {
                            //there is a break between the nodes, so just draw a line
                            var currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var currentDepth = (node.TopDepth + adjacentNode.TopDepth) / 2;
                            var borderEdge = new LensEdge(node, prevMidPoint, currentMidPoint, prevDepth, currentDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            prevMidPoint = currentMidPoint;
                            prevDepth = currentDepth;

                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }
                        }
                        else
                        {
                            //there is no break between the nodes, so draw a piece wise linear connection
                            var currentMidPoint = node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector()) / 2;
                            var borderEdge1 = new LineSegment2d(adjacentNode.TopLocation, currentMidPoint);

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var borderEdge2 = new LineSegment2d(prevAdjacentNode.TopLocation, currentMidPoint);

                            //find the intersection point of these 2 lines...
                            var intersectionPoints = borderEdge1.IntersectWith(borderEdge2);
                            var intersectionPoint = intersectionPoints[0];

                            //calculate the midpoint depth from the stratum depths...
                            List<double> midPointDepths = new List<double>();
                            // The centroid depth averages the stratum top depths of whichever of
                            // the three nodes carry the stratum, e.g. 4 and 6 with one node
                            // lacking it give 5; if none carries it the division is 0/0 and yields
                            // NaN. Unlike the midpoint depths, which use Node.TopDepth, this reads
                            // the stratum definitions' TopDepth.
                            if (node.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(node.StratumDefinitionForLensing.TopDepth);
                            }
                            if (prevAdjacentNode.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(prevAdjacentNode.StratumDefinitionForLensing.TopDepth);
                            }
                            if (adjacentNode.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(adjacentNode.StratumDefinitionForLensing.TopDepth);
                            }
                            double midPointDepth = midPointDepths.Sum() / midPointDepths.Count;

                            // The first half-edge ends at the centroid with the averaged depth and
                            // the second starts there, so both meet at the same 3D point.
                            var borderEdge = new LensEdge(node, prevMidPoint, intersectionPoint, prevDepth, midPointDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var currentDepth = (node.TopDepth + adjacentNode.TopDepth) / 2;
                            borderEdge = new LensEdge(node, intersectionPoint, currentMidPoint, midPointDepth, currentDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }

                            prevMidPoint = currentMidPoint;
                            prevDepth = currentDepth;
                        }
                        prevAdjacentNode = adjacentNode;
                    }

                    if (_buildSettings.ShowLensPolylines)
                    {
                        var nodePolyline = new Polyline();
                        _docService.AppendEntity(nodePolyline);
                        nodePolylines.Add(nodePolyline);

                        int vtxIndex = 0;
                        foreach (var edge in node.LensBoundaryEdges)
                        {
                            nodePolyline.AddVertexAt(vtxIndex, edge.StartPoint, 0, 0, 0);
                            vtxIndex++;
                        }

                        nodePolyline.ColorIndex = 12;
                        nodePolyline.Linetype = "HIDDEN";
                        nodePolyline.LinetypeScale = 40;

                        nodePolyline.Closed = true;
                    }
                }

                //find lens edge segments that are not part of a collection of 2 edges
                var lensLines = midPointEdges.Values.Where(o => o.Count == 1).Select(o => o.First());

                //calculate the polyline(s) from the edges...
                var boundaryPlines = CreateLensAreaBoundaryPlines(lensLines);
                // All rings of every group are kept for the trimming test, whichever polyline type
                // the breaklines use.
                boundaryPolylines.AddRange(boundaryPlines.Item1);
                if (boundaryPlines.Item1.Count > 0)
                {
                    // Polyline2d uses the flattened rings, whose vertices have no depth; otherwise
                    // the 3D rings carry depth as Z.
                    if (_buildSettings.LensBoundaryPolylineType == LensBoundaryPolylineType.Polyline2d)
                    {
                        var plines = boundaryPlines.Item1;

                        //the outer most boundary has the most area
                        var outerboundary = plines.OrderBy(o => o.Area).Last();
                        _docService.AppendEntity(outerboundary);
                        outerboundary.ConstantWidth = 3;
                        outerboundary.ColorIndex = 40;

                        foreach (var line in plines.Where(o => o != outerboundary))
                        {
                            _docService.AppendEntity(line);
                            line.ConstantWidth = 3;
                            line.ColorIndex = 180;
                        }

                        _docService.MoveToTop(new ObjectIdCollection(plines.Select(o => o.ObjectId).ToArray()));

                        // A breakline call that throws is ignored, so later groups are still
                        // processed and the surface keeps whatever was added before.
                        try
                        {
                            surface.BreaklinesDefinition.AddStandardBreaklines(new ObjectIdCollection(plines.Select(o => o.ObjectId).ToArray()), 1, 999999999, 1, 1);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // The 3D rings have depth, not elevation, as their Z values, so breaklines
                        // built from them put depths into the surface.
                        var plines3d = boundaryPlines.Item2;

                        //the outer most boundary has the most area
                        var outerboundary = plines3d.OrderBy(o => o.Area).Last();
                        _docService.AppendEntity(outerboundary);
                        outerboundary.ColorIndex = 40;

                        foreach (var line in plines3d.Where(o => o != outerboundary))
                        {
                            _docService.AppendEntity(line);
                            line.ColorIndex = 180;
                        }

                        _docService.MoveToTop(new ObjectIdCollection(plines3d.Select(o => o.ObjectId).ToArray()));

                        try
                        {
                            surface.BreaklinesDefinition.AddStandardBreaklines(new ObjectIdCollection(plines3d.Select(o => o.ObjectId).ToArray()), 1, 999999, 1, 1);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            //remove the surface edges that do not lie within a lens boundary
            var edgesToDelete = new List<TinSurfaceEdge>();
            // Tests each triangle edge by its plan midpoint: the edge is kept when that midpoint
            // is inside some ring or within 1e-6 of it, and the ring search stops once all three
            // edges are known to be kept.
            foreach (var triangle in surface.Triangles)
            {
                var edge1 = triangle.Edge1;
                var midPoint1 = edge1.Vertex1.Location.Flatten().Add(edge1.Vertex2.Location.Flatten().GetAsVector()) / 2;
                var edge2 = triangle.Edge2;
                var midPoint2 = edge2.Vertex1.Location.Flatten().Add(edge2.Vertex2.Location.Flatten().GetAsVector()) / 2;
                var edge3 = triangle.Edge3;
                var midPoint3 = edge3.Vertex1.Location.Flatten().Add(edge3.Vertex2.Location.Flatten().GetAsVector()) / 2;

                bool isEdge1Inside = false;
                bool isEdge2Inside = false;
                bool isEdge3Inside = false;

                // Every ring, largest or not, is tested the same way, so any ring containing the
                // midpoint keeps the edge.
                foreach (var boundaryPolyline in boundaryPolylines)
                {
                    var closestPoint1 = boundaryPolyline.GetClosestPointTo(midPoint1, false);
                    var closestPoint2 = boundaryPolyline.GetClosestPointTo(midPoint2, false);
                    var closestPoint3 = boundaryPolyline.GetClosestPointTo(midPoint3, false);

                    if (Util.IsPointInsidePolyline(boundaryPolyline, midPoint1) || midPoint1.DistanceTo(closestPoint1) < 1e-6)
                    {
                        isEdge1Inside = true;
                    }
                    if (Util.IsPointInsidePolyline(boundaryPolyline, midPoint2) || midPoint2.DistanceTo(closestPoint2) < 1e-6)
                    {
                        isEdge2Inside = true;
                    }
                    if (Util.IsPointInsidePolyline(boundaryPolyline, midPoint3) || midPoint3.DistanceTo(closestPoint3) < 1e-6)
                    {
                        isEdge3Inside = true;
                    }
                    if (isEdge1Inside && isEdge2Inside && isEdge3Inside)
                    {
                        break;
                    }
                }

                // An edge shared by two triangles is met twice; Contains keeps it listed once.
                if (!isEdge1Inside && !edgesToDelete.Contains(edge1))
                {
                    edgesToDelete.Add(edge1);
                }
                if (!isEdge2Inside && !edgesToDelete.Contains(edge2))
                {
                    edgesToDelete.Add(edge2);
                }
                if (!isEdge3Inside && !edgesToDelete.Contains(edge3))
                {
                    edgesToDelete.Add(edge3);
                }
            }

            if (edgesToDelete.Count > 0)
            {
                // Deleting the outside edges in one call leaves only the triangulation lying
                // within the lens rings.
                surface.DeleteLines(edgesToDelete);
            }

            // Surface first, then the node cells, so the cells end up drawn above the surface.
            _docService.MoveToTop(surface.ObjectId);

            if (_buildSettings.ShowLensPolylines)
            {
                var ids = nodePolylines.Select(o => o.ObjectId).ToArray();
                _docService.MoveToTop(new ObjectIdCollection(ids));
            }

            surfaceGraph.Dispose();
        }

        /// <summary>
        /// Builds the lens surface directly from cell geometry: the same cells as in the other
        /// variants supply lens edges, and radial lines run from each node out to its cell
        /// vertices, both with depth as Z. All are added to a new TIN as vertices and lines, then
        /// every surface edge whose plan midpoint matches neither a lens edge key nor a radial line
        /// key is deleted, leaving a fan of triangles inside each cell. Outline rings are drawn for
        /// display but are not added to the surface.
        /// </summary>
        public void GenerateLensBoundaries(BuildLensSurfaceSettings buildSettings)
        {
            var stratumName = buildSettings.StratumNames.First();
            var dataName = "GM - Stratum - " + stratumName + ".Test";

            _buildSettings = buildSettings;
            _topSurface = _landServices.GetSurface(_buildSettings.TopSurfaceName);

            //make the "GM - Lens Boundary" feature line style visible
            var fls = _landServices.GetFeatureLineStyle("GM - Lens Boundary");
            if (fls != null)
            {
                _featureLineStyleId = fls.ObjectId;
                if (!fls.IsWriteEnabled) { fls.UpgradeOpen(); }
                fls.GetFeatureLineDisplayStylePlan().Visible = true;
            }

            DeleteExistingStratumSurfacesAndData(new List<string>() { dataName });

            CreateMasterGraph();

            var surfaceGraph = _masterGraph.GetCopy();

            double lensExtensionPercent = _buildSettings.LensExtensionPercent;
            var insertNodeCalculation = _buildSettings.ExtensionNodeElevationCalculation;
            var matchStrataBy = _buildSettings.MatchStrataBy;
            GeologyHatchStyle hatchStyle = null;

            foreach (var node in surfaceGraph.NodeLookup.Values)
            {
                node.LoadStrata(_buildSettings.GeologyField, stratumName);
                node.StratumDefinitionForLensing = node.Strata.FirstOrDefault(); //should only be one
                AdjustNodeForAzimuthAndInclination(node);

                if (hatchStyle == null && node.StratumDefinitionForLensing != null)
                {
                    hatchStyle = node.StratumDefinitionForLensing.HatchStyle;
                }
            }

            var boringNodes = surfaceGraph.NodeLookup.Values.Where(o => o.Strata.Count > 0);

            //calculate any insert and matched nodes
            foreach (var boringNode in boringNodes)
            {
                foreach (var linkedNode in boringNode.LinkedNodes)
                {
                    if (linkedNode.Strata.FirstOrDefault() != null)  //should only be one..
                    {
                        boringNode.MatchedNodes.Add(linkedNode);
                        continue;
                    }

                    var insertNode = CalculateInsertNode(boringNode, linkedNode, lensExtensionPercent, NodeElevationCalculationMethod.CopyStratumDepth);
                    boringNode.InsertNodes.Add(insertNode);
                }
            }

            //group the nodes so we only end up with a single feature line or surface...
            var nodesToProcess = surfaceGraph.NodeLookup.Values.Where(o => o.MatchedNodes.Count > 0 || o.InsertNodes.Count > 0 || o.ExtensionNodes.Count > 0).ToList();
            if (nodesToProcess.Count == 0)
            {
                return;
            }

            // Same flood-fill grouping as in GenerateLensBoundaries2d.
            Dictionary<int, List<Node>> groupedNodes = new Dictionary<int, List<Node>>();
            int groupIndex = 0;
            do
            {
                groupIndex++;
                Node firstNodeInGraph = nodesToProcess.First();
                List<Node> grp = new List<Node>() { firstNodeInGraph };
                firstNodeInGraph.GetAllMatchedNodes(groupIndex, ref grp);
                groupedNodes.Add(groupIndex, grp);
                foreach (Node nodeGrouped in grp)
                {
                    if (nodesToProcess.Contains(nodeGrouped))
                    {
                        nodesToProcess.Remove(nodeGrouped);
                    }
                }
            }
            while (nodesToProcess.Count > 0);

            var siteName = _landServices.CreateSite(dataName);
            int groupCount = 0;
            var nodePolylines = new List<Polyline>();
            // Across all groups, keyed by plan midpoint with the first one kept: lens edges from
            // every cell and radial lines from every node. These keys later decide which surface
            // edges survive.
            var lensEdgeLookup = new Dictionary<Point2d, LensEdge>();
            var radialLineLookup = new Dictionary<Point2d, LineSegment3d>();

            var surface = _landServices.CreateSurface(dataName, null);
            XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.Lens, ""));

            foreach (var group in groupedNodes.Values)
            {
                groupCount++;

                List<LensEdge> lensEdgeSegments = new List<LensEdge>();
                // Radial lines for this group run from the node at its TopDepth to each cell
                // vertex at that vertex's depth.
                List<LineSegment3d> radialLines = new List<LineSegment3d>();
                Dictionary<Point2d, List<Node>> midPointNodes = new Dictionary<Point2d, List<Node>>();
                Dictionary<Point2d, List<LensEdge>> midPointEdges = new Dictionary<Point2d, List<LensEdge>>();

                foreach (var node in group)
                {
                    var prevAdjacentNode = node.LinkedNodes.Last();
                    Point2d prevMidPoint = node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector()) / 2;
                    double prevDepth = (node.TopDepth + prevAdjacentNode.TopDepth) / 2;

                    foreach (var adjacentNode in node.LinkedNodes)
                    {
                        if (adjacentNode.LinkedFaces.Where(o => prevAdjacentNode.LinkedFaces.Contains(o)).ToList().Count == 0)
                        {
                            //there is a break between the nodes, so just draw a line
                            var currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var currentDepth = (node.TopDepth + adjacentNode.TopDepth) / 2;
                            var borderEdge = new LensEdge(node, prevMidPoint, currentMidPoint, prevDepth, currentDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            // In the straight case only the end midpoint gets a radial line; the
                            // start midpoint is the end of an earlier step, since the ring closes
                            // back at the midpoint toward the last neighbour.
                            radialLines.Add(new LineSegment3d(new Point3d(node.TopLocation.X, node.TopLocation.Y, node.TopDepth), new Point3d(currentMidPoint.X, currentMidPoint.Y, currentDepth)));
                            prevMidPoint = currentMidPoint;
                            prevDepth = currentDepth;

                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }
                        }
                        else
                        {
                            //there is no break between the nodes, so draw a piece wise linear connection
                            var currentMidPoint = node.TopLocation.Add(prevAdjacentNode.TopLocation.GetAsVector()) / 2;
                            var borderEdge1 = new LineSegment2d(adjacentNode.TopLocation, currentMidPoint);

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var borderEdge2 = new LineSegment2d(prevAdjacentNode.TopLocation, currentMidPoint);

                            //find the intersection point of these 2 lines...
                            var intersectionPoints = borderEdge1.IntersectWith(borderEdge2);
                            var intersectionPoint = intersectionPoints[0];

                            //calculate the midpoint depth from the stratum depths...
                            List<double> midPointDepths = new List<double>();
                            if (node.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(node.StratumDefinitionForLensing.TopDepth);
                            }
                            if (prevAdjacentNode.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(prevAdjacentNode.StratumDefinitionForLensing.TopDepth);
                            }
                            if (adjacentNode.StratumDefinitionForLensing != null)
                            {
                                midPointDepths.Add(adjacentNode.StratumDefinitionForLensing.TopDepth);
                            }
                            double midPointDepth = midPointDepths.Sum() / midPointDepths.Count;

                            var borderEdge = new LensEdge(node, prevMidPoint, intersectionPoint, prevDepth, midPointDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            // Radial line to the centroid, at the averaged centroid depth.
                            radialLines.Add(new LineSegment3d(new Point3d(node.TopLocation.X, node.TopLocation.Y, node.TopDepth), new Point3d(intersectionPoint.X, intersectionPoint.Y, midPointDepth)));
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out var nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out var edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }

                            currentMidPoint = node.TopLocation.Add(adjacentNode.TopLocation.GetAsVector()) / 2;
                            var currentDepth = (node.TopDepth + adjacentNode.TopDepth) / 2;
                            borderEdge = new LensEdge(node, intersectionPoint, currentMidPoint, midPointDepth, currentDepth);

                            lensEdgeSegments.Add(borderEdge);
                            node.LensBoundaryEdges.Add(borderEdge);
                            radialLines.Add(new LineSegment3d(new Point3d(node.TopLocation.X, node.TopLocation.Y, node.TopDepth), new Point3d(currentMidPoint.X, currentMidPoint.Y, currentDepth)));
                            if (midPointNodes.TryGetValue(borderEdge.MidPoint, out nodes))
                            {
                                if (!nodes.Contains(node)) { nodes.Add(node); }
                            }
                            else
                            {
                                midPointNodes.Add(borderEdge.MidPoint, new List<Node>() { node });
                            }

                            if (midPointEdges.TryGetValue(borderEdge.MidPoint, out edges))
                            {
                                if (!edges.Contains(borderEdge)) { edges.Add(borderEdge); }
                            }
                            else
                            {
                                midPointEdges.Add(borderEdge.MidPoint, new List<LensEdge>() { borderEdge });
                            }

                            prevMidPoint = currentMidPoint;
                            prevDepth = currentDepth;
                        }
                        prevAdjacentNode = adjacentNode;
                    }

                    if (_buildSettings.ShowLensPolylines)
                    {
                        var nodePolyline = new Polyline();
                        _docService.AppendEntity(nodePolyline);
                        nodePolylines.Add(nodePolyline);

                        int vtxIndex = 0;
                        foreach (var edge in node.LensBoundaryEdges)
                        {
                            nodePolyline.AddVertexAt(vtxIndex, edge.StartPoint, 0, 0, 0);
                            vtxIndex++;
                        }

                        nodePolyline.ColorIndex = 12;
                        nodePolyline.Linetype = "HIDDEN";
                        nodePolyline.LinetypeScale = 40;

                        nodePolyline.Closed = true;
                    }
                }

                // Only the first edge stored for each midpoint is kept, so an edge produced by two
                // cells enters the surface once.
                foreach (var lensEdge in lensEdgeSegments)
                {
                    if (!lensEdgeLookup.ContainsKey(lensEdge.MidPoint))
                    {
                        lensEdgeLookup.Add(lensEdge.MidPoint, lensEdge);
                    }
                }

                foreach (var radialLine in radialLines)
                {
                    // Radial lines are keyed by the plan midpoint of their endpoints, computed the
                    // same way as the triangle-edge midpoints tested below.
                    var radialMidPoint = radialLine.StartPoint.Convert2d().Add(radialLine.EndPoint.Convert2d().GetAsVector()) / 2;
                    if (!radialLineLookup.ContainsKey(radialMidPoint))
                    {
                        radialLineLookup.Add(radialMidPoint, radialLine);
                    }
                }

                //find lens edge segments that are not part of a collection of 2 edges
                var lensLines = midPointEdges.Values.Where(o => o.Count == 1).Select(o => o.First());

                //calculate the polyline(s) from the edges...
                var boundaryPlines = CreateLensAreaBoundaryPlines(lensLines);
                if (boundaryPlines.Item1.Count > 0)
                {
                    if (_buildSettings.LensBoundaryPolylineType == LensBoundaryPolylineType.Polyline2d)
                    {
                        var plines = boundaryPlines.Item1;

                        //the outer most boundary has the most area
                        var outerboundary = plines.OrderBy(o => o.Area).Last();
                        _docService.AppendEntity(outerboundary);
                        outerboundary.ConstantWidth = 3;
                        outerboundary.ColorIndex = 40;

                        foreach (var line in plines.Where(o => o != outerboundary))
                        {
                            _docService.AppendEntity(line);
                            line.ConstantWidth = 3;
                            line.ColorIndex = 180;
                        }

                        _docService.MoveToTop(new ObjectIdCollection(plines.Select(o => o.ObjectId).ToArray()));
                    }
                    else
                    {
                        var plines3d = boundaryPlines.Item2;

                        //the outer most boundary has the most area
                        var outerboundary = plines3d.OrderBy(o => o.Area).Last();
                        _docService.AppendEntity(outerboundary);
                        outerboundary.ColorIndex = 40;

                        foreach (var line in plines3d.Where(o => o != outerboundary))
                        {
                            _docService.AppendEntity(line);
                            line.ColorIndex = 180;
                        }

                        _docService.MoveToTop(new ObjectIdCollection(plines3d.Select(o => o.ObjectId).ToArray()));
                    }
                }
            }

            //add the lens edges to the surface
            foreach (var kvp in lensEdgeLookup)
            {
                // Every endpoint becomes a TIN vertex first, with depth as Z; lines are added only
                // in the next pass, once all vertices exist.
                var lensEdge = kvp.Value;
                surface.AddVertex(new Point3d(lensEdge.StartPoint.X, lensEdge.StartPoint.Y, lensEdge.StartPointDepth));
                surface.AddVertex(new Point3d(lensEdge.EndPoint.X, lensEdge.EndPoint.Y, lensEdge.EndPointDepth));
            }

            foreach (var kvp in lensEdgeLookup)
            {
                var lensEdge = kvp.Value;
                // Endpoints are found again by plan XY, so the vertex used is whichever one the
                // surface holds at that location.
                var startVertex = surface.FindVertexAtXY(lensEdge.StartPoint.X, lensEdge.StartPoint.Y);
                var endVertex = surface.FindVertexAtXY(lensEdge.EndPoint.X, lensEdge.EndPoint.Y);
                surface.AddLine(startVertex, endVertex);
            }

            //add the radial lines to the surface
            foreach (var kvp in radialLineLookup)
            {
                var radialLine = kvp.Value;
                // Radial line Z is the depth at the node and at the ring vertex, matching the lens
                // edge depths.
                surface.AddVertex(radialLine.StartPoint);
                surface.AddVertex(radialLine.EndPoint);
            }

            foreach (var kvp in radialLineLookup)
            {
                var radialLine = kvp.Value;
                var startVertex = surface.FindVertexAtXY(radialLine.StartPoint.X, radialLine.StartPoint.Y);
                var endVertex = surface.FindVertexAtXY(radialLine.EndPoint.X, radialLine.EndPoint.Y);
                surface.AddLine(startVertex, endVertex);
            }

            //remove any surface edges that are neither lens edges nor radial lines
            var edgesToDelete = new List<TinSurfaceEdge>();
            // Plan midpoints of every wanted line; a surface edge is kept only when its computed
            // midpoint equals one of these under Point2d equality.
            var validMidPoints = lensEdgeLookup.Keys.ToList();
            validMidPoints.AddRange(radialLineLookup.Keys);
            foreach (var triangle in surface.Triangles)
            {
                var edge1 = triangle.Edge1;
                var midPoint1 = edge1.Vertex1.Location.Convert2d().Add(edge1.Vertex2.Location.Convert2d().GetAsVector()) / 2;
                var edge2 = triangle.Edge2;
                var midPoint2 = edge2.Vertex1.Location.Convert2d().Add(edge2.Vertex2.Location.Convert2d().GetAsVector()) / 2;
                var edge3 = triangle.Edge3;
                var midPoint3 = edge3.Vertex1.Location.Convert2d().Add(edge3.Vertex2.Location.Convert2d().GetAsVector()) / 2;

                // Edges the TIN formed on its own between the added lines have midpoints not in
                // the list and are queued for deletion once each.
                if (!validMidPoints.Contains(midPoint1) && !edgesToDelete.Contains(edge1))
                {
                    edgesToDelete.Add(edge1);
                }
                if (!validMidPoints.Contains(midPoint2) && !edgesToDelete.Contains(edge2))
                {
                    edgesToDelete.Add(edge2);
                }
                if (!validMidPoints.Contains(midPoint3) && !edgesToDelete.Contains(edge3))
                {
                    edgesToDelete.Add(edge3);
                }
            }

            if (edgesToDelete.Count > 0)
            {
                surface.DeleteLines(edgesToDelete);
            }

            _docService.MoveToTop(surface.ObjectId);

            if (_buildSettings.ShowLensPolylines)
            {
                var ids = nodePolylines.Select(o => o.ObjectId).ToArray();
                _docService.MoveToTop(new ObjectIdCollection(ids));
            }

            surfaceGraph.Dispose();
        }

        /// <summary>
        /// Chains unordered outline edges into closed rings: from the current end point it takes
        /// the nearest unused edge whose start or end lies within 0.1 units, appends that edge's
        /// far end, and starts a new ring from the next unused edge when nothing is close enough.
        /// Rings come back as closed polylines of width 5, registered for disposal but not appended
        /// to the drawing. An empty input makes First throw.
        /// </summary>
        private List<Polyline> CreateLensAreaBoundaryPlines2d(IEnumerable<LensEdge2d> boundaryEdges)
        {
            var remainingEdges = boundaryEdges.ToList();
            var currentEdge = remainingEdges.First();
            remainingEdges.Remove(currentEdge);
            var currentPoint = currentEdge.EndPoint;

            var pointCollections = new List<List<Point2d>>();
            var points = new List<Point2d>() { currentEdge.StartPoint, currentEdge.EndPoint };
            pointCollections.Add(points);

            do
            {
                LensEdge2d nearestEdge = null;
                double nearestDistance = 0;
                Point2d nextPoint = Point2d.Origin;

                // Edges can join in either direction: a near start continues to the edge's end, a
                // near end continues to its start. The start test also seeds the first candidate,
                // so the end test needs only a strict less-than.
                foreach (var edge in remainingEdges)
                {
                    double distance = currentPoint.GetDistanceTo(edge.StartPoint);
                    if (nearestEdge == null || distance < nearestDistance)
                    {
                        nearestEdge = edge;
                        nearestDistance = distance;
                        nextPoint = edge.EndPoint;
                    }

                    distance = currentPoint.GetDistanceTo(edge.EndPoint);
                    if (distance < nearestDistance)
                    {
                        nearestEdge = edge;
                        nearestDistance = distance;
                        nextPoint = edge.StartPoint;
                    }
                }

                // Example: current point (3,0) and an edge from (3.05,0) to (2,2) are 0.05 apart,
                // so the edge is taken and the walk moves to (2,2); at 0.1 or more, the else
                // branch starts a new ring from the first remaining edge instead.
                if (nearestEdge != null && nearestDistance < 0.1)
                {
                    currentEdge = nearestEdge;
                    remainingEdges.Remove(currentEdge);
                    currentPoint = nextPoint;
                    points.Add(nextPoint);
                }
                else if (remainingEdges.Count > 0)
                {
                    //start a new boundary
                    currentEdge = remainingEdges.First();
                    // Reached when the current ring has closed or no edge end lies near its tip.
                    remainingEdges.Remove(currentEdge);
                    currentPoint = currentEdge.EndPoint;
                    points = new List<Point2d>() { currentEdge.StartPoint, currentEdge.EndPoint };
                    pointCollections.Add(points);
                }
            }
            while (remainingEdges.Count > 0);

            var polylines = new List<Polyline>();
            foreach (var pointCollection in pointCollections)
            {
                var polyline = new Polyline();
                // Registered with the document's object disposer and not appended; callers append
                // the rings they keep.
                _docService.ObjectDisposer.Add(polyline);
                for (int index = 0; index < pointCollection.Count; index++)
                {
                    polyline.AddVertexAt(index, pointCollection[index], 0, 0, 0);
                }
                polyline.Closed = true;
                polyline.ConstantWidth = 5;
                polylines.Add(polyline);
            }

            return polylines;
        }

        /// <summary>
        /// Chains outline edges the same greedy way as CreateLensAreaBoundaryPlines2d with the same
        /// 0.1 tolerance, but points carry each edge's depth as Z and distances are measured in 3D,
        /// so ends that meet in plan but differ in depth by 0.1 or more do not join. Returns the
        /// same rings twice, as flattened closed polylines and as closed 3D polylines, all
        /// registered for disposal and none appended.
        /// </summary>
        private (List<Polyline>, List<Polyline3d>) CreateLensAreaBoundaryPlines(IEnumerable<LensEdge> boundaryEdges)
        {
            var remainingEdges = boundaryEdges.ToList();
            var currentEdge = remainingEdges.First();
            remainingEdges.Remove(currentEdge);

            var startPoint = new Point3d(currentEdge.StartPoint.X, currentEdge.StartPoint.Y, currentEdge.StartPointDepth);
            var currentPoint = new Point3d(currentEdge.EndPoint.X, currentEdge.EndPoint.Y, currentEdge.EndPointDepth);

            var pointCollections = new List<List<Point3d>>();
            var points = new List<Point3d>() { startPoint, currentPoint };
            pointCollections.Add(points);

            do
            {
                LensEdge nearestEdge = null;
                double nearestDistance = 0;
                Point3d nextPoint = Point3d.Origin;

                foreach (var edge in remainingEdges)
                {
                    var edgeStartPoint = new Point3d(edge.StartPoint.X, edge.StartPoint.Y, edge.StartPointDepth);
                    var edgeEndPoint = new Point3d(edge.EndPoint.X, edge.EndPoint.Y, edge.EndPointDepth);

                    double distance = currentPoint.DistanceTo(edgeStartPoint);
                    if (nearestEdge == null || distance < nearestDistance)
                    {
                        nearestEdge = edge;
                        nearestDistance = distance;
                        nextPoint = edgeEndPoint;
                    }

                    distance = currentPoint.DistanceTo(edgeEndPoint);
                    if (distance < nearestDistance)
                    {
                        nearestEdge = edge;
                        nearestDistance = distance;
                        nextPoint = edgeStartPoint;
                    }
                }

                if (nearestEdge != null && nearestDistance < 0.1)
                {
                    currentEdge = nearestEdge;
                    remainingEdges.Remove(currentEdge);
                    currentPoint = nextPoint;
                    points.Add(nextPoint);
                }
                else if (remainingEdges.Count > 0)
                {
                    //start a new boundary
                    currentEdge = remainingEdges.First();
                    remainingEdges.Remove(currentEdge);
                    startPoint = new Point3d(currentEdge.StartPoint.X, currentEdge.StartPoint.Y, currentEdge.StartPointDepth);
                    currentPoint = new Point3d(currentEdge.EndPoint.X, currentEdge.EndPoint.Y, currentEdge.EndPointDepth);
                    points = new List<Point3d>() { startPoint, currentPoint };
                    pointCollections.Add(points);
                }
            }
            while (remainingEdges.Count > 0);

            var polylines = new List<Polyline>();
            var polylines3d = new List<Polyline3d>();

            foreach (var pointCollection in pointCollections)
            {
                var polyline = new Polyline();
                _docService.ObjectDisposer.Add(polyline);
                for (int index = 0; index < pointCollection.Count; index++)
                {
                    // Convert2d drops Z, so the 2D ring keeps only the plan shape.
                    polyline.AddVertexAt(index, pointCollection[index].Convert2d(), 0, 0, 0);
                }
                polyline.Closed = true;
                polylines.Add(polyline);
            }

            foreach (var pointCollection in pointCollections)
            {
                var point3dCollection = new Point3dCollection(pointCollection.ToArray());
                // SimplePoly with the closed flag set joins the last point back to the first.
                var polyline3d = new Polyline3d(Poly3dType.SimplePoly, point3dCollection, true);
                _docService.ObjectDisposer.Add(polyline3d);
                polylines3d.Add(polyline3d);
            }

            return (polylines, polylines3d);
        }

        /// <summary>
        /// Builds top and base stratum surfaces for every stratum in the settings, reporting
        /// progress and timings to the status dialog. The master graph is built once, each stratum
        /// works on its own copy, and the user can cancel between strata with Escape. Needs the
        /// constructor that supplies the stopwatch and status dialog.
        /// </summary>
        public void BuildStratumSurfaces(BuildLensSurfaceSettings buildSettings)
        {
            _buildSettings = buildSettings;
            _topSurface = _landServices.GetSurface(_buildSettings.TopSurfaceName);

            // Unlike the lens-boundary methods, the style's plan display is not changed here; only
            // its id is kept for new feature lines.
            var fls = _landServices.GetFeatureLineStyle("GM - Lens Boundary");
            if (fls != null)
            {
                _featureLineStyleId = fls.ObjectId;
            }

            // Each step records the elapsed time first and prints the difference after, e.g. marks
            // of 2.10 and 3.35 seconds print (1.25 sec).
            _elapsedTime = _stopwatch.Elapsed;
            _statusDiag.AddStatusText("Deleting existing surfaces and feature lines...");
            DeleteExistingStratumSurfacesAndData(buildSettings.StratumNames);
            _statusDiag.AddStatusText(" (" + (_stopwatch.Elapsed - _elapsedTime).TotalSeconds.ToString("0.00") + " sec)\r\n");

            _elapsedTime = _stopwatch.Elapsed;
            _statusDiag.AddStatusText("Creating surface graph...");
            DeleteExistingStratumSurfacesAndData(buildSettings.StratumNames);
            CreateMasterGraph();
            _statusDiag.AddStatusText(" (" + (_stopwatch.Elapsed - _elapsedTime).TotalSeconds.ToString("0.00") + " sec)\r\n");

            int stratumCount = _buildSettings.StratumNames.Count;
            int stratumIndex = 0;
            var failedStrata = new List<string>();
            var invalidStrata = new List<string>();

            // The message filter watches for Escape while strata are built; the finally block
            // removes it even if something throws outside the inner catch.
            var escapeFilter = new EscapeKeyFilter();
            System.Windows.Forms.Application.AddMessageFilter(escapeFilter);
            try
            {
                foreach (var stratumName in _buildSettings.StratumNames)
                {
                    stratumIndex++;
                    _elapsedTime = _stopwatch.Elapsed;
                    _statusDiag.AddStatusText($"Creating stratum surface {stratumIndex:N0} of {stratumCount:N0} - {stratumName}...");

                    // Any exception while building a stratum is caught and the stratum is listed
                    // as failed; a stratum that no node carries, for example, fails at the
                    // grouping step because First has nothing to take.
                    try
                    {
                        BuildSurfacesForStratum(stratumName, out bool hasInvalidFeatureLines);
                        if (hasInvalidFeatureLines)
                        {
                            invalidStrata.Add(stratumName);
                        }
                    }
                    catch
                    {
                        failedStrata.Add(stratumName);
                    }

                    _statusDiag.AddStatusText(" (" + (_stopwatch.Elapsed - _elapsedTime).TotalSeconds.ToString("0.00") + " sec)\r\n");

                    // DoEvents lets queued key messages reach the filter, so a press is acted on
                    // only after the current stratum finishes.
                    System.Windows.Forms.Application.DoEvents();
                    if (escapeFilter.Canceled)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Cancel Build Stratum Surfaces?", "", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            break;
                        }
                        // Answering No clears the flag so the same press does not ask again.
                        escapeFilter.Canceled = false;
                    }
                }
            }
            finally
            {
                System.Windows.Forms.Application.RemoveMessageFilter(escapeFilter);
            }

            _statusDiag.AddStatusText("Build Stratum Surfaces Completed in " + _stopwatch.Elapsed.TotalSeconds.ToString("0.00") + " seconds.\r\n");

            // stratumIndex counts strata attempted, including the one finished before a cancel;
            // with 5 strata, a cancel after the 3rd and 1 failure, this reports 2 of 5.
            int generatedCount = stratumIndex - failedStrata.Count;
            _statusDiag.AddStatusText($"\r\n{generatedCount:N0} of {stratumCount:N0} stratum surfaces were generated.\r\n");

            // Failed strata produced no result; invalid ones produced surfaces but at least one
            // feature line could not be added as a boundary.
            if (failedStrata.Count > 0 || invalidStrata.Count > 0)
            {
                if (failedStrata.Count > 0)
                {
                    _statusDiag.AddStatusText("\r\n" + new string('-', 150) + " \r\n");
                    _statusDiag.AddStatusText("The following stratum surfaces were not generated. Unknown errors were encountered.\r\n\r\n");
                    _statusDiag.AddStatusText(string.Join(", ", failedStrata) + "\r\n");
                }

                if (invalidStrata.Count > 0)
                {
                    _statusDiag.AddStatusText("\r\n" + new string('-', 150) + " \r\n");
                    _statusDiag.AddStatusText("The following stratum surfaces were generated with errors.\r\n\r\n");
                    _statusDiag.AddStatusText(string.Join(", ", invalidStrata));
                    string message = "\r\n\r\nThe feature lines defining the lens boundaries on the surfaces could not be calculated correctly and self-intersect.\r\nThis typically occurs along long triangles near the outer boundary of the borehole data.\r\nTry the following options to correct this problem...\r\n\r\n1. Enable 'Remove Edge Triangles' and rebuild the surfaces listed above.\r\n2. Manually edit the lens boundary feature lines and fix any locations where the feature lines self intersect.\r\n";
                    _statusDiag.AddStatusText(message);
                }

                _statusDiag.AddStatusText(new string('-', 150) + " \r\n");
            }
        }

        /// <summary>
        /// Builds the hidden master TIN from the borehole points, stores its outline offset, and
        /// mirrors the TIN as a graph: one node per vertex, neighbour links per node, one edge per
        /// TIN edge, one face per triangle, then each edge linked to its one or two faces. Node ids
        /// are the point numbers read back from vertex Z.
        /// </summary>
        private void CreateMasterGraph()
        {
            _masterSurface = CreateMasterSurfaceFromPointGroup();
            // Hidden style so the helper TIN stays out of view.
            _masterSurface.StyleId = _landServices.GetHiddenSurfaceStyle().Id;

            Polyline3d maxPolyLine = null;
            // Each extracted border is erased right away; the longest by length is kept as the
            // outline.
            foreach (ObjectId objId in _masterSurface.ExtractBorder(SurfaceExtractionSettingsType.Plan))
            {
                Polyline3d polyLine = (Polyline3d)objId.GetObject(OpenMode.ForRead);
                polyLine.UpgradeOpen();
                polyLine.Erase();
                if (maxPolyLine == null || polyLine.Length > maxPolyLine.Length)
                {
                    maxPolyLine = polyLine;
                }
            }

            // The kept border is registered for disposal; its vertices are read below after it was
            // erased.
            _docService.ObjectDisposer.Add(maxPolyLine);

            var pline = new Polyline();
            _docService.ObjectDisposer.Add(pline);

            int vertIndex = 0;
            // Enumerating a Polyline3d can yield vertex ObjectIds or vertex objects, so both forms
            // are handled before the position is flattened to plan.
            foreach (object vertexObject in maxPolyLine)
            {
                PolylineVertex3d surfaceVertex = null;
                if (vertexObject is ObjectId)
                {
                    ObjectId id = (ObjectId)vertexObject;
                    surfaceVertex = id.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                }
                else
                {
                    surfaceVertex = vertexObject as PolylineVertex3d;
                }
                pline.AddVertexAt(vertIndex++, surfaceVertex.Position.Convert2d(), 0, 0, 0);
            }
            pline.Closed = true;
            // Offset outward by one unit; the first result is the outline CalculateExtensionNode
            // tests against.
            _surfaceBorderOffset = pline.Offset(1, PolylineExtensions.OffsetSide.Out).First();
            _docService.ObjectDisposer.Add(_surfaceBorderOffset);

            _masterGraph = new Graph("Master");

            // Later lookups build ids as ((uint)Z).ToString(), so node ids must take that form for
            // those lookups to succeed.
            foreach (var tinVertex in _masterSurface.Vertices)
            {
                var node = CreateNodeFromTinVertex(tinVertex);
                _masterGraph.NodeLookup.Add(node.Id, node);
            }

            foreach (var node in _masterGraph.NodeLookup.Values)
            {
                double? nearestDistance = null;
                // Each TIN neighbour is found by the point number in its Z and linked; the
                // smallest plan distance is kept, e.g. neighbours 12.5 and 8.0 away give 8.0, and
                // it stays null for a vertex with no neighbours.
                foreach (var vertex in node.TinVertex.Vertices)
                {
                    // The cast truncates toward zero, so Z must hold the exact integer point
                    // number written in CreateMasterSurfaceFromPointGroup.
                    string nodeId = ((uint)vertex.Location.Z).ToString();
                    var linkedNode = _masterGraph.NodeLookup[nodeId];
                    node.LinkedNodes.Add(linkedNode);

                    double distance = node.TopLocation.GetDistanceTo(linkedNode.TopLocation);
                    if (nearestDistance == null || distance < nearestDistance)
                    {
                        nearestDistance = distance;
                    }
                }
                node.NearestLinkedNodeDistance = nearestDistance;
            }

            // Edges are created or reused first so the face can be built from all three; the face
            // is stored in FaceLookup during the call, so the local result is not needed.
            foreach (var tinTriangle in _masterSurface.Triangles)
            {
                var edge1 = GetCreateEdgeFromTinEdge(tinTriangle.Edge1);
                var edge2 = GetCreateEdgeFromTinEdge(tinTriangle.Edge2);
                var edge3 = GetCreateEdgeFromTinEdge(tinTriangle.Edge3);
                var face = GetCreateFaceFromTinTriangle(tinTriangle, edge1, edge2, edge3);
            }

            // Border edges have one triangle, so Face2 stays unset when Triangle2 is null.
            foreach (var edge in _masterGraph.EdgeLookup.Values)
            {
                var tinEdge = edge.TinEdge;
                var tinTriangle = tinEdge.Triangle1;

                string nodeId1 = ((uint)tinTriangle.Vertex1.Location.Z).ToString();
                string nodeId2 = ((uint)tinTriangle.Vertex2.Location.Z).ToString();
                string nodeId3 = ((uint)tinTriangle.Vertex3.Location.Z).ToString();
                // Built in the same Vertex1, Vertex2, Vertex3 order as in
                // GetCreateFaceFromTinTriangle, so it finds the face stored there.
                string faceId = $"{nodeId1},{nodeId2},{nodeId3}";

                var face = _masterGraph.FaceLookup[faceId];
                edge.Face1 = face;

                tinTriangle = tinEdge.Triangle2;
                if (tinTriangle != null)
                {
                    nodeId1 = ((uint)tinTriangle.Vertex1.Location.Z).ToString();
                    nodeId2 = ((uint)tinTriangle.Vertex2.Location.Z).ToString();
                    nodeId3 = ((uint)tinTriangle.Vertex3.Location.Z).ToString();
                    faceId = $"{nodeId1},{nodeId2},{nodeId3}";

                    var face2 = _masterGraph.FaceLookup[faceId];
                    edge.Face2 = face2;
                }
            }

            // Runs last, once every node has all its links, edges and faces.
            foreach (var node in _masterGraph.NodeLookup.Values)
            {
                node.SetObjectsInCCWOrder();
            }
        }

        /// <summary>
        /// Maps a TIN vertex to its node through point number from Z, then borehole id, then
        /// Borehole; a point missing from either lookup throws KeyNotFoundException.
        /// </summary>
        private Node CreateNodeFromTinVertex(TinSurfaceVertex tinVertex)
        {
            uint pointNumber = (uint)tinVertex.Location.Z;
            string boreholeNumber = _boreholeNumberLookup[pointNumber];
            var borehole = _boreholeLookup[boreholeNumber];
            return new Node(tinVertex, pointNumber, borehole);
        }

        /// <summary>
        /// Returns the single graph edge for an undirected TIN edge, creating it on first sight.
        /// </summary>
        private Edge GetCreateEdgeFromTinEdge(TinSurfaceEdge tinEdge)
        {
            string nodeId1, nodeId2, edgeId, testEdgeId;
            nodeId1 = ((uint)tinEdge.Vertex1.Location.Z).ToString();
            nodeId2 = ((uint)tinEdge.Vertex2.Location.Z).ToString();
            // The id is tested in both vertex orders, so an edge first seen as "12,7" and later as
            // "7,12" resolves to one edge; only the first order is stored.
            edgeId = nodeId1 + "," + nodeId2;
            testEdgeId = nodeId2 + "," + nodeId1;
            if (_masterGraph.EdgeLookup.ContainsKey(edgeId) == true) { return _masterGraph.EdgeLookup[edgeId]; }
            if (_masterGraph.EdgeLookup.ContainsKey(testEdgeId) == true) { return _masterGraph.EdgeLookup[testEdgeId]; }

            var node1 = _masterGraph.NodeLookup[nodeId1];
            var node2 = _masterGraph.NodeLookup[nodeId2];
            var edge = new Edge(tinEdge, node1, node2);

            _masterGraph.EdgeLookup.Add(edgeId, edge);

            // Both end nodes list the new edge once, since an existing edge returns before this
            // point.
            node1.LinkedEdges.Add(edge);
            node2.LinkedEdges.Add(edge);

            return edge;
        }

        /// <summary>
        /// Returns the graph face for a TIN triangle, creating it once and registering it on its
        /// three nodes; the id keeps the triangle's own vertex order, e.g. "4,9,2".
        /// </summary>
        private Face GetCreateFaceFromTinTriangle(TinSurfaceTriangle tinTriangle, Edge edge1, Edge edge2, Edge edge3)
        {
            string nodeId1, nodeId2, nodeId3, faceId;
            nodeId1 = ((uint)tinTriangle.Vertex1.Location.Z).ToString();
            nodeId2 = ((uint)tinTriangle.Vertex2.Location.Z).ToString();
            nodeId3 = ((uint)tinTriangle.Vertex3.Location.Z).ToString();
            faceId = $"{nodeId1},{nodeId2},{nodeId3}";
            if (_masterGraph.FaceLookup.ContainsKey(faceId) == true) { return _masterGraph.FaceLookup[faceId]; }

            var node1 = _masterGraph.NodeLookup[nodeId1];
            var node2 = _masterGraph.NodeLookup[nodeId2];
            var node3 = _masterGraph.NodeLookup[nodeId3];

            var face = new Face(tinTriangle, node1, node2, node3, edge1, edge2, edge3);

            _masterGraph.FaceLookup.Add(faceId, face);
            // LinkedFaces is what the lens builders compare to decide whether two neighbours of a
            // node share a triangle.
            node1.LinkedFaces.Add(face);
            node2.LinkedFaces.Add(face);
            node3.LinkedFaces.Add(face);

            face.Edge1 = edge1;
            face.Edge2 = edge2;
            face.Edge3 = edge3;

            return face;
        }

        /// <summary>
        /// Copies every borehole point listed in both lookups to a new point at the same easting
        /// and northing but with Z set to the source point number, gathers the copies in a
        /// dedicated point group, and builds a TIN from that group. The TIN thus triangulates in
        /// plan only, and its vertex Z tells which borehole point each vertex came from.
        /// </summary>
        private TinSurface CreateMasterSurfaceFromPointGroup()
        {
            //create a point group
            var pointGroupName = "GM - Subsurface Triangle Points";
            var hiddenPointStyle = _landServices.PointGroupManager.GetHiddenPointStyle();
            var hiddenPointLabelStyle = _landServices.PointGroupManager.GetHiddenPointLabelStyle();
            var pointGroup = _landServices.PointGroupManager.GetPointGroup(pointGroupName);
            // The group is reused when present and emptied first, so copies from an earlier build
            // are no longer listed in it.
            if (pointGroup == null)
            {
                pointGroup = _landServices.PointGroupManager.CreatePointGroup(pointGroupName, hiddenPointStyle.Name, hiddenPointLabelStyle.Name, pointGroupName.Replace(':', '-'), 173, 173, 173, true);
            }
            else
            {
                _landServices.PointGroupManager.EmptyPointGroup(pointGroup, true);
            }

            //add cogo points to the master surface that were added to the data graph
            var cogoPoints = _landServices.CivilDoc.CogoPoints;
            var pointNumbers = new List<uint>();
            foreach (var kvp in _boreholeNumberLookup)
            {
                if (_cogoPointLookup.TryGetValue(kvp.Key, out var cogoPoint))
                {
                    // Z is the source PointNumber, not an elevation; CreateMasterGraph and
                    // CreateNodeFromTinVertex read it back with a uint cast. The copy's own point
                    // number is collected below for the group.
                    var objId = cogoPoints.Add(new Point3d(cogoPoint.Easting, cogoPoint.Northing, cogoPoint.PointNumber), false);
                    var point = (CogoPoint)objId.GetObject(OpenMode.ForRead);
                    point.StyleId = ObjectId.Null;
                    point.LabelStyleId = ObjectId.Null;

                    pointNumbers.Add(point.PointNumber);
                }
            }

            _landServices.PointGroupManager.SetPointGroupPoints(pointGroup, pointNumbers);
            var surfaceName = "GM - Subsurface Triangles Graph";
            var tinSurface = _landServices.GetSurface(surfaceName);

            // An existing helper surface of this name is erased and a new one created from the
            // group, so the TIN reflects the current copies.
            if (tinSurface != null)
            {
                if (!tinSurface.IsWriteEnabled) { tinSurface.UpgradeOpen(); }
                tinSurface.Erase();
            }
            tinSurface = _landServices.CreateSurface(surfaceName, pointGroup);
            XDataRepository.SaveTinSurfaceProperties(_docService, tinSurface, new GmSurfaceProperties(GmSurfaceType.Lens, ""));

            // Edge trimming reads _buildSettings, so a builder must set it before this runs.
            if (_buildSettings.TrimEdgeTriangles)
            {
                if (_buildSettings.EdgeTrianglesUseTrimmedMean)
                {
                    var edgeLengths = new List<double>();
                    var processedEdges = new List<TinSurfaceEdge>();
                    foreach (var tri in tinSurface.Triangles)
                    {
                        var edge1 = tri.Edge1;
                        if (edge1 == null) { continue; }

                        if (!processedEdges.Contains(edge1))
                        {
                            var p1 = edge1.Vertex1.Location.Convert2d();
                            var p2 = edge1.Vertex2.Location.Convert2d();
                            var dir = p1.GetVectorTo(p2);
                            edgeLengths.Add(dir.Length);
                        }
                    }

                    edgeLengths.Sort();

                    double max = edgeLengths.Count;
                    double mean = edgeLengths.Average(o => o);
                    double end = edgeLengths.Last();
                    int middle = (int)(Math.Ceiling(edgeLengths.Count / 2.0));

                    var inlierEdgeLengths = new List<double>();
                    var outlierEdgeLengths = new List<double>();

                    foreach (double edgeLength in edgeLengths)
                    {
                        if (Math.Abs(mean - edgeLength) > max)
                        {
                            outlierEdgeLengths.Add(edgeLength);
                            continue;
                        }
                        inlierEdgeLengths.Add(edgeLength);
                    }
                }
                else
                {
                    // Without the trimmed-mean option, triangles with sides longer than
                    // EdgeTrianglesMaximumLength are left out when the surface rebuilds.
                    tinSurface.BuildOptions.MaximumTriangleLength = _buildSettings.EdgeTrianglesMaximumLength;
                    tinSurface.BuildOptions.UseMaximumTriangleLength = true;
                }
            }

            // Rebuild applies the build options before the triangles are read by the graph.
            tinSurface.Rebuild();
            return tinSurface;
        }

        /// <summary>
        /// Builds one stratum: loads it onto a graph copy, adds matched, insert and extension
        /// nodes, optionally re-slopes their elevations, groups connected nodes, draws one feature
        /// line per group around its boundary nodes at stratum top elevation, and builds top and
        /// base surfaces bounded by those feature lines. Throws when no node carries the stratum;
        /// BuildStratumSurfaces catches that and lists the stratum as failed.
        /// </summary>
        private void BuildSurfacesForStratum(string stratumName, out bool hasInvalidFeatureLines)
        {
            hasInvalidFeatureLines = false;

            var surfaceGraph = _masterGraph.GetCopy();
            int groupIndex = 1;

            double lensExtensionPercent = _buildSettings.LensExtensionPercent;
            // Insert and extension nodes each take their own elevation method from the settings.
            var insertNodeCalculation = _buildSettings.InsertNodeElevationCalculation;
            var extensionNodeCalculation = _buildSettings.ExtensionNodeElevationCalculation;
            var matchStrataBy = _buildSettings.MatchStrataBy;
            GeologyHatchStyle hatchStyle = null;

            foreach (var node in surfaceGraph.NodeLookup.Values)
            {
                node.LoadStrata(_buildSettings.GeologyField, stratumName);
                node.StratumDefinitionForLensing = node.Strata.FirstOrDefault(); //should only be one
                AdjustNodeForAzimuthAndInclination(node);

                if (hatchStyle == null && node.StratumDefinitionForLensing != null)
                {
                    hatchStyle = node.StratumDefinitionForLensing.HatchStyle;
                }
            }

            // Lazy query enumerated three times below; the set does not change between passes
            // since strata are not reloaded.
            var boreholeNodes = surfaceGraph.NodeLookup.Values.Where(o => o.Strata.Count > 0);

            //calculate any insert and matched nodes
            foreach (var boreholeNode in boreholeNodes)
            {
                foreach (var linkedNode in boreholeNode.LinkedNodes)
                {
                    if (linkedNode.Strata.FirstOrDefault() != null)  //should only be one..
                    {
                        boreholeNode.MatchedNodes.Add(linkedNode);
                        continue;
                    }

                    // Uses the settings' insert method here, where the lens builders always copy
                    // stratum depth.
                    var insertNode = CalculateInsertNode(boreholeNode, linkedNode, lensExtensionPercent, insertNodeCalculation);
                    boreholeNode.InsertNodes.Add(insertNode);
                }
            }

            //continue on processing calculating extension nodes....
            if (insertNodeCalculation == NodeElevationCalculationMethod.CalculateFromStratumSlope)
            {
                // Insert nodes are first placed with copied values, then re-sloped from a
                // collinear matched node once every boring node's matched nodes are known.
                foreach (var boreholeNode in boreholeNodes)
                {
                    AdjustInsertNodeElevations(boreholeNode);
                }
            }

            foreach (var boreholeNode in boreholeNodes)
            {
                // Extension nodes point away from interior neighbours; CalculateExtensionNode
                // returns null for points inside the offset TIN border, and those are skipped.
                foreach (var interiorNode in boreholeNode.GetInteriorNodes())
                {
                    Node extensionNode = CalculateExtensionNode(boreholeNode, interiorNode, lensExtensionPercent, extensionNodeCalculation);
                    if (extensionNode != null)
                    {
                        boreholeNode.ExtensionNodes.Add(extensionNode);
                    }
                }
            }

            //group the nodes so we only end up with a single feature line per graph
            var nodesToProcess = surfaceGraph.NodeLookup.Values.Where(o => o.MatchedNodes.Count > 0 || o.InsertNodes.Count > 0 || o.ExtensionNodes.Count > 0).ToList();

            // Same flood-fill grouping as the lens builders; here an empty node list makes First
            // throw.
            Dictionary<int, List<Node>> groupedNodes = new Dictionary<int, List<Node>>();
            int matchIndex = 0;
            do
            {
                matchIndex++;
                Node firstNodeInGraph = nodesToProcess.First();
                List<Node> grp = new List<Node>() { firstNodeInGraph };
                firstNodeInGraph.GetAllMatchedNodes(matchIndex, ref grp);
                groupedNodes.Add(matchIndex, grp);
                foreach (Node nodeGrouped in grp)
                {
                    if (nodesToProcess.Contains(nodeGrouped))
                    {
                        nodesToProcess.Remove(nodeGrouped);
                    }
                }
            }
            while (nodesToProcess.Count > 0);

            //calculate feature line geometry from the nodes in the graph...
            var siteName = $"{"GM - Stratum - "}{stratumName}.{groupIndex}";
            // All groups share one site whose name ends in .1; feature lines in it are numbered
            // .1, .2 and so on, one per group.
            var site = _landServices.CreateSite(siteName);
            int i = 0;
            var featureLines = new List<FeatureLine>();
            foreach (var group in groupedNodes.Values)
            {
                // Boundary nodes form a ring; extension node elevations are interpolated along
                // that ring before its points are taken.
                List<Node> linkedBorderNodes = CalculateBoundaryForGraphNodes(group);

                if (extensionNodeCalculation == NodeElevationCalculationMethod.CalculateFromStratumSlope)
                {
                    AdjustExtensionNodeElevations(linkedBorderNodes);
                }

                var points = new List<Point3d>();
                foreach (var node in linkedBorderNodes)
                {
                    // Every boundary node needs a stratum definition, since its top elevation
                    // becomes the feature line's Z.
                    points.Add(new Point3d(node.TopLocation.X, node.TopLocation.Y, node.StratumDefinitionForLensing.TopElevation));
                }
                {
                    var featureLineName = $"{siteName}.{++i}";
                    {
                        var fl = _landServices.CreateFeatureLine(featureLineName, points, site);
                        if (_featureLineStyleId != ObjectId.Null)
                        {
                            fl.StyleId = _featureLineStyleId;
                        }
                        featureLines.Add(fl);
                    }
                }
            }

            // hatchStyle comes from the first node carrying the stratum. Top and base surfaces
            // share the feature lines as outer boundaries, and the out flag passed back reflects
            // the top surface's result.
            BuildSurfaceFromNodes(siteName, groupedNodes, featureLines, true, hatchStyle.HatchColor, out hasInvalidFeatureLines);
            BuildSurfaceFromNodes(siteName, groupedNodes, featureLines, false, hatchStyle.HatchColor, out var hasInvalidFeatureLines2);
            var featureLineIds = new ObjectIdCollection(featureLines.Select(o => o.ObjectId).ToArray());
            // Feature lines are moved above the surfaces in draw order.
            _docService.MoveToTop(featureLineIds);
            surfaceGraph.Dispose();
        }

        /// <summary>
        /// Tilts a node's stratum top and bottom for a borehole that is not vertical, storing the
        /// new plan positions and depths on the node. Skips nodes without a stratum, boreholes
        /// whose absolute azimuth is below 0.000001, and inclinations outside the open range 0 to
        /// 180.
        /// </summary>
        private void AdjustNodeForAzimuthAndInclination(Node node)
        {
            if (node.StratumDefinitionForLensing == null ||
                Math.Abs(node.Borehole.Azimuth) < 0.000001 ||
                node.Borehole.Inclination <= 0 ||
                node.Borehole.Inclination >= 180)
            {
                return;
            }

            var borehole = node.Borehole;

            //find location at the elevation of the node - we don't have an exact elevation, just the XY location
            double elevation = node.Borehole.Elevation;
            // Rotation pivot at the borehole elevation; the depths below are measured from this
            // same elevation.
            var nodeLocation = new Point3d(node.TopLocation.X, borehole.Location.Y, elevation);

            //create a rotation matrix
            var mtx = Matrix3d.Rotation((borehole.Inclination - 90) * Math.PI / 180, Vector3d.XAxis, nodeLocation);

            var sd = node.StratumDefinitionForLensing;

            // First rotation is (Inclination - 90) degrees about the X axis, so an inclination of
            // 90 leaves the points in place. Example: inclination 60 gives -30 degrees, and a
            // point 10 below the pivot moves 5 units toward -Y and ends 8.66 below.
            var ptTop = new Point3d(nodeLocation.X, nodeLocation.Y, sd.TopElevation);
            var newTopPt = ptTop.TransformBy(mtx);
            var ptBottom = new Point3d(nodeLocation.X, nodeLocation.Y, sd.BottomElevation);
            var newBottomPt = ptBottom.TransformBy(mtx);

            //rotate it in the azimuth direction...
            var mtxAz = Matrix3d.Rotation(-borehole.Azimuth * Math.PI / 180, Vector3d.ZAxis, nodeLocation);
            // Both points then turn by minus the azimuth about the vertical axis through the
            // pivot, which keeps their Z and so their depth.
            var newTopPtRotated = newTopPt.TransformBy(mtxAz);
            var newBottomPtRotated = newBottomPt.TransformBy(mtxAz);

            //calculate the depths of these pts...
            double topDepth = elevation - newTopPtRotated.Z;
            // Depth is pivot elevation minus rotated Z; in the example above the top depth becomes
            // 8.66 rather than 10.
            double bottomDepth = elevation - newBottomPtRotated.Z;

            // TopLocation and BottomLocation now differ in plan; the base surface uses
            // BottomLocation, while the top surface and lens cells use TopLocation.
            node.TopLocation = newTopPtRotated.Convert2d();
            node.BottomLocation = newBottomPtRotated.Convert2d();
            node.TopDepth = topDepth;
            node.BottomDepth = bottomDepth;
        }

        /// <summary>
        /// Joins the boundary node collections of a group's nodes into one ring of nodes. A
        /// single-node group returns its first collection as is; otherwise the walk starts at the
        /// first node's first collection and keeps appending the unused collection whose nearer end
        /// lies closest to the last node added, reversing it in place when its last node is the
        /// nearer end.
        /// </summary>
        private List<Node> CalculateBoundaryForGraphNodes(List<Node> group)
        {
            List<Node> boundaryNodes = new List<Node>();
            List<BoundaryNodeCollection> boudaryNodeCollections = new List<BoundaryNodeCollection>();
            foreach (var node in group)
            {
                // GenerateBoundaryNodes fills each node's BoundaryNodes; the group's first node
                // must yield at least one collection, since First is called on it below.
                node.GenerateBoundaryNodes(0.0d, _docService);
                if (node.BoundaryNodes.Count > 0)
                {
                    boudaryNodeCollections.AddRange(node.BoundaryNodes);
                }
            }

            if (group.Count == 1)
            {
                boundaryNodes = group.First().BoundaryNodes.First();
                return boundaryNodes;
            }
            else
            {
                //iterate through all the paths to join the boundary nodes from each node
                var boundaryNodeCollections = new List<BoundaryNodeCollection>();

                //start with the first node, then keep picking the nearest boundary collection
                var allBoundaryNodeCollections = new List<BoundaryNodeCollection>(boudaryNodeCollections);
                {
                    var nextBoundaryCollection = group.First().BoundaryNodes.First();

                    //store this boundary collection, so we don't reprocess it
                    boundaryNodes.AddRange(nextBoundaryCollection);
                    boundaryNodeCollections.Add(nextBoundaryCollection);

                    allBoundaryNodeCollections.Remove(nextBoundaryCollection);

                    do
                    {
                        var lastNode = boundaryNodes.Last();
                        double nearestDistance = 0;
                        BoundaryNodeCollection nextCollection = null;

                        // Collections already appended are skipped; each pass adds one more until
                        // every collection is used.
                        foreach (var collection in boudaryNodeCollections.ToList())
                        {
                            if (boundaryNodeCollections.Contains(collection))
                            {
                                continue;
                            }

                            //distance to the first point in this collection
                            double distanceToMatch = collection.First().TopLocation.GetDistanceTo(lastNode.TopLocation);

                            //distance to the last point in this collection
                            double distanceToMatch2 = collection.Last().TopLocation.GetDistanceTo(lastNode.TopLocation);

                            // Example: with the last node at (10,0), a collection whose first node
                            // is 4 away and last node 1 away is nearer by its end, so it is
                            // reversed and joined from that end.
                            if (distanceToMatch < distanceToMatch2)
                            {
                                if (nextCollection == null || distanceToMatch < nearestDistance)
                                {
                                    nearestDistance = distanceToMatch;
                                    nextCollection = collection;
                                }
                            }
                            else
                            {
                                if (nextCollection == null || distanceToMatch2 < nearestDistance)
                                {
                                    nearestDistance = distanceToMatch2;
                                    // Reverse works in place on the collection, so its order stays
                                    // reversed for later passes.
                                    collection.Reverse(); //we are going in reverse - so need to reverse the sort again...
                                    nextCollection = collection;
                                }
                            }
                        }

                        boundaryNodes.AddRange(nextCollection);
                        boundaryNodeCollections.Add(nextCollection);
                        allBoundaryNodeCollections.Remove(nextCollection);

                    } while (allBoundaryNodeCollections.Count > 0);

                    return boundaryNodes;
                }
            }
        }

        /// <summary>
        /// Draws a buffer around a chain of nodes: orders the group by repeatedly taking the
        /// nearest remaining node from startNode, draws that chain, offsets it by distance to both
        /// sides, extends each offset by distance/2 past both ends, and appends a closed outline
        /// with two cap points beyond each end. The group needs at least one node besides
        /// startNode, since the cap geometry reads the chain's second vertex.
        /// </summary>
        public List<Node> CalculateBoundaryForLinearNodes(List<Node> group, Node startNode, double distance)
        {
            var boundaryNodes = new List<Node>();
            var leftOverNodes = new List<Node>(group);

            Node node = startNode;
            boundaryNodes.Add(node);
            leftOverNodes.Remove(node);
            // Each pass appends the remaining node nearest the last one added, e.g. from (0,0)
            // with (5,0) and (2,1) left, (2,1) comes next.
            do
            {
                Node nextRoundToProcessNode = null;
                double distanceRoundToProcessNode = 0;
                foreach (var candidateNode in leftOverNodes)
                {
                    double nextDistance = candidateNode.TopLocation.GetDistanceTo(node.TopLocation);
                    if (nextRoundToProcessNode == null || nextDistance < distanceRoundToProcessNode)
                    {
                        nextRoundToProcessNode = candidateNode;
                        distanceRoundToProcessNode = nextDistance;
                    }
                }

                node = nextRoundToProcessNode;
                boundaryNodes.Add(node);
                leftOverNodes.Remove(node);
            } while (leftOverNodes.Count > 0);

            // The chain itself is appended to the drawing and also registered for disposal.
            var polyLine = new Polyline();
            _docService.ObjectDisposer.Add(polyLine);
            _docService.AppendEntity(polyLine);

            {
                var i = 0;
                foreach (var pt in boundaryNodes)
                {
                    Point2d pointForPolyline = pt.TopLocation;
                    polyLine.AddVertexAt(i++, pointForPolyline, 0, 0, 0);
                }
            }

            var rightOffsetPolyLine = polyLine.Offset(distance, PolylineExtensions.OffsetSide.Left).FirstOrDefault();
            _docService.ObjectDisposer.Add(rightOffsetPolyLine);

            var leftOffsetPolyLine = polyLine.Offset(distance, PolylineExtensions.OffsetSide.Right).FirstOrDefault();
            _docService.ObjectDisposer.Add(leftOffsetPolyLine);

            // Start cap: dir1 points from the second vertex back past the first, scaled to
            // distance, and the two cap points sit that far beyond the start and distance/2 to
            // either side. With distance 10 and a chain from (0,0) to (10,0), they are (-10,-5)
            // and (-10,5).
            double offset = distance / 2;
            var startPoint = polyLine.GetPoint2dAt(0);
            var secondPoint = polyLine.GetPoint2dAt(1);
            var dir1 = secondPoint.GetVectorTo(startPoint).GetNormal() * distance;

            var startPointOfset = startPoint.Add(dir1);
            var dirStart = dir1.RotateBy(Math.PI / 2).GetNormal() * offset;
            var newPointStart1 = startPointOfset.Add(dirStart);
            dirStart = dirStart.RotateBy(Math.PI);
            var newPointStart3 = startPointOfset.Add(dirStart);

            // Each offset line's first vertex is pushed outward along the chain by distance/2 and
            // prepended, e.g. 5 units for distance 10.
            dir1 = dir1.GetNormal() * offset;
            var offsetPoint = rightOffsetPolyLine.GetPoint2dAt(0).Add(dir1);
            rightOffsetPolyLine.AddVertexAt(0, offsetPoint, 0, 0, 0);

            offsetPoint = leftOffsetPolyLine.GetPoint2dAt(0).Add(dir1);
            leftOffsetPolyLine.AddVertexAt(0, offsetPoint, 0, 0, 0);

            // Same construction at the far end, using the last two vertices so dir1 points beyond
            // the last one.
            startPoint = polyLine.GetPoint2dAt(polyLine.NumberOfVertices - 1);
            secondPoint = polyLine.GetPoint2dAt(polyLine.NumberOfVertices - 2);
            dir1 = secondPoint.GetVectorTo(startPoint).GetNormal() * distance;

            startPointOfset = startPoint.Add(dir1);
            dirStart = dir1.RotateBy(Math.PI / 2).GetNormal() * offset;
            var newPointEnd1 = startPointOfset.Add(dirStart);
            dirStart = dirStart.RotateBy(Math.PI);
            var newPointEnd3 = startPointOfset.Add(dirStart);

            dir1 = dir1.GetNormal() * offset;
            offsetPoint = rightOffsetPolyLine.GetPoint2dAt(rightOffsetPolyLine.NumberOfVertices - 1).Add(dir1);
            rightOffsetPolyLine.AddVertexAt(rightOffsetPolyLine.NumberOfVertices, offsetPoint, 0, 0, 0);

            offsetPoint = leftOffsetPolyLine.GetPoint2dAt(leftOffsetPolyLine.NumberOfVertices - 1).Add(dir1);
            leftOffsetPolyLine.AddVertexAt(leftOffsetPolyLine.NumberOfVertices, offsetPoint, 0, 0, 0);

            var combinedPolyline = new Polyline();
            _docService.AppendEntity(combinedPolyline);

            int j = 0;
            // Outline order: start cap points, the OffsetSide.Right line forward, end cap points,
            // then the OffsetSide.Left line reversed, so the ring runs once around the chain.
            combinedPolyline.AddVertexAt(j++, newPointStart3, 0, 0, 0);
            combinedPolyline.AddVertexAt(j++, newPointStart1, 0, 0, 0);

            for (int i = 0; i < leftOffsetPolyLine.NumberOfVertices; i++)
            {
                combinedPolyline.AddVertexAt(j++, leftOffsetPolyLine.GetPoint2dAt(i), 0, 0, 0);
            }

            combinedPolyline.AddVertexAt(j++, newPointEnd3, 0, 0, 0);
            combinedPolyline.AddVertexAt(j++, newPointEnd1, 0, 0, 0);

            rightOffsetPolyLine.ReverseCurve();
            for (int i = 0; i < rightOffsetPolyLine.NumberOfVertices; i++)
            {
                combinedPolyline.AddVertexAt(j++, rightOffsetPolyLine.GetPoint2dAt(i), 0, 0, 0);
            }

            combinedPolyline.Closed = true;

            return null;
        }

        /// <summary>
        /// Places a new node lensExtensionPercent of the way from startNode toward endNode and
        /// gives it a zero-thickness copy of the start node's stratum. Example: nodes 100 apart
        /// with 25 percent put it 25 from the start; its id joins both boring ids as start_end.
        /// </summary>
        private Node CalculateInsertNode(Node startNode, Node endNode, double lensExtensionPercent, NodeElevationCalculationMethod insertNodeCalculation)
        {
            var dir = startNode.TopLocation.GetVectorTo(endNode.TopLocation);
            double percentLength = dir.Length * (lensExtensionPercent / 100);
            dir = dir.GetNormal() * percentLength;
            var newNodePoint = startNode.TopLocation.Add(dir);
            var newBoreholeId = $"{startNode.BoringId}_{endNode.BoringId}";

            //The top elevation of this 'New' graph point
            double pointElevation = startNode.StratumDefinitionForLensing.GroundElevation;
            // Ground elevation at the new point comes from the top surface when one is set; if
            // that lookup throws, the start node's stratum ground elevation stays.
            if (_topSurface != null)
            {
                try
                {
                    pointElevation = _topSurface.FindElevationAtXY(newNodePoint.X, newNodePoint.Y);
                }
                catch { } //could not find elevation
            }

            // By default the start node's top depth is copied, so the stratum follows the ground;
            // CopyStratumElevation keeps the start node's top elevation instead. Example: ground
            // 105 and start top elevation 95 give depth 10.
            double topDepth = startNode.StratumDefinitionForLensing.TopDepth;
            if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
            {
                topDepth = pointElevation - startNode.StratumDefinitionForLensing.TopElevation;
            }

            // Top and bottom depths are equal, so the stratum pinches to zero thickness at the
            // insert node.
            double bottomDepth = topDepth;
            var hatchStyle = startNode.StratumDefinitionForLensing.HatchStyle;

            var stratumDef = new StratumDefinition(startNode.StratumDefinitionForLensing.Name, newBoreholeId, pointElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
            // The slope flag starts false; AdjustInsertNodeElevations sets it when it re-slopes
            // the node.
            var newNode = new Node(NodeType.InsertNode, newNodePoint)
            {
                BoringId = newBoreholeId,
                StratumDefinitionForLensing = stratumDef,
                IsDepthElevationCalculatedFromStratumSlope = false,
            };

            return newNode;
        }

        /// <summary>
        /// Re-slopes each insert node from the first matched node lying on one line with it through
        /// the boring node, within a 0.1 tolerance; insert nodes without such a match keep their
        /// copied depth.
        /// </summary>
        private void AdjustInsertNodeElevations(Node boringNode)
        {
            //adjust all the insert node elevations.
            Tolerance tol = new Tolerance(0.1, 0.1);
            foreach (Node insertNode in boringNode.InsertNodes)
            {
                LineSegment2d lineSegInsert = new LineSegment2d(boringNode.TopLocation, insertNode.TopLocation);
                foreach (Node matchedNode in boringNode.MatchedNodes)
                {
                    LineSegment2d lineSegMatched = new LineSegment2d(boringNode.TopLocation, matchedNode.TopLocation);
                    // IsColinearTo only checks that both segments lie on one line, so the matched
                    // node may be on either side of the boring node.
                    if (lineSegInsert.IsColinearTo(lineSegMatched, tol) == true)
                    {
                        //this is the node for slope calculation...
                        double totalDistance = boringNode.TopLocation.GetDistanceTo(matchedNode.TopLocation);
                        double distancePartial = boringNode.TopLocation.GetDistanceTo(insertNode.TopLocation);
                        // The elevation change toward the matched node is scaled by the distance
                        // ratio and subtracted, carrying the slope onward past the boring node.
                        // Example: boring top 100, matched top 104 at 50 units, insert at 10
                        // units: ratio 0.2, change 0.8, insert top 99.2.
                        double distPartialRatio = distancePartial / totalDistance;
                        double elevationDrop = (matchedNode.StratumDefinitionForLensing.TopElevation - boringNode.StratumDefinitionForLensing.TopElevation) * distPartialRatio;
                        double elevationPartial = boringNode.StratumDefinitionForLensing.TopElevation - elevationDrop;
                        // Depth is the insert node's ground elevation minus that top, and bottom
                        // depth is set equal to keep zero thickness.
                        double stratumDepth = insertNode.StratumDefinitionForLensing.GroundElevation - elevationPartial;

                        insertNode.StratumDefinitionForLensing.TopDepth = stratumDepth;
                        insertNode.StratumDefinitionForLensing.BottomDepth = stratumDepth;
                        insertNode.IsDepthElevationCalculatedFromStratumSlope = true;
                        break; //go to the next insert node....
                    }
                }
            }
        }

        /// <summary>
        /// Adds a node beyond startNode on the side away from matchedNode, unless it falls inside
        /// the offset TIN border. When matchedNode is a boring node, the new node's stratum top and
        /// ground elevations continue the trend from matchedNode by lensExtensionPercent and the
        /// node is marked slope-calculated.
        /// </summary>
        private Node CalculateExtensionNode(Node startNode, Node matchedNode, double lensExtensionPercent, NodeElevationCalculationMethod extensionNodeCalculation)
        {
            // Vector from matchedNode to startNode, so adding it to startNode moves further from
            // matchedNode.
            var dir = matchedNode.TopLocation.GetVectorTo(startNode.TopLocation);

            //shorten this down a little bit
            if (matchedNode.NodeType == NodeType.BoringNode)
            {
                // For a boring neighbour the vector is first scaled to lensExtensionPercent of its
                // length, e.g. 40 units at 25 percent becomes 10.
                dir = dir.GetNormal() * dir.Length * (lensExtensionPercent / 100);
            }
            // When the start node has a nearest-neighbour distance, that distance replaces the
            // length and only the direction from the step above remains; a nearest distance of 8
            // gives an 8-unit step.
            if (startNode.NearestLinkedNodeDistance != null)
            {
                dir = dir.GetNormal() * (double)startNode.NearestLinkedNodeDistance;
            }

            var newNodePoint = startNode.TopLocation.Add(dir);

            // Points inside the border offset return null, so extension nodes are kept only when
            // they land outside it.
            if (Util.IsPointInsidePolyline(_surfaceBorderOffset, newNodePoint.Convert3d()))
            {
                return null;
            }

            bool isSlopeCalculated = false;

            double pointTopElevation = startNode.StratumDefinitionForLensing.TopElevation;
            double pointElevation = startNode.StratumDefinitionForLensing.GroundElevation;

            if (matchedNode.NodeType == NodeType.BoringNode)
            {
                isSlopeCalculated = true;

                // Example: start top 90 and matched top 94 at 25 percent give a change of 1 and a
                // new top of 89; ground elevation is extended the same way.
                double topElevationDist = (matchedNode.StratumDefinitionForLensing.TopElevation - startNode.StratumDefinitionForLensing.TopElevation) * lensExtensionPercent / 100;
                pointTopElevation -= topElevationDist;

                double groundElevationDist = (matchedNode.StratumDefinitionForLensing.GroundElevation - startNode.StratumDefinitionForLensing.GroundElevation) * lensExtensionPercent / 100;
                pointElevation -= groundElevationDist;
            }

            // The id puts the matched id first, matched_start, the reverse of the insert node id.
            var newBorehole = $"{matchedNode.BoringId}_{startNode.BoringId}";
            // Depth is ground minus top at the new point, with bottom equal for zero thickness.
            double topDepth = pointElevation - pointTopElevation;
            double bottomDepth = topDepth;

            var hatchStyle = startNode.StratumDefinitionForLensing.HatchStyle;

            var stratumDef = new StratumDefinition(startNode.StratumDefinitionForLensing.Name, newBorehole, pointElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
            Node newNode = new Node(NodeType.ExtensionNode, newNodePoint)
            {
                BoringId = newBorehole,
                StratumDefinitionForLensing = stratumDef,
                IsDepthElevationCalculatedFromStratumSlope = isSlopeCalculated,
            };

            return newNode;
        }

        /// <summary>
        /// Walks the boundary ring and, for each node not slope-calculated whose previous and next
        /// ring neighbours both are, sets its depth from a straight-line interpolation of their top
        /// elevations. The ring wraps: the first node's previous is the last node and the last
        /// node's next is the first.
        /// </summary>
        private void AdjustExtensionNodeElevations(List<Node> boundaryNodes)
        {
            //now calc the extension ones
            var firstNode = boundaryNodes.First();
            var lastNode = boundaryNodes.Last();
            Node prevBoundaryNode = boundaryNodes.Last();

            for (int boundaryIndex = 0; boundaryIndex < boundaryNodes.Count; boundaryIndex++)
            {
                var boundaryNode = boundaryNodes[boundaryIndex];
                var nextBoundaryNode = boundaryNode == lastNode ? firstNode : boundaryNodes[boundaryIndex + 1];

                // Adjusted nodes keep their flag false, so one adjustment does not make a node an
                // anchor for the next.
                if (!boundaryNode.IsDepthElevationCalculatedFromStratumSlope && prevBoundaryNode.IsDepthElevationCalculatedFromStratumSlope && nextBoundaryNode.IsDepthElevationCalculatedFromStratumSlope)
                {
                    // Fraction is the plan distance previous-to-node over previous-to-next.
                    // Example: previous top 100, next top 96, distances 3 and 12 give fraction
                    // 0.25, change 1, top 99.
                    double fraction = prevBoundaryNode.TopLocation.GetDistanceTo(boundaryNode.TopLocation) / prevBoundaryNode.TopLocation.GetDistanceTo(nextBoundaryNode.TopLocation);
                    double elevationDrop = (prevBoundaryNode.StratumDefinitionForLensing.TopElevation - nextBoundaryNode.StratumDefinitionForLensing.TopElevation) * fraction;
                    double elevationPartial = prevBoundaryNode.StratumDefinitionForLensing.TopElevation - elevationDrop;
                    // Depth is measured from the node's own ground elevation and copied to bottom
                    // depth.
                    double stratumDepth = boundaryNode.StratumDefinitionForLensing.GroundElevation - elevationPartial;

                    boundaryNode.StratumDefinitionForLensing.TopDepth = stratumDepth;
                    boundaryNode.StratumDefinitionForLensing.BottomDepth = stratumDepth;
                }

                prevBoundaryNode = boundaryNode;
            }
        }

        /// <summary>
        /// Draws a 3D line at stratum top elevation from each node to each of its matched, insert
        /// and extension nodes. A line whose plan midpoint lies within 0.01 of one already drawn is
        /// skipped, so a pair linked both ways, A to B and B to A, is drawn once.
        /// </summary>
        private void CreateSurfaceLines(List<Node> nodes)
        {
            Tolerance tol = new Tolerance(0.1, 0.1);
            var drawnLinePoints = new List<Point2d>();

            foreach (Node boringNode in nodes)
            {
                List<Node> nodcol = new List<Node>(boringNode.MatchedNodes);
                nodcol.AddRange(boringNode.InsertNodes);
                nodcol.AddRange(boringNode.ExtensionNodes);

                foreach (Node matchedInsertOrExtensionNode in nodcol)
                {
                    bool pointTooClose = false;
                    var centerPoint = (boringNode.TopLocation + matchedInsertOrExtensionNode.TopLocation.GetAsVector()) / 2;
                    foreach (var drawnPoint in drawnLinePoints)
                    {
                        if (drawnPoint.GetDistanceTo(centerPoint) < 0.01)
                        {
                            pointTooClose = true;
                            break;
                        }
                    }

                    if (pointTooClose)
                    {
                        continue;
                    }

                    drawnLinePoints.Add(centerPoint);
                    Point3d start = new Point3d(boringNode.TopLocation.X, boringNode.TopLocation.Y, boringNode.StratumDefinitionForLensing.TopElevation);
                    Point3d end = new Point3d(matchedInsertOrExtensionNode.TopLocation.X, matchedInsertOrExtensionNode.TopLocation.Y, matchedInsertOrExtensionNode.StratumDefinitionForLensing.TopElevation);
                    var line = new Autodesk.AutoCAD.DatabaseServices.Line(start, end);
                    _docService.AppendEntity(line);
                    line.ColorIndex = 8;
                }
            }

        }

        /// <summary>
        /// Builds one TIN, the top or the base of a stratum, from breaklines linking each group
        /// node to its matched, insert and extension nodes, written to a temporary breakline file
        /// and imported. A hide boundary over the node extent plus 10 units goes in first, then
        /// each feature line as an outer boundary; a feature line that fails sets
        /// hasInvalidFeatureLines and is skipped.
        /// </summary>
        private void BuildSurfaceFromNodes(string name, Dictionary<int, List<Node>> groupedNodes, List<FeatureLine> featureLines, bool isTop, Autodesk.AutoCAD.Colors.Color color, out bool hasInvalidFeatureLines)
        {
            hasInvalidFeatureLines = false;
            // Names end in " - top" or " - base", e.g. "GM - Stratum - Clay.1 - top".
            string surfaceName = isTop ? name + " - top" : name + " - base";

            Tolerance tol = new Tolerance(0.1, 0.1);
            Extents3d boundingExtent = new Extents3d();
            var drawnLinePoints = new List<Point2d>();

            //calculate points and building break lines...
            var breaklines = new List<LineSegment3d>();
            foreach (var graph in groupedNodes)
            {
                foreach (Node boringNode in graph.Value)
                {
                    // Extents use plan top locations for both the top and the base surface.
                    boundingExtent.AddPoint(boringNode.TopLocation.Convert3d());

                    List<Node> nodcol = new List<Node>(boringNode.MatchedNodes);
                    nodcol.AddRange(boringNode.InsertNodes);
                    nodcol.AddRange(boringNode.ExtensionNodes);

                    foreach (Node matchedInsertOrExtensionNode in nodcol)
                    {
                        boundingExtent.AddPoint(matchedInsertOrExtensionNode.TopLocation.Convert3d());

                        bool pointTooClose = false;
                        // Same 0.01 midpoint de-duplication as CreateSurfaceLines, so a pair
                        // linked both ways yields one breakline.
                        var centerPoint = (boringNode.TopLocation + matchedInsertOrExtensionNode.TopLocation.GetAsVector()) / 2;
                        foreach (var drawnPoint in drawnLinePoints)
                        {
                            if (drawnPoint.GetDistanceTo(centerPoint) < 0.01)
                            {
                                pointTooClose = true;
                                break;
                            }
                        }

                        if (pointTooClose)
                        {
                            continue;
                        }

                        drawnLinePoints.Add(centerPoint);

                        if (isTop)
                        {
                            var start = new Point3d(boringNode.TopLocation.X, boringNode.TopLocation.Y, boringNode.StratumDefinitionForLensing.TopElevation);
                            var end = new Point3d(matchedInsertOrExtensionNode.TopLocation.X, matchedInsertOrExtensionNode.TopLocation.Y, matchedInsertOrExtensionNode.StratumDefinitionForLensing.TopElevation);
                            breaklines.Add(new LineSegment3d(start, end));
                        }
                        else
                        {
                            // The base uses bottom plan locations and bottom elevations, which
                            // differ from the top ones for tilted boreholes.
                            var start = new Point3d(boringNode.BottomLocation.X, boringNode.BottomLocation.Y, boringNode.StratumDefinitionForLensing.BottomElevation);
                            var end = new Point3d(matchedInsertOrExtensionNode.BottomLocation.X, matchedInsertOrExtensionNode.BottomLocation.Y, matchedInsertOrExtensionNode.StratumDefinitionForLensing.BottomElevation);
                            breaklines.Add(new LineSegment3d(start, end));
                        }
                    }
                }
            }

            //add a faultline
            var str = System.IO.Path.GetTempPath() + $"GM - Stratum - {surfaceName} - Breaklines.flt";
            // The file in the temp folder is overwritten on each call for the same surface name.
            using (var sw = System.IO.File.CreateText(str))
            {
                sw.WriteLine("# Autodesk Geotechnical Modeler Fault Line File (for building Stratum Surfaces)");
                foreach (var breakline in breaklines)
                {
                    var start = breakline.StartPoint;
                    var end = breakline.EndPoint;
                    // Each breakline is a start record prefixed with S and an end record prefixed
                    // with a space, with coordinates separated by spaces.
                    sw.WriteLine($"S{start.X} {start.Y} {start.Z}");
                    sw.WriteLine($" {end.X} {end.Y} {end.Z}");
                }
            }

            var tinSurface = _landServices.CreateSurface(surfaceName, null);
            XDataRepository.SaveTinSurfaceProperties(_docService, tinSurface, new GmSurfaceProperties(GmSurfaceType.Lens, ""));
            // A surface style named after the surface is reused, otherwise copied from "GM -
            // Stratum" with the hatch colour.
            var surfaceStyle = _landServices.GetSurfaceStyle(surfaceName);
            if (surfaceStyle == null)
            {
                surfaceStyle = _landServices.CopyStratumSurfaceStyle("GM - Stratum", surfaceName, color, true);
            }
            tinSurface.StyleId = surfaceStyle.ObjectId;
            tinSurface.BreaklinesDefinition.ImportBreaklinesFromFile(str);

            //create boundaries
            var minPoint = boundingExtent.MinPoint.Convert2d();
            // Extents are padded by 10 units on each side; min (0,0) and max (50,20) give the
            // rectangle (-10,-10) to (60,30).
            var minPt = minPoint.Add(new Vector2d(-10, -10));
            var maxPoint = boundingExtent.MaxPoint.Convert2d();
            var maxPt = maxPoint.Add(new Vector2d(10, 10));
            // Corner order min, top-left, max, bottom-right walks the rectangle around its edge.
            var ptB = new Point2d(minPt.X, maxPt.Y);
            var ptC = new Point2d(maxPt.X, minPt.Y);
            var polyPoints = new List<Point2d>() { minPt, ptB, maxPt, ptC };

            tinSurface.BoundariesDefinition.AddBoundaries(new Point2dCollection(polyPoints.ToArray()), 1, SurfaceBoundaryType.Hide, true);

            foreach (var fl in featureLines)
            {
                try
                {
                    // Each feature line is added on its own, so one that cannot form a boundary is
                    // caught without stopping the others.
                    tinSurface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(new[] { fl.ObjectId }), 1, SurfaceBoundaryType.Outer, true);
                }
                catch (Exception)
                {
                    hasInvalidFeatureLines = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// Erases every surface whose name starts with "GM - Stratum - " plus any given stratum
        /// name, and for each match every feature line in sites whose names start with the same
        /// prefix. Matching is by prefix, so stratum "Clay" also matches surfaces and sites of
        /// "Clayey Silt".
        /// </summary>
        private void DeleteExistingStratumSurfacesAndData(List<string> stratumNames)
        {
            var testStratumName = stratumNames.Select(o => "GM - Stratum - " + o).ToList();

            var sites = _landServices.GetSites();

            foreach (var tinSurface in _landServices.GetSurfaces())
            {
                foreach (string stratumName in testStratumName)
                {
                    // StartsWith here uses the current culture and is case-sensitive.
                    if (tinSurface.Name.StartsWith(stratumName))
                    {
                        if (!tinSurface.IsWriteEnabled) { tinSurface.UpgradeOpen(); }
                        tinSurface.Erase();

                        // Feature lines are erased only when a matching surface was found; sites
                        // come from the list read before the loop.
                        foreach (var site in sites)
                        {
                            if (site.Name.StartsWith(stratumName))
                            {
                                var fls = _landServices.GetFeatureLines(site);
                                foreach (var fl in fls)
                                {
                                    if (!fl.IsWriteEnabled) { fl.UpgradeOpen(); }
                                    fl.Erase();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
