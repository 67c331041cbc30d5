// Stand-in for the CAD host's solid, region and block reference entities. Regions are polygons with holes, their
// intersection done by the Clipper2 polygon clipping package.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Clipper2Lib;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Solids record only a frustum and the transforms applied to it, regions store straight-edged
    /// polygons in their plane, and block references work out extents and exploded copies from
    /// their block definition each time they are asked.
    /// </summary>
    public enum BooleanOperationType
    {
        BoolIntersect
    }

    // A solid kept as its defining shape (a frustum along Z centred on the origin) and the transform that placed it.
    public class Solid3d : Entity
    {
        private double _height;
        private double _xRadius;
        private double _yRadius;
        private double _topXRadius;
        private Matrix3d _placement = Matrix3d.Identity;
        private bool _recordHistory;

        public bool RecordHistory
        {
            get => _recordHistory;
            set
            {
                Touch();
                _recordHistory = value;
            }
        }

        public void CreateFrustum(double height, double xRadius, double yRadius, double topXRadius)
        {
            Touch();
            (_height, _xRadius, _yRadius, _topXRadius, _placement) = (height, xRadius, yRadius, topXRadius, Matrix3d.Identity);
        }

        // The extents of the base and top ellipses, each taken at 64 points.
        public override Extents3d GeometricExtents
        {
            get
            {
                if (_height == 0 && _xRadius == 0 && _topXRadius == 0)
                    throw new Runtime.Exception(ErrorStatus.InvalidExtents);
                var ext = new Extents3d();
                for (int i = 0; i < 64; i++)
                {
                    double a = 2 * Math.PI * i / 64, c = Math.Cos(a), s = Math.Sin(a);
                    ext.AddPoint(new Point3d(_xRadius * c, _yRadius * s, -_height / 2).TransformBy(_placement));
                    ext.AddPoint(new Point3d(_topXRadius * c, _topXRadius * _yRadius / _xRadius * s, _height / 2).TransformBy(_placement));
                }
                return ext;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _placement = transform * _placement;
        }
    }

    // A planar area: outlines counter-clockwise and holes clockwise, in the region's plane.
    public class Region : Entity
    {
        private List<List<Point2d>> _loops = new List<List<Point2d>>();
        private Vector3d _normal = Vector3d.ZAxis;
        private double _elevation;

        // One region for each closed curve, in plan; curves that do not close give none.
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var regions = new DBObjectCollection();
            foreach (var curve in curveSegments.OfType<Curve>())
            {
                var pieces = curve.Pieces(false);
                // Each curve must close on its own; curves are not joined to one another, unlike
                // the host, which builds loops from separate segments that meet end to end.
                if (pieces.Count == 0 || !pieces[0].A.IsEqualTo(pieces[pieces.Count - 1].B))
                    continue;
                // Arcs and other curved pieces become straight edges here, so the region and its
                // exploded edges are polygonal, while the host keeps true curves.
                var outline = CurveMath.Flatten(pieces);
                if (CurveMath.SignedArea(pieces) < 0)
                    outline.Reverse();
                var region = curve.WithPropertiesOf(new Region());
                region._loops.Add(outline);
                region._elevation = pieces[0].A.Z;
                regions.Add(region);
            }
            return regions;
        }

        private PathsD Paths() => new PathsD(_loops.Select(l => new PathD(l.Select(p => new PointD(p.X, p.Y)))));

        // This region becomes the intersection of both; the other one is used up.
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            Touch();
            otherRegion.Touch();
            // The operation argument is ignored, so every call intersects; the host's method also
            // unites or subtracts according to it.
            var result = Clipper.BooleanOp(ClipType.Intersection, Paths(), otherRegion.Paths(), FillRule.NonZero, 6);
            _loops = result.Select(p => p.Select(q => new Point2d(q.x, q.y)).ToList()).ToList();
            otherRegion._loops.Clear();
        }

        public double Area => Math.Abs(Clipper.Area(Paths()));

        // Each separate face with its holes, outline first.
        private List<List<PathD>> Faces()
        {
            var tree = new PolyTreeD();
            var clipper = new ClipperD(6);
            clipper.AddSubject(Paths());
            clipper.Execute(ClipType.Union, FillRule.NonZero, tree);
            var faces = new List<List<PathD>>();
            void Collect(PolyPathD node)
            {
                for (int i = 0; i < node.Count; i++)
                {
                    var outline = node[i];
                    var face = new List<PathD> { outline.Polygon };
                    faces.Add(face);
                    for (int j = 0; j < outline.Count; j++)
                    {
                        face.Add(outline[j].Polygon);
                        Collect(outline[j]);
                    }
                }
            }
            Collect(tree);
            return faces;
        }

        // A region of several separate faces breaks into one region per face; a single face into its edges as lines.
        public override void Explode(DBObjectCollection entitySet)
        {
            var faces = Faces();
            Plane ocs = CurveMath.Ocs(_normal);
            foreach (var face in faces)
            {
                if (faces.Count > 1)
                {
                    var region = WithPropertiesOf(new Region { _normal = _normal, _elevation = _elevation });
                    region._loops = face.Select(p => p.Select(q => new Point2d(q.x, q.y)).ToList()).ToList();
                    entitySet.Add(region);
                    continue;
                }
                foreach (var loop in face)
                    for (int i = 0; i < loop.Count; i++)
                    {
                        PointD a = loop[i], b = loop[(i + 1) % loop.Count];
                        entitySet.Add(WithPropertiesOf(new Line(CurveMath.ToWorld(ocs, a.x, a.y, _elevation), CurveMath.ToWorld(ocs, b.x, b.y, _elevation))));
                    }
            }
        }

        internal override List<Piece> Pieces(bool extend) =>
            _loops.SelectMany(l => CurveMath.PlanarPieces(l, l.ConvertAll(p => 0.0), true, _normal, _elevation)).ToList();

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            CurveMath.TransformPlanar(transform, ref _normal, ref _elevation, _loops.Select(l => ((IList<Point2d>)l, (IList<double>)new List<double>())));
            if (CurveMath.Mirrors(transform))
                _loops.ForEach(l => l.Reverse());
        }
    }

    public class BlockReference : Entity
    {
        private Point3d _position;
        private ObjectId _blockTableRecord;
        private double _rotation;
        private Scale3d _scaleFactors = new Scale3d(1);
        private Vector3d _normal = Vector3d.ZAxis;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            _blockTableRecord = blockTableRecord;
        }

        public Point3d Position
        {
            get => _position;
            set
            {
                Touch();
                _position = value;
            }
        }

        public ObjectId BlockTableRecord => _blockTableRecord;

        public string Name => ((SymbolTableRecord)_blockTableRecord.Find()).Name;

        public double Rotation
        {
            get => _rotation;
            set
            {
                Touch();
                _rotation = value;
            }
        }

        public Scale3d ScaleFactors
        {
            get => _scaleFactors;
            set
            {
                Touch();
                _scaleFactors = value;
            }
        }

        // Where a point of the block definition lands: scaled about the block's origin, turned, then moved to Position.
        private Point3d Place(Point3d p, Point3d origin)
        {
            Vector3d v = origin.GetVectorTo(p);
            double x = v.X * _scaleFactors.X, y = v.Y * _scaleFactors.Y, c = Math.Cos(_rotation), s = Math.Sin(_rotation);
            Plane ocs = CurveMath.Ocs(_normal);
            return _position + ocs.XDirection * (x * c - y * s) + ocs.YDirection * (x * s + y * c) + ocs.Normal * (v.Z * _scaleFactors.Z);
        }

        // The placed corners of the extents of the block definition's entities.
        public override Extents3d GeometricExtents
        {
            get
            {
                var block = (BlockTableRecord)_blockTableRecord.Find();
                var ext = new Extents3d();
                bool any = false;
                foreach (ObjectId id in block)
                {
                    Extents3d? e = (id.Find() as Entity)?.Bounds;
                    if (e == null)
                        continue;
                    any = true;
                    Point3d lo = e.Value.MinPoint, hi = e.Value.MaxPoint;
                    for (int k = 0; k < 8; k++)
                        ext.AddPoint(Place(new Point3d((k & 1) == 0 ? lo.X : hi.X, (k & 2) == 0 ? lo.Y : hi.Y, (k & 4) == 0 ? lo.Z : hi.Z), block.Origin));
                }
                return any ? ext : throw new Runtime.Exception(ErrorStatus.InvalidExtents);
            }
        }

        // Copies of the block definition's entities, placed as the reference shows them.
        public override void Explode(DBObjectCollection entitySet)
        {
            var block = (BlockTableRecord)_blockTableRecord.Find();
            Point3d o = Place(block.Origin, block.Origin);
            Vector3d Axis(Vector3d axis) => o.GetVectorTo(Place(block.Origin + axis, block.Origin));
            var placement = Matrix3d.Affine(o, Axis(Vector3d.XAxis), Axis(Vector3d.YAxis), Axis(Vector3d.ZAxis)) * Matrix3d.Displacement(block.Origin.GetVectorTo(Point3d.Origin));
            foreach (ObjectId id in block)
                if (id.Find() is Entity entity && !entity.IsErased)
                {
                    var copy = (Entity)entity.Clone();
                    copy.TransformBy(placement);
                    entitySet.Add(copy);
                }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            Vector3d dir = CurveMath.DirectionAt(_rotation, _normal).TransformBy(transform);
            double k = dir.Length;
            _position = _position.TransformBy(transform);
            _normal = _normal.TransformBy(transform).GetNormal();
            _rotation = CurveMath.AngleIn(dir, _normal);
            _scaleFactors = new Scale3d(_scaleFactors.X * k, _scaleFactors.Y * k * (CurveMath.Mirrors(transform) ? -1 : 1), _scaleFactors.Z * k);
        }
    }
}
