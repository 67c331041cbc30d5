/*
 * A 2D point that also carries an Offset value alongside its X and Y.
 */
namespace Belretec.Dalretro.Domain.Geometry;

public class Point2dProjection : Point2d
{
    public Point2dProjection() { }
    public Point2dProjection(double x, double y, double offset)
        : base(x, y)
    {
        Offset = offset;
    }

    public double Offset { get; set; }
}
