// Stand-in for the CAD host's geometry value types (points, vectors, matrices, tolerance): real math.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        /// <summary>
        /// The equalVector argument is dropped and there is no EqualVector in this stub, unlike the
        /// host's Tolerance, which keeps both values and uses the vector one when comparing
        /// directions.
        /// </summary>
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualPoint = equalPoint;
        }

        public double EqualPoint { get; }

        public static Tolerance Global => new Tolerance(1e-10, 1e-10);
    }

    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public static Point2d Origin => new Point2d(0, 0);

        public Point2d Add(Vector2d v) => new Point2d(X + v.X, Y + v.Y);

        public Point2d MultiplyBy(double f) => new Point2d(X * f, Y * f);

        public Point2d DivideBy(double f) => new Point2d(X / f, Y / f);

        public Vector2d GetAsVector() => new Vector2d(X, Y);

        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);

        public double GetDistanceTo(Point2d p) => GetVectorTo(p).Length;

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point2d p, Tolerance tol) => GetDistanceTo(p) <= tol.EqualPoint;

        public static Point2d operator +(Point2d p, Vector2d v) => p.Add(v);

        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);

        public static Point2d operator /(Point2d p, double f) => p.DivideBy(f);

        public bool Equals(Point2d p) => X.Equals(p.X) && Y.Equals(p.Y);

        public override bool Equals(object obj) => obj is Point2d p && Equals(p);

        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();

        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);

        public Point3d Subtract(Vector3d v) => new Point3d(X - v.X, Y - v.Y, Z - v.Z);

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;

        public Point3d TransformBy(Matrix3d m) => new Point3d(m.Apply(0, X, Y, Z, 1), m.Apply(1, X, Y, Z, 1), m.Apply(2, X, Y, Z, 1));

        public Point2d Convert2d(Plane plane)
        {
            Vector3d d = plane.Origin.GetVectorTo(this);
            return new Point2d(d.DotProduct(plane.XDirection), d.DotProduct(plane.YDirection));
        }

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);

        public static Point3d operator -(Point3d p, Vector3d v) => p.Subtract(v);

        public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);

        public static Point3d operator /(Point3d p, double f) => new Point3d(p.X / f, p.Y / f, p.Z / f);

        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);

        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d p) => X.Equals(p.X) && Y.Equals(p.Y) && Z.Equals(p.Z);

        public override bool Equals(object obj) => obj is Point3d p && Equals(p);

        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public static Vector2d XAxis => new Vector2d(1, 0);

        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y);

        // Counter-clockwise from +X, in [0, 2π).
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        public Vector2d GetNormal() => Length == 0 ? this : this / Length;

        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;

        public Vector2d RotateBy(double angle) => new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle));

        // Unsigned angle in [0, π].
        public double GetAngleTo(Vector2d v) => Math.Atan2(Math.Abs(X * v.Y - Y * v.X), DotProduct(v));

        public Vector2d TransformBy(Matrix2d m) => new Vector2d(m.Apply(0, X, Y, 0), m.Apply(1, X, Y, 0));

        public static Vector2d operator *(Vector2d v, double f) => new Vector2d(v.X * f, v.Y * f);

        public static Vector2d operator /(Vector2d v, double f) => new Vector2d(v.X / f, v.Y / f);

        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal() => Length == 0 ? this : this / Length;

        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        // Unsigned angle in [0, π].
        public double GetAngleTo(Vector3d v) => Math.Atan2(CrossProduct(v).Length, DotProduct(v));

        // Angle of the projection onto the plane, counter-clockwise about its normal from its X direction, in [0, 2π).
        public double AngleOnPlane(Plane plane)
        {
            double a = Math.Atan2(DotProduct(plane.YDirection), DotProduct(plane.XDirection));
            return a < 0 ? a + 2 * Math.PI : a;
        }

        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));

        public Vector3d TransformBy(Matrix3d m) => new Vector3d(m.Apply(0, X, Y, Z, 0), m.Apply(1, X, Y, Z, 0), m.Apply(2, X, Y, Z, 0));

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3d operator *(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);

        public static Vector3d operator /(Vector3d v, double f) => new Vector3d(v.X / f, v.Y / f, v.Z / f);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    // Affine 2-D transform: row-major 2x3 (linear part and translation); null stands for identity.
    public struct Matrix2d
    {
        private readonly double[] _m;

        private Matrix2d(double[] m) => _m = m;

        internal double Apply(int row, double x, double y, double w) =>
            _m == null ? (row == 0 ? x : y) : _m[row * 3] * x + _m[row * 3 + 1] * y + _m[row * 3 + 2] * w;

        // Counter-clockwise rotation about center.
        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix2d(new[] { c, -s, center.X - c * center.X + s * center.Y, s, c, center.Y - s * center.X - c * center.Y });
        }
    }

    // Affine 3-D transform: row-major 4x4 acting on column vectors; null stands for identity.
    public struct Matrix3d
    {
        private readonly double[] _m;

        private Matrix3d(double[] m) => _m = m;

        public static Matrix3d Identity => new Matrix3d(null);

        internal double this[int row, int column] => _m == null ? (row == column ? 1 : 0) : _m[row * 4 + column];

        internal double Apply(int row, double x, double y, double z, double w) =>
            this[row, 0] * x + this[row, 1] * y + this[row, 2] * z + this[row, 3] * w;

        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1.0 });

        // Right-handed rotation by angle about the axis through center.
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return Fixing(center, new[]
            {
                t * k.X * k.X + c, t * k.X * k.Y - s * k.Z, t * k.X * k.Z + s * k.Y,
                t * k.X * k.Y + s * k.Z, t * k.Y * k.Y + c, t * k.Y * k.Z - s * k.X,
                t * k.X * k.Z - s * k.Y, t * k.Y * k.Z + s * k.X, t * k.Z * k.Z + c
            });
        }

        // Reflection through the line (a half turn about it).
        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = line.StartPoint.GetVectorTo(line.EndPoint).GetNormal();
            return Fixing(line.StartPoint, new[]
            {
                2 * d.X * d.X - 1, 2 * d.X * d.Y, 2 * d.X * d.Z,
                2 * d.Y * d.X, 2 * d.Y * d.Y - 1, 2 * d.Y * d.Z,
                2 * d.Z * d.X, 2 * d.Z * d.Y, 2 * d.Z * d.Z - 1
            });
        }

        // The affine map that sends the origin to o and the unit axes to x, y and z.
        internal static Matrix3d Affine(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1.0 });

        // The 3x3 linear part l (row-major) with the translation that keeps p in place.
        private static Matrix3d Fixing(Point3d p, double[] l)
        {
            var m = new double[16];
            double[] pc = { p.X, p.Y, p.Z };
            for (int r = 0; r < 3; r++)
            {
                Array.Copy(l, r * 3, m, r * 4, 3);
                m[r * 4 + 3] = pc[r] - (l[r * 3] * p.X + l[r * 3 + 1] * p.Y + l[r * 3 + 2] * p.Z);
            }
            m[15] = 1;
            return new Matrix3d(m);
        }

        // a * b applies b first, then a.
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var m = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++)
                        m[r * 4 + c] += a[r, k] * b[k, c];
            return new Matrix3d(m);
        }
    }

    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection(Point2d[] points) : base(points)
        {
        }
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points) : base(points)
        {
        }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor)
        {
        }

        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
