/*
 * Tests whether a 2D point lies inside a polygon held as [x, y] vertex pairs, using even-odd ray
 * casting; vertices come as a ready list or a flat coordinate array.
 */
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices
{
    public class Polygon
    {
        private readonly List<double[]> _vertices;

        public Polygon(List<double[]> vertices)
        {
           _vertices = vertices;
        }

        // polygon points must be in this order x1, y1, x2, y2, ... xn, yn)
        public Polygon(double[] vertices)
        {
            _vertices = new List<double[]>();
            // Reads coordinates in pairs, so an odd-length array throws when it reads the missing
            // y.
            for (int i = 0; i < vertices.Length; i += 2)
            {
                _vertices.Add(new[] {vertices[i], vertices[i + 1]});
            }
        }

        public bool PointInPolygon(double xCoord, double yCoord)
        {
            // j starts at the last vertex so the first edge closes the ring back to vertex 0.
            var j = _vertices.Count-1;
            var oddNodes = false;

            for (var i = 0; i < _vertices.Count; i++)
            {
                // The half-open test counts a shared vertex once and skips horizontal edges, so
                // the division never sees equal y values. Example: square (0,0),(2,0),(2,2),(0,2)
                // with point (1,1): only the x=2 and x=0 edges cross, and x=0 < 1 toggles once,
                // giving true.
                if ((_vertices[i][1] < yCoord && _vertices[j][1] >= yCoord) ||
                    (_vertices[j][1] < yCoord && _vertices[i][1] >= yCoord))
                {
                    if (_vertices[i][0] + (yCoord - _vertices[i][1])/(_vertices[j][1] - _vertices[i][1])*
                        (_vertices[j][0] - _vertices[i][0]) < xCoord)
                    {
                        oddNodes = !oddNodes;
                    }
                }
                j = i;
            }

            return oddNodes;
        }
    }
}
