// Stand-in for the CAD host's geometry entities (plane, lines, line segments): real math.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Geometry
{
    public class LineSegment2d
    {
        public LineSegment2d(Point2d start, Point2d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point2d StartPoint { get; }

        public Point2d EndPoint { get; }

        private Vector2d Direction => StartPoint.GetVectorTo(EndPoint);

        private Piece Piece => new Piece(new Point3d(StartPoint.X, StartPoint.Y, 0), new Point3d(EndPoint.X, EndPoint.Y, 0));

        // The crossing point of the two segments (ends included), or null when they do not cross or are parallel.
        public Point2d[] IntersectWith(LineSegment2d other)
        {
            foreach (var (t, _) in CurveMath.Cross(Piece, other.Piece))
                return new[] { StartPoint + Direction * t };
            return null;
        }

        // Both lie on one line: the ends of the shorter lie within tol.EqualPoint of the longer one's line.
        public bool IsColinearTo(LineSegment2d other, Tolerance tol)
        {
            LineSegment2d a = Direction.Length >= other.Direction.Length ? this : other, b = a == this ? other : this;
            return a.DistanceToLine(b.StartPoint) <= tol.EqualPoint && a.DistanceToLine(b.EndPoint) <= tol.EqualPoint;
        }

        private double DistanceToLine(Point2d p)
        {
            Vector2d d = Direction, w = StartPoint.GetVectorTo(p);
            return d.Length == 0 ? w.Length : Math.Abs(d.X * w.Y - d.Y * w.X) / d.Length;
        }
    }

    public abstract class LinearEntity3d : IDisposable
    {
        protected LinearEntity3d(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }

        public Point3d EndPoint { get; }

        public Point3d MidPoint => StartPoint + StartPoint.GetVectorTo(EndPoint) / 2;

        public void Dispose()
        {
        }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d start, Point3d end) : base(start, end)
        {
        }
    }

    // The unbounded line through two points.
    public class Line3d : LinearEntity3d
    {
        public Line3d(Point3d point1, Point3d point2) : base(point1, point2)
        {
        }
    }

    public class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis)
        {
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal.GetNormal();
            // In-plane X direction by the arbitrary-axis rule: world Y x N near the Z axis, else world Z x N.
            XDirection = (Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(Normal).GetNormal();
        }

        public Point3d Origin { get; }

        public Vector3d Normal { get; }

        internal Vector3d XDirection { get; }

        internal Vector3d YDirection => Normal.CrossProduct(XDirection);
    }
}
