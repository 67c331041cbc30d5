namespace Belretec.Dalretro.Domain.Geometry;
public class StraightLine2d
{
    public StraightLine2d() { }

    public StraightLine2d(Point2d p1, Point2d p2)
    {
        Start = p1;
        End = p2;
    }

    public Point2d Start { get; set; }

    public Point2d End { get; set; }

    /// <summary>
    /// Computes the projection point of a point onto a straight line (given that xy-plane is the regular Cartesian plane).
    /// The projection point is a point on the straight line, and the straight line starting at 
    /// the projection points and going towards the input point is perpendicular on the straight line.
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public Point2d GetPointProjection(Point2d p)
    {
        // This algorithm is basically just solving for the intersect of two shortest distance (perpendicular) lines .
        Point2d p1 = this.Start;
        Point2d p2 = this.End;

        // Compute a vector perpendicular to the line by flipping the X and Y values of its direction vector.
        double[] perpendicularVector = new double[2];
        // Swapping the components and negating one turns the direction vector by 90 degrees.
        perpendicularVector[0] = p2.Y - p1.Y;
        perpendicularVector[1] = -(p2.X - p1.X);

        // Create a second end point from the new perpendicular vector just computed.
        Point2d p2A = new Point2d(p.X + perpendicularVector[0], p.Y + perpendicularVector[1]);

        // Now we have two lines to work with
        StraightLine2d secondLine = new StraightLine2d(p, p2A);

        Point2d intersection = null;

        // Now just solve for Ax, Bx, Ay and By (these are all doubles)
        // Below is Cramer's rule for solve simultaneous equations with determinants.
        // This is a basic formula for a straight line : Ax + By + C = 0 
        // ax + by + c = 0 ( for the second line )
        // Solve for x and y using determinants ...

        double determinant = this.A * secondLine.B - secondLine.A * this.B;

        // The determinant is zero when the line's start and end coincide, since both lines then
        // have zero coefficients.
        if (determinant != 0)
        {
            double x = (-this.C * secondLine.B - -secondLine.C * this.B) / determinant;
            double y = (this.A * -secondLine.C - secondLine.A * -this.C) / determinant;

            intersection = new Point2d();
            intersection.X = x;
            intersection.Y = y;
        }

        // Null when no single intersection exists.
        return intersection;
    }

    // Coefficients of the line in the general form Ax + By + C = 0.
    private double A
    {
        get { return this.End.Y - this.Start.Y; }
    }

    private double B
    {
        get { return -(this.End.X - this.Start.X); }
    }

    private double C
    {
        // Chosen so the start point satisfies Ax + By + C = 0.
        get { return -(this.A * this.Start.X + this.B * this.Start.Y); }
    }
}
