/*
 * Turns the surface profiles of a Civil 3D alignment into solid-filled hatch areas drawn in one of
 * its profile views. CreateHatchAreas finds the view and calls BuildHatchAreaBoundaries. That
 * method samples every profile at a shared set of stations, pairs each profile with the next
 * surface below it, and splits the pairs into runs of near-consecutive stations. Each run becomes
 * a closed ring of drawing points, keyed by surface name. BuildHatchAreaFills then draws one
 * closed polyline per ring, adds an associative SOLID hatch bounded by it, and puts both into one
 * named label group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using HatchLoop = Autodesk.AutoCAD.DatabaseServices.HatchLoop;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

namespace Belretec.Dalretro.CADServices;

public class HatchAreaFactory
{
    /// <summary>
    /// Taken from the LandServices passed to the constructor; it adds the boundary polylines and
    /// hatches to the drawing and reorders them.
    /// </summary>
    private AcadDocumentService _docService;
    private LandServices _landServices;

    public HatchAreaFactory(LandServices landServices)
    {
        _docService = landServices.DocService;
        _landServices = landServices;
    }

    /// <summary>
    /// Upper/lower surface pairing used only by AggregateSurfacePairs.
    /// </summary>
    private class HatchAreaData
    {
        public string UpperSurfaceName { get; set; }
        public ObjectId UpperSurfaceId { get; set; }

        public string LowerSurfaceName { get; set; }
        public ObjectId LowerSurfaceId { get; set; }
    }

    /// <summary>
    /// Upper and lower surface at one station; one ring point is drawn from each.
    /// </summary>
    private class SurfaceElevPair
    {
        public double Station { get; set; }
        public SurfaceElev UpperElev { get; set; }
        public SurfaceElev LowerElev { get; set; }
    }

    private class SurfaceElev
    {
        public string SurfaceName { get; set; }
        public ObjectId SurfaceId { get; set; }
        public double Elevation { get; set; }
    }

    /// <summary>
    /// Sorts elevations highest first. A SortedSet treats a comparison result of 0 as a duplicate,
    /// so a second surface with exactly the same elevation at a station is not added.
    /// </summary>
    private class SurfaceElevComparer : IComparer<SurfaceElev>
    {
        public int Compare(SurfaceElev a, SurfaceElev b)
        {
            return -a.Elevation.CompareTo(b.Elevation);
        }
    }

    public void CreateHatchAreas(string diagramId, Alignment alignmentToHatch, string profileViewName)
    {
        // A null view is passed through, and BuildHatchAreaBoundaries then returns without drawing
        // anything.
        ProfileView profileView = _landServices.GetProfileView(alignmentToHatch, profileViewName);

        if (profileView != null && !profileView.IsWriteEnabled)
        {
            profileView.UpgradeOpen();
        }

        BuildHatchAreaBoundaries(diagramId, alignmentToHatch, profileView);
    }

    /// <summary>
    /// Builds the station keys, then fills each key with every profile's elevation there, highest
    /// first. Keys are each entity's start and end station rounded to two decimals, plus every
    /// whole station in between. Example: entities spanning 10.456 to 25.3 give keys 10.46, 11, 12,
    /// …, 25, 25.3.
    /// </summary>
    private SortedDictionary<double, SortedSet<SurfaceElev>>
        RetrieveSurfaceElevationsAtEachStation(
            List<Profile> surfProfiles)
    {
        SortedDictionary<double, SortedSet<SurfaceElev>> surfaceElevations =
            new SortedDictionary<double, SortedSet<SurfaceElev>>();

        double? minStation = null;
        double? maxStation = null;

        foreach (var surfProfile in surfProfiles)
        {
            foreach (var surfProfileEntity in surfProfile.Entities)
            {
                // Get profile values at each station since diagrams are a series of stations
                double thisStation = Math.Round(surfProfileEntity.StartStation, 2);
                if (!surfaceElevations.ContainsKey(thisStation))
                {
                    surfaceElevations.Add(thisStation,
                        new SortedSet<SurfaceElev>(new SurfaceElevComparer()));
                }

                if (!minStation.HasValue || thisStation < minStation)
                {
                    minStation = thisStation;
                }

                thisStation = Math.Round(surfProfileEntity.EndStation, 2);
                if (!surfaceElevations.ContainsKey(thisStation))
                {
                    surfaceElevations.Add(thisStation,
                        new SortedSet<SurfaceElev>(new SurfaceElevComparer()));
                }

                if (!maxStation.HasValue || thisStation > maxStation)
                {
                    maxStation = thisStation;
                }
            }
        }

        // Fill in profile values for each station
        if (minStation.HasValue && maxStation.HasValue)
        {
            // Adds the whole stations from ceiling(min) to floor(max), so every profile is sampled
            // at every unit station across the full covered range.
            for (int i = (int)Math.Ceiling(minStation.Value); i <= (int)Math.Floor(maxStation.Value); i++)
            {
                if (!surfaceElevations.ContainsKey(i))
                {
                    surfaceElevations.Add(i, new SortedSet<SurfaceElev>(new SurfaceElevComparer()));
                }
            }
        }

        foreach (var surfProfile in surfProfiles)
        {
            if (surfProfile.Entities.Count == 0)
            {
                continue;
            }

            foreach (var surfProfileEntity in surfProfile.Entities)
            {
                // minStation and maxStation are reused here as the current entity's own bounds,
                // not as the overall range.
                minStation = surfProfileEntity.StartStation;
                maxStation = surfProfileEntity.EndStation;
                // Each entity is checked against every key, so a station is sampled once for each
                // entity of a profile that covers it. A repeat for the same profile compares equal
                // by elevation, and the set does not add it twice.
                foreach (double station in surfaceElevations.Keys)
                {
                    double? elevation = null;
                    // Stations strictly inside the entity are sampled directly. Stations up to one
                    // unit past either end are also tried, but a failing ElevationAt is ignored
                    // and the station just gets no value from this profile.
                    if (station > minStation && station < maxStation)
                    {
                        elevation = surfProfile.ElevationAt(station);
                    }
                    else if (station > minStation - 1 && station < maxStation + 1)
                    {
                        try
                        {
                            elevation = surfProfile.ElevationAt(station);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (elevation.HasValue)
                    {
                        surfaceElevations[station].Add(new SurfaceElev()
                        {
                            SurfaceId = surfProfile.ObjectId,
                            SurfaceName = surfProfile.Name,
                            Elevation = (double)elevation
                        });
                    }
                }
            }
        }

        return surfaceElevations;
    }

    /// <summary>
    /// For each profile, produces one pair per station where that profile has a sampled elevation.
    /// The lower member is the next surface below it, or a placeholder at the view's minimum
    /// elevation. Profiles with no pairs are left out of the result.
    /// </summary>
    private Dictionary<ObjectId, List<SurfaceElevPair>> AggregateHatchAreaData(
        Alignment alignmentToHatch, double minElevOfProfile)
    {
        var surfProfiles = new List<Profile>();
        foreach (ObjectId profileId in alignmentToHatch.GetProfileIds())
        {
            Profile profile =
                (Profile)profileId.GetObject(OpenMode.ForRead);
            surfProfiles.Add(profile);
        }

        Dictionary<ObjectId, List<SurfaceElevPair>> aggregatedData =
            new Dictionary<ObjectId, List<SurfaceElevPair>>();

        SortedDictionary<double, SortedSet<SurfaceElev>> surfaceElevations =
            RetrieveSurfaceElevationsAtEachStation(surfProfiles);

        foreach (Profile surfProfile in surfProfiles)
        {
            List<SurfaceElevPair> pairs = new List<SurfaceElevPair>();
            foreach (var kvp in surfaceElevations)
            {
                double station = kvp.Key;
                SortedSet<SurfaceElev> surfaceElevs = kvp.Value;

                SurfaceElev upper = null;
                SurfaceElev lower = null;
                // Walks the elevations from high to low. It first finds this profile's own entry,
                // then takes the next entry more than 0.001 below it. Example: A=105, B=100,
                // C=99.9995. A pairs with B. B skips C as too close, finds nothing else, and falls
                // to the placeholder.
                foreach (var surfaceElev in surfaceElevs)
                {
                    if (upper != null)
                    {
                        if (upper.Elevation - surfaceElev.Elevation <= .001)
                        {
                            continue;
                        }

                        lower = surfaceElev;
                        break;
                    }

                    if (surfaceElev.SurfaceId == surfProfile.ObjectId)
                    {
                        upper = surfaceElev;
                    }
                }

                if (upper != null)
                {
                    // This supports creating an aggregated diagram where the lower elevation of the topo just sticks into the muck pile

                    if (lower == null)
                    {
                        // The placeholder has no SurfaceId or SurfaceName; only its elevation is
                        // used to draw the ring.
                        lower = new SurfaceElev()
                        {
                            Elevation = minElevOfProfile
                        };
                    }

                    pairs.Add(new SurfaceElevPair()
                    {
                        Station = station,
                        UpperElev = upper,
                        LowerElev = lower
                    });
                }
            }

            if (pairs.Count > 0)
            {
                aggregatedData.Add(surfProfile.ObjectId, pairs);
            }
        }

        return aggregatedData;
    }

    /// <summary>
    /// Turns the station pairs into rings of drawing coordinates grouped by surface name, then
    /// hands them to BuildHatchAreaFills.
    /// </summary>
    private void BuildHatchAreaBoundaries(string diagramId, Alignment alignmentToHatch, ProfileView profView)
    {
        if (profView == null)
        {
            return;
        }

        Dictionary<ObjectId, List<SurfaceElevPair>> aggregatedData =
            AggregateHatchAreaData(alignmentToHatch, profView.ElevationMin);

        // for each profile, need to split out non-contiguous station ranges
        List<List<SurfaceElevPair>> separatedPairs = new List<List<SurfaceElevPair>>();
        foreach (List<SurfaceElevPair> pairs in aggregatedData.Values)
        {
            if (pairs.Count == 0)
            {
                continue;
            }

            bool first = true;
            double previousStation = 0;
            List<SurfaceElevPair> thisPairs = null;
            foreach (SurfaceElevPair pair in pairs)
            {
                if (first)
                {
                    first = false;
                    thisPairs = new List<SurfaceElevPair>();
                    thisPairs.Add(pair);
                }
                else if (pair.Station - previousStation < 1.001)
                {
                    thisPairs.Add(pair);
                }
                else
                {
                    // A run with a single station cannot enclose an area, so it is dropped; the
                    // same rule applies to the last run below.
                    if (thisPairs.Count > 1)
                    {
                        separatedPairs.Add(thisPairs);
                    }

                    thisPairs = new List<SurfaceElevPair>();
                    thisPairs.Add(pair);
                }

                previousStation = pair.Station;
            }
            
            if(thisPairs != null && thisPairs.Count > 1) {
                separatedPairs.Add(thisPairs);
            }
        }

        double x1 = 0, y1 = 0;
        double x2 = 0, y2 = 0;
        // Maps a surface name to the list of rings drawn for that surface.
        var m_polygonPoints = new Dictionary<string, List<List<Point2d>>>();
        foreach (List<SurfaceElevPair> pairs in separatedPairs)
        {
            List<Point2d> profPoints = new List<Point2d>();
            List<Point2d> profPointsUpper = new List<Point2d>();

            foreach (SurfaceElevPair pair in pairs)
            {
                double station = pair.Station;

                // Converts station and elevation to drawing X/Y through the view. A station is
                // skipped if either the upper or the lower point cannot be placed, so both lists
                // stay the same length.
                if (profView.FindXYAtStationAndElevation(station, pair.UpperElev.Elevation, ref x1, ref y1)
                    && profView.FindXYAtStationAndElevation(station, pair.LowerElev.Elevation, ref x2, ref y2))
                {
                    profPoints.Add(new Point2d(x1, y1));
                    profPointsUpper.Add(new Point2d(x2, y2));
                }
            }

            // The lower points are reversed and appended after the upper ones, so the ring runs
            // left to right along the top and back along the bottom. Example: U10, U11, U12, L12,
            // L11, L10.
            profPointsUpper.Reverse();
            profPoints.AddRange(profPointsUpper);

            // Every pair in a run has the same profile as its upper surface, so the first pair's
            // name identifies the whole ring.
            string colorKey = pairs.First().UpperElev.SurfaceName;
            if (!m_polygonPoints.ContainsKey(colorKey))
            {
                m_polygonPoints.Add(colorKey, new List<List<Point2d>>());
            }

            m_polygonPoints[colorKey].Add(profPoints);
        }
        
        BuildHatchAreaFills(diagramId, alignmentToHatch.Name, profView.Name, m_polygonPoints);
    }

    /// <summary>
    /// Builds the closed boundary polyline for one ring, dropping middle points where the direction
    /// changes by 0.5° or less. Rings with fewer than four points are used unchanged.
    /// </summary>
    private Polyline CreateHatchAreaPolyline(List<Point2d> points, AcColor color)
    {
        List<Point2d> collinearReducedPoints = new List<Point2d>();

        if (points.Count < 4)
        {
            collinearReducedPoints = points;
        }
        else
        {
            // remove collinear points to remove lines hatch lines for the same boundary
            bool inline = false;
            Point2d origin = points[0]; //start at the topo starting plack and go around the bounary removing excess points
            Point2d point1 = Point2d.Origin;
            Point2d point2 = Point2d.Origin;

            collinearReducedPoints.Add(origin);
            // origin is the last point kept. A point is kept only when the turn from the segment
            // origin→point1 into point1→point2 exceeds 0.5°, so runs of nearly straight points
            // shrink to their end points.
            for (int i = 1; i < points.Count - 1; i++)
            {
                point1 = points[i];
                point2 = points[i + 1];
                Vector2d firstVector = origin.GetVectorTo(point1);
                Vector2d secondVector = point1.GetVectorTo(point2);
                double slopeDiff = firstVector.GetAngleTo(secondVector) * 180 / Math.PI;
                if (slopeDiff > 0.5)
                {
                    inline = true;
                    collinearReducedPoints.Add(point1);
                    origin = point1;
                }

                inline = false;
            }
            
            // inline is false once the loop has finished, so the last point of the ring is
            // appended here to close the list.
            if (!inline)
            {
                collinearReducedPoints.Add(point2);
            }
        }
        
        var polyline = new Polyline();
        int multiplier = 0;
        foreach (var pnt in collinearReducedPoints)
        {
            // Vertices are inserted at increasing indexes, which keeps them in ring order.
            polyline.AddVertexAt(multiplier++, pnt, 0, 0, 0);
        }

        polyline.Closed = true;

        if (color != null)
        {
            polyline.Color = color;
        }
        
        // Some kind of diagrams hide excess topo hatch since the badlands all stick into the topo above. 
        // Setting these to frozen is a easy way to get these hatch areas to stay hidden
        try
        {
            // Assigning a layer name that does not exist in the drawing throws in AutoCAD; the
            // catch leaves the polyline on its default layer.
            polyline.Layer = "_Frozen";
        }
        catch
        {
        }

        // The polyline must be in the database before BuildHatchAreaFills can use its ObjectId as
        // a hatch boundary.
        _docService.AppendEntity(polyline);

        return polyline;
    }
    
    /// <summary>
    /// Finds where the infinite lines through p1–p2 and p3–p4 cross in the XY plane. ExtendBoth
    /// extends both segments. Parallel lines give no point, and the method returns false with intPt
    /// left at the origin.
    /// </summary>
    private bool GetIntersectionOfFourPoints(Point2d p1, Point2d p2, Point2d p3, Point2d p4,
        out Point2d intPt)
    {
        intPt = Point2d.Origin;
        bool gotIntersection = false;

        Point3d p1_3 = new Point3d(p1.X, p1.Y, 0);
        Point3d p2_3 = new Point3d(p2.X, p2.Y, 0);
        Point3d p3_3 = new Point3d(p3.X, p3.Y, 0);
        Point3d p4_3 = new Point3d(p4.X, p4.Y, 0);

        Line L1 = new Line(p1_3, p2_3);
        Line L2 = new Line(p3_3, p4_3);

        // https://stackoverflow.com/questions/19839225/autocad-arx-intersection-of-two-lines-created-by-endpoints
        Point3dCollection ptRes = new Point3dCollection();
        L1.IntersectWith(L2, Intersect.ExtendBoth, ptRes, IntPtr.Zero, IntPtr.Zero);

        if (ptRes.Count > 0)
        {
            gotIntersection = true;
            // Only the first result is used; a default Plane is the world XY plane, so the 2D
            // point is just X and Y.
            intPt = ptRes[0].Convert2d(new Plane());
        }

        return gotIntersection;
    }

    /// <summary>
    /// The label group is created once, before the loop, so every polyline and hatch from this call
    /// goes into the same group.
    /// </summary>
    private void BuildHatchAreaFills(string diagramId, string alignmentName, string profileViewName,
        Dictionary<string, List<List<Point2d>>> polygonPoints)
    {
        string groupName = $"GM - StickLog - {alignmentName} ~ {profileViewName} ~ Labels";
        StickLogLabels labelGroup = new StickLogLabels(_landServices, groupName);
        labelGroup.ParentId = diagramId;
        labelGroup.CreateGroup();

        ObjectIdCollection colHatchableItems = new ObjectIdCollection();

        foreach (var kvp in polygonPoints)
        {
            // The style name is the text before the first underscore in the surface name. Example:
            // "Clay_Upper" looks up style "Clay"; a name without '_' is used whole.
            string styleName = kvp.Key.Split('_')[0];
            ShapeStyle shapeStyle = _landServices.GetShapeStyle(styleName);
            foreach (List<Point2d> points in kvp.Value)
            {
                AcColor color = null;
                if (shapeStyle != null)
                {
                    // The boundary uses the style's fill-and-boundary color, while the hatch below
                    // uses its fill color. With no matching style, both keep their defaults.
                    color = shapeStyle.GetDisplayStyleProfile(ShapeDisplayStyleType.FillAndBoundaryColor).Color;
                }

                Polyline polyline = CreateHatchAreaPolyline(points, color);

                Hatch hatch = new Hatch();
                // The hatch is added to the database before defaults, association and boundary are
                // set. This order lets the associative loop link to the boundary polyline, which
                // is already in the database.
                _docService.AppendEntity(hatch);
                hatch.SetDatabaseDefaults();
                hatch.Associative = true;

                hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
                if (shapeStyle != null)
                {
                    var displayStyle = shapeStyle.GetDisplayStyleProfile(ShapeDisplayStyleType.FillColor);
                    hatch.Color = displayStyle.Color;
                }

                ObjectIdCollection polylineCol = new ObjectIdCollection();
                polylineCol.Add(polyline.ObjectId);
                hatch.AppendLoop(HatchLoopTypes.Default, polylineCol);
                // Computes the fill from the loop just added, before the hatch is recorded and
                // grouped.
                hatch.EvaluateHatch(true);

                colHatchableItems.Add(hatch.ObjectId);

                labelGroup.Add(polyline);
                labelGroup.Add(hatch);
            }
        }

        // All hatch ids are passed together after the loop; the boundary polylines are not in this
        // collection.
        _docService.MoveToBottom(colHatchableItems);
    }

    /// <summary>
    /// Builds one entry per adjacent pair of surfaces at each whole station, keyed as
    /// "upper~lower". Example: at station 12, B at 98 and A at 103 sort ascending and give key
    /// "A~B" with upper A and lower B.
    /// </summary>
    private Dictionary<string, HatchAreaData> AggregateSurfacePairs(Alignment alignmentToHatch,
        ProfileView profView)
    {
        Dictionary<string, HatchAreaData> surfaceAreas = new Dictionary<string, HatchAreaData>();

        if (profView == null)
        {
            return surfaceAreas;
        }

        List<Profile> surfProfiles = new List<Profile>();
        foreach (ObjectId profileId in alignmentToHatch.GetProfileIds())
        {
            Profile profile =
                (Profile)profileId.GetObject(OpenMode.ForRead);
            surfProfiles.Add(profile);
        }

        Dictionary<int, SortedDictionary<double, HatchAreaData>> hatchPairsPerStation =
            new Dictionary<int, SortedDictionary<double, HatchAreaData>>();

        foreach (var surfProfile in surfProfiles)
        {
            if (surfProfile.Entities.Count == 0)
            {
                continue;
            }

            foreach (var surfProfileEntity in surfProfile.Entities)
            {
                // Get profile values at each station since diagrams are a series of stations
                int startStation = (int)Math.Ceiling(surfProfileEntity.StartStation);
                int endStation = (int)Math.Floor(surfProfileEntity.EndStation);
                for (int i = startStation; i <= endStation; i++)
                {
                    // Only whole stations inside each entity's range are sampled here, with no
                    // tolerance beyond the ends.
                    double thisElev = surfProfile.ElevationAt(i);

                    if (!hatchPairsPerStation.ContainsKey(i))
                    {
                        hatchPairsPerStation.Add(i, new SortedDictionary<double, HatchAreaData>());
                    }

                    // SortedDictionary.Add throws ArgumentException if two profiles have exactly
                    // the same elevation at one station.
                    hatchPairsPerStation[i].Add(thisElev, new HatchAreaData()
                    {
                        UpperSurfaceName = surfProfile.Name,
                        UpperSurfaceId = surfProfile.ObjectId
                    });
                }
            }
        }

        foreach (var kvp in hatchPairsPerStation)
        {
            var station = kvp.Key;
            HatchAreaData previous = null;
            foreach (var kvp2 in kvp.Value)
            {
                if (previous == null)
                {
                    previous = kvp2.Value;
                    continue;
                }

                var thisHatch = kvp2.Value;
                // A key already present is not added again, so surfaceAreas holds the first
                // pairing found for each name combination.
                string key = thisHatch.UpperSurfaceName + "~" + previous.UpperSurfaceName;
                if (!surfaceAreas.ContainsKey(key))
                {
                    HatchAreaData hath2 = new HatchAreaData()
                    {
                        UpperSurfaceName = thisHatch.UpperSurfaceName,
                        UpperSurfaceId = thisHatch.UpperSurfaceId,
                        LowerSurfaceName = previous.UpperSurfaceName,
                        LowerSurfaceId = previous.UpperSurfaceId
                    };
                    surfaceAreas.Add(key, hath2);
                    previous = thisHatch;
                }
            }
        }

        return surfaceAreas;
    }
}
