// Stand-in for the CAD host's Autodesk.AutoCAD.Windows.Data.HatchPatterns (the host cannot run here):
// the host's pattern catalogue, here the predefined pattern names the project's code and comments name.
namespace Autodesk.AutoCAD.Windows.Data
{
    public class HatchPatterns
    {
        public static HatchPatterns Instance { get; } = new HatchPatterns();

        public IEnumerable<object> AllPatterns { get; } = new object[] { "SOLID", "ANSI31" };
    }
}
