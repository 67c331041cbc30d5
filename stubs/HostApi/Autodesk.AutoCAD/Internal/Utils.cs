// Stand-in for the CAD host's Autodesk.AutoCAD.Internal.Utils (the host cannot run here): there is no drawing view to focus or repaint.
namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void SetFocusToDwgView()
        {
        }

        public static void FlushGraphics()
        {
        }
    }
}
