/*
 * Lifts an AutoCAD 2D point into 3D at Z = 0.
 */
using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
	public static class Point2dExtensions
	{
		public static Point3d Convert3d(this Point2d pt) => new Point3d(pt.X, pt.Y, 0.0);
	}
}
