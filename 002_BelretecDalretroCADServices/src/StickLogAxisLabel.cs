using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// A single line of text placed in an axis block at a chosen justification point.
    /// </summary>
    public class StickLogAxisLabel : StickLogEntity
    {
        private double _height;

        public string Text { get; set; }

        public double Height { get => _height; set => _height = value; }
        
        public AttachmentPoint Justification { get; set; }

        /// <summary>
        /// constructor for a new axis label element.
        /// </summary>
        /// <param name="docService">the current AutoCad document service.</param>
        /// <param name="isMetric">whether the AutoCad document is metric or not.</param>
        public StickLogAxisLabel(AcadDocumentService docService, bool isMetric)
        {
            _docService = docService;
            _isMetric = isMetric;
        }

        /// <summary>
        /// constructor for a stick log label with initialized relevant fields.
        /// </summary>
        /// <param name="docService">the current AutoCad document service.</param>
        /// <param name="isMetric">whether the AutoCad document is metric or not.</param>
        /// <param name="x">the x-coordinate of the bottom, left corner of the label.</param>
        /// <param name="y">the y-coordinate of the bottom, left corner of the label.</param>
        /// <param name="height">the height of the label.</param>
        /// <param name="text">the label's text.</param>
        /// <param name="justification">how to justify the label's text within the label's width.</param>
        public StickLogAxisLabel(AcadDocumentService docService, bool isMetric, double x, double y, double height, string text, AttachmentPoint justification)
        {
            _docService = docService;
            _isMetric = isMetric;
            X = x;
            Y = y;
            Height = height;
            Text = text;
            Justification = justification;
        }

        /// <summary>
        /// render the label into a CAD block (BlockTableRecord).
        /// </summary>
        /// <param name="block">the block into which to place the label.</param>
        public Entity Render(BlockTableRecord block)
        {
            // Stays null when Text is null or empty, so callers get null and nothing is added to
            // the block.
            DBText dbText = null;

            if (Text != null && Text != "")
            {
                // Every label uses the "GM - Annotative" text style.
                var textStyle = _docService.GetTextStyle("GM - Annotative");

                dbText = new DBText
                {
                    TextString = Text,
                    Justify = Justification,
                    Height = Height,
                    TextStyleId = textStyle.ObjectId
                };

                var textPosition = new Point3d(X, Y, 0);
                // Left baseline justification places the text by Position.
                dbText.Position = textPosition;
                // With a non-default justification the alignment point, not Position, fixes where
                // the text sits.
                dbText.AlignmentPoint = textPosition;
                // Recomputes the text geometry from the alignment point against the document
                // database before the text is added to the block.
                dbText.AdjustAlignment(_docService.AcadDoc.Database);

                block.AppendEntity(dbText);
                _docService.AddNewlyCreatedDBObject(dbText, true);
            }

            return dbText;
        }
    }
}
