/*
 * Builds Civil 3D TIN surfaces from the stratum graphs held by the graph service. Each graph's
 * edges are written to a temporary breakline file, imported into a new surface named with the "GM
 * - Stratum - " prefix, and any triangulation edge whose plan midpoint matches no graph edge is
 * then deleted. The same prefix is used to find and erase earlier stratum surfaces, point groups
 * and their points. The class also swaps data-clip boundaries on all surfaces. It rebuilds depth
 * surfaces as differential surfaces against a top surface by way of a temporary volume surface.
 * BuildStratumSurfaces needs the four-argument constructor, because the two-argument one leaves
 * the graph service unset.
 */
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Entity = Autodesk.Civil.DatabaseServices.Entity;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class StratumService
    {
        private readonly AcadDocumentService _docService;
        private readonly LandServices _landServices;
        /// <summary>
        /// Set only by the four-argument constructor; BuildStratumSurfaces reads StratumGraphs from
        /// it with no null check, so that constructor must be used before building surfaces.
        /// </summary>
        private readonly GraphServices.GraphService _graphService;
        private readonly MapServices _mapServices;

        /// <summary>
        /// Takes the document service from landServices, so both services refer to the same
        /// document.
        /// </summary>
        public StratumService(LandServices landServices, MapServices mapServices)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _mapServices = mapServices;
        }

        public StratumService(AcadDocumentService docService, LandServices landServices,
            GraphServices.GraphService graphService,
            MapServices mapServices)
            : this(landServices, mapServices)
        {
            _graphService = graphService;
        }

        /// <summary>
        /// Everything is matched by the "GM - Stratum - " name prefix, and objects opened read-only
        /// are upgraded before Erase. Each matching point group has its cogo points erased first,
        /// skipping ones already erased, and then the group itself is erased.
        /// </summary>
        public void DeleteExistingStratumSurfacesAndData()
        {
            var tinSurfaces = _landServices.GetSurfaces();
            foreach (var tinSurface in tinSurfaces)
            { 
                if (tinSurface.Name.StartsWith("GM - Stratum - "))
                {
                    if (!tinSurface.IsWriteEnabled)
                    {
                        tinSurface.UpgradeOpen();
                    }
                    tinSurface.Erase();
                        
                }
            }
            var pointGroups = _landServices.PointGroupManager.GetPointGroups();
            foreach (var pointGroup in pointGroups)
            {
                if (pointGroup.Name.StartsWith("GM - Stratum - "))
                {
                    var cogoPoints = _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(pointGroup);
                    foreach (var cp in cogoPoints)
                    {
                        var cogoPoint = cp.Value;
                        if (!cogoPoint.IsErased)
                        {
                            if (!cogoPoint.IsWriteEnabled)
                            {
                                cogoPoint.UpgradeOpen();
                            }
                            cogoPoint.Erase();
                        }
                    }
                    if (!pointGroup.IsWriteEnabled)
                    {
                        pointGroup.UpgradeOpen();
                    }
                    pointGroup.Erase();
                }
            }
        }

        /// <summary>
        /// Builds one surface per stratum graph, in graph order, and returns them. With zero graphs
        /// it returns an empty list and deletes no files. The createBottomOfBoreholeSurface
        /// argument is not read here.
        /// </summary>
        public List<TinSurface> BuildStratumSurfaces(bool createBottomOfBoreholeSurface)
        {
            int surfaceCounter = 0;
            List < TinSurface > ret = new List<TinSurface>();
            if (_graphService.StratumGraphs.Count > 0)
            {
                SettingsSurface settings = _landServices.CivilDoc.Settings.GetSettings<SettingsSurface>();
                // The current AutoRebuild default is saved so the finally block can restore it
                // even when the user cancels and CancelRequestedException escapes.
                bool autoRebuild = settings.Defaults.AutoRebuild.Value;
                try
                {
                    // Surfaces created while this default is on pick it up.
                    settings.Defaults.AutoRebuild.Value = true;


                    ProgressMeter pm = new ProgressMeter();
                    pm.Start("Building stratum surfaces...");
                    pm.SetLimit(_graphService.StratumGraphs.Count);

                    foreach (var stratumGraph in _graphService.StratumGraphs)
                    {
                        surfaceCounter++;
                        pm.MeterProgress();

                        // Lets pending window messages run so the progress meter and the break
                        // check below stay responsive during long builds.
                        Application.DoEvents();
                        TinSurface stratumSurface = BuildStratumSurface(stratumGraph);
                        ret.Add(stratumSurface);
                        // Checked after each surface is finished, so cancelling keeps the surfaces
                        // already built. If the user answers Yes the exception skips the temp-file
                        // cleanup below.
                        if (HostApplicationServices.Current.UserBreak())
                        {
                            if (MessageBox.Show(@"Cancel process?", @"Cancel Process?", MessageBoxButtons.YesNo) ==
                               DialogResult.Yes)
                            {
                                throw new CancelRequestedException();
                            }
                        }
                    }

                    pm.Stop();
                    pm.Dispose();
                }
                finally
                {
                    settings.Defaults.AutoRebuild.Value = autoRebuild;
                }
            }

            // Rebuilds the same temp path that CreateSurfaceFromStratumGraph writes to and removes
            // each breakline file left after import.
            foreach (var graph in _graphService.StratumGraphs)  //Clean Up
            {
                var breaklinesFile = Path.GetTempPath() + "GM - Stratum - " + graph.Name + " - Breaklines.flt";
                if (File.Exists(breaklinesFile))
                {
                    File.Delete(breaklinesFile);
                }
            }
            return ret;
        }


        /// <summary>
        /// Produces a bottom-of-stratum graph by copying the graph and replacing its last three
        /// characters with "Bottom", for example "Sand Top" becomes "Sand Bottom". The name is cut
        /// without checking that it ends in "Top", and a name shorter than three characters makes
        /// Substring throw.
        /// </summary>
        private StratumGraph CreateStratumGraphForBottomOfSurface(StratumGraph topSurfaceGraph)
        {
            StratumGraph ret = topSurfaceGraph.GetCopy();
            ret.Name = ret.Name.Substring(0, ret.Name.Length - "Top".Length) + "Bottom";
            foreach (var stratumEdge in ret.GetEdges())
            {
                // CreateSurfaceFromStratumGraph writes TopElevation as Z, so copying the bottom
                // elevation here makes the same code build the bottom surface. A node shared by
                // several edges is simply set again.
                stratumEdge.Node1.TopElevation = stratumEdge.Node1.BottomElevation;
                stratumEdge.Node2.TopElevation = stratumEdge.Node2.BottomElevation;
            }

            return ret;
        }

        private TinSurface BuildStratumSurface(StratumGraph stratumGraph)
        {
            // The surface must be triangulated from the breaklines before unmatched edges can be
            // found and removed from it.
            TinSurface surface = CreateSurfaceFromStratumGraph(stratumGraph);

            RemoveTinEdgesNotInGraph(surface, stratumGraph);

            //Mark layer designations as in use
            foreach (var node in stratumGraph.GetNodes())
            {
                // Flags each node's stratum definition as used once a surface has been made from
                // it.
                node.StratumDefinition.InUse = true;
            }

            return surface;
        }
        

        /// <summary>
        /// Applies to every surface returned by GetSurfaces, not only stratum surfaces. All
        /// existing data-clip boundaries are removed and the polyline is added as the only one,
        /// then the surface is rebuilt.
        /// </summary>
        public void AddCustomBoundary(Polyline polyline)
        {
            var surfaces = _landServices.GetSurfaces();
            foreach (var surface in surfaces)
            {
                List<int> indexesOfBoundaries = new List<int>();
                for (int i = 0; i < surface.BoundariesDefinition.Count; i++)
                {
                    if (surface.BoundariesDefinition[i].BoundaryType == SurfaceBoundaryType.DataClip)
                    {
                        indexesOfBoundaries.Add(i);
                    }
                }

                // Indexes are removed highest first so earlier removals do not shift later ones;
                // with clips at 1 and 3, removing 1 first would move the old 3 to index 2.
                foreach (var index in indexesOfBoundaries.OrderByDescending(o => o))
                {
                    surface.BoundariesDefinition.RemoveAt(index);
                }

                // Adds the boundary with a mid-ordinate distance of 1.0 and non-destructive
                // breaklines turned off.
                surface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(new ObjectId[] { polyline.ObjectId }),
                        1.0, SurfaceBoundaryType.DataClip, false);
                surface.Rebuild();
            }
        }

        /// <summary>
        /// Same index-descending removal as AddCustomBoundary, leaving every surface with no
        /// data-clip boundary before it is rebuilt.
        /// </summary>
        public void RemoveCustomBoundary()
        {
            var surfaces = _landServices.GetSurfaces();
            foreach (var surface in surfaces)
            {
                List<int> indexesOfBoundaries = new List<int>();
                for (int i = 0; i < surface.BoundariesDefinition.Count; i++)
                {
                    if (surface.BoundariesDefinition[i].BoundaryType == SurfaceBoundaryType.DataClip)
                    {
                        indexesOfBoundaries.Add(i);
                    }
                }

                foreach (var index in indexesOfBoundaries.OrderByDescending(o => o))
                {
                    surface.BoundariesDefinition.RemoveAt(index);
                }
                surface.Rebuild();
            }
        }

        /// <summary>
        /// Falls back to the custom boundary when no existing boundary is given or when
        /// IntersectPolylines returns null; otherwise it returns the intersection.
        /// </summary>
        public Polyline GetBoundaryIntersection(Polyline customBoundary, Polyline existingBoundary)
        {
            if (existingBoundary == null)
            {
                return customBoundary;
            }
            Polyline baseCopy = _landServices.IntersectPolylines(customBoundary, existingBoundary);
            if (baseCopy == null)
            {
                return customBoundary;
            }
            return baseCopy;
        }

        private TinSurface CreateSurfaceFromStratumGraph(StratumGraph stratumGraph)
        {
            // The style is keyed per surface name and is copied from the "GM - Stratum" style in
            // the graph's colour only when it does not already exist, so rebuilding reuses it.
            string surfaceName = "GM - Stratum - " + stratumGraph.Name;
            var surfaceStyle = _landServices.GetSurfaceStyle(surfaceName);
            if (surfaceStyle == null)
            {
                surfaceStyle = _landServices.CopyStratumSurfaceStyle("GM - Stratum", surfaceName, stratumGraph.Color, true);
            }

            var surface = _landServices.CreateSurface(surfaceName, null);
            _landServices.GetOrCreateGeotechModelerFullStratumSurfaceFolder(true).AddEntity(surface.ObjectId);
            surface.StyleId = surfaceStyle.ObjectId;
            XDataRepository.SaveTinSurfaceProperties(_docService, surface,
                new GmSurfaceProperties(GmSurfaceType.FullStratum, surfaceStyle.Name));

            // The layer is assigned only when "GM-TINN" exists; otherwise the surface keeps the
            // layer set at creation.
            ObjectId? layerId = _docService.GetLayerId("GM-TINN");
            if (layerId.HasValue)
            {
                surface.LayerId = layerId.Value;
            }

            var stratumEdges = stratumGraph.GetEdgesByWeight();
            // File.CreateText overwrites any file left at this path by an earlier build of the
            // same graph.
            var breaklinesFile = Path.GetTempPath() + "GM - Stratum - " + stratumGraph.Name + " - Breaklines.flt";
            using (StreamWriter fid = File.CreateText(breaklinesFile))
            {
                fid.WriteLine("# Autodesk Geotechnical Modeler Fault Line File (for building Stratum Surfaces)");
                foreach (var stratumEdge in stratumEdges)
                {
                    StratumNode n1 = stratumEdge.Node1;
                    StratumNode n2 = stratumEdge.Node2;
                    // Each edge becomes a two-point breakline: an "S" line for the start and a
                    // space-led line for the end, with TopElevation as Z. For example, an edge
                    // from (100,200,5.5) to (110,200,6) writes "S100 200 5.5" and " 110 200 6".
                    fid.WriteLine($"S{n1.XCoord} {n1.YCoord} {n1.TopElevation}");
                    fid.WriteLine($" {n2.XCoord} {n2.YCoord} {n2.TopElevation}");
                }
            }

            surface.BreaklinesDefinition.ImportBreaklinesFromFile(breaklinesFile);
            return surface;
        }

        /// <summary>
        /// Graph edges and TIN edges are matched by plan midpoint within 0.01 drawing units. For
        /// example, graph edge (0,0)-(10,0) has midpoint (5,0) and keeps the TIN edge on the same
        /// points, while a diagonal (0,0)-(10,10) has midpoint (5,5) and is deleted.
        /// </summary>
        private void RemoveTinEdgesNotInGraph(TinSurface surface, StratumGraph stratumGraph)
        {
            List<Point2d> graphMidPoints = stratumGraph.GetEdgesByWeight()
                .Select(edge => edge.Node1.ToPoint2d().Add(edge.Node2.ToPoint2d().GetAsVector()) / 2.0)
                .ToList();

            List<TinSurfaceEdge> tinEdges = new List<TinSurfaceEdge>();
            List<TinSurfaceEdge> edgesToRemove = new List<TinSurfaceEdge>();
            // Adjacent triangles share edges, so List.Contains filters repeats; this is a linear
            // scan per edge.
            foreach (var tri in surface.Triangles)
            {
                if (!tinEdges.Contains(tri.Edge1))
                {
                    tinEdges.Add(tri.Edge1);
                }
                if (!tinEdges.Contains(tri.Edge2))
                {
                    tinEdges.Add(tri.Edge2);
                }
                if (!tinEdges.Contains(tri.Edge3))
                {
                    tinEdges.Add(tri.Edge3);
                }
            }

            foreach (var tinEdge in tinEdges)
            {
                bool foundInGraph = false;
                Point2d start = GeometryExtensions.Point3dExtensions.Convert2d(tinEdge.Vertex1.Location);
                Point2d end = GeometryExtensions.Point3dExtensions.Convert2d(tinEdge.Vertex2.Location);
                Point2d midPoint = start.Add(end.GetAsVector()) / 2.0;
                foreach (var graphMidPoint in graphMidPoints)
                {
                    if (graphMidPoint.GetDistanceTo(midPoint) < 0.01)
                    {
                        foundInGraph = true;
                        break;
                    }
                }

                if (!foundInGraph && !edgesToRemove.Contains(tinEdge))
                {
                    edgesToRemove.Add(tinEdge);
                }
            }

            // Only XY is kept, giving the same midpoints as the check above. Deletion is driven by
            // coordinates rather than by the collected edge objects.
            List<Point2d> removeMidPoints = edgesToRemove
                .Select(edge => GeometryExtensions.Point3dExtensions.Convert2d(
                    edge.Vertex1.Location.Add(edge.Vertex2.Location.GetAsVector()) / 2.0))
                .ToList();

            if (removeMidPoints.Count > 0)
            {
                foreach (var removeMidPoint in removeMidPoints)
                {
                    try
                    {
                        // The edge is looked up again in the current triangulation, because
                        // earlier deletions change it. It is deleted only if its midpoint still
                        // matches. Any exception, such as no edge at the point, leaves that spot
                        // unchanged.
                        TinSurfaceEdge edge = surface.FindEdgeAtXY(removeMidPoint.X, removeMidPoint.Y);
                        Point2d start = GeometryExtensions.Point3dExtensions.Convert2d(edge.Vertex1.Location);
                        Point2d end = GeometryExtensions.Point3dExtensions.Convert2d(edge.Vertex2.Location);
                        Point2d edgeMidPoint = start.Add(end.GetAsVector()) / 2.0;
                        if (removeMidPoint.GetDistanceTo(edgeMidPoint) < 0.01)
                        {
                            surface.DeleteLine(edge);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each depth surface with a new surface of the same name and style. The new
        /// surface is triangulated from a volume surface built with the depth surface as base and
        /// topSurface as comparison. The depth surfaces in the list are erased, and their
        /// replacements are not returned.
        /// </summary>
        public void BuildDynamicDifferentialSurfaces(TinSurface topSurface, List<TinSurface> depthSurfaces, 
            FormProgress progressFrm)
        {
            var differentialStyle = CreateTrianglesSurfaceStyle();


            ProgressMeter pm = new ProgressMeter();
            pm.Start("Building dynamic differential stratum surfaces...");
            pm.SetLimit(depthSurfaces.Count);

            int surfaceCounter = 0;
            // Filled per surface, for example "Building dynamic differential surface 3 of 12".
            string progressCounterMess = "Building dynamic differential surface {0} of "+ depthSurfaces.Count.ToString();
            foreach (var layerDepthSurface in depthSurfaces)
            {
                surfaceCounter++;
                pm.MeterProgress();

                Application.DoEvents();
                progressFrm.Label2.Text = string.Format(progressCounterMess, surfaceCounter.ToString("N0"));
                progressFrm.Update();

                var volSurfaceId = TinVolumeSurface.Create(layerDepthSurface.Name.Replace(
                    "GM - Stratum - ", 
                    "GM - CalcedVolume - "), layerDepthSurface.ObjectId, topSurface.ObjectId);
                var volSurface = (TinVolumeSurface)volSurfaceId.GetObject(OpenMode.ForWrite);
                volSurface.StyleId = differentialStyle.ObjectId;

                // A temporary TIN surface into which the volume surface is pasted, so its
                // triangles can be read as ordinary TinSurface triangles.
                var editableSurfaceId = TinSurface.Create("DeleteMe", volSurface.StyleId);
                var editableSurface = (TinSurface)editableSurfaceId.GetObject(OpenMode.ForWrite);

                editableSurface.PasteSurface(volSurfaceId);

                List<TinSurfaceEdge> triangleEdges = new List<TinSurfaceEdge>();
                foreach (var tri in editableSurface.Triangles)
                {
                    triangleEdges.Add(tri.Edge1);
                    triangleEdges.Add(tri.Edge2);
                    triangleEdges.Add(tri.Edge3);
                }

                // Lazy: it is enumerated only once, when the breakline file is written below.
                IEnumerable<TinSurfaceEdge> distinctPoints = triangleEdges.Distinct();

                if (!volSurface.IsWriteEnabled)
                {
                    volSurface.UpgradeOpen();
                }
                volSurface.Erase();
                layerDepthSurface.UpgradeOpen();
                // The depth surface is erased before its replacement is created, freeing the name
                // that CreateSurface reuses below.
                layerDepthSurface.Erase();

                if (!editableSurface.IsWriteEnabled)
                {
                    editableSurface.UpgradeOpen();
                }
                editableSurface.Erase();

                var surfaceName = layerDepthSurface.Name;
                // The surface name already carries the "GM - Stratum - " prefix, so the file name
                // repeats it, for example "GM - Stratum - GM - Stratum - Clay - Breaklines.flt".
                var breaklinesFile = Path.GetTempPath() + "GM - Stratum - " +  surfaceName + " - Breaklines.flt";
                //If file exists remove it
                if (File.Exists(breaklinesFile)) File.Delete(breaklinesFile);

                using (StreamWriter fid = File.CreateText(breaklinesFile))
                {
                    fid.WriteLine("# Autodesk Geotechnical Modeler Fault Line File (for building Stratum Surfaces)");
                    foreach (var triangleEdge in distinctPoints)
                    {
                        Point3d p1 = triangleEdge.Vertex1.Location;
                        Point3d p2 = triangleEdge.Vertex2.Location;
                        // Written in the same two-line breakline format as
                        // CreateSurfaceFromStratumGraph, but with the volume surface's elevation
                        // as Z.
                        fid.WriteLine($"S{p1.X} {p1.Y} {p1.Z}");
                        fid.WriteLine($" {p2.X} {p2.Y} {p2.Z}");
                    }
                }

                var surface = _landServices.CreateSurface($"{surfaceName}", null);
                _landServices.GetOrCreateGeotechModelerFullStratumSurfaceFolder(true).AddEntity(surface.ObjectId);
                // Reuses the erased depth surface's style, so the replacement looks like the
                // surface it replaces.
                var style = (SurfaceStyle)layerDepthSurface.StyleId.GetObject(OpenMode.ForRead);
                surface.StyleId = style.ObjectId;
                XDataRepository.SaveTinSurfaceProperties(_docService, surface,
                    new GmSurfaceProperties(GmSurfaceType.FullStratum, style.Name));
                surface.BreaklinesDefinition.ImportBreaklinesFromFile(breaklinesFile);
                surface.Rebuild();
                File.Delete(breaklinesFile);
                
                if (HostApplicationServices.Current.UserBreak())
                {
                    if (MessageBox.Show(@"Cancel process?", @"Cancel Process?", MessageBoxButtons.YesNo) ==
                       DialogResult.Yes)
                    {
                        throw new CancelRequestedException();
                    }
                }
            }

            pm.Stop();
            pm.Dispose();
            // The temporary triangles-only style is removed only after every depth surface has
            // been processed.
            _landServices.CivilDoc.Styles.SurfaceStyles.Remove(differentialStyle.Name);
            differentialStyle.Erase();
        }
        //add triangle between points if it not already there
        private static void AddVolumeSurfaceTriangleEdge(ref Dictionary<Point3d, LineSegment3d> triangleEdges,
            Point3d p1, Point3d p2)
        {
            // Edges are keyed by their 3D midpoint. A new edge is skipped when any existing key
            // lies within 0.01 of its midpoint, found by a linear scan of the keys. For example,
            // (0,0,0)-(2,0,0) and its reverse (2,0,0)-(0,0,0) share midpoint (1,0,0), so only the
            // first is added.
            var line = new LineSegment3d(p1, p2);
            var midPoint = line.MidPoint;
            bool foundItem = false;
            foreach (var midPt in triangleEdges.Keys)
            {
                if (midPt.DistanceTo(midPoint) < 0.01)
                {
                    foundItem = true;
                    break;
                }
            }

            if (!foundItem)
            {
                triangleEdges.Add(midPoint, line);
            }
        }

        /// <summary>
        /// Reuses the style if one with this name exists, otherwise adds it. Either way, plan
        /// display is reset so only triangles are visible, and the volume and temporary surfaces
        /// draw as bare triangulation.
        /// </summary>
        private SurfaceStyle CreateTrianglesSurfaceStyle()
        {
            string styleName = "GM - Temp - Triangles Only";
            var differentialStyle = _landServices.GetSurfaceStyle(styleName);
            if (differentialStyle == null)
            {
                var styleId = _landServices.CivilDoc.Styles.SurfaceStyles.Add(styleName);
                differentialStyle = (SurfaceStyle)_docService.GetObject(styleId, OpenMode.ForWrite);
            }
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Visible = true;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Boundary).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.MajorContour).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.MinorContour).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.UserContours).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Gridded).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Directions).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Elevations).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Slopes).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.SlopeArrows).Visible = false;
            differentialStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Watersheds).Visible = false;

            return differentialStyle;
        }
    }
}
