// Stand-in for the CAD host's Autodesk.AutoCAD.Windows.Data.HatchPatterns (the host cannot run here):
// the host's pattern catalogue, here the predefined pattern names the project's code and comments name,
// with the gradient names (GR_...) that the hatching service renders.
namespace Autodesk.AutoCAD.Windows.Data
{
    public class HatchPatterns
    {
        public static HatchPatterns Instance { get; } = new HatchPatterns();

        public IEnumerable<object> AllPatterns { get; } = new object[]
        {
            "SOLID", "ANSI31",
            "GR_LINEAR", "GR_CYLIN", "GR_INVCYL", "GR_SPHER", "GR_HEMISP", "GR_CURVED", "GR_INVSPH", "GR_INVHEM", "GR_INVCUR"
        };
    }
}
