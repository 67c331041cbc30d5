/*
 * Mutable domain 2D point; the parameterless constructor leaves X and Y at 0.
 */
namespace Belretec.Dalretro.Domain.Geometry;

/// <summary>
/// A 2D point.
/// </summary>
public class Point2d
{
    public Point2d() { }

    public Point2d(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }

    public double Y { get; set; }
}
