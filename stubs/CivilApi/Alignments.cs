// Stand-in for the civil add-on's alignments, profiles and profile views: an alignment is the chain of straight
// tangents through the vertices of the polyline it was made from (arcs are taken as chords), stationed from 0; a
// surface profile samples the surface's triangles along it; a profile view maps station and elevation to the plan.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.DatabaseServices
{
    public enum StationRangeType
    {
        Automatic,
        UserSpecified
    }

    public enum ElevationRangeType
    {
        Automatic,
        UserSpecified
    }

    public sealed class PolylineOptions
    {
        public ObjectId PlineId { get; set; }

        public bool AddCurvesBetweenTangents { get; set; }

        public bool EraseExistingEntities { get; set; }
    }

    public sealed class Alignment : Feature
    {
        internal List<Point2d> _vertices = new List<Point2d>();
        internal double _startingStation;
        internal ObjectId _siteId;

        /// <summary>
        /// Only the polyline's vertices are used. AddCurvesBetweenTangents is never read, so no
        /// curves go between the tangents, unlike Civil 3D, which adds them when it is set. The
        /// label set argument adds no labels here.
        /// </summary>
        public static ObjectId Create(CivilDocument civilDocument, PolylineOptions plineOptions, string alignmentName, ObjectId siteId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            var vertices = TinSurface.PointsOf(plineOptions.PlineId).Select(p => new Point2d(p.X, p.Y)).ToList();
            vertices = vertices.Where((p, i) => i == 0 || p.GetDistanceTo(vertices[i - 1]) > 1e-9).ToList();
            if (vertices.Count < 2)
                throw new ArgumentException("An alignment needs a polyline of some length.");
            var alignment = new Alignment { _vertices = vertices, _siteId = siteId };
            alignment._name = alignmentName;
            alignment._styleId = styleId;
            var id = CivilDrawing.AddEntity(civilDocument.Database, alignment);
            if (!layerId.IsNull)
                alignment.LayerId = layerId;
            if (plineOptions.EraseExistingEntities)
                CivilDrawing.Open<DBObject>(plineOptions.PlineId, true).Erase();
            return id;
        }

        // The named site, layer, style and label set must exist; an empty site name makes a siteless alignment.
        public static ObjectId Create(CivilDocument civilDocument, PolylineOptions plineOptions, string alignmentName, string siteName, string layerName, string styleName, string labelSetName)
        {
            var site = string.IsNullOrEmpty(siteName) ? ObjectId.Null : civilDocument.GetSiteIds().Cast<ObjectId>()
                .FirstOrDefault(id => string.Equals(CivilDrawing.Open<Site>(id).Name, siteName, StringComparison.OrdinalIgnoreCase));
            if (site.IsNull && !string.IsNullOrEmpty(siteName))
                throw new ArgumentException($"No site named '{siteName}'.");
            var layer = CivilDrawing.Open<LayerTable>(civilDocument.Database.LayerTableId)[layerName];
            var styles = civilDocument.Styles;
            return Create(civilDocument, plineOptions, alignmentName, site, layer, styles.AlignmentStyles[styleName], styles.LabelSetStyles.AlignmentLabelSetStyles[labelSetName]);
        }

        public double Length => Enumerable.Range(1, _vertices.Count - 1).Sum(i => _vertices[i - 1].GetDistanceTo(_vertices[i]));

        public double StartingStation => _startingStation;

        public double EndingStation => _startingStation + Length;

        public override Point3d StartPoint => new Point3d(_vertices[0].X, _vertices[0].Y, 0);

        public override Point3d EndPoint => new Point3d(_vertices.Last().X, _vertices.Last().Y, 0);

        public override Extents3d GeometricExtents
        {
            get
            {
                var extents = new Extents3d(StartPoint, StartPoint);
                _vertices.ForEach(v => extents.AddPoint(new Point3d(v.X, v.Y, 0)));
                return extents;
            }
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 1; i < _vertices.Count; i++)
                entitySet.Add(new Line(new Point3d(_vertices[i - 1].X, _vertices[i - 1].Y, 0), new Point3d(_vertices[i].X, _vertices[i].Y, 0)));
        }

        public override void TransformBy(Matrix3d transform) =>
            this.Write()._vertices = _vertices.Select(v => new Point3d(v.X, v.Y, 0).TransformBy(transform)).Select(p => new Point2d(p.X, p.Y)).ToList();

        // Station and offset (right of the alignment positive) of the nearest point on it; a point beyond either
        // end by more than the tolerance is not on the alignment.
        public void StationOffset(double easting, double northing, double tolerance, ref double station, ref double offset)
        {
            var p = new Point2d(easting, northing);
            double best = double.MaxValue, along = 0, st = 0, off = 0;
            bool beyond = false;
            for (int i = 1; i < _vertices.Count; i++)
            {
                Point2d a = _vertices[i - 1], b = _vertices[i];
                var u = a.GetVectorTo(b).GetNormal();
                double length = a.GetDistanceTo(b), t = a.GetVectorTo(p).DotProduct(u), at = Math.Max(0, Math.Min(length, t));
                double distance = (a + u * at).GetDistanceTo(p);
                if (distance < best - 1e-12)
                {
                    beyond = i == 1 && t < -tolerance || i == _vertices.Count - 1 && t > length + tolerance;
                    best = distance;
                    st = _startingStation + along + at;
                    off = u.X * (p.Y - a.Y) - u.Y * (p.X - a.X) > 0 ? -distance : distance;
                }
                along += length;
            }
            if (beyond)
                throw new PointNotOnEntityException();
            station = st;
            offset = off;
        }

        // The point at the station, offset to the right; beyond the ends the end tangents go on.
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            double s = station - _startingStation, along = 0;
            for (int i = 1; i < _vertices.Count; i++)
            {
                Point2d a = _vertices[i - 1], b = _vertices[i];
                double length = a.GetDistanceTo(b);
                if (s <= along + length || i == _vertices.Count - 1)
                {
                    var u = a.GetVectorTo(b).GetNormal();
                    var q = a + u * (s - along) + new Vector2d(u.Y, -u.X) * offset;
                    easting = q.X;
                    northing = q.Y;
                    return;
                }
                along += length;
            }
        }

        // The alignment has no station equations: "1+234.50" in a metric drawing, "12+34.50" in an imperial one.
        public string GetStationStringWithEquations(double rawStation)
        {
            if (rawStation < StartingStation - 1e-6 || rawStation > EndingStation + 1e-6)
                throw new ArgumentOutOfRangeException(nameof(rawStation), "The station is not on the alignment.");
            int unit = Database?.Measurement == MeasurementValue.English ? 100 : 1000;
            double s = Math.Round(Math.Abs(rawStation), 2);
            double whole = Math.Floor(s / unit + 1e-9);
            return (rawStation < -0.005 ? "-" : "") + whole.ToString(CultureInfo.InvariantCulture) + "+"
                + (s - whole * unit).ToString(unit == 100 ? "00.00" : "000.00", CultureInfo.InvariantCulture);
        }

        public ObjectIdCollection GetProfileIds() => CivilDrawing.Ids(CivilDrawing.Entities<Profile>(Database).Where(p => p._alignmentId == ObjectId));

        public ObjectIdCollection GetProfileViewIds() => CivilDrawing.Ids(CivilDrawing.Entities<ProfileView>(Database).Where(v => v._alignmentId == ObjectId));
    }

    public sealed class ProfileEntity
    {
        internal ProfileEntity(Point2d start, Point2d end)
        {
            StartStation = start.X;
            EndStation = end.X;
        }

        public double StartStation { get; }

        public double EndStation { get; }
    }

    public sealed class ProfileEntityCollection : IEnumerable<ProfileEntity>
    {
        private readonly List<ProfileEntity> _entities;

        internal ProfileEntityCollection(List<ProfileEntity> entities)
        {
            _entities = entities;
        }

        public int Count => _entities.Count;

        public IEnumerator<ProfileEntity> GetEnumerator() => _entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A profile is a chain of straight pieces (station, elevation); where the surface has gaps the chain breaks.
    public sealed class Profile : Feature
    {
        internal ObjectId _alignmentId;
        internal List<Point2d> _starts = new List<Point2d>();
        internal List<Point2d> _ends = new List<Point2d>();

        // Sampled where the alignment crosses the edges of the surface's triangles, so the pieces follow the surface.
        public static ObjectId CreateFromSurface(string name, ObjectId alignId, ObjectId surfaceId, ObjectId layerId, ObjectId profileStyleId, ObjectId labelSetStyleId)
        {
            var alignment = CivilDrawing.Open<Alignment>(alignId);
            var mesh = CivilDrawing.Open<Surface>(surfaceId).Mesh;
            var v = alignment._vertices;
            var stations = new List<double> { alignment.StartingStation };
            for (int i = 1; i < v.Count; i++)
            {
                Point2d a = v[i - 1], b = v[i];
                double s0 = stations.Last();
                var piece = new LineSegment2d(a, b);
                foreach (var edge in mesh.EdgeSegments())
                {
                    var hit = piece.IntersectWith(new LineSegment2d(new Point2d(edge[0].X, edge[0].Y), new Point2d(edge[1].X, edge[1].Y)));
                    if (hit != null)
                        stations.Add(s0 + a.GetDistanceTo(hit[0]));
                }
                stations.Add(s0 + a.GetDistanceTo(b));
            }
            double? Elevation(double station, double toward)
            {
                foreach (var s in new[] { station, station + (toward - station) * 1e-6 })
                {
                    double x = 0, y = 0;
                    alignment.PointLocation(s, 0, ref x, ref y);
                    var z = mesh.ElevationAt(x, y);
                    if (z.HasValue)
                        return z;
                }
                return null;
            }
            var profile = new Profile { _alignmentId = alignId };
            profile._name = name;
            profile._styleId = profileStyleId;
            var sorted = stations.OrderBy(s => s).ToList();
            for (int i = 1; i < sorted.Count; i++)
            {
                double s0 = sorted[i - 1], s1 = sorted[i];
                if (s1 - s0 < 1e-9 || Elevation((s0 + s1) / 2, s0) == null)
                    continue;
                var z0 = Elevation(s0, s1);
                var z1 = Elevation(s1, s0);
                if (z0.HasValue && z1.HasValue)
                {
                    profile._starts.Add(new Point2d(s0, z0.Value));
                    profile._ends.Add(new Point2d(s1, z1.Value));
                }
            }
            var id = CivilDrawing.AddEntity(alignId.Database, profile);
            if (!layerId.IsNull)
                profile.LayerId = layerId;
            return id;
        }

        public ProfileEntityCollection Entities => new ProfileEntityCollection(_starts.Select((s, i) => new ProfileEntity(s, _ends[i])).ToList());

        public double ElevationMin => _starts.Concat(_ends).Select(p => p.Y).DefaultIfEmpty().Min();

        public double ElevationMax => _starts.Concat(_ends).Select(p => p.Y).DefaultIfEmpty().Max();

        public double Length => _starts.Count == 0 ? 0 : _ends.Last().X - _starts[0].X;

        // The lines it draws in each profile view of its alignment.
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (ObjectId viewId in CivilDrawing.Open<Alignment>(_alignmentId).GetProfileViewIds())
                CivilDrawing.Open<ProfileView>(viewId).AddLines(this, entitySet);
        }

        // Where it is drawn: the extents of those lines.
        public override Extents3d GeometricExtents
        {
            get
            {
                var lines = new DBObjectCollection();
                Explode(lines);
                return CivilDrawing.Extents(lines.Cast<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }));
            }
        }

        public double ElevationAt(double station)
        {
            for (int i = 0; i < _starts.Count; i++)
                if (station >= _starts[i].X - 1e-9 && station <= _ends[i].X + 1e-9)
                    return _starts[i].Y + (_ends[i].Y - _starts[i].Y) * (station - _starts[i].X) / (_ends[i].X - _starts[i].X);
            throw new ArgumentOutOfRangeException(nameof(station), "The profile has no elevation at this station.");
        }
    }

    // The view's insertion point is the lower left corner of its graph: station start at elevation minimum.
    public sealed class ProfileView : Feature
    {
        internal ObjectId _alignmentId;
        internal Point3d _location;
        internal StationRangeType _stationRangeMode;
        internal ElevationRangeType _elevationRangeMode;
        internal double _stationStart;
        internal double _stationEnd;
        internal double _elevationMin;
        internal double _elevationMax;

        /// <summary>
        /// The band set argument is not used, so the view gets no data bands, unlike Civil 3D,
        /// which adds the set's bands to the view.
        /// </summary>
        public static ObjectId Create(ObjectId alignmentId, Point3d insertPosition, string profileViewName, ObjectId bandSetId, ObjectId profileViewStyleId)
        {
            var view = new ProfileView { _alignmentId = alignmentId, _location = insertPosition };
            view._name = profileViewName;
            view._styleId = profileViewStyleId;
            return CivilDrawing.AddEntity(alignmentId.Database, view);
        }

        private Alignment Alignment => CivilDrawing.Open<Alignment>(_alignmentId);

        // Automatic: the alignment's stations, and the whole units around its profiles' elevations.
        private List<Profile> Profiles => Alignment.GetProfileIds().Cast<ObjectId>().Select(id => CivilDrawing.Open<Profile>(id)).Where(p => p.Entities.Count > 0).ToList();

        // Switching to user-specified keeps the range the view shows at that moment.
        public StationRangeType StationRangeMode
        {
            get => _stationRangeMode;
            set
            {
                if (value == StationRangeType.UserSpecified && _stationRangeMode != value)
                    (this.Write()._stationStart, _stationEnd) = (StationStart, StationEnd);
                this.Write()._stationRangeMode = value;
            }
        }

        public ElevationRangeType ElevationRangeMode
        {
            get => _elevationRangeMode;
            set
            {
                if (value == ElevationRangeType.UserSpecified && _elevationRangeMode != value)
                    (this.Write()._elevationMin, _elevationMax) = (ElevationMin, ElevationMax);
                this.Write()._elevationRangeMode = value;
            }
        }

        public double StationStart
        {
            get => _stationRangeMode == StationRangeType.UserSpecified ? _stationStart : Alignment.StartingStation;
            set => this.Write()._stationStart = value;
        }

        public double StationEnd
        {
            get => _stationRangeMode == StationRangeType.UserSpecified ? _stationEnd : Alignment.EndingStation;
            set => this.Write()._stationEnd = value;
        }

        public double ElevationMin
        {
            get => _elevationRangeMode == ElevationRangeType.UserSpecified ? _elevationMin : Math.Floor(Profiles.Select(p => p.ElevationMin).DefaultIfEmpty().Min());
            set => this.Write()._elevationMin = value;
        }

        public double ElevationMax
        {
            get => _elevationRangeMode == ElevationRangeType.UserSpecified ? _elevationMax : Math.Ceiling(Profiles.Select(p => p.ElevationMax).DefaultIfEmpty().Max());
            set => this.Write()._elevationMax = value;
        }

        private double VerticalExaggeration => _styleId.IsNull || _styleId.IsErased ? 1 : CivilDrawing.Open<ProfileViewStyle>(_styleId)._verticalExaggeration;

        // The point is computed for any station and elevation; the result tells whether it is inside the view.
        public bool FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            double start = StationStart, min = ElevationMin;
            x = _location.X + station - start;
            y = _location.Y + (elevation - min) * VerticalExaggeration;
            return station >= start - 1e-6 && station <= StationEnd + 1e-6 && elevation >= min - 1e-6 && elevation <= ElevationMax + 1e-6;
        }

        public override Point3d StartPoint => _location;

        public override Extents3d GeometricExtents =>
            new Extents3d(_location, _location + new Vector3d(StationEnd - StationStart, (ElevationMax - ElevationMin) * VerticalExaggeration, 0));

        // The graph's outline; the profiles drawn in it are entities of their own (see Profile.Explode).
        public override void Explode(DBObjectCollection entitySet)
        {
            var e = GeometricExtents;
            Point3d a = e.MinPoint, c = e.MaxPoint, b = new Point3d(c.X, a.Y, a.Z), d = new Point3d(a.X, c.Y, a.Z);
            foreach (var (p, q) in new[] { (a, b), (b, c), (c, d), (d, a) })
                entitySet.Add(new Line(p, q));
        }

        // The parts of the profile's pieces (each rising in station) that lie in the view's station range, as the lines it draws there.
        internal void AddLines(Profile profile, DBObjectCollection entitySet)
        {
            double start = StationStart, end = StationEnd;
            for (int i = 0; i < profile._starts.Count; i++)
            {
                Point2d p = profile._starts[i], q = profile._ends[i];
                double a = Math.Max(p.X, start), b = Math.Min(q.X, end);
                if (a >= b)
                    continue;
                double ElevationAt(double station) => p.Y + (q.Y - p.Y) * (station - p.X) / (q.X - p.X);
                double x0 = 0, y0 = 0, x1 = 0, y1 = 0;
                if (FindXYAtStationAndElevation(a, ElevationAt(a), ref x0, ref y0) & FindXYAtStationAndElevation(b, ElevationAt(b), ref x1, ref y1))
                    entitySet.Add(new Line(new Point3d(x0, y0, _location.Z), new Point3d(x1, y1, _location.Z)));
            }
        }

        public override void TransformBy(Matrix3d transform) => this.Write()._location = _location.TransformBy(transform);
    }
}
