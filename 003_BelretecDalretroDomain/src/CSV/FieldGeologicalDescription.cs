/*
 * Holds one lithology interval in typed form, with non-nullable depths that default to 0. Its
 * properties line up with the LithologyFieldMaps headers.
 */
namespace Belretec.Dalretro.Domain.CSV;

public class FieldGeologicalDescription
{
    public string LocationId { get; set; }
    public double DepthTop { get; set; }
    public double DepthBase { get; set; }

    public string LegendCode { get; set; }
    public string GeologyCode { get; set; }
    public string GeologyCode2 { get; set; }
    public string BGSLexicon { get; set; }
    public string Description { get; set; }
}
