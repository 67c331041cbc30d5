/*
 * Accumulates running extents over a set of boreholes. Each AddPoint call widens the X/Y bounding
 * box, the elevation and depth ranges and the date span, then increments TotalBoreholeCount, which
 * also marks whether a first point has been seen. The Point3d properties read the collected
 * coordinate arrays, so at least one AddPoint call must come before them.
 */
using Autodesk.AutoCAD.Geometry;
using System;

namespace Belretec.Dalretro.CADServices
{
    public class BoreholeStatistics
    {
        public int FilteredBoreholeCount { get; private set; }
        public int TotalBoreholeCount { get; set; }
        public int AddedCount { get; set; }
        public int UnmodifiedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int DeletedCount { get; set; }

        public double[] CoordinateMin { get; private set; }
        public double[] CoordinateMax { get; private set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public double DepthMin { get; set; }
        public double DepthMax { get; set; }
        public DateTime DateMin { get; set; }
        public DateTime DateMax { get; set; }

        //constructors
        public BoreholeStatistics()
        {
            // Placeholder starting values. The first AddPoint call overwrites depth and elevation
            // whatever they hold, so these values only remain if no borehole is ever added.
            DepthMin = -999999999.0;
            DepthMax = -999999999.0;
            ElevationMin = -999999999.0;
            ElevationMax = -999999999.0;
            // AddPoint treats 1 Jan 1900 as meaning that no date has been recorded yet. A real
            // date equal to it is handled the same way.
            DateMin = new DateTime(1900, 1, 1);
            DateMax = new DateTime(1900, 1, 1);
        }

        public void AddPoint(double X, double Y, double elev, double depth, DateTime? startDate, DateTime? endDate)
        {
            // The counter, not the arrays, decides first use. Leave TotalBoreholeCount at zero
            // until the first AddPoint call, or the else branch indexes arrays that are still
            // null.
            if (TotalBoreholeCount == 0)
            {
                // Z is always 0, so only the horizontal extent is tracked.
                CoordinateMin = new double[] { X, Y, 0 };
                CoordinateMax = new double[] { X, Y, 0 };
                ElevationMin = elev;
                ElevationMax = elev;
                DepthMin = depth;
                DepthMax = depth;
            }
            else
            {
                if (X < CoordinateMin[0])
                    CoordinateMin[0] = X;
                if (Y < CoordinateMin[1])
                    CoordinateMin[1] = Y;
                if (X > CoordinateMax[0])
                    CoordinateMax[0] = X;
                if (Y > CoordinateMax[1])
                    CoordinateMax[1] = Y;
                if (elev < ElevationMin)
                    ElevationMin = elev;
                if (elev > ElevationMax)
                    ElevationMax = elev;
                if (depth < DepthMin)
                    DepthMin = depth;
                if (depth > DepthMax)
                    DepthMax = depth;

            }

            // Each borehole gives one date to each bound. DateMin takes the start date, or the end
            // date if there is no start. DateMax takes the end date, or the start date if there is
            // no end. A borehole with only an end date E puts E into both bounds. Boreholes with
            // neither date leave the span unchanged.
            if (startDate.HasValue || endDate.HasValue)
            {
                DateTime dTemp;
                if (DateMin == new DateTime(1900, 1, 1))
                {
                    if (startDate.HasValue) DateMin = startDate.Value;
                    else DateMin = endDate.Value;
                    if (endDate.HasValue) DateMax = endDate.Value;
                    else DateMax = startDate.Value;
                }
                else
                {
                    if (startDate.HasValue) dTemp = startDate.Value;
                    else dTemp = endDate.Value;
                    if (dTemp < DateMin)
                        DateMin = dTemp;

                    if (endDate.HasValue) dTemp = endDate.Value;
                    else dTemp = startDate.Value;
                    if (dTemp > DateMax)
                        DateMax = dTemp;

                }
            }

            TotalBoreholeCount = TotalBoreholeCount + 1;
        }

        public Point3d CoordinateMinPt
        {
            get { return new Point3d(CoordinateMin[0], CoordinateMin[1], 0); }
        }

        public Point3d CoordinateMaxPt
        {
            get { return new Point3d(CoordinateMax[0], CoordinateMax[1], 0); }
        }
    }
}
