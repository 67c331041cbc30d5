namespace Belretec.Dalretro.Domain.Geometry;

/// <summary>
/// A 3D point.
/// </summary>
public class Point3D
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }
}
