// Stand-in for the CAD host's curve geometry engine: the math behind the entities' curve queries.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // One piece of a curve in world coordinates: straight from A to B over the parameter range T0..T1
    // (0..1 for a segment, open-ended for rays and extended lines), or, with a bulge, an arc seen in
    // the XY plane whose height goes linearly from A.Z to B.Z.
    internal struct Piece
    {
        public Point3d A, B;
        public double Bulge, T0, T1;

        public Piece(Point3d a, Point3d b, double bulge = 0, double t0 = 0, double t1 = 1)
        {
            A = a; B = b; Bulge = bulge; T0 = t0; T1 = t1;
        }

        public bool IsArc => Math.Abs(Bulge) > 1e-12;

        public void Arc(out Point2d c, out double r, out double a0, out double sweep)
        {
            double dx = B.X - A.X, dy = B.Y - A.Y, chord = Math.Sqrt(dx * dx + dy * dy), half = 2 * Math.Atan(Bulge);
            sweep = 2 * half;
            r = chord / (2 * Math.Abs(Math.Sin(half)));
            double k = 0.5 / Math.Tan(half);
            c = new Point2d((A.X + B.X) / 2 - dy * k, (A.Y + B.Y) / 2 + dx * k);
            a0 = Math.Atan2(A.Y - c.Y, A.X - c.X);
        }

        public double Length
        {
            get
            {
                if (!IsArc)
                    return A.DistanceTo(B) * (T1 - T0);
                Arc(out _, out double r, out _, out double sweep);
                return r * Math.Abs(sweep);
            }
        }

        // The point at parameter t (the fraction of the sweep for arcs).
        public Point3d At(double t)
        {
            double z = A.Z + (B.Z - A.Z) * t;
            if (!IsArc)
                return new Point3d(A.X + (B.X - A.X) * t, A.Y + (B.Y - A.Y) * t, z);
            Arc(out Point2d c, out double r, out double a0, out double sweep);
            double a = a0 + sweep * t;
            return new Point3d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a), z);
        }

        // The parameter of a point at angle a on the arc's circle, or NaN when it lies off the arc.
        public double ArcParam(double a, double eps = 1e-9)
        {
            Arc(out _, out _, out double a0, out double sweep);
            double d = (sweep > 0 ? a - a0 : a0 - a) % (2 * Math.PI);
            if (d < 0)
                d += 2 * Math.PI;
            double s = Math.Abs(sweep);
            if (d > 2 * Math.PI - eps)
                d = 0;
            return d <= s + eps ? Math.Min(d / s, 1) : double.NaN;
        }

        public Point3d Closest(Point3d p)
        {
            if (!IsArc)
            {
                Vector3d d = A.GetVectorTo(B);
                double len2 = d.DotProduct(d);
                double t = len2 == 0 ? 0 : A.GetVectorTo(p).DotProduct(d) / len2;
                return At(Math.Max(T0, Math.Min(T1, t)));
            }
            Arc(out Point2d c, out _, out _, out _);
            double u = ArcParam(Math.Atan2(p.Y - c.Y, p.X - c.X));
            if (!double.IsNaN(u))
                return At(u);
            return A.DistanceTo(p) <= B.DistanceTo(p) ? A : B;
        }

        public void AddTo(ref Extents3d ext)
        {
            ext.AddPoint(At(T0));
            ext.AddPoint(At(T1));
            if (!IsArc)
                return;
            for (int q = 0; q < 4; q++)
            {
                double u = ArcParam(q * Math.PI / 2);
                if (!double.IsNaN(u))
                    ext.AddPoint(At(u));
            }
        }
    }

    internal static class CurveMath
    {
        private const double Eps = 1e-9;

        public static Extents3d Extents(IEnumerable<Piece> pieces)
        {
            var ext = new Extents3d();
            foreach (var p in pieces)
                p.AddTo(ref ext);
            return ext;
        }

        // Where two pieces cross in the XY plane, as parameters on a and b.
        public static IEnumerable<(double ta, double tb)> Cross(Piece a, Piece b)
        {
            if (!a.IsArc && !b.IsArc)
            {
                double dx1 = a.B.X - a.A.X, dy1 = a.B.Y - a.A.Y, dx2 = b.B.X - b.A.X, dy2 = b.B.Y - b.A.Y;
                double den = dx1 * dy2 - dy1 * dx2;
                if (Math.Abs(den) < 1e-14 * Math.Max(1, Math.Abs(dx1 * dx2 + dy1 * dy2)))
                    yield break;
                double ex = b.A.X - a.A.X, ey = b.A.Y - a.A.Y;
                double t = (ex * dy2 - ey * dx2) / den, u = (ex * dy1 - ey * dx1) / den;
                if (In(t, a) && In(u, b))
                    yield return (Clamp(t, a), Clamp(u, b));
                yield break;
            }
            if (a.IsArc && !b.IsArc)
            {
                foreach (var (tb, ta) in Cross(b, a))
                    yield return (ta, tb);
                yield break;
            }
            b.Arc(out Point2d c, out double r, out _, out _);
            if (!a.IsArc)
            {
                double dx = a.B.X - a.A.X, dy = a.B.Y - a.A.Y, fx = a.A.X - c.X, fy = a.A.Y - c.Y;
                double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - r * r;
                double disc = qb * qb - 4 * qa * qc;
                if (qa == 0 || disc < -Eps * qa * r * r)
                    yield break;
                double sq = Math.Sqrt(Math.Max(0, disc));
                foreach (double t in sq == 0 ? new[] { -qb / (2 * qa) } : new[] { (-qb - sq) / (2 * qa), (-qb + sq) / (2 * qa) })
                {
                    if (!In(t, a))
                        continue;
                    Point3d p = a.At(t);
                    double u = b.ArcParam(Math.Atan2(p.Y - c.Y, p.X - c.X));
                    if (!double.IsNaN(u))
                        yield return (Clamp(t, a), u);
                }
                yield break;
            }
            a.Arc(out Point2d c1, out double r1, out _, out _);
            double d = c1.GetDistanceTo(c);
            if (d < Eps || d > r1 + r + Eps || d < Math.Abs(r1 - r) - Eps)
                yield break;
            double along = (d * d + r1 * r1 - r * r) / (2 * d), h = Math.Sqrt(Math.Max(0, r1 * r1 - along * along));
            Vector2d ux = c1.GetVectorTo(c) / d;
            var mid = c1 + ux * along;
            foreach (var p in h < Eps ? new[] { mid } : new[] { mid + new Vector2d(-ux.Y, ux.X) * h, mid - new Vector2d(-ux.Y, ux.X) * h })
            {
                double ta = a.ArcParam(Math.Atan2(p.Y - c1.Y, p.X - c1.X)), tb = b.ArcParam(Math.Atan2(p.Y - c.Y, p.X - c.X));
                if (!double.IsNaN(ta) && !double.IsNaN(tb))
                    yield return (ta, tb);
            }
        }

        private static bool In(double t, Piece p) => t >= p.T0 - Eps && t <= p.T1 + Eps;

        private static double Clamp(double t, Piece p) => Math.Max(p.T0, Math.Min(p.T1, t));

        // Signed area (counter-clockwise positive) of the closed loop through the pieces, in the XY plane.
        public static double SignedArea(IList<Piece> pieces)
        {
            double area = 0;
            foreach (var p in pieces)
            {
                area += (p.A.X * p.B.Y - p.B.X * p.A.Y) / 2;
                if (p.IsArc)
                {
                    p.Arc(out _, out double r, out _, out double sweep);
                    area += Math.Sign(sweep) * r * r * (Math.Abs(sweep) - Math.Sin(Math.Abs(sweep))) / 2;
                }
            }
            return area;
        }

        // The loop as a chain of points, each arc cut into short chords.
        public static List<Point2d> Flatten(IEnumerable<Piece> pieces)
        {
            var pts = new List<Point2d>();
            foreach (var p in pieces)
            {
                int n = 1;
                if (p.IsArc)
                {
                    p.Arc(out _, out _, out _, out double sweep);
                    n = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 64)));
                }
                for (int i = 0; i < n; i++)
                {
                    Point3d q = p.At((double)i / n);
                    pts.Add(new Point2d(q.X, q.Y));
                }
            }
            return pts;
        }

        // The plane of an entity with the given normal, by the host's arbitrary-axis rule.
        public static Plane Ocs(Vector3d normal) => new Plane(Point3d.Origin, normal);

        public static Point3d ToWorld(Plane ocs, double x, double y, double z) =>
            Point3d.Origin + ocs.XDirection * x + ocs.YDirection * y + ocs.Normal * z;

        public static Point3d ToOcs(Plane ocs, Point3d p) =>
            new Point3d(p.GetAsVector().DotProduct(ocs.XDirection), p.GetAsVector().DotProduct(ocs.YDirection), p.GetAsVector().DotProduct(ocs.Normal));

        // True when the matrix turns a right-handed frame into a left-handed one.
        public static bool Mirrors(Matrix3d m) =>
            m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]) < 0;

        // The pieces of a chain of vertices with bulges given in the plane (normal, elevation), in world coordinates;
        // arcs off the XY plane become chords.
        public static List<Piece> PlanarPieces(IList<Point2d> pts, IList<double> bulges, bool closed, Vector3d normal, double elevation)
        {
            var pieces = new List<Piece>();
            int n = pts.Count, segs = closed && n > 1 ? n : n - 1;
            for (int i = 0; i < segs; i++)
                pieces.Add(new Piece(new Point3d(pts[i].X, pts[i].Y, elevation), new Point3d(pts[(i + 1) % n].X, pts[(i + 1) % n].Y, elevation), bulges[i]));
            Plane ocs = Ocs(normal);
            if (Math.Abs(ocs.Normal.Z) > 1 - 1e-12)
                return pieces.ConvertAll(p => new Piece(ToWorld(ocs, p.A.X, p.A.Y, elevation), ToWorld(ocs, p.B.X, p.B.Y, elevation), p.Bulge * Math.Sign(ocs.Normal.Z)));
            var world = new List<Piece>();
            foreach (var p in pieces)
            {
                var chain = Flatten(new[] { p });
                chain.Add(new Point2d(p.B.X, p.B.Y));
                for (int i = 0; i + 1 < chain.Count; i++)
                    world.Add(new Piece(ToWorld(ocs, chain[i].X, chain[i].Y, elevation), ToWorld(ocs, chain[i + 1].X, chain[i + 1].Y, elevation)));
            }
            return world;
        }

        // Carries loops of points in the plane (normal, elevation) through m into the plane they land in: the points
        // come back in its coordinates, with the bulges flipped when m mirrors.
        public static void TransformPlanar(Matrix3d m, ref Vector3d normal, ref double elevation, IEnumerable<(IList<Point2d> pts, IList<double> bulges)> loops)
        {
            Plane from = Ocs(normal), to = Ocs(from.Normal.TransformBy(m));
            bool flip = Mirrors(m);
            double? z = null;
            foreach (var (pts, bulges) in loops)
            {
                for (int i = 0; i < pts.Count; i++)
                {
                    Point3d p = ToOcs(to, ToWorld(from, pts[i].X, pts[i].Y, elevation).TransformBy(m));
                    pts[i] = new Point2d(p.X, p.Y);
                    z = z ?? p.Z;
                }
                for (int i = 0; flip && i < bulges.Count; i++)
                    bulges[i] = -bulges[i];
            }
            normal = to.Normal;
            elevation = z ?? ToOcs(to, ToWorld(from, 0, 0, elevation).TransformBy(m)).Z;
        }

        // How much m stretches lengths in the plane with the given normal.
        public static double Scale(Matrix3d m, Vector3d normal) => Ocs(normal).XDirection.TransformBy(m).Length;

        // The in-plane angle of a direction on the plane with the given normal.
        public static double AngleIn(Vector3d dir, Vector3d normal) => dir.AngleOnPlane(Ocs(normal));

        public static Vector3d DirectionAt(double angle, Vector3d normal)
        {
            Plane ocs = Ocs(normal);
            return ocs.XDirection * Math.Cos(angle) + ocs.YDirection * Math.Sin(angle);
        }
    }
}
