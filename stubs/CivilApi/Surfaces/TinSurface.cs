// Stand-in for the civil add-on's TIN surface: its definition (point groups, breaklines, boundaries, edits, build
// options) is kept as data, and the triangulation is computed from it on a rebuild.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    public class TinSurface : Surface
    {
        internal List<ObjectId> _pointGroups = new List<ObjectId>();
        internal List<Point3d[]> _breaklines = new List<Point3d[]>();
        internal List<Point3d[]> _nonDestructiveBreaklines = new List<Point3d[]>();
        internal List<SurfaceBoundary> _boundaries = new List<SurfaceBoundary>();
        internal double _maximumTriangleLength;
        internal bool _useMaximumTriangleLength;
        private List<Point3d> _addedVertices = new List<Point3d>();
        private List<Point3d[]> _deletedLines = new List<Point3d[]>();
        private List<Point3d[]> _pastedTriangles = new List<Point3d[]>();

        public static ObjectId Create(Database database, string surfaceName) => Add(database, new TinSurface(), surfaceName, ObjectId.Null);

        public static ObjectId Create(string surfaceName, ObjectId styleId) =>
            Add(styleId.Database ?? HostApplicationServices.WorkingDatabase, new TinSurface(), surfaceName, styleId);

        public SurfaceDefinitionPointGroups PointGroupsDefinition => new SurfaceDefinitionPointGroups(this);

        public SurfaceDefinitionBreaklines BreaklinesDefinition => new SurfaceDefinitionBreaklines(this);

        public SurfaceDefinitionBoundaries BoundariesDefinition => new SurfaceDefinitionBoundaries(this);

        public TinSurfaceBuildOptions BuildOptions => new TinSurfaceBuildOptions(this);

        public IEnumerable<TinSurfaceTriangle> Triangles => Mesh.Triangles;

        public IEnumerable<TinSurfaceVertex> Vertices => Mesh.Vertices;

        public TinSurfaceVertex FindVertexAtXY(double x, double y) =>
            Mesh.Vertices.FirstOrDefault(v => Math.Abs(v.Location.X - x) < 1e-4 && Math.Abs(v.Location.Y - y) < 1e-4) ?? throw new PointNotOnEntityException();

        // The edge of the triangle at (x, y) that lies nearest to it.
        public TinSurfaceEdge FindEdgeAtXY(double x, double y)
        {
            int i = Mesh.Locate(x, y);
            if (i < 0)
                throw new PointNotOnEntityException();
            var t = Mesh.Triangles[i];
            return new[] { t.Edge1, t.Edge2, t.Edge3 }.OrderBy(e => Distance(e.Vertex1.Location, e.Vertex2.Location, x, y)).First();
        }

        private static double Distance(Point3d a, Point3d b, double x, double y)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t = Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / (dx * dx + dy * dy)));
            return Math.Sqrt(Math.Pow(a.X + t * dx - x, 2) + Math.Pow(a.Y + t * dy - y, 2));
        }

        // Edits change the triangulation at once.
        public TinSurfaceVertex AddVertex(Point3d location)
        {
            this.Write()._addedVertices.Add(location);
            Rebuild();
            return FindVertexAtXY(location.X, location.Y);
        }

        public TinSurfaceEdge AddLine(TinSurfaceVertex vertex1, TinSurfaceVertex vertex2)
        {
            this.Write()._breaklines.Add(new[] { vertex1.Location, vertex2.Location });
            Rebuild();
            return FindEdgeAtXY((vertex1.Location.X + vertex2.Location.X) / 2, (vertex1.Location.Y + vertex2.Location.Y) / 2);
        }

        // Deleting a line takes away the triangles on both sides of it.
        public void DeleteLine(TinSurfaceEdge edge)
        {
            var line = new[] { edge.Vertex1.Location, edge.Vertex2.Location };
            this.Write()._deletedLines.Add(line);
            var mesh = Mesh;
            mesh.Remove(t => Deleted(t, line));
            Mesh = mesh;
        }

        public void DeleteLines(IEnumerable<TinSurfaceEdge> edges)
        {
            foreach (var edge in edges.ToList())
                DeleteLine(edge);
        }

        private static bool Deleted(Point3d[] triangle, Point3d[] line) =>
            line.All(p => triangle.Any(c => Math.Abs(c.X - p.X) < 1e-6 && Math.Abs(c.Y - p.Y) < 1e-6));

        // The other surface's triangles replace this surface's data where they lie.
        public void PasteSurface(ObjectId surfaceId)
        {
            var mesh = ((Surface)surfaceId.GetObject(OpenMode.ForRead)).Mesh;
            this.Write()._pastedTriangles.AddRange(mesh.T.Select(t => t.Select(i => mesh.P[i]).ToArray()));
            Rebuild();
        }

        internal override TinMesh Compute()
        {
            var points = new List<Point3d>();
            var numbers = new HashSet<uint>(_pointGroups.Where(id => !id.IsErased).SelectMany(id => ((PointGroup)id.GetObject(OpenMode.ForRead)).GetPointNumbers()));
            if (numbers.Count > 0)
                points.AddRange(CivilDocument.GetCivilDocument(Database).CogoPoints.Points.Where(p => numbers.Contains(p.PointNumber))
                    .Select(p => new Point3d(p.Easting, p.Northing, p.Elevation)));
            bool Pasted(Point3d p) => _pastedTriangles.Any(t => Inside(t, p));
            points.RemoveAll(Pasted);
            points.AddRange(_pastedTriangles.SelectMany(t => t));
            points.AddRange(_breaklines.SelectMany(l => l));
            points.AddRange(_addedVertices);
            var segments = _breaklines.Concat(_pastedTriangles.Select(t => t.Concat(t.Take(1)).ToArray()))
                .SelectMany(l => l.Skip(1).Select((p, i) => new[] { l[i], p })).ToList();

            var clips = _boundaries.Where(b => b.BoundaryType == SurfaceBoundaryType.DataClip).ToList();
            bool Kept(Point3d p) => clips.All(b => Inside(b._points, p));
            var mesh = TinMesh.Build(points.Where(Kept), segments.Where(s => Kept(s[0]) && Kept(s[1])),
                t => _pastedTriangles.Count == 0 || !t.All(Pasted) || Pasted(Centroid(t)));

            var cuts = _nonDestructiveBreaklines.Concat(_boundaries.Where(b => b._nonDestructive && b.BoundaryType != SurfaceBoundaryType.DataClip)
                .Select(b => b._points.Concat(b._points.Take(1)).ToArray())).ToList();
            if (cuts.Count > 0)
                mesh = mesh.Insert(cuts);
            foreach (var b in _boundaries.Where(b => b.BoundaryType != SurfaceBoundaryType.DataClip))
                mesh.Remove(t => b.BoundaryType == SurfaceBoundaryType.Hide
                    ? Inside(b._points, Centroid(t))
                    : !Inside(b._points, Centroid(t)) || !b._nonDestructive && !t.All(p => Inside(b._points, p)));
            if (_useMaximumTriangleLength)
                mesh.Remove(t => t.Select((p, i) => Math.Sqrt(Math.Pow(p.X - t[(i + 1) % 3].X, 2) + Math.Pow(p.Y - t[(i + 1) % 3].Y, 2))).Max() > _maximumTriangleLength);
            foreach (var line in _deletedLines)
                mesh.Remove(t => Deleted(t, line));
            return mesh;
        }

        private static Point3d Centroid(Point3d[] t) => new Point3d(t.Average(p => p.X), t.Average(p => p.Y), 0);

        // Inside the closed polygon, or on its outline.
        private static bool Inside(Point3d[] polygon, Point3d p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Point3d a = polygon[j], b = polygon[i];
                double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
                if (Math.Abs(a.X + t * dx - p.X) < 1e-6 && Math.Abs(a.Y + t * dy - p.Y) < 1e-6)
                    return true;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) / dy * dx)
                    inside = !inside;
            }
            return inside;
        }

        // The vertices of a polyline, 3D polyline, feature line or line, in order; a closed one ends where it starts.
        internal static Point3d[] PointsOf(ObjectId id)
        {
            var curve = (Curve)id.GetObject(OpenMode.ForRead);
            var points = curve is Polyline p ? Enumerable.Range(0, p.NumberOfVertices).Select(p.GetPoint3dAt).ToList()
                : curve is Polyline3d p3 ? p3.Cast<PolylineVertex3d>().Select(v => v.Position).ToList()
                : curve is FeatureLine f ? f._points.ToList()
                : new List<Point3d> { curve.StartPoint, curve.EndPoint };
            if (curve.Closed)
                points.Add(points[0]);
            return points.ToArray();
        }

        // The rows of a breakline file: "# ..." a comment, "S x y z" starts a breakline, " x y z" continues it.
        internal static List<Point3d[]> ReadBreaklines(string fileName)
        {
            var lines = new List<List<Point3d>>();
            foreach (var row in File.ReadAllLines(fileName).Where(r => r.Trim().Length > 0 && !r.StartsWith("#")))
            {
                var v = row.TrimStart('S', ' ').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, CultureInfo.CurrentCulture)).ToArray();
                if (row.StartsWith("S") || lines.Count == 0)
                    lines.Add(new List<Point3d>());
                lines.Last().Add(new Point3d(v[0], v[1], v[2]));
            }
            return lines.Select(l => l.ToArray()).ToList();
        }
    }

    public class SurfaceDefinitionPointGroups
    {
        private readonly TinSurface _surface;

        internal SurfaceDefinitionPointGroups(TinSurface surface)
        {
            _surface = surface;
        }

        public void AddPointGroup(ObjectId pointGroupId)
        {
            _surface.Write()._pointGroups.Add(pointGroupId);
            _surface.Changed();
        }
    }

    // The weeding and supplementing values are kept out: the breaklines are taken as they are drawn.
    public class SurfaceDefinitionBreaklines
    {
        private readonly TinSurface _surface;

        internal SurfaceDefinitionBreaklines(TinSurface surface)
        {
            _surface = surface;
        }

        public void AddStandardBreaklines(ObjectIdCollection entities, double midOrdinateDistance, double maximumDistance, double weedingDistance, double weedingAngle)
        {
            _surface.Write()._breaklines.AddRange(entities.Select(TinSurface.PointsOf));
            _surface.Changed();
        }

        public void AddStandardBreaklines(Point3dCollection points, double midOrdinateDistance, double maximumDistance, double weedingDistance, double weedingAngle)
        {
            _surface.Write()._breaklines.Add(points.ToArray());
            _surface.Changed();
        }

        // Cut into the triangles with the surface's elevations; their own elevations are not used.
        public void AddNonDestructiveBreaklines(ObjectIdCollection entities, double midOrdinateDistance)
        {
            // The midOrdinateDistance argument is ignored here as well, and the entities' arcs
            // shrink to their end vertices. Civil 3D instead uses this distance to break arcs into
            // chords.
            _surface.Write()._nonDestructiveBreaklines.AddRange(entities.Select(TinSurface.PointsOf));
            _surface.Changed();
        }

        public void ImportBreaklinesFromFile(string fileName)
        {
            _surface.Write()._breaklines.AddRange(TinSurface.ReadBreaklines(fileName));
            _surface.Changed();
        }
    }

    public class SurfaceBoundary
    {
        internal Point3d[] _points;
        internal bool _nonDestructive;

        public SurfaceBoundaryType BoundaryType { get; internal set; }
    }

    // A data clip keeps out the data outside it; an outer boundary takes away the triangles outside it, a hide
    // boundary those inside it. Non-destructive: the triangles are cut along the boundary, else whole ones are taken.
    public class SurfaceDefinitionBoundaries
    {
        private readonly TinSurface _surface;

        internal SurfaceDefinitionBoundaries(TinSurface surface)
        {
            _surface = surface;
        }

        public int Count => _surface._boundaries.Count;

        public SurfaceBoundary this[int index] => _surface._boundaries[index];

        public void AddBoundaries(ObjectIdCollection entities, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline)
        {
            // The midOrdinateDistance argument is ignored here. PointsOf takes only the vertices
            // of a polyline, so an arc segment becomes one straight chord. Civil 3D instead uses
            // this distance to split arcs into several chords.
            foreach (var id in entities)
                Add(TinSurface.PointsOf(id), boundaryType, useNonDestructiveBreakline);
        }

        public void AddBoundaries(Point2dCollection points, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline) =>
            Add(points.Select(p => new Point3d(p.X, p.Y, 0)).ToArray(), boundaryType, useNonDestructiveBreakline);

        public void AddBoundaries(Point3dCollection points, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline) =>
            Add(points.ToArray(), boundaryType, useNonDestructiveBreakline);

        private void Add(Point3d[] points, SurfaceBoundaryType boundaryType, bool nonDestructive)
        {
            _surface.Write()._boundaries.Add(new SurfaceBoundary { _points = points, _nonDestructive = nonDestructive, BoundaryType = boundaryType });
            _surface.Changed();
        }

        public void RemoveAt(int index)
        {
            _surface.Write()._boundaries.RemoveAt(index);
            _surface.Changed();
        }
    }

    public class TinSurfaceBuildOptions
    {
        private readonly TinSurface _surface;

        internal TinSurfaceBuildOptions(TinSurface surface)
        {
            _surface = surface;
        }

        // Triangles with a side longer than this are left out.
        public double MaximumTriangleLength
        {
            get => _surface._maximumTriangleLength;
            set
            {
                _surface.Write()._maximumTriangleLength = value;
                _surface.Changed();
            }
        }

        public bool UseMaximumTriangleLength
        {
            get => _surface._useMaximumTriangleLength;
            set
            {
                _surface.Write()._useMaximumTriangleLength = value;
                _surface.Changed();
            }
        }
    }
}
