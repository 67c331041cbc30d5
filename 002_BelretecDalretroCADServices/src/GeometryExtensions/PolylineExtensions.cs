using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace GeometryExtensions
{
	public static class PolylineExtensions
	{
		public enum OffsetSide
		{
			Out,
			Left,
			Right
		}

		/// <summary>
		/// A positive offset distance goes to the right of the direction of travel, so Left and,
		/// for a clockwise outline, Out take the opposite sign.
		/// </summary>
		public static IEnumerable<Polyline> Offset(this Polyline pline, double distance, OffsetSide side)
		{
			if (side == OffsetSide.Left || (side == OffsetSide.Out && !pline.IsCounterClockwise()))
				distance = -distance;
			return pline.GetOffsetCurves(distance).Cast<Polyline>();
		}

		/// <summary>
		/// Winding of the vertices (shoelace sum; bulges are not counted).
		/// </summary>
		public static bool IsCounterClockwise(this Polyline pline)
		{
			double area = 0.0;
			for (int i = 0, n = pline.NumberOfVertices; i < n; i++)
			{
				var a = pline.GetPoint2dAt(i);
				var b = pline.GetPoint2dAt((i + 1) % n);
				area += a.X * b.Y - b.X * a.Y;
			}
			return area > 0.0;
		}
	}
}
