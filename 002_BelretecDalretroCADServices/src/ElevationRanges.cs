/*
 * Splits an elevation span into a fixed number of equal, contiguous bands and gives each band a
 * color, either blended linearly between two given colors or taken from a red, yellow, green,
 * cyan, blue ramp. Each band is an ElevationRange that starts inclusively (">=") and ends
 * exclusively ("<"), using the operator strings held in ElevationRangeOperators. While building
 * the bands, each constructor first stores a placeholder end of -1, then overwrites it with the
 * next band's start once that band is made. The finished bands are read back in order through
 * enumeration.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;

using System.Drawing;

namespace Belretec.Dalretro.CADServices
{
    public class ElevationRanges : IEnumerable
    {
        /// <summary>
        /// Yields the bands lowest first, in array order, as untyped objects, so callers must cast
        /// each one to ElevationRange.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (ElevationRange elevRange in _elevRanges)
            {
                yield return elevRange;
            }
        }
        /// <summary>
        /// Filled once by a constructor; index i covers startElevation + i × the band width.
        /// </summary>
        private ElevationRange[] _elevRanges;
        public ElevationRanges(int rangeCount, double startElevation, double endElevation, System.Drawing.Color startColor, System.Drawing.Color endColor)
        {
            _elevRanges = new ElevationRange[rangeCount];

            int startR = startColor.R;
            int startG = startColor.G;
            int startB = startColor.B;

            // Band width: for 0 to 100 with 4 bands this is 25, giving [0,25), [25,50), [50,75)
            // and [75,100).
            double incE = (endElevation - startElevation) / rangeCount;
            // The color step divides by rangeCount − 1 rather than rangeCount, so the last band
            // lands exactly on endColor. For a black-to-white blend over 4 bands the red step is
            // 255/3 = 85, giving 0, 85, 170 and 255.
            double incR = (endColor.R - startR) / Math.Max(rangeCount - 1d, 1d);
            double incG = (endColor.G - startG) / Math.Max(rangeCount - 1d, 1d);
            double incB = (endColor.B - startB) / Math.Max(rangeCount - 1d, 1d);

            double elev;
            int r;
            int g;
            int b;

            for (int i = 0; i < rangeCount; i++)
            {
                elev = startElevation + (incE * i);
                // Convert.ToInt16 rounds the blended channel to the nearest whole value.
                r = Math.Abs(Convert.ToInt16(startR + (incR * i)));
                g = Math.Abs(Convert.ToInt16(startG + (incG * i)));
                b = Math.Abs(Convert.ToInt16(startB + (incB * i)));
                // The first band gets -1 as a placeholder end. Every later band closes the band
                // before it by setting that band's end to its own start, and the last band ends at
                // endElevation. With one band, only this branch runs, so its end stays -1.
                if (i == 0)
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, -1d, System.Drawing.Color.FromArgb(r, g, b));
                else if (i == (rangeCount - 1))
                {
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, endElevation, System.Drawing.Color.FromArgb(r, g, b));
                    _elevRanges[i - 1].EndElevation = elev;
                }
                else
                {
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, -1d, System.Drawing.Color.FromArgb(r, g, b));
                    _elevRanges[i - 1].EndElevation = elev;
                }
            }
        }

        public ElevationRanges(int rangeCount, double startElevation, double endElevation)
        {
            _elevRanges = new ElevationRange[rangeCount];

            System.Drawing.Color red = System.Drawing.Color.FromArgb(255, 0, 0);
            System.Drawing.Color yellow = System.Drawing.Color.FromArgb(255, 255, 0);
            System.Drawing.Color green = System.Drawing.Color.FromArgb(0, 255, 0);
            System.Drawing.Color cyan = System.Drawing.Color.FromArgb(0, 255, 255);
            System.Drawing.Color blue = System.Drawing.Color.FromArgb(0, 0, 255);
            // Spreads the ramp position n evenly from 0 for the first band to 1 for the last.
            double incI = (double)1 / Math.Max(rangeCount - 1, 1);
            double incE = (endElevation - startElevation) / rangeCount;

            System.Drawing.Color c1, c2;
            double n, x;
            int r, g, b;
            double elev;
            for (int i = 0; i < rangeCount; i++)
            {
                n = i * incI;
                // Each quarter of n is one ramp segment, and x is the fraction across it. With 5
                // bands, n is 0, .25, .5, .75 and 1, which gives red, yellow, green, cyan and
                // blue.
                if (n < 0.25)
                {
                    x = (4 * n) - 0;
                    c1 = red;
                    c2 = yellow;
                }
                else if (n < 0.50)
                {
                    x = (4 * n) - 1;
                    c1 = yellow;
                    c2 = green;
                }
                else if (n < 0.75)
                {
                    x = (4 * n) - 2;
                    c1 = green;
                    c2 = cyan;
                }
                else if (n < 1)
                {
                    x = (4 * n) - 3;
                    c1 = cyan;
                    c2 = blue;
                }
                else
                {
                    x = (4 * n) - 4;
                    c1 = blue;
                    c2 = blue;
                }

                // Example: n = 0.375 gives x = 0.5 between yellow and green, so red = 255 +
                // floor(−127.5) = 127, green = 255 and blue = 0.
                r = c1.R + Convert.ToInt16(Math.Floor((c2.R - c1.R) * x));
                g = c1.G + Convert.ToInt16(Math.Floor((c2.G - c1.G) * x));
                b = c1.B + Convert.ToInt16(Math.Floor((c2.B - c1.B) * x));
                elev = startElevation + (incE * i);
                if (i == 0)
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, -1d, System.Drawing.Color.FromArgb(r, g, b));
                else if (i == (rangeCount - 1))
                {
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, endElevation, System.Drawing.Color.FromArgb(r, g, b));
                    _elevRanges[i - 1].EndElevation = elev;
                }
                else
                {
                    _elevRanges[i] = new ElevationRange(ElevationRangeOperators.GreaterThanEqualTo, elev, ElevationRangeOperators.LessThan, -1d, System.Drawing.Color.FromArgb(r, g, b));
                    _elevRanges[i - 1].EndElevation = elev;
                }
            }
        }
    }

    public class ElevationRange
    {
        public string StartOperator { get; set; }

        public double StartElevation { get; set; }

        public string EndOperator { get; set; }

        public double EndElevation { get; set; }

        public System.Drawing.Color Color { get; set; }

        /// <summary>
        /// Leaves both operator strings unset (null).
        /// </summary>
        public ElevationRange(double startElevation, double endElevation, System.Drawing.Color color)
        {
            this.StartElevation = startElevation;
            this.EndElevation = endElevation;
            this.Color = color;
        }

        public ElevationRange(string startOperator, double startElevation, string endOperator, double endElevation, System.Drawing.Color color)
        {
            this.StartOperator = startOperator;
            this.StartElevation = startElevation;
            this.EndOperator = endOperator;
            this.EndElevation = endElevation;
            this.Color = color;
        }
    }

    public class ElevationRangeOperators
    {
        /// <summary>
        /// Collects the text of every public field this type declares, static ones included, in the
        /// order reflection reports them. An instance is needed only to call the method.
        /// </summary>
        public List<string> GetOperatorValues()
        {
            List<string> values = new List<string>();
            foreach (FieldInfo fi in this.GetType().GetFields())
            {
                values.Add(fi.GetValue(this).ToString());
            }
            return values;
        }
        public static string NotSet = "";
        public static string LessThan = "<";
        public static string LessThanEqualTo = "<=";
        public static string GreaterThan = ">";
        public static string GreaterThanEqualTo = ">=";
    }
}
