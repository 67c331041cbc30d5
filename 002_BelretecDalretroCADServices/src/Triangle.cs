/*
 * Models a triangle of 3D points and computes its centroid lazily, caching it both as a Point3d
 * and as a coordinate array. Replacing any vertex through its property clears both caches, so the
 * next read recomputes them. TrianglePoint holds fixed coordinates plus a settable point number
 * and boring id.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    public class Triangle
    {
        private TrianglePoint _point1;
        private TrianglePoint _point2;
        private TrianglePoint _point3;
        /// <summary>
        /// The array cache is built from _centroidPoint, so both caches must be cleared together
        /// when a vertex changes.
        /// </summary>
        private double[] _centroid;
        private Point3d? _centroidPoint;

        public Triangle()
        {
        }

        public Triangle(TinSurfaceTriangle tinTriangle)
        {
            throw new Exception("This method needs to be validated that the points are correct before it can be implemented.");
        }

        public Triangle(TrianglePoint point1, TrianglePoint point2, TrianglePoint point3)
        {
            _point1 = point1;
            _point2 = point2;
            _point3 = point3;
        }

        public TrianglePoint Point1
        {
            get { return _point1; }
            set
            {
                _point1 = value;
                _centroid = null;
                _centroidPoint = null;
            }
        }
        public TrianglePoint Point2
        {
            get { return _point2; }
            set
            {
                _point2 = value;
                _centroid = null;
                _centroidPoint = null;
            }
        }
        public TrianglePoint Point3
        {
            get { return _point3; }
            set
            {
                _point3 = value;
                _centroid = null;
                _centroidPoint = null;
            }
        }

        public double[] Centroid
        {
            get
            {
                // Returns the cached array instance itself, so a caller that edits it also changes
                // what later reads return until a vertex is replaced.
                if (_centroid == null)
                {
                    var centroidPoint = this.CentroidPoint;
                    _centroid = new[] {centroidPoint.X, centroidPoint.Y, centroidPoint.Z};
                }

                return _centroid;
            }
        }

        public Point3d CentroidPoint
        {
            get
            {
                // Requires all three points to be set, or the reads below throw on null.
                if (_centroidPoint == null)
                {
                    // Moves point1 two thirds of the way toward the midpoint of the opposite side.
                    // Example: (0,0),(3,0),(0,3) gives midpoint (1.5,1.5), slope (0−1.5)·2/3 = −1,
                    // centroid 0−(−1) = 1, so (1,1), the mean of the vertices.
                    double[] midPoint = new double[3];
                    midPoint[0] = (_point2.X + _point3.X)/2;
                    midPoint[1] = (_point2.Y + _point3.Y)/2;
                    midPoint[2] = (_point2.Z + _point3.Z)/2;
                    double slopeX = (_point1.X - midPoint[0])*0.6666666666666666;
                    double slopeY = (_point1.Y - midPoint[1])*0.6666666666666666;
                    double slopeZ = (_point1.Z - midPoint[2])*0.6666666666666666;
                    double centroidX = _point1.X - slopeX;
                    double centroidY = _point1.Y - slopeY;
                    double centroidZ = _point1.Z - slopeZ;

                    _centroidPoint = new Point3d(centroidX, centroidY, centroidZ);
                }

                return _centroidPoint.Value;
            }
        }
    }

    public class TrianglePoint
    {
        private double _x;
        private double _y;
        private double _z;
        private long _pointNumber;
        /// <summary>
        /// Defaults to an empty string rather than null; PointNumber defaults to 0.
        /// </summary>
        private string _boringId = "";

        /// <summary>
        /// Expects at least three elements; any extra elements are ignored.
        /// </summary>
        public TrianglePoint(double[] XYZCoordinate)
        {
            _x = XYZCoordinate[0];
            _y = XYZCoordinate[1];
            _z = XYZCoordinate[2];
        }

        public TrianglePoint(double XCoord, double YCoord, double ZCoord)
        {
            _x = XCoord;
            _y = YCoord;
            _z = ZCoord;
        }

        public TrianglePoint(Point3d point)
        {
            _x = point.X;
            _y = point.Y;
            _z = point.Z;
        }

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public double Z
        {
            get { return _z; }
        }

        public double[] XYZCoordinate
        {
            // Builds a new array on every read, so edits to it never reach the point.
            get { return new[] {_x, _y, _z}; }
        }

        public Point3d Point
        {
            get { return new Point3d(_x, _y, _z); }
        }

        public long PointNumber
        {
            get { return _pointNumber; }
            set { _pointNumber = value; }
        }

        public string BoringId
        {
            get { return _boringId; }
            set { _boringId = value; }
        }
    }
}
