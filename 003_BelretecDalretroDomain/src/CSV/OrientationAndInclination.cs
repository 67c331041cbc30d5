/*
 * Holds one location's orientation and inclination as non-nullable doubles that default to 0.
 */
namespace Belretec.Dalretro.Domain.CSV;

public class OrientationAndInclination
{
    public string LocationId { get; set; }
    public double Orientation { get; set; }
    public double Inclination { get; set; }
}
