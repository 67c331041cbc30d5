// Stand-in for the CAD host's curve entities: lines, rays, circles, lightweight and 3D polylines, leaders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Clipper2Lib;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly3dType
    {
        SimplePoly
    }

    public abstract class Curve : Entity
    {
        public virtual Point3d StartPoint => Pieces(false).First().A;

        public virtual Point3d EndPoint => Pieces(false).Last().B;

        // Whether the curve ends where it starts; only polylines can be opened or closed.
        public virtual bool Closed
        {
            get => Pieces(false) is var p && p.Count > 0 && p[0].A.IsEqualTo(p[p.Count - 1].B);
            set => throw new NotSupportedException(GetType().Name + " cannot be opened or closed");
        }

        // The area enclosed in plan, the curve closed from its end back to its start.
        public virtual double Area => Math.Abs(CurveMath.SignedArea(Pieces(false)));

        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend) =>
            Pieces(extend).Select(p => p.Closest(givenPoint)).OrderBy(p => p.DistanceTo(givenPoint)).First();
    }

    public class Line : Curve
    {
        private Point3d _start;
        private Point3d _end;

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        internal override List<Piece> Pieces(bool extend) =>
            new List<Piece> { new Piece(_start, _end, 0, extend ? double.NegativeInfinity : 0, extend ? double.PositiveInfinity : 1) };

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _start = _start.TransformBy(transform);
            _end = _end.TransformBy(transform);
        }
    }

    // An arc in plan, counter-clockwise from the start angle to the end angle. Regions here explode
    // into lines only, so nothing in the stand-in makes arcs.
    public class Arc : Curve
    {
        private readonly Point3d _center;
        private readonly double _radius, _startAngle;

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _radius = radius;
            _startAngle = startAngle;
            TotalAngle = endAngle - startAngle - 2 * Math.PI * Math.Floor((endAngle - startAngle) / (2 * Math.PI));
        }

        public double TotalAngle { get; }

        /// <summary>
        /// The normal is fixed to the Z axis here and has no setter, unlike the host's arc, whose
        /// normal can be set. Arc also does not override TransformBy, so transforming one throws
        /// NotSupportedException, whereas the host moves, rotates and scales arcs like any other
        /// entity.
        /// </summary>
        public Vector3d Normal => Vector3d.ZAxis;

        internal override List<Piece> Pieces(bool extend) => new List<Piece>
        {
            new Piece(_center + CurveMath.DirectionAt(_startAngle, Normal) * _radius,
                _center + CurveMath.DirectionAt(_startAngle + TotalAngle, Normal) * _radius, Math.Tan(TotalAngle / 4))
        };
    }

    public class Ray : Curve
    {
        private Point3d _basePoint;
        private Vector3d _unitDir = Vector3d.XAxis;

        public Point3d BasePoint
        {
            get => _basePoint;
            set
            {
                Touch();
                _basePoint = value;
            }
        }

        public Vector3d UnitDir
        {
            get => _unitDir;
            set
            {
                Touch();
                _unitDir = value.GetNormal();
            }
        }

        internal override List<Piece> Pieces(bool extend) =>
            new List<Piece> { new Piece(_basePoint, _basePoint + _unitDir, 0, extend ? double.NegativeInfinity : 0, double.PositiveInfinity) };

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _basePoint = _basePoint.TransformBy(transform);
            _unitDir = _unitDir.TransformBy(transform).GetNormal();
        }
    }

    public class Circle : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _center = center;
            _normal = normal.GetNormal();
            _radius = radius;
        }

        public override double Area => Math.PI * _radius * _radius;

        // Two half circles in plan; a circle seen edge-on or tilted becomes 64 chords.
        internal override List<Piece> Pieces(bool extend)
        {
            if (Math.Abs(_normal.Z) > 1 - 1e-12)
            {
                Point3d a = _center + Vector3d.XAxis * _radius, b = _center - Vector3d.XAxis * _radius;
                return new List<Piece> { new Piece(a, b, Math.Sign(_normal.Z)), new Piece(b, a, Math.Sign(_normal.Z)) };
            }
            var pts = Enumerable.Range(0, 65).Select(i => _center + CurveMath.DirectionAt(2 * Math.PI * i / 64, _normal) * _radius).ToList();
            return Enumerable.Range(0, 64).Select(i => new Piece(pts[i], pts[i + 1])).ToList();
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _radius *= CurveMath.Scale(transform, _normal);
            _center = _center.TransformBy(transform);
            _normal = _normal.TransformBy(transform).GetNormal();
        }
    }

    // A chain of vertices in its own plane (normal, elevation), each with the bulge (tan of a quarter of the arc's
    // angle, counter-clockwise positive) and widths of the segment that starts there.
    public class Polyline : Curve
    {
        private List<Point2d> _points = new List<Point2d>();
        private List<double> _bulges = new List<double>();
        private List<double> _startWidths = new List<double>();
        private List<double> _endWidths = new List<double>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public int NumberOfVertices => _points.Count;

        public override bool Closed
        {
            get => _closed;
            set
            {
                Touch();
                _closed = value;
            }
        }

        public double Elevation
        {
            get => _elevation;
            set
            {
                Touch();
                _elevation = value;
            }
        }

        public double ConstantWidth
        {
            get => _startWidths.FirstOrDefault();
            set
            {
                Touch();
                for (int i = 0; i < _points.Count; i++)
                    _startWidths[i] = _endWidths[i] = value;
            }
        }

        public double Length => OcsPieces().Sum(p => p.Length);

        public override double Area => Math.Abs(CurveMath.SignedArea(OcsPieces()));

        public override Point3d StartPoint => GetPoint3dAt(0);

        public override Point3d EndPoint => GetPoint3dAt(_closed ? 0 : _points.Count - 1);

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            Touch();
            _points.Insert(index, pt);
            _bulges.Insert(index, bulge);
            _startWidths.Insert(index, startWidth);
            _endWidths.Insert(index, endWidth);
        }

        public Point2d GetPoint2dAt(int index) => _points[index];

        public Point3d GetPoint3dAt(int index) => CurveMath.ToWorld(CurveMath.Ocs(_normal), _points[index].X, _points[index].Y, _elevation);

        private List<Piece> OcsPieces() => CurveMath.PlanarPieces(_points, _bulges, _closed, Vector3d.ZAxis, _elevation);

        internal override List<Piece> Pieces(bool extend) => CurveMath.PlanarPieces(_points, _bulges, _closed, _normal, _elevation);

        public override Extents3d GeometricExtents
        {
            get
            {
                if (_points.Count == 1)
                    return new Extents3d(StartPoint, StartPoint);
                return base.GeometricExtents;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            double scale = CurveMath.Scale(transform, _normal);
            CurveMath.TransformPlanar(transform, ref _normal, ref _elevation, new[] { ((IList<Point2d>)_points, (IList<double>)_bulges) });
            _startWidths = _startWidths.ConvertAll(w => w * scale);
            _endWidths = _endWidths.ConvertAll(w => w * scale);
        }

        // Runs the vertices the other way; each segment keeps its arc and widths.
        public void ReverseCurve()
        {
            Touch();
            int n = _points.Count;
            _points.Reverse();
            var bulges = _bulges.ToList();
            var starts = _startWidths.ToList();
            var ends = _endWidths.ToList();
            for (int j = 0; j < n; j++)
            {
                int i = j < n - 1 ? n - 2 - j : n - 1;
                _bulges[j] = -bulges[i];
                _startWidths[j] = ends[i];
                _endWidths[j] = starts[i];
            }
        }

        // The curves at the given distance, to the right of the direction of travel for a positive one. An open
        // polyline gives one parallel polyline with mitred corners; a closed one gives the offset outlines, which
        // may be several (or none) when the shape pinches.
        public DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            // A closed outline is flattened before offsetting, so each offset polyline it returns
            // has straight segments only, with every bulge zero. The host instead keeps arc
            // segments as arcs in the offset curves.
            var result = new DBObjectCollection();
            if (_points.Count < 2)
                return result;
            if (!_closed)
            {
                result.Add(OffsetOpen(offsetDist));
                return result;
            }
            var path = new PathD(CurveMath.Flatten(OcsPieces()).Select(p => new PointD(p.X, p.Y)));
            bool ccw = Clipper.IsPositive(path);
            if (!ccw)
                path.Reverse();
            foreach (var outline in Clipper.InflatePaths(new PathsD { path }, ccw ? offsetDist : -offsetDist, JoinType.Miter, EndType.Polygon, 1000, 6).Where(Clipper.IsPositive))
            {
                var pts = outline.Select(p => new Point2d(p.x, p.y)).ToList();
                if (!ccw)
                    pts.Reverse();
                result.Add(Copy(pts, pts.ConvertAll(p => 0.0)));
            }
            return result;
        }

        private Polyline OffsetOpen(double d)
        {
            var segs = new List<(Point2d a, Point2d b, double bulge)>();
            for (int i = 0; i + 1 < _points.Count; i++)
            {
                Point2d a = _points[i], b = _points[i + 1];
                var piece = new Piece(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0), _bulges[i]);
                if (a.GetDistanceTo(b) == 0)
                    continue;
                if (!piece.IsArc)
                {
                    Vector2d right = new Vector2d(b.Y - a.Y, a.X - b.X).GetNormal() * d;
                    segs.Add((a + right, b + right, 0));
                    continue;
                }
                piece.Arc(out Point2d c, out double r, out _, out double sweep);
                double k = (r + (sweep > 0 ? d : -d)) / r;
                if (k > 0)
                    segs.Add((c + c.GetVectorTo(a) * k, c + c.GetVectorTo(b) * k, _bulges[i]));
            }
            var pts = new List<Point2d>();
            var bulges = new List<double>();
            for (int i = 0; i < segs.Count; i++)
            {
                pts.Add(i == 0 || segs[i].bulge != 0 || segs[i - 1].bulge != 0 ? segs[i].a : Meet(segs[i - 1].a, segs[i - 1].b, segs[i].a, segs[i].b));
                bulges.Add(segs[i].bulge);
            }
            if (segs.Count > 0)
            {
                pts.Add(segs[segs.Count - 1].b);
                bulges.Add(0);
            }
            return Copy(pts, bulges);
        }

        // Where the lines through a1-b1 and a2-b2 meet; a2 when they run parallel.
        private static Point2d Meet(Point2d a1, Point2d b1, Point2d a2, Point2d b2)
        {
            Piece Unbounded(Point2d a, Point2d b) => new Piece(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0), 0, double.NegativeInfinity, double.PositiveInfinity);
            foreach (var (t, _) in CurveMath.Cross(Unbounded(a1, b1), Unbounded(a2, b2)))
                return a1 + a1.GetVectorTo(b1) * t;
            return a2;
        }

        // A polyline like this one (plane, layer, colour) through other vertices.
        private Polyline Copy(List<Point2d> pts, List<double> bulges)
        {
            var copy = (Polyline)Clone();
            copy._points = pts;
            copy._bulges = bulges;
            copy._startWidths = pts.ConvertAll(p => 0.0);
            copy._endWidths = pts.ConvertAll(p => 0.0);
            return copy;
        }
    }

    /// <summary>
    /// Enumerating this stub yields PolylineVertex3d objects directly, whereas the host's 3D
    /// polyline yields the ObjectIds of its vertices, which must be opened to read them.
    /// </summary>
    public class Polyline3d : Curve, IEnumerable
    {
        private List<Point3d> _points = new List<Point3d>();
        private bool _closed;

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            _points = vertices.Cast<Point3d>().ToList();
            _closed = closed;
        }

        public override bool Closed
        {
            get => _closed;
            set
            {
                Touch();
                _closed = value;
            }
        }

        public double Length => Pieces(false).Sum(p => p.Length);

        internal override List<Piece> Pieces(bool extend)
        {
            int n = _points.Count, segs = _closed && n > 1 ? n : n - 1;
            return Enumerable.Range(0, Math.Max(0, segs)).Select(i => new Piece(_points[i], _points[(i + 1) % n])).ToList();
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _points = _points.ConvertAll(p => p.TransformBy(transform));
        }

        // The vertices, as vertex objects.
        public IEnumerator GetEnumerator() => _points.Select(p => new PolylineVertex3d(p)).GetEnumerator();
    }

    public class PolylineVertex3d : Entity
    {
        internal PolylineVertex3d(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; }
    }

    public class Leader : Curve
    {
        private List<Point3d> _vertices = new List<Point3d>();
        private ObjectId _dimensionStyle;

        public ObjectId DimensionStyle
        {
            get => _dimensionStyle;
            set
            {
                Touch();
                _dimensionStyle = value;
            }
        }

        public bool AppendVertex(Point3d vertex)
        {
            Touch();
            _vertices.Add(vertex);
            return true;
        }

        internal override List<Piece> Pieces(bool extend) =>
            Enumerable.Range(0, Math.Max(0, _vertices.Count - 1)).Select(i => new Piece(_vertices[i], _vertices[i + 1])).ToList();

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _vertices = _vertices.ConvertAll(p => p.TransformBy(transform));
        }
    }
}
