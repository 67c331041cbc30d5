using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Draws the location-line marker: a vertical line topped by a cross and a circle, built in its
    /// own block.
    /// </summary>
    public class StickLogLocationLine : StickLogEntity
    {
        private string _id;
        private double _length;
        private double _drawingScale;
        private double _width;
        private Autodesk.AutoCAD.Colors.Color _color;

        /// <summary>
        /// the length of the location line scaled by this object's scale property; 
        /// a read-only property.
        /// </summary>
        public double ScaledLength => Length * DrawingScale;

        /// <summary>
        /// constructor for a stick log location line element.
        /// </summary>
        /// <param name="docService">the current AutoCad document service.</param>
        /// <param name="isMetric">whether the document is metric or not.</param>
        /// <param name="stickLogId">the id of the stick log with which this location line is associated.</param>
        public StickLogLocationLine(AcadDocumentService docService, bool isMetric, string stickLogId)
        {
            _docService = docService;
            _isMetric = isMetric;
            _id = stickLogId + " ~ LocationLine";
        } 

        public Autodesk.AutoCAD.Colors.Color Color { get => _color; set => _color = value; }
        public string Id { get => _id; }
        public double Length { get => _length; set => _length = value; }
        public double DrawingScale { get => _drawingScale; set => _drawingScale = value; }
        public double Width { get => _width; set => _width = value; }

        /// <summary>
        /// render the location line element.
        /// </summary>
        public Entity Render()
        {
            /*
             * The location line needs to be drawn with respect to a surface that may be changing depth.
             * Therefore, we need to draw it relative to the origin at 0, 0 and then later use a transform
             * to position it above the correct portion of the stick log. 
             * 
             */
            var x = 0.0;
            var y0 = 0.0;
            // The line length here is not multiplied by the drawing scale, while the block base
            // point and insertion use ScaledLength.
            var y1 = y0 + Length;
            var blockName = Id;
            // The base point sits ScaledLength above the origin, and the insertion point adds the
            // same amount to Y.
            var block = _docService.CreateBlockDefinition(blockName, new Point3d(x, y0 + ScaledLength, 0));

            // Define Map Paint for Line Type
            var mapPaint = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255);

            // Drawing Units
            double lineOffset = 0.100 * _drawingScale; //Measurements Are In Drawing Units
            var lineWidth = Width * _drawingScale; //Measurements Are In Drawing Units

            //conver to drawing units
            var TwoLineOffset = lineOffset / 1.41422;

            //convert values for Metric
            if (_isMetric)
            {
                lineOffset *= 25.4;
                TwoLineOffset *= 25.4;
            }

            // BLACK LINE
            var pl1 = new Polyline();
            // Each polyline is added to the block first and its vertices are set afterwards.
            block.AppendEntity(pl1);
            _docService.AddNewlyCreatedDBObject(pl1, true);
            pl1.AddVertexAt(0, new Point2d(x, y0), 0, 0, 0);
            pl1.AddVertexAt(1, new Point2d(x, y1), 0, 0, 0);
            pl1.Color = this.Color;
            pl1.ConstantWidth = lineWidth;

            // WHITE LINE 1
            pl1 = new Polyline();
            block.AppendEntity(pl1);
            _docService.AddNewlyCreatedDBObject(pl1, true);
            // Two diagonals through the top end of the line form an X marker.
            pl1.AddVertexAt(0, new Point2d(x - TwoLineOffset, y1 - TwoLineOffset), 0, 0, 0);
            pl1.AddVertexAt(1, new Point2d(x + TwoLineOffset, y1 + TwoLineOffset), 0, 0, 0);
            pl1.Color = mapPaint;
            pl1.ConstantWidth = lineWidth / 2.0;

            // WHITE LINE 2
            pl1 = new Polyline();
            block.AppendEntity(pl1);
            _docService.AddNewlyCreatedDBObject(pl1, true);
            pl1.AddVertexAt(0, new Point2d(x - TwoLineOffset, y1 + TwoLineOffset), 0, 0, 0);
            pl1.AddVertexAt(1, new Point2d(x + TwoLineOffset, y1 - TwoLineOffset), 0, 0, 0);
            pl1.Color = mapPaint;
            pl1.ConstantWidth = lineWidth / 2.0;

            // WHITE CIRCLE
            var circle = new Circle(new Point3d(x, y1, 0), Vector3d.ZAxis, pl1.Length / 2.0);
            block.AppendEntity(circle);
            _docService.AddNewlyCreatedDBObject(circle, true);

            // Insert into modelspace
            return _docService.InsertBlock(block, new Point3d(X, Y + ScaledLength, 0), 0);
        }
    }
}
