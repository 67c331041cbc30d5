namespace Belretec.Dalretro.Domain;

/// <summary>
/// Where a borehole stands: its plan coordinates and ground elevation.
/// </summary>
public class Location
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Elevation { get; set; }
}
