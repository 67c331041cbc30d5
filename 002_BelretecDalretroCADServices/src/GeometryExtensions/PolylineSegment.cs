using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
	/// <summary>
	/// A polyline segment: straight (made from a LineSegment2d, so its bulge is 0) or an arc with
	/// the bulge of a polyline vertex.
	/// </summary>
	public class PolylineSegment
	{
		public Point2d StartPoint { get; private set; }

		public Point2d EndPoint { get; private set; }

		public double Bulge { get; private set; }

		public PolylineSegment(LineSegment2d line)
		{
			StartPoint = line.StartPoint;
			EndPoint = line.EndPoint;
		}

		public PolylineSegment(Point2d startPoint, Point2d endPoint, double bulge)
		{
			StartPoint = startPoint;
			EndPoint = endPoint;
			Bulge = bulge;
		}

		public void Reverse() => (StartPoint, EndPoint, Bulge) = (EndPoint, StartPoint, -Bulge);
	}
}
