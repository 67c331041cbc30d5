/*
 * Holds an optional range count, selected borehole count and elevation bounds, each of which may
 * be null.
 */
namespace Belretec.Dalretro.CADServices;

public class RangeSettings : IRangeSettings
{
    public int? NumberOfRanges { get; set; }
    public int? SelectedBoreholes { get; set; }
    public double? MinElev { get; set; }
    public double? MaxElev { get; set; }
}
