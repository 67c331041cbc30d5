// Stand-in for the CAD host's Extents3d (it lives in the host's DatabaseServices namespace): an axis-aligned box.
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // A default Extents3d is empty (both points at the origin); the first point added sets both corners.
    public struct Extents3d
    {
        private bool _set;

        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
            _set = true;
        }

        public Point3d MinPoint { get; private set; }

        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            Point3d min = _set ? MinPoint : p, max = _set ? MaxPoint : p;
            MinPoint = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            _set = true;
        }

        public void AddExtents(Extents3d e)
        {
            if (!e._set)
                return;
            AddPoint(e.MinPoint);
            AddPoint(e.MaxPoint);
        }
    }
}
