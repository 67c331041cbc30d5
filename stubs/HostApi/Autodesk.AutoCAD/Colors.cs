// Stand-in for the CAD host's Autodesk.AutoCAD.Colors (the host cannot run here):
// a colour is either an index into the host's colour table (ACI) or a true RGB colour.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod : byte
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3,
        None = 0xC8
    }

    public sealed class Color
    {
        private Color(ColorMethod method, short colorIndex, byte red, byte green, byte blue)
        {
            ColorMethod = method;
            ColorIndex = colorIndex;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public ColorMethod ColorMethod { get; }

        public short ColorIndex { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool IsByAci => ColorMethod == ColorMethod.ByAci;

        public bool IsByColor => ColorMethod == ColorMethod.ByColor;

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;

        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color(colorMethod, colorIndex, 0, 0, 0);
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(ColorMethod.ByColor, 0, red, green, blue);
        }

        public override string ToString()
        {
            return IsByColor ? $"{Red},{Green},{Blue}" : IsByAci ? ColorIndex.ToString() : ColorMethod.ToString();
        }
    }
}
