using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Belretec.Dalretro.CADServices
{
    public static class Util
    {
        public static bool IsPolylineInsidePolyline(this Polyline pline, Polyline innerPline)
        {
	        return false;
        }

        public static bool IsPointInsidePolyline(this Polyline pline, Point3d pt)
        {
            return pline.IsPointInsidePolyline(pt, Math.PI / 4);
        }

        public static bool IsPointInsidePolyline(
            this Polyline pline,
            Point3d pt,
            double testRayAngle)
        {
            // Adds a fixed offset to the requested angle before the first try, so the default call
            // casts its ray at pi/4 + pi/6.
            return pline.IsPointInsidePolyline(pt, testRayAngle + Math.PI / 6, true);
        }

        /// <summary>
        /// Even-odd test by casting a ray from the point and counting where it crosses the
        /// polyline; isFirstTry enables cross-checking with extra rays.
        /// </summary>
        public static bool IsPointInsidePolyline(
            this Polyline pline,
            Point3d pt,
            double testRayAngle,
            bool isFirstTry)
        {
            // The disposer owns the temporary ray so it is released on every return path.
            using (var disposer = new DbObjectDisposer())
            {
                var ray = new Ray();
                disposer.Add(ray);
                ray.BasePoint = pt;
                ray.UnitDir = Vector3d.XAxis.RotateBy(testRayAngle, Vector3d.ZAxis);
                var points = new Point3dCollection();
                ray.IntersectWith((Entity) pline, Intersect.OnBothOperands, points);
                var closestPtToPline = pline.GetClosestPointTo(pt, false);
                // Point lies on the polyline within 1e-5; the crossing count is then interpreted
                // relative to the point itself.
                if (closestPtToPline.DistanceTo(pt) < 1E-05)
                {
                    // Only the start point was hit, so a point on the boundary counts as inside.
                    if (points.Count == 1)
                        return true;
                    var closestPtToProposedPoint = points[0];
                    // The first two hits nearly coincide, typically a ray passing through a
                    // vertex; retry with the angle turned a further 2*pi/9.
                    if (closestPtToProposedPoint.DistanceTo(points[1]) < 0.001)
                    {
                        closestPtToProposedPoint = points[0];
                        // Hits closer than 1e-6 are treated as outside without retrying.
                        if (closestPtToProposedPoint.DistanceTo(points[1]) < 1E-06)
                            return false;
                        return pline.IsPointInsidePolyline(pt, testRayAngle + Math.PI * (2.0 / 9.0));
                    }
                    // Midpoint between the first two hits, tested to decide whether the first hit
                    // is the point itself.
                    var point = (closestPtToProposedPoint + points[1].GetAsVector()) / 2.0;
                    if (!pline.IsPointInsidePolyline(point, testRayAngle))
                        return points.Count % 2 > 0;
                    return (points.Count - 1) % 2 > 0;
                }
                // A single hit lying on the polyline within 1e-4 is treated as inside.
                if (points.Count == 1)
                {
                    var closestPtToPline2 = pline.GetClosestPointTo(points[0], false);
                    if (closestPtToPline2.DistanceTo(points[0]) < 0.0001)
                        return true;
                }

                var flag2 = points.Count % 2 > 0;
                // if the prospective inside point is actually inside, would you think that that we would
                // count an odd number of points on the line? nope.  but if the point is outside, an odd
                // number seems very likely.  i have no idea if the above 3 tests are required, but I have
                // implemented a couple tests here on just the first try from the other methods just as a 
                // sanity check to give me a better chance of correct return values.
                if (isFirstTry)
                {
                    // Second ray turned pi/6 further; when both agree the answer is kept,
                    // otherwise a third ray at pi/12 decides.
                    var flag3 = pline.IsPointInsidePolyline(pt, testRayAngle + Math.PI / 6,
                        false);
                    if (flag3 == flag2)
                        return flag2;
                    return pline.IsPointInsidePolyline(pt, testRayAngle + Math.PI / 12,
                        false);
                }

                return flag2;
            }
        }

    }

    

}
