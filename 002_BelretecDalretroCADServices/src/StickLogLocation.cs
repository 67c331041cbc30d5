/*
 * Holds the plan position of a stick log, its perpendicular offset, and the widths on its left and
 * right sides.
 */
namespace Belretec.Dalretro.CADServices
{
    public class StickLogLocation : IStickLogLocation
    {
        public double XCoord { get; set; }

        public double YCoord { get; set; }

        public double PerpendicularOffset { get; set; }

        public double leftWidth { get; set; }

        public double rightWidth { get; set; }

        public StickLogLocation()
        {

        }
    }
}
