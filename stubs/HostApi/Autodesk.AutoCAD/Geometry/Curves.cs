// Stand-in for the CAD host's geometry entities (plane, lines, line segments): real math.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Entity2d : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public abstract class Entity3d : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public abstract class Curve2d : Entity2d
    {
        protected Curve2d(Point2d start, Point2d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point2d StartPoint { get; }

        public Point2d EndPoint { get; }
    }

    public abstract class Curve3d : Entity3d
    {
        protected Curve3d(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }

        public Point3d EndPoint { get; }
    }

    public abstract class LinearEntity2d : Curve2d
    {
        protected LinearEntity2d(Point2d start, Point2d end) : base(start, end)
        {
        }

        public Vector2d Direction => StartPoint.GetVectorTo(EndPoint);

        public double Length => Direction.Length;

        public Point2d MidPoint => StartPoint + Direction / 2;

        // The crossing point of the two segments (ends included), or null when they do not cross or are parallel.
        public Point2d[] IntersectWith(LinearEntity2d other)
        {
            Vector2d d1 = Direction, d2 = other.Direction, w = StartPoint.GetVectorTo(other.StartPoint);
            double den = d1.X * d2.Y - d1.Y * d2.X;
            if (Math.Abs(den) <= 1e-12 * d1.Length * d2.Length)
                return null;
            double t = (w.X * d2.Y - w.Y * d2.X) / den, u = (w.X * d1.Y - w.Y * d1.X) / den;
            const double eps = 1e-10;
            if (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps)
                return null;
            return new[] { StartPoint + d1 * t };
        }

        // Both lie on one line: the ends of the shorter lie within tol.EqualPoint of the longer one's line.
        public bool IsColinearTo(LinearEntity2d other, Tolerance tol)
        {
            LinearEntity2d a = Length >= other.Length ? this : other, b = a == this ? other : this;
            return a.DistanceToLine(b.StartPoint) <= tol.EqualPoint && a.DistanceToLine(b.EndPoint) <= tol.EqualPoint;
        }

        private double DistanceToLine(Point2d p)
        {
            Vector2d d = Direction, w = StartPoint.GetVectorTo(p);
            return d.Length == 0 ? w.Length : Math.Abs(d.X * w.Y - d.Y * w.X) / d.Length;
        }
    }

    public abstract class LinearEntity3d : Curve3d
    {
        protected LinearEntity3d(Point3d start, Point3d end) : base(start, end)
        {
        }

        public Vector3d Direction => StartPoint.GetVectorTo(EndPoint);

        public double Length => Direction.Length;

        public Point3d MidPoint => StartPoint + Direction / 2;
    }

    public class LineSegment2d : LinearEntity2d
    {
        public LineSegment2d(Point2d start, Point2d end) : base(start, end)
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

    public class Plane : Entity3d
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
