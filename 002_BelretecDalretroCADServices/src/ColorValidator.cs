/*
 * Turns user text into an AutoCAD color and returns a tuple of success flag, error message and
 * color instead of throwing. The text is split on commas and each part is trimmed. One part must
 * parse as a 16-bit ACI index from 1 to 255. Three parts must each be integers from 0 to 255 for
 * RGB. Any other number of parts is rejected. On failure the color is null, and on success the
 * message is null.
 */
using Autodesk.AutoCAD.Colors;

namespace Belretec.Dalretro.CADServices
{
    using System;
    using System.Linq;

    /// <summary>
    /// Internal methods and tools of the Belretec.Dalretro.CADServices namespace
    /// </summary>
    public static class ColorValidator
    {
        /// <summary>
        /// Parse a string into an Autodesk.AutoCAD.Colors.Color
        /// </summary>
        /// <param name="colorText">color choice of ACI number or RGB color code</param>
        /// <returns>The parsed color code</returns>
        public static (Boolean BoringIdValid, String error, Autodesk.AutoCAD.Colors.Color Color) ValidateColor(String colorText)
        {
            Autodesk.AutoCAD.Colors.Color color = null;
            // colorText must not be null. Spaces around parts are allowed, so " 255 , 191 , 0 "
            // parses. An empty string gives one empty part and fails as non-numeric.
            var splitStrs = colorText.Split(',').Select(o => o.Trim()).ToList();
            if (splitStrs.Count == 1)
            {
                Int16 colorTemp;
                // Text too large for Int16, such as "70000", also takes the non-numeric branch
                // rather than the range error.
                if (Int16.TryParse(splitStrs[0], out colorTemp))
                {
                    if (colorTemp < 1 || colorTemp > 255)
                    {
                        return (false, "color index must be between 1 and 255", null);
                    }
                    color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, colorTemp);
                    
                }
                else
                {    
                    return (false, "must be numeric", null);                   
                }
            }
            else
                if (splitStrs.Count == 3)
                {
                    int[] intTemp = new int[3];
                    for (int i = 0; i < 3; i++)
                    {
                        int i2;
                        if (int.TryParse(splitStrs[i], out i2))
                        {
                            if (i2 < 0 || i2 > 255)
                            {
                                return (false, "RGB values must be between 0 and 255", null);
                            }
                            else
                            {
                                intTemp[i] = i2;
                            }
                        }
                        else
                        {
                            return (false, "RGB value must contain 3 integers (ex: 255,191,0)", null);
                        }
                    }
                    // Each value was range-checked above, so the byte casts keep the numbers as
                    // entered: "255,191,0" becomes RGB 255/191/0.
                    color = Autodesk.AutoCAD.Colors.Color.FromRgb((Byte)intTemp[0], (Byte)intTemp[1], (Byte)intTemp[2]);
                }
                else
                {
                    return (false, "must be a color index (ex: 40) or an RGB value (ex: 255,191,0)", null);                   
                }
        return (true, null, color);
        }
    }
}
