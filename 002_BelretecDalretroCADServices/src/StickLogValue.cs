/*
 * Describes one depth interval of a stick log, from top depth to bottom depth, with a text label.
 * StickLogBodyValue extends it with a color and a name.
 */
namespace Belretec.Dalretro.CADServices
{
    public class StickLogValue
    {
        public StickLogValue()
        {
        }

        public StickLogValue(double topDepth, double bottomDepth, string label)
        {
            TopDepth = topDepth;
            BottomDepth = bottomDepth;
            Label = label;
        }

        public double TopDepth { get; set; }

        public double BottomDepth { get; set; }

        public string Label { get; set; }
    }
}
