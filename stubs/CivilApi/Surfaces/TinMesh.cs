// Stand-in for the civil add-on's TIN engine: Delaunay triangulation (NetTopologySuite), breaklines forced in as edges.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace Autodesk.Civil.DatabaseServices
{
    internal sealed class TinMesh
    {
        internal readonly List<Point3d> P = new List<Point3d>();
        internal readonly List<int[]> T = new List<int[]>();
        // Directed edge (a -> b, counter-clockwise in its triangle) -> triangle index.
        private readonly Dictionary<long, int> _e = new Dictionary<long, int>();
        private readonly HashSet<long> _fixed = new HashSet<long>();
        private List<TinSurfaceTriangle> _tris;
        private List<TinSurfaceVertex> _verts;

        internal TinMesh()
        {
        }

        internal TinMesh(List<Point3d> points, List<int> corners)
        {
            P.AddRange(points);
            for (int i = 0; i + 2 < corners.Count; i += 3)
                T.Add(new[] { corners[i], corners[i + 1], corners[i + 2] });
            Index();
        }

        private static long K(int a, int b) => ((long)a << 32) | (uint)b;

        private static int U(long k) => (int)(k >> 32);

        private static int V(long k) => (int)(k & 0xffffffff);

        private static double Orient(Point3d a, Point3d b, Point3d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        private static Point3d Mid(Point3d a, Point3d b) => new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);

        // Points (a later point at the same XY replaces an earlier one) and breakline segments; keep drops triangles.
        internal static TinMesh Build(IEnumerable<Point3d> points, IEnumerable<Point3d[]> segments, Func<Point3d[], bool> keep = null)
        {
            var m = new TinMesh();
            var at = new Dictionary<(long, long), int>();
            int Add(Point3d p)
            {
                var key = ((long)Math.Round(p.X * 1e6), (long)Math.Round(p.Y * 1e6));
                if (at.TryGetValue(key, out int i))
                {
                    m.P[i] = p;
                    return i;
                }
                m.P.Add(p);
                return at[key] = m.P.Count - 1;
            }
            foreach (var p in points)
                Add(p);
            var segs = segments.Select(s => (Add(s[0]), Add(s[1]))).ToList();
            if (m.P.Count > 2)
            {
                var b = new DelaunayTriangulationBuilder();
                b.SetSites(m.P.Select(p => new Coordinate(p.X, p.Y)).ToList());
                var ix = new Dictionary<(double, double), int>();
                for (int i = 0; i < m.P.Count; i++)
                    ix[(m.P[i].X, m.P[i].Y)] = i;
                foreach (var c in b.GetSubdivision().GetTriangleCoordinates(false))
                {
                    int i0 = ix[(c[0].X, c[0].Y)], i1 = ix[(c[1].X, c[1].Y)], i2 = ix[(c[2].X, c[2].Y)];
                    double o = Orient(m.P[i0], m.P[i1], m.P[i2]);
                    if (o != 0)
                        m.T.Add(o > 0 ? new[] { i0, i1, i2 } : new[] { i0, i2, i1 });
                }
                m.Index();
                foreach (var (s0, s1) in segs)
                    m.Force(s0, s1);
                if (segs.Count > 0)
                    m.Lawson();
            }
            if (keep != null)
                m.Remove(t => !keep(t));
            return m;
        }

        private void Index()
        {
            _e.Clear();
            _tris = null;
            for (int i = 0; i < T.Count; i++)
                for (int j = 0; j < 3; j++)
                    _e[K(T[i][j], T[i][(j + 1) % 3])] = i;
        }

        internal void Remove(Func<Point3d[], bool> drop)
        {
            T.RemoveAll(t => drop(new[] { P[t[0]], P[t[1]], P[t[2]] }));
            Index();
        }

        private static int Third(int[] t, int u, int v) => t.First(x => x != u && x != v);

        // Swaps the diagonal u-v of the quadrilateral of its two triangles, if that quadrilateral is convex.
        private bool Flip(int u, int v, out int c, out int d)
        {
            c = d = -1;
            if (!_e.TryGetValue(K(u, v), out int t1) || !_e.TryGetValue(K(v, u), out int t2))
                return false;
            c = Third(T[t1], u, v);
            d = Third(T[t2], v, u);
            if (Orient(P[u], P[d], P[c]) <= 0 || Orient(P[d], P[v], P[c]) <= 0)
                return false;
            _e.Remove(K(u, v));
            _e.Remove(K(v, u));
            T[t1] = new[] { u, d, c };
            T[t2] = new[] { d, v, c };
            foreach (var t in new[] { t1, t2 })
                for (int j = 0; j < 3; j++)
                    _e[K(T[t][j], T[t][(j + 1) % 3])] = t;
            return true;
        }

        private bool Crosses(int u, int v, int a, int b) =>
            u != a && u != b && v != a && v != b &&
            Orient(P[a], P[b], P[u]) * Orient(P[a], P[b], P[v]) < 0 && Orient(P[u], P[v], P[a]) * Orient(P[u], P[v], P[b]) < 0;

        // Makes a-b an edge: split at vertices lying on it, then flip away the edges crossing it.
        private void Force(int a, int b)
        {
            if (a == b)
                return;
            double len = Math.Sqrt((P[b].X - P[a].X) * (P[b].X - P[a].X) + (P[b].Y - P[a].Y) * (P[b].Y - P[a].Y));
            for (int w = 0; w < P.Count; w++)
            {
                double t = ((P[w].X - P[a].X) * (P[b].X - P[a].X) + (P[w].Y - P[a].Y) * (P[b].Y - P[a].Y)) / (len * len);
                if (w != a && w != b && t > 1e-9 && t < 1 - 1e-9 && Math.Abs(Orient(P[a], P[b], P[w])) <= 1e-6 * len)
                {
                    Force(a, w);
                    Force(w, b);
                    return;
                }
            }
            _fixed.Add(K(a, b));
            _fixed.Add(K(b, a));
            var queue = new Queue<(int, int)>(_e.Keys.Where(k => U(k) < V(k) && Crosses(U(k), V(k), a, b)).Select(k => (U(k), V(k))));
            for (int guard = 0; queue.Count > 0 && guard < 100000; guard++)
            {
                var (u, v) = queue.Dequeue();
                if (!Flip(u, v, out int c, out int d))
                    queue.Enqueue((u, v));
                else if (Crosses(c, d, a, b))
                    queue.Enqueue((c, d));
            }
        }

        // Restores the empty-circle rule on every edge that is not a breakline.
        private void Lawson()
        {
            for (int pass = 0, flips = 1; flips > 0 && pass < 100; pass++)
            {
                flips = 0;
                foreach (var k in _e.Keys.ToList())
                {
                    int u = U(k), v = V(k);
                    if (u > v || _fixed.Contains(k) || !_e.TryGetValue(k, out int t1) || !_e.TryGetValue(K(v, u), out int t2))
                        continue;
                    Point3d a = P[u], b = P[v], c = P[Third(T[t1], u, v)], d = P[Third(T[t2], v, u)];
                    double ax = a.X - d.X, ay = a.Y - d.Y, bx = b.X - d.X, by = b.Y - d.Y, cx = c.X - d.X, cy = c.Y - d.Y;
                    double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                    double det = ax * (by * c2 - b2 * cy) - ay * (bx * c2 - b2 * cx) + a2 * (bx * cy - by * cx);
                    if (det > 1e-12 * (a2 + b2 + c2) * (a2 + b2 + c2) && Flip(u, v, out _, out _))
                        flips++;
                }
            }
        }

        private bool Bary(int i, double x, double y, out double z)
        {
            Point3d a = P[T[i][0]], b = P[T[i][1]], c = P[T[i][2]];
            double det = Orient(a, b, c);
            double l1 = ((b.X - x) * (c.Y - y) - (b.Y - y) * (c.X - x)) / det;
            double l2 = ((c.X - x) * (a.Y - y) - (c.Y - y) * (a.X - x)) / det;
            double l3 = 1 - l1 - l2;
            z = l1 * a.Z + l2 * b.Z + l3 * c.Z;
            return l1 >= -1e-9 && l2 >= -1e-9 && l3 >= -1e-9;
        }

        internal int Locate(double x, double y)
        {
            for (int i = 0; i < T.Count; i++)
                if (Bary(i, x, y, out _))
                    return i;
            return -1;
        }

        internal double? ElevationAt(double x, double y)
        {
            int i = Locate(x, y);
            return i >= 0 && Bary(i, x, y, out double z) ? z : (double?)null;
        }

        internal IEnumerable<Point3d[]> EdgeSegments() =>
            _e.Keys.Where(k => U(k) < V(k) || !_e.ContainsKey(K(V(k), U(k)))).Select(k => new[] { P[U(k)], P[V(k)] });

        // Cuts the segments at their crossings.
        private static List<Point3d[]> Split(List<Point3d[]> segs)
        {
            var cuts = segs.Select(s => new List<double> { 0, 1 }).ToList();
            for (int i = 0; i < segs.Count; i++)
                for (int j = i + 1; j < segs.Count; j++)
                {
                    Point3d a = segs[i][0], b = segs[i][1], c = segs[j][0], d = segs[j][1];
                    if (Math.Max(a.X, b.X) < Math.Min(c.X, d.X) || Math.Max(c.X, d.X) < Math.Min(a.X, b.X) ||
                        Math.Max(a.Y, b.Y) < Math.Min(c.Y, d.Y) || Math.Max(c.Y, d.Y) < Math.Min(a.Y, b.Y))
                        continue;
                    double den = (b.X - a.X) * (d.Y - c.Y) - (b.Y - a.Y) * (d.X - c.X);
                    if (Math.Abs(den) < 1e-12)
                        continue;
                    double s = ((c.X - a.X) * (d.Y - c.Y) - (c.Y - a.Y) * (d.X - c.X)) / den;
                    double t = ((c.X - a.X) * (b.Y - a.Y) - (c.Y - a.Y) * (b.X - a.X)) / den;
                    if (s < -1e-9 || s > 1 + 1e-9 || t < -1e-9 || t > 1 + 1e-9)
                        continue;
                    cuts[i].Add(Math.Min(1, Math.Max(0, s)));
                    cuts[j].Add(Math.Min(1, Math.Max(0, t)));
                }
            var pieces = new List<Point3d[]>();
            for (int i = 0; i < segs.Count; i++)
            {
                var c = cuts[i].OrderBy(v => v).ToList();
                var v0 = segs[i][0].GetVectorTo(segs[i][1]);
                for (int k = 1; k < c.Count; k++)
                    if (c[k] - c[k - 1] > 1e-9)
                        pieces.Add(new[] { segs[i][0] + v0 * c[k - 1], segs[i][0] + v0 * c[k] });
            }
            return pieces;
        }

        // Triangulates the segments cut at their crossings, with Z from z(x, y); where z has no value nothing is kept.
        private static TinMesh Overlay(List<Point3d[]> segs, Func<double, double, double?> z)
        {
            Point3d? On(Point3d p) => z(p.X, p.Y) is double v ? new Point3d(p.X, p.Y, v) : (Point3d?)null;
            var pieces = new List<Point3d[]>();
            foreach (var s in Split(segs))
                if (On(s[0]) is Point3d a && On(s[1]) is Point3d b && On(Mid(a, b)) != null)
                    pieces.Add(new[] { a, b });
            return Build(new Point3d[0], pieces, t => On(new Point3d((t[0].X + t[1].X + t[2].X) / 3, (t[0].Y + t[1].Y + t[2].Y) / 3, 0)) != null);
        }

        // Non-destructive lines: they are cut into the triangles with elevations taken from the surface.
        internal TinMesh Insert(IEnumerable<IList<Point3d>> lines) =>
            Overlay(EdgeSegments().Concat(lines.SelectMany(l => l.Skip(1).Select((p, i) => new[] { l[i], p }))).ToList(), ElevationAt);

        // Comparison minus base, where both have triangles.
        internal static TinMesh Difference(TinMesh bas, TinMesh cmp) =>
            Overlay(bas.EdgeSegments().Concat(cmp.EdgeSegments()).ToList(), (x, y) => cmp.ElevationAt(x, y) - bas.ElevationAt(x, y));

        // Closed loops of the edges that have a triangle on one side only.
        internal List<List<Point3d>> Borders()
        {
            var next = new Dictionary<int, List<int>>();
            foreach (var k in _e.Keys.Where(k => !_e.ContainsKey(K(V(k), U(k)))))
                (next.TryGetValue(U(k), out var l) ? l : next[U(k)] = new List<int>()).Add(V(k));
            var loops = new List<List<Point3d>>();
            while (next.Count > 0)
            {
                int start = next.Keys.First(), cur = start;
                var loop = new List<Point3d>();
                do
                {
                    loop.Add(P[cur]);
                    var l = next[cur];
                    int n = l[0];
                    l.RemoveAt(0);
                    if (l.Count == 0)
                        next.Remove(cur);
                    cur = n;
                } while (cur != start && next.ContainsKey(cur));
                loops.Add(loop);
            }
            return loops;
        }

        internal List<TinSurfaceTriangle> Triangles
        {
            get
            {
                if (_tris != null)
                    return _tris;
                var vs = new SortedDictionary<int, TinSurfaceVertex>();
                var es = new Dictionary<long, TinSurfaceEdge>();
                TinSurfaceVertex Vx(int i) => vs.TryGetValue(i, out var v) ? v : vs[i] = new TinSurfaceVertex(P[i]);
                TinSurfaceEdge Ed(int a, int b, TinSurfaceTriangle t)
                {
                    if (!es.TryGetValue(K(b, a), out var e))
                        return es[K(a, b)] = new TinSurfaceEdge(Vx(a), Vx(b), t);
                    e.Triangle2 = t;
                    return e;
                }
                _tris = T.Select(t =>
                {
                    var tri = new TinSurfaceTriangle(Vx(t[0]), Vx(t[1]), Vx(t[2]));
                    tri.Edge1 = Ed(t[0], t[1], tri);
                    tri.Edge2 = Ed(t[1], t[2], tri);
                    tri.Edge3 = Ed(t[2], t[0], tri);
                    return tri;
                }).ToList();
                _verts = vs.Values.ToList();
                return _tris;
            }
        }

        internal List<TinSurfaceVertex> Vertices
        {
            get
            {
                _ = Triangles;
                return _verts;
            }
        }
    }
}
