/*
 * Keeps borehole COGO points in an AutoCAD Civil 3D drawing in step with a supplied borehole list,
 * then builds point groups, a top TIN surface and alignment-based selections from those points.
 * InsertAllBoreholes creates or reconciles the "GM - All Boreholes" point group. The filter,
 * depth, surface and selection methods read that group or boring-ID lookups built from the
 * drawing's points, so insertion has to run first. The "GM - Filtered Boreholes" group is
 * recreated on each filter change, and both profile selection methods share the "GM - Selected
 * Subsurface Profile Points" group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsInterface;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.Civil;

namespace Belretec.Dalretro.CADServices;

/// <summary>
/// Holds no data of its own beyond service references; every result lives in drawing objects such
/// as point groups, points and surfaces.
/// </summary>
public class BoreholeManager
{
    private AcadDocumentService _docService;
    private LandServices _landServices;
    private MapServices _mapServices;
    private AGMBoringRepository _boreholeRepository;
    private StickLogDiagramFactory _stickLogDiagramFactory;

    public BoreholeManager(LandServices landServices, MapServices mapServices, AGMBoringRepository repository, StickLogDiagramFactory stickLogDiagramFactory)
    {
        // The document service is taken from landServices rather than passed in, so this class
        // uses the same instance that landServices exposes.
        _docService = landServices.DocService;
        _landServices = landServices;
        _mapServices = mapServices;
        _boreholeRepository = repository;
        _stickLogDiagramFactory = stickLogDiagramFactory;
    }

    /// <summary>
    /// Resets the filter by rebuilding "GM - Filtered Boreholes" with a query that includes the
    /// whole "GM - All Boreholes" group, so the filtered group then holds every borehole.
    /// InsertAllBoreholes calls this at its end, so an earlier filter is dropped after each reload.
    /// </summary>
    public void ClearFilterFromBoreholes()
    {
        // Removal is only attempted when the group exists; the group is then recreated from
        // scratch so no earlier query survives.
        if (_landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes") != null)
        {
            _landServices.CivilDoc.PointGroups.Remove("GM - Filtered Boreholes");
        }

        PointGroup pointGroup = CreatePointGroupForFilteredBoreholes();
        StandardPointGroupQuery query = new StandardPointGroupQuery();
        query.PointGroups.Add("GM - All Boreholes");
        pointGroup.SetQuery(query);
    }

    /// <summary>
    /// Rebuilds the filtered group to hold just the points whose boring ID appears in boreholeList,
    /// and returns (matched, total), where total is the size of the all-boreholes group. Example: 3
    /// listed IDs, of which 2 exist in a group of 10 points, give (2, 10). IDs with no point are
    /// ignored, and an ID listed twice counts twice. When the all-boreholes group is missing, it
    /// returns (0, 0) without touching the filtered group.
    /// </summary>
    public (int, int) ApplyFilterToBoreholes(List<BoreholeLocation> boreholeList)
    {
        PointGroup allBoreholePointGroup = _landServices.PointGroupManager.GetPointGroup("GM - All Boreholes");

        if (allBoreholePointGroup == null)
            return (0, 0);

        //Recreate the point group
        _landServices.PointGroupManager.ErasePointGroup("GM - Filtered Boreholes");
        // The filtered group is erased and recreated rather than edited, so its previous query is
        // discarded before the new one is set.
        PointGroup filteredPointGroup = CreatePointGroupForFilteredBoreholes();

        int totalBoreholes = (int)allBoreholePointGroup.PointsCount;
        var progressMeter = new ProgressMeter();
        progressMeter.Start("Processing " + totalBoreholes.ToString("N0") + " boreholes...");
        progressMeter.SetLimit(totalBoreholes);

        int filteredSetCount = 0;
        List<uint> cogoPointIdsToFilter = new List<uint>();
        // This lookup from boring ID to point covers only the all-boreholes group, so borings
        // outside that group cannot be matched.
        Dictionary<string, CogoPoint> cogoPointLookup = _landServices.PointGroupManager.GetBoringIdCogoPointLookup(allBoreholePointGroup);

        foreach (var borehole in boreholeList)
        {
            CogoPoint abp;

            if (cogoPointLookup.TryGetValue(borehole.BoringId, out abp))
            {
                filteredSetCount++;
                cogoPointIdsToFilter.Add(abp.PointNumber);
            }
        }

        progressMeter.Stop();
        progressMeter.Dispose();

        StandardPointGroupQuery filteredSetQuery = new StandardPointGroupQuery();
        // Membership is an explicit comma-separated list of point numbers; for example, points 12,
        // 15 and 40 give "12,15,40".
        filteredSetQuery.IncludeNumbers = string.Join(",", cogoPointIdsToFilter.ToArray());
        filteredPointGroup.SetQuery(filteredSetQuery);

        return (filteredSetCount, totalBoreholes);
    }

    /// <summary>
    /// Creates the master "GM - All Boreholes" group with the hidden point and label styles, and
    /// makes sure the four borehole styles exist so the filtered group can look them up later.
    /// </summary>
    public PointGroup CreatePointGroupForAllBoreholes()
    {
        LabelStyle hiddenLabel = _landServices.PointGroupManager.GetHiddenPointLabelStyle();
        // The hidden point style name is passed for both style arguments of the new group.
        string styleName = _landServices.PointGroupManager.GetHiddenPointStyle().Name;

        // Make sure the borehole styles exist
        _landServices.PointGroupManager.GetBoreholePointLabelStyle();
        _landServices.PointGroupManager.GetBoreholePointStyle();
        _landServices.PointGroupManager.GetBoreholeLocationPointLabelStyle();
        _landServices.PointGroupManager.GetBoreholeLocationPointStyle();

        PointGroup pointGroup = _landServices.PointGroupManager.CreateAllBoreholesPointGroup(
            "GM - All Boreholes", styleName, styleName);
        pointGroup.PointLabelStyleId = hiddenLabel.Id;

        return pointGroup;
    }

    /// <summary>
    /// Builds the "GM - Filtered Boreholes" group with the borehole point and label styles; both
    /// callers set its query right after creating it.
    /// </summary>
    private PointGroup CreatePointGroupForFilteredBoreholes()
    {
        LabelStyle pointLabel = _landServices.PointGroupManager.GetBoreholePointLabelStyle();
        PointStyle pointStyle = _landServices.PointGroupManager.GetBoreholePointStyle();

        return _landServices.PointGroupManager.CreatePointGroup("GM - Filtered Boreholes", pointStyle.Name, pointLabel.Name, "Filtered Boreholes", 173, 173, 173, false);
    }

    /// <summary>
    /// Maps each point style whose name has the "GM - " prefix to that name with the prefix
    /// stripped; for example, "GM - Auger" becomes the key "Auger". InsertAllBoreholes matches
    /// these keys against LocationType using the dictionary's default case-sensitive comparison.
    /// </summary>
    private Dictionary<string, PointStyle> GetBoreholeLocationPointStyles()
    {
        Dictionary<string, PointStyle> boreholePointStyles = new Dictionary<string, PointStyle>();

        foreach (PointStyle pointStyle in _landServices.GetPointStyles())
        {
            var styleName = pointStyle.Name;
            if (styleName.StartsWith("GM - "))
            {
                // 5 is the length of the "GM - " prefix.
                var key = styleName.Substring(5);
                // If two styles reduce to the same key, the first one encountered wins.
                if (!boreholePointStyles.ContainsKey(key))
                {
                    boreholePointStyles.Add(key, pointStyle);
                }
            }
        }

        return boreholePointStyles;
    }

    /// <summary>
    /// Reconciles the drawing with boreholeList. IDs not in the group become new points, known ones
    /// are moved when a coordinate differs, and group points whose ID is absent from the list are
    /// erased. The returned statistics hold the size of each bucket plus per-point data for added
    /// and existing boreholes; deleted points only count toward DeletedCount. An ID repeated in the
    /// list is handled once per occurrence.
    /// </summary>
    public BoreholeStatistics InsertAllBoreholes(List<BoreholeLocation> boreholeList, string csCode)
    {
        BoreholeStatistics boreholeStatistics = new BoreholeStatistics();
        List<BoreholeLocation> toAddList = new List<BoreholeLocation>();
        List<BoreholeLocation> toSkipList = new List<BoreholeLocation>();
        List<BoreholeLocation> toUpdateList = new List<BoreholeLocation>();
        Dictionary<string, CogoPoint> toDeleteDictionary = new Dictionary<string, CogoPoint>();
        CogoPointCollection cogoPoints = _landServices.CivilDoc.CogoPoints;
        CogoPoint cogoPoint;
        // Converts source X, Y and surface elevation from the coordinate system named by csCode
        // into drawing coordinates; one transformer serves both the update and insert paths.
        CoordinateTransformer coordinateTransformer = new CoordinateTransformer(_mapServices.CoordinateSystemManager, csCode);
        PointGroup pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - All Boreholes");
        Dictionary<CogoPoint, BoreholeLocation> boreholeDepthCalcLookup = new Dictionary<CogoPoint, BoreholeLocation>();

        // With no existing group there is nothing to compare against, so the delete step below
        // finds nothing to remove.
        if (pointGroup == null)
        {
            // Create the point group for boreholes if one doesn't already exist
            pointGroup = CreatePointGroupForAllBoreholes();
            //NOTE: None of the CogoPoints should be present yet; add to toAddList
            toAddList.AddRange(boreholeList);
        }
        else
        {
            // Use the existing point group to lookup boreholes in the source and modifiy the matches (or add if missing)
            Dictionary<string, CogoPoint> existingBorings = _landServices.PointGroupManager.GetBoringIdCogoPointLookup(pointGroup);
            List<string> processedBorings = new List<string>();

            foreach (var boringLocation in boreholeList)
            {
                processedBorings.Add(boringLocation.BoringId);  //Add each processed boring to collection, these will be skipped in the final delete logic as we update or insert correct ones below
                if (existingBorings.TryGetValue(boringLocation.BoringId, out var existingBoring))
                {
                    bool hasChange = false;
                    Point3d newPointLocation = coordinateTransformer.TransformToPoint3d(boringLocation.XCoord, boringLocation.YCoord, boringLocation.SurfElev);

                    // Each axis is compared on transformed values with a 0.001 tolerance. An
                    // easting of 1000.0000 against 1000.0004 is kept, while against 1000.0020 it
                    // is overwritten.
                    if (Math.Abs(existingBoring.Easting - newPointLocation.X) > 0.001)
                    {
                        hasChange = true;
                        existingBoring.Easting = newPointLocation.X;
                    }

                    if (Math.Abs(existingBoring.Northing - newPointLocation.Y) > 0.001)
                    {
                        hasChange = true;
                        existingBoring.Northing = newPointLocation.Y;
                    }

                    if (Math.Abs(existingBoring.Elevation - newPointLocation.Z) > 0.001)
                    {
                        hasChange = true;
                        existingBoring.Elevation = newPointLocation.Z;
                    }

                    // Each matched borehole lands in exactly one of the update or skip lists,
                    // which feed UpdatedCount and UnmodifiedCount.
                    if (hasChange)
                        toUpdateList.Add(boringLocation);
                    else
                        toSkipList.Add(boringLocation);

                    boreholeStatistics.AddPoint(newPointLocation.X, newPointLocation.Y, newPointLocation.Z, boringLocation.TotalDepth, boringLocation.StartDate, boringLocation.EndDate);
                }
                else
                {
                    toAddList.Add(boringLocation);
                }
            }

            // Every boring in the group that the list did not name is queued for deletion.
            foreach (var kvp in existingBorings)
            {
                if (!processedBorings.Contains(kvp.Key) && !toDeleteDictionary.ContainsKey(kvp.Key))
                    toDeleteDictionary.Add(kvp.Key, kvp.Value);
            }
        }

        // Add the boreholes from the provided source
        if (toAddList.Count > 0)
        {
            ProgressMeter progressMeter = new ProgressMeter();
            progressMeter.Start("Inserting " + boreholeList.Count.ToString("N0") + " borehole locations...");
            progressMeter.SetLimit(boreholeList.Count);

            var styles = GetBoreholeLocationPointStyles();
            ObjectId? layerId = _docService.GetLayerId("GM-BORE-2D", true);

            List<uint> pointsToAssignLayer = new List<uint>();
            foreach (var pt in toAddList)
            {
                progressMeter.MeterProgress();
                // Pumps pending Windows messages so the progress meter and the AutoCAD window keep
                // repainting during long inserts.
                System.Windows.Forms.Application.DoEvents();

                Point3d pointLocation = coordinateTransformer.TransformToPoint3d(pt.XCoord, pt.YCoord, pt.SurfElev);
                // The boring ID is given as the new point's description.
                ObjectId pointId = cogoPoints.Add(pointLocation, pt.BoringId, false);
                cogoPoint = (CogoPoint)pointId.GetObject(OpenMode.ForWrite, false);

                // If no layer id comes back, the point keeps its default layer.
                if (layerId != null)
                    cogoPoint.LayerId = (ObjectId)layerId;

                cogoPoint.LabelStyleId = ObjectId.Null;

                // A point takes the "GM - " style whose stripped name equals its LocationType; a
                // blank or unmatched type sets a null style id.
                if (!string.IsNullOrWhiteSpace(pt.LocationType) && styles.TryGetValue(pt.LocationType, out var ps))
                {
                    cogoPoint.StyleId = ps.ObjectId;
                }
                else
                {
                    cogoPoint.StyleId = ObjectId.Null;
                }

                // Total depth is stored as the Z scale, which GetBoreholeDepths reads back; a
                // depth of zero or less leaves the scale as it was.
                if (pt.TotalDepth > 0)
                    cogoPoint.ScaleZ = pt.TotalDepth;

                pointsToAssignLayer.Add(cogoPoint.PointNumber);
                boreholeDepthCalcLookup.Add(cogoPoint, pt);

                boreholeStatistics.AddPoint(pointLocation.X, pointLocation.Y, pointLocation.Z, pt.TotalDepth, pt.StartDate, pt.EndDate);
            }

            progressMeter.Stop();
            progressMeter.Dispose();

            // New points join the all-boreholes group by point number in a single call after the
            // loop.
            if (pointsToAssignLayer.Count > 0)
                _landServices.PointGroupManager.AddPointsToPointGroup(pointGroup, pointsToAssignLayer);
        }

        // Remove the boreholes that are no longer in the source
        if (toDeleteDictionary.Count > 0)
        {
            // Collects each point group that holds at least one point about to be erased, with the
            // break keeping each group in the list once, so those groups can be refreshed after
            // the erase.
            List<PointGroup> parentPointGroups = new List<PointGroup>();
            foreach (PointGroup pg in _landServices.PointGroupManager.GetPointGroups())
            {
                foreach (var kvp in toDeleteDictionary)
                {
                    if (pg.ContainsPoint(kvp.Value.PointNumber))
                    {
                        parentPointGroups.Add(pg);
                        break;
                    }
                }
            }

            Dictionary<string, CogoPoint> allBorings = _landServices.PointGroupManager.GetBoringIdCogoPointLookup();
            foreach (var kvp in toDeleteDictionary)
            {
                CogoPoint cpToDelete = allBorings[kvp.Key];

                // Erase needs the object open for write, so read-only points are upgraded first.
                if (!cpToDelete.IsWriteEnabled)
                    cpToDelete.UpgradeOpen();

                cpToDelete.Erase();
            }

            // Refreshes the affected groups so their membership reflects the erased points.
            foreach (PointGroup pg in parentPointGroups)
                pg.Update();
        }

        // Clear any temporary BoreholeLayer
        ClearFilterFromBoreholes();

        // Counts come from the bucket sizes, so an ID added twice counts twice in AddedCount.
        boreholeStatistics.AddedCount = toAddList.Count;
        boreholeStatistics.UnmodifiedCount = toSkipList.Count;
        boreholeStatistics.UpdatedCount = toUpdateList.Count;
        boreholeStatistics.DeletedCount = toDeleteDictionary.Count;

        return boreholeStatistics;
    }

    /// <summary>
    /// For each triangle of the TIN surface, adds three lines from its centroid to its corners on
    /// the "GM - Subsurface Triangle Breaklines" layer. It then adds all of them to the surface as
    /// non-destructive breaklines with a 1.0 mid-ordinate distance, so a surface of 20 triangles
    /// gets 60 lines.
    /// </summary>
    private void CreateTriangleCentroidBreaklines(TinSurface surface)
    {
        List<Triangle> triangles = new List<Triangle>();
        foreach (TinSurfaceTriangle tinSurfaceTriangle in surface.Triangles)
        {
            // Triangle wraps each surface triangle to supply the centroid and the corner points
            // used below.
            Triangle triangle = new Triangle(tinSurfaceTriangle);
            triangles.Add(triangle);
        }

        var objectIds = new List<ObjectId>();
        _docService.GetLayerId("GM - Subsurface Triangle Breaklines", true, 9, true);

        foreach (var triangle in triangles)
        {
            Line line = new Line(triangle.CentroidPoint, triangle.Point1.Point);
            line.Layer = "GM - Subsurface Triangle Breaklines";
            objectIds.Add(_docService.AppendEntity(line));

            line = new Line(triangle.CentroidPoint, triangle.Point2.Point);
            line.Layer = "GM - Subsurface Triangle Breaklines";
            objectIds.Add(_docService.AppendEntity(line));

            line = new Line(triangle.CentroidPoint, triangle.Point3.Point);
            line.Layer = "GM - Subsurface Triangle Breaklines";
            objectIds.Add(_docService.AppendEntity(line));
        }

        surface.BreaklinesDefinition.AddNonDestructiveBreaklines(new ObjectIdCollection(objectIds.ToArray()), 1.0);
    }

    /// <summary>
    /// Returns the Z scale of each point in the all-boreholes group, which InsertAllBoreholes sets
    /// to the total depth when that depth is positive; the order follows the lookup's enumeration.
    /// </summary>
    public List<double> GetBoreholeDepths()
    {
        List<double> depths = new List<double>();

        PointGroup pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - All Boreholes");
        foreach (var item in _landServices.PointGroupManager.GetBoringIdCogoPointLookup(pointGroup))
        {
            depths.Add(item.Value.ScaleZ);
        }

        return depths;
    }

    /// <summary>
    /// Builds "GM - Top Surface" from the all-boreholes points and files it in the root surface
    /// folder. It optionally trims long edge triangles, applies a stratum-based style and tags the
    /// surface as a top surface in XData. The surface is moved to the GM-TINN layer when that layer
    /// is found, and the surface's actual name is returned.
    /// </summary>
    public string CreateTopSurfaceFromAllBoreholes(bool trimEdgeTriangles, double edgeTriangleMaximumLength)
    {
        string surfaceName = "GM - Top Surface";
        PointGroup pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - All Boreholes");
        TinSurface surface = _landServices.CreateSurface(surfaceName, pointGroup);

        var folder = _landServices.GetOrCreateGeotechModelerRootSurfaceFolder(true);
        folder.AddEntity(surface.ObjectId);

        // Trim triangles that extend into empty space (include trimming in the surface build process so the breaklines are also clipped).
        if (trimEdgeTriangles)
        {
            // With trimming on, the rebuild drops triangles that have an edge longer than
            // edgeTriangleMaximumLength; for example, at 50 a triangle with a 62-unit edge is
            // removed.
            surface.BuildOptions.MaximumTriangleLength = edgeTriangleMaximumLength;
            surface.BuildOptions.UseMaximumTriangleLength = true; // Remove Long Triangles bool
            surface.Rebuild();
        }

        // A style named after the surface is reused if present; otherwise one is copied from "GM -
        // Stratum" under that name.
        SurfaceStyle stratumSurfaceStyle = _landServices.GetSurfaceStyle(surfaceName);
        if (stratumSurfaceStyle == null)
            stratumSurfaceStyle = _landServices.CopyStratumSurfaceStyle("GM - Stratum", surfaceName, null, true);

        surface.StyleId = stratumSurfaceStyle.ObjectId;
        XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.Top, stratumSurfaceStyle.Name));
        ObjectId? layerId = _docService.GetLayerId("GM-TINN");
        if (layerId != null)
            surface.LayerId = (ObjectId)layerId;

        return surface.Name;
    }

    /// <summary>
    /// Fills "GM - Selected Subsurface Profile Points" with the boreholes picked for the alignment
    /// that fall inside the profile view's station range, and returns how many were kept plus the
    /// ones dropped. If nothing is picked, the group's previous contents are used instead.
    /// </summary>
    public (int, List<CogoPoint>) SelectStickLogDiagramBoreholes(string alignmentName, double profileViewRawStationStart, double profileViewRawStationEnd)
    {
        int boreholeCount = 0;
        string pointGroupName = "GM - Selected Subsurface Profile Points";
        var stickLogDiagramPointGroup = _landServices.PointGroupManager.GetPointGroup(pointGroupName);
        // The group's current points are captured before the group is cleared below, so they can
        // serve as the fallback selection.
        var cogoPoints = _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(stickLogDiagramPointGroup);
        var outOfRangeCogoPoints = new List<CogoPoint>();

        _landServices.PointGroupManager.ClearPointGroup(pointGroupName);

        // Refresh the editor so the drawable image shows the point group has been emptied
        _docService.AcadDoc.Editor.Regen();

        var boreholes = _landServices.SelectBoreholePoints(alignmentName);

        if (boreholes == null || !boreholes.Any())
            boreholes = cogoPoints.Values.ToList();

        // Filter out the boreholes outside the station range of the View
        if (boreholes.Count > 0)
        {
            Autodesk.Civil.DatabaseServices.Alignment alignment = _landServices.GetAlignment(alignmentName);
            // The range is widened by 1e-6 at each end so a borehole lying on a view boundary
            // survives rounding; with a view from 100 to 200, a station of 200.0000005 stays in.
            double viewStationStart = profileViewRawStationStart - 1e-6;
            double viewStationEnd = profileViewRawStationEnd + 1e-6;

            // Iterates over a copy because points are removed from boreholes inside the loop.
            foreach (var cp in boreholes.ToList())
            {
                try
                {
                    double boreholeRawStation = 0.0;
                    double boreholeRawOffset = 0.0;
                    // StationOffset projects the point onto the alignment with a 0.1 tolerance; a
                    // point it cannot project throws, and the catch treats it as out of range.
                    alignment.StationOffset(cp.Easting, cp.Northing, 0.1, ref boreholeRawStation, ref boreholeRawOffset);
                    if (boreholeRawStation < viewStationStart || boreholeRawStation > viewStationEnd)
                    {
                        boreholes.Remove(cp);
                        outOfRangeCogoPoints.Add(cp);
                    }
                }
                catch
                {
                    // This usually happens when the drilling is far away from the alignment, remove from current view
                    boreholes.Remove(cp);
                    outOfRangeCogoPoints.Add(cp);
                }
            }

            boreholeCount = boreholes.Count;

            // Update the point group for the selected boreholes
            stickLogDiagramPointGroup = _landServices.PointGroupManager.GetPointGroup(pointGroupName);
            if (stickLogDiagramPointGroup == null)
                stickLogDiagramPointGroup = _landServices.PointGroupManager.CreatePointGroup(pointGroupName, pointGroupName, pointGroupName, pointGroupName, 0, 0, 255, false);

            _landServices.PointGroupManager.SetPointGroupPoints(stickLogDiagramPointGroup, boreholes.Select(o => o.PointNumber).ToList());
            _landServices.PointGroupManager.MovePointGroupToTop(stickLogDiagramPointGroup);
        }

        return (boreholeCount, outOfRangeCogoPoints);
    }

    /// <summary>
    /// Sets the shared selection group to the points whose boring ID is in boringIds, dropping only
    /// those the alignment cannot project; unlike SelectStickLogDiagramBoreholes, there is no
    /// station range check. IDs with no point are ignored, and when none match it returns (0, empty
    /// list) and leaves the group untouched.
    /// </summary>
    public (int, List<CogoPoint>) SetBoreholeSelection(string alignmentName, List<string> boringIds)
    {
        List<CogoPoint> outOfRangeCogoPoints = new List<CogoPoint>();
        List<CogoPoint> selectedCogoPoints = _landServices.PointGroupManager.GetBoringIdCogoPointLookup()
            .Where(o => boringIds.Contains(o.Key))
        .Select(o => o.Value).ToList();

        if (selectedCogoPoints.Count == 0)
            return (0, outOfRangeCogoPoints);

        // Filter out the boreholes outside the station range of the View
        if (selectedCogoPoints.Count > 0)
        {
            Autodesk.Civil.DatabaseServices.Alignment alignment = _landServices.GetAlignment(alignmentName);

            foreach (var cp in selectedCogoPoints.ToList())
            {
                try
                {
                    double boreholeRawStation = 0.0;
                    double boreholeRawOffset = 0.0;
                    alignment.StationOffset(cp.Easting, cp.Northing, 0.1, ref boreholeRawStation, ref boreholeRawOffset);
                }
                catch
                {
                    // This usually happens when the drilling is far away from the alignment, remove from current view
                    selectedCogoPoints.Remove(cp);
                    outOfRangeCogoPoints.Add(cp);
                }
            }

            // Update the point group for the selected boreholes
            var pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Selected Subsurface Profile Points");
            if (pointGroup == null)
                pointGroup = _landServices.PointGroupManager.CreatePointGroup("GM - Selected Subsurface Profile Points", "GM - Selected Subsurface Profile Points", "GM - Selected Subsurface Profile Points", "GM - Selected Subsurface Profile Points", 0, 0, 255, false);

            _landServices.PointGroupManager.SetPointGroupPoints(pointGroup, selectedCogoPoints.Select(o => o.PointNumber).ToList());

            _landServices.PointGroupManager.MovePointGroupToTop(pointGroup);
        }

        return (selectedCogoPoints.Count, outOfRangeCogoPoints);
    }

    /// <summary>
    /// Prompts for a point until one projects onto the alignment or the user cancels, then returns
    /// its raw station and its station string with station equations; a cancel returns (null,
    /// null). Points off the alignment print a message and prompt again, as do prompt results other
    /// than OK or Cancel.
    /// </summary>
    public (double?, string) SelectStationOnAlignment(string alignmentName)
    {
        double? rawStation = null;
        string stationString = null;
        Alignment alignment = _landServices.GetAlignment(alignmentName);
        Editor ed = _docService.AcadDoc.Editor;
        // Moves focus to the drawing view so the point prompt can be answered there.
        Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
        var ppOpts = new PromptPointOptions("\nSelect station along the alignment: ");
        while (true)
        {
            var ppRes = ed.GetPoint(ppOpts);

            // Canceled
            if (ppRes.Status == PromptStatus.Cancel)
                break;

            if (ppRes.Status == PromptStatus.OK)
            {
                try
                {

                    Point3d point = ppRes.Value;
                    double outRawStation = 0.0;
                    double outRawOffset = 0.0;
                    alignment.StationOffset(point.X, point.Y, 0.1, ref outRawStation, ref outRawOffset);
                    rawStation = outRawStation;
                    stationString = alignment.GetStationStringWithEquations(outRawStation);
                }
                catch
                {
                    ed.WriteMessage("\nSelected point is beyond the ends of the alignment");
                    continue;
                }
                break;
            }
        }

        return (rawStation, stationString);
    }
}
