/*
 * Axis-aligned box between two points; Width and Height are the X and Y spans and need both points
 * set.
 */
namespace Belretec.Dalretro.Domain.Geometry;

public class Extents3D
{
    public Extents3D() { }

    public Extents3D(Point3D minPt, Point3D maxPt)
    {
        MinPoint = minPt;
        MaxPoint = maxPt;
    }

    public Point3D MinPoint { get; set; }

    public Point3D MaxPoint { get; set; }

    public double Height => MaxPoint.Y - MinPoint.Y;

    public double Width => MaxPoint.X - MinPoint.X;
}
