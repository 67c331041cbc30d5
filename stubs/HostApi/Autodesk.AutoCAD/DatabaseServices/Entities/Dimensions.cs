// Stand-in for the CAD host's dimension entities: their defining points, style and text override.
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class Dimension : Entity
    {
        private ObjectId _dimensionStyle;
        private string _dimensionText = "";
        // The defining points, in the order each kind of dimension names them.
        private Point3d[] _points;

        protected Dimension(int points, string dimensionText, ObjectId dimensionStyle)
        {
            _points = new Point3d[points];
            _dimensionText = dimensionText ?? "";
            _dimensionStyle = dimensionStyle;
        }

        public ObjectId DimensionStyle
        {
            get => _dimensionStyle;
            set
            {
                Touch();
                _dimensionStyle = value;
            }
        }

        internal Point3d this[int index]
        {
            get => _points[index];
            set
            {
                Touch();
                _points[index] = value;
            }
        }

        /// <summary>
        /// These extents cover only the defining points, whereas the host's dimension extents also
        /// take in its drawn text and arrowheads.
        /// </summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                var ext = new Extents3d();
                foreach (var p in _points)
                    ext.AddPoint(p);
                return ext;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            for (int i = 0; i < _points.Length; i++)
                _points[i] = _points[i].TransformBy(transform);
        }
    }

    public class AlignedDimension : Dimension
    {
        public AlignedDimension() : base(3, "", ObjectId.Null)
        {
        }

        public Point3d XLine1Point { get => this[0]; set => this[0] = value; }

        public Point3d XLine2Point { get => this[1]; set => this[1] = value; }

        public Point3d DimLinePoint { get => this[2]; set => this[2] = value; }
    }

    // Measures along the direction at Rotation from the X axis.
    public class RotatedDimension : Dimension
    {
        private double _rotation;

        public RotatedDimension() : base(3, "", ObjectId.Null)
        {
        }

        public Point3d XLine1Point { get => this[0]; set => this[0] = value; }

        public Point3d XLine2Point { get => this[1]; set => this[1] = value; }

        public Point3d DimLinePoint { get => this[2]; set => this[2] = value; }

        public double Rotation
        {
            get => _rotation;
            set
            {
                Touch();
                _rotation = value;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            _rotation = CurveMath.AngleIn(CurveMath.DirectionAt(_rotation, Vector3d.ZAxis).TransformBy(transform), Vector3d.ZAxis);
        }
    }

    public class RadialDimension : Dimension
    {
        private double _leaderLength;

        public RadialDimension(Point3d center, Point3d chordPoint, double leaderLength, string dimensionText, ObjectId dimensionStyle)
            : base(2, dimensionText, dimensionStyle)
        {
            this[0] = center;
            this[1] = chordPoint;
            _leaderLength = leaderLength;
        }
    }

    public class ArcDimension : Dimension
    {
        public ArcDimension(Point3d centerPoint, Point3d xLine1Point, Point3d xLine2Point, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
            : base(4, dimensionText, dimensionStyle)
        {
            this[0] = centerPoint;
            this[1] = xLine1Point;
            this[2] = xLine2Point;
            this[3] = arcPoint;
        }
    }
}
