// Stand-in for the CAD host's Autodesk.AutoCAD.Colors (the host cannot run here):
// a colour is either an index into the host's colour table (ACI) or a true RGB colour.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod : byte
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3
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

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            byte[] rgb = AciToRgb(colorIndex);
            return new Color(colorMethod, colorIndex, rgb[0], rgb[1], rgb[2]);
        }

        // The stand-in carries no colour-book data: a book colour is a true colour whose RGB is derived from its book and name (FNV-1a hash).
        public static Color FromNames(string colorName, string bookName)
        {
            uint h = 2166136261;
            foreach (char c in bookName + "/" + colorName)
                h = (h ^ c) * 16777619;
            h = (h ^ (h >> 16)) * 0x85ebca6b;
            h ^= h >> 13;
            return FromRgb((byte)(h >> 16), (byte)(h >> 8), (byte)h);
        }

        // The index colour table: 1-9 named colours; 10-249 are 24 hues 15 degrees apart, each at 5 levels, full (even) and half-white (odd); 250-255 greys.
        private static byte[] AciToRgb(short index)
        {
            if (index >= 1 && index <= 9)
                return new[] { new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 255, 255 }, new byte[] { 0, 0, 255 },
                    new byte[] { 255, 0, 255 }, new byte[] { 255, 255, 255 }, new byte[] { 128, 128, 128 }, new byte[] { 192, 192, 192 } }[index - 1];
            if (index >= 250 && index <= 255)
            {
                byte g = (byte)(51 + (index - 250) * 40.8);
                return new[] { g, g, g };
            }
            if (index < 10 || index > 255)
                return new byte[] { 0, 0, 0 };
            double hue = (index / 10 - 1) * 15 / 60.0, level = new[] { 255, 204, 153, 127, 76 }[index % 10 / 2];
            var rgb = new byte[3];
            for (int i = 0; i < 3; i++)
            {
                double k = (new[] { 5, 3, 1 }[i] + hue) % 6, f = 1 - Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1));
                rgb[i] = (byte)(level * (index % 2 == 1 ? 0.5 + 0.5 * f : f));
            }
            return rgb;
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
