using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
	/// <summary>
	/// A straight polyline segment (made from a LineSegment2d, so its bulge is 0).
	/// </summary>
	public class PolylineSegment
	{
		public Point2d StartPoint { get; private set; }

		public Point2d EndPoint { get; private set; }

		public double Bulge => 0.0;

		public PolylineSegment(LineSegment2d line)
		{
			StartPoint = line.StartPoint;
			EndPoint = line.EndPoint;
		}

		public void Reverse() => (StartPoint, EndPoint) = (EndPoint, StartPoint);
	}
}
