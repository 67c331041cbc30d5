using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Belretec.Dalretro.CADServices
{
    public class Rectangle
    {
        public Rectangle()
        {
        }

        public Rectangle(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        //---------------------------------------------------------------------------
        //p is the upper left corner of the rectangle
        public List<Point2d> GetVertices(Point2d p)
        {
            List<Point2d> lsVertices = new List<Point2d>();

            double x = p.X;
            double y = p.Y;

            lsVertices.Add(new Point2d(x, y));
            lsVertices.Add(new Point2d(x + this.Width, y));
            lsVertices.Add(new Point2d(x + this.Width, y - this.Height));
            lsVertices.Add(new Point2d(x, y - this.Height));
            lsVertices.Add(new Point2d(x, y));

            return lsVertices;
        }

        //---------------------------------------------------------------------------
        //Returns tuple, where the first item in the tuple is the new polyline and the second 
        //is the 2D point at the middle of its right edge.
        public ( Polyline, Point2d ) CreatePolyline(AcadDocumentService docService, Point2d upperLeftPoint)
        {
            Point2d ul = upperLeftPoint;
            Point2d ur = ul.Add(Vector2d.XAxis * this.Width);
            Point2d lr = ur.Add(Vector2d.YAxis * -this.Height);
            Point2d ll = lr.Add(Vector2d.XAxis * -this.Width);

            // Adding the position vectors of ur and lr and halving gives the middle of the right
            // edge. Example: ur (4,0), lr (4,-2) gives (4,-1).
            Point2d center = ur.Add(lr.GetAsVector()).DivideBy(2.0);

            Polyline poly = new Polyline();

            //this takes ownership, so EF disposes of it.
            docService.ObjectDisposer.Add(poly);

            poly.AddVertexAt(0, ul, 0.0, 0.0, 0.0);
            poly.AddVertexAt(1, ur, 0.0, 0.0, 0.0);
            poly.AddVertexAt(2, lr, 0.0, 0.0, 0.0);
            poly.AddVertexAt(3, ll, 0.0, 0.0, 0.0);
            // Only four vertices are stored, and Closed draws the fourth edge. GetVertices instead
            // repeats the first point to close the shape.
            poly.Closed = true;

            return (poly, center);
        }
    }
}
