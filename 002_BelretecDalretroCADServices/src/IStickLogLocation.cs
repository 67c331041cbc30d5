/*
 * Contract of five doubles: coordinates, a perpendicular offset, and left and right widths.
 */
namespace Belretec.Dalretro.CADServices
{
    public interface IStickLogLocation
    {
        double leftWidth { get; set; }
        double PerpendicularOffset { get; set; }
        double rightWidth { get; set; }
        double XCoord { get; set; }
        double YCoord { get; set; }
    }
}
