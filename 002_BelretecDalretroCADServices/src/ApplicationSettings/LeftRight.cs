/*
 * Side choice; ProfileStickLogSettings.AxisLocation uses it, defaulting to Left.
 */
namespace Belretec.Dalretro.CADServices.ApplicationSettings
{
    public enum LeftRight
    {
        Left = 0,
        Right = 1
    }
}
