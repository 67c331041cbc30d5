/*
 * Describes how one geology code is drawn: hatch pattern, scale, angle, and AutoCAD colours for
 * the hatch and its background. Colours convert to and from text in two forms, a single ACI index
 * such as "7" or an "R,G,B" triple such as "255,128,0". Any other text yields a null Color, and a
 * null Color turns into an empty string. The text constructor parses each value leniently and
 * leaves unparseable numbers null.
 */
using Autodesk.AutoCAD.Colors;
using System;
using System.Linq;

namespace Belretec.Dalretro.Domain;

public class GeologyHatchStyle
{
    /// <summary>
    /// Defaults are a solid fill at scale 1 and angle 0, with no geology code or colours.
    /// </summary>
    public GeologyHatchStyle()
    {
        HatchPattern = "SOLID";
        HatchScale = 1.0;
        Angle = 0.0;
    }

    public GeologyHatchStyle(string geologyCode, string hatchPattern, string hatchScale, string angle,
        string hatchColor, string backgroundColor)
    {
        GeologyCode = geologyCode;
        HatchPattern = hatchPattern;
        // This constructor applies none of the SOLID, 1 or 0 defaults, so bad scale or angle text
        // leaves that value null; parsing follows the current culture's number format.
        if (double.TryParse(hatchScale, out double hatchScaleResult))
        {
            HatchScale = hatchScaleResult;
        }
        if (double.TryParse(angle, out double angleResult))
        {
            Angle = angleResult;
        }
        HatchColor = GetColorFromString(hatchColor);
        BackgroundColor = GetColorFromString(backgroundColor);
    }

    public string GeologyCode { get; set; }

    public string HatchPattern { get; set; }

    public string BlockName { get; set; }

    public double? HatchScale { get; set; }

    public double? Angle { get; set; }

    public Color HatchColor { get; set; }

    public Color BackgroundColor { get; set; }

    public bool HatchPatternExists { get; set; }

    public bool BlockDefinitionExists { get; set; }

    public string GetHatchColorString()
    {
        return GetColorString(ColorType.HatchColor);
    }

    public string GetBackgroundColorString()
    {
        return GetColorString(ColorType.BackgroundColor);
    }

    public enum ColorType
    {
        HatchColor,
        BackgroundColor
    }

    private string GetColorString(ColorType colorType)
    {
        // Both instance getters share this conversion, which matches GetColorStringFromColor. A
        // colour that is neither an ACI index nor a true RGB colour gives an empty string.
        var color = colorType == ColorType.HatchColor ? this.HatchColor : this.BackgroundColor;

        if (color != null)
        {
            if (color.IsByAci)
            {
                return color.ColorIndex.ToString();
            }
            else if (color.IsByColor)
            {
                return $"{color.Red},{color.Green},{color.Blue}";
            }
        }

        return "";
    }

    public static string GetColorStringFromColor(Color color)
    {
        if (color != null)
        {
            if (color.IsByAci)
            {
                return color.ColorIndex.ToString();
            }
            else if (color.IsByColor)
            {
                return $"{color.Red},{color.Green},{color.Blue}";
            }
        }

        return "";
    }

    public static Color GetColorFromString(string colorValue)
    {
        if (!string.IsNullOrWhiteSpace(colorValue))
        {
            var parts = colorValue.Split(',');

            // A single part is read as an ACI index, so "7" gives colour index 7, while a
            // non-numeric single value falls through to null.
            if (parts.Count() == 1) // possibly ACI value?
            {
                if (short.TryParse(parts[0], out short aciResult))
                {
                    return Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, aciResult);
                }
            }
            else if (parts.Count() == 3) // possibly R,G,B value?
            {
                // All three parts must parse as short, and surrounding spaces are accepted, so
                // "255, 128, 0" works but "255,x,0" returns null.
                short? red = null, green = null, blue = null;

                if (short.TryParse(parts[0], out short redResult))
                {
                    red = redResult;
                }
                if (short.TryParse(parts[1], out short greenResult))
                {
                    green = greenResult;
                }
                if (short.TryParse(parts[2], out short blueResult))
                {
                    blue = blueResult;
                }

                if ((red != null) && (green != null) && (blue != null))
                {
                    return Color.FromRgb((byte)red, (byte)green, (byte)blue);
                }
            }
        }

        return null;
    }
}
