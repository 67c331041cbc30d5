/*
 * Holds one location in typed form. Coordinates, ground level and final depth are non-nullable
 * doubles, mirroring the LocationFieldMaps headers.
 */
namespace Belretec.Dalretro.Domain.CSV;

public class LocationDetail
{
    public string LocationId { get; set; }
    public string LocationType { get; set; }
    public double Easting { get; set; }
    public double Northing { get; set; }
    public double GroundLevel { get; set; }
    public double FinalDepth { get; set; }
}
