/*
 * Drops Z from an AutoCAD 3D point, giving either a 2D point or a 3D point at Z = 0.
 */
using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
	public static class Point3dExtensions
	{
		public static Point2d Convert2d(this Point3d pt) => new Point2d(pt.X, pt.Y);

		public static Point3d Flatten(this Point3d pt) => new Point3d(pt.X, pt.Y, 0.0);
	}
}
