/*
 * Draws one line of text into an AutoCAD block as a DBText in the "GM - Annotative" text style,
 * anchored at X, Y with the chosen justification. The color overload calls the plain Render and
 * then recolors its result. Both overloads return null and append nothing when Text is null or
 * empty. StickLogHeader sets Alignment, X and Y on each label before rendering it.
 */
using CAD = Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

namespace Belretec.Dalretro.CADServices
{
    public class StickLogStratumLabel : StickLogEntity
    {
        private double _height;
        /// <summary>
        /// MiddleLeft is used unless a caller overrides it; StickLogHeader sets BaseCenter.
        /// </summary>
        private AttachmentPoint _alignment = AttachmentPoint.MiddleLeft;

        public string Text { get; set; }

        public double Height { get => _height; set => _height = value; }

        public AttachmentPoint Alignment { get => _alignment; set => _alignment = value; }

        public StickLogStratumLabel(AcadDocumentService docService, bool isMetric)
        {
            _docService = docService;
            _isMetric = isMetric;
        }

        /// <summary>
        /// This constructor leaves Alignment at its MiddleLeft default.
        /// </summary>
        public StickLogStratumLabel(AcadDocumentService docService, bool isMetric, double x, double y, double height, string text)
        {
            _docService = docService;
            _isMetric = isMetric;
            X = x;
            Y = y;
            Height = height;
            Text = text;
        }

        public Entity Render(BlockTableRecord block)
        {
            if (Text != null && Text != "")
            {
                // Open the text style
                var textStyle = _docService.GetTextStyle("GM - Annotative");

                // Create the DBText object
                var textPosition = new Point3d(X, Y, 0);
                var dbText = new DBText
                {
                    Position = textPosition,
                    Height = Height,
                    TextString = Text,
                    Justify = _alignment,
                    TextStyleId = textStyle.ObjectId
                };

                // For any justification other than plain left, DBText places the text by
                // AlignmentPoint rather than Position, so both are set to the same point.
                dbText.AlignmentPoint = textPosition;

                block.AppendEntity(dbText);
                _docService.AddNewlyCreatedDBObject(dbText, true);
                return dbText;
            }

            // Returns null when no text is drawn.
            return null;
        }

        /// <summary>
        /// The text is recolored only when one was drawn. The cast is sound because the plain
        /// Render returns either a DBText or null.
        /// </summary>
        public Entity Render(BlockTableRecord block, Autodesk.AutoCAD.Colors.Color color)
        {
            var t = Render(block);

            if (t != null)
            {
                var text = t as DBText;
                text.Color = color;
            }

            return t;
        }
    }
}
