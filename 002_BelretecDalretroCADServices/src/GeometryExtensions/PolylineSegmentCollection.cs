/*
 * Chains are built one at a time from a working copy of the segments: the first unused segment
 * seeds a chain, and segments meeting either end of the chain move into it until none fit.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
	public class PolylineSegmentCollection : List<PolylineSegment>
	{
		/// <summary>
		/// Chains the segments whose ends meet within the tolerance, each chain running from start
		/// to end (segments are reversed where needed).
		/// </summary>
		public List<PolylineSegmentCollection> Join(Tolerance tol)
		{
			var result = new List<PolylineSegmentCollection>();
			var left = new List<PolylineSegment>(this);
			while (left.Count > 0)
			{
				var chain = new PolylineSegmentCollection { left[0] };
				left.RemoveAt(0);
				for (int i = 0; i < left.Count; i++)
				{
					var seg = left[i];
					Point2d start = chain[0].StartPoint, end = chain.Last().EndPoint;
					if (seg.StartPoint.IsEqualTo(end, tol) || seg.EndPoint.IsEqualTo(end, tol))
					{
						if (!seg.StartPoint.IsEqualTo(end, tol)) seg.Reverse();
						chain.Add(seg);
					}
					else if (seg.EndPoint.IsEqualTo(start, tol) || seg.StartPoint.IsEqualTo(start, tol))
					{
						if (!seg.EndPoint.IsEqualTo(start, tol)) seg.Reverse();
						chain.Insert(0, seg);
					}
					else
						continue;
					left.RemoveAt(i);
					// Setting i to -1 restarts the scan at the first remaining segment, because a
					// segment skipped earlier may touch the chain's new end.
					i = -1;
				}
				result.Add(chain);
			}
			return result;
		}
	}
}
