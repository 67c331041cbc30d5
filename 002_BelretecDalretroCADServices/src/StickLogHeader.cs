using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Draws the header above a stick log: a horizontal rule, stacked text lines and a centre line,
    /// all in one block.
    /// </summary>
    public class StickLogHeader : StickLogEntity
    {
        private string _id;
        /// <summary>
        /// Stored and exposed, but Render spaces lines by 1.5 times each line's height instead.
        /// </summary>
        private double _textLineSpacing = 0.1;
        private List<StickLogStratumLabel> _textLines;
        private Autodesk.AutoCAD.Colors.Color _textColor;

        /// <summary>
        /// the line spacing for text lines.
        /// </summary>
        public double TextLineSpacing { get => _textLineSpacing; set => _textLineSpacing = value; }
        public string Id { get => _id; }

        /// <summary>
        /// constructor for a stick log header element.
        /// </summary>
        /// <param name="docService">the current AutoCad document service.</param>
        /// <param name="isMetric">whether the cad document is metric or not.</param>
        /// <param name="stickLogId">the id of the stick log with which the header is associated.</param>
        public StickLogHeader(AcadDocumentService docService, bool isMetric, string stickLogId)
        {
            _docService = docService;
            _isMetric = isMetric;
            _id = stickLogId + " ~ Header";
        }

        /// <summary>
        /// render the stick log header into a CAD block (BlockTableRecord).
        /// </summary>
        /// <param name="drawingScale">the drawing scale to use when rendering the header.</param>
        public Entity Render(double drawingScale)
        {
            // Header dimensions are in inches and are multiplied by 25.4 when the drawing is
            // metric.
            var headerTop = 1.25 * drawingScale;
            var headerLineGap = 0.05; //distance between header lines
            var stickLogWidth = 0.25;

            double yStart = headerTop;

            //convert values for Metric
            if (_isMetric)
            {
                yStart = 1.25 * 25.4 * drawingScale;
                headerLineGap = 0.05 * 25.4;
                stickLogWidth = 0.25 * 25.4;
            }

            var block = _docService.CreateBlockDefinition(Id, Point3d.Origin);

            // OUTLINE LINE
            var topOfLine = new Point3d(-stickLogWidth * drawingScale, yStart, 0);
            // The rule spans twice stickLogWidth, centred on the origin.
            var bottomOfLine = new Point3d((stickLogWidth) * drawingScale, yStart, 0);
            var headerLine = new Line(topOfLine, bottomOfLine);

            block.AppendEntity(headerLine);
            _docService.AddNewlyCreatedDBObject(headerLine, true);

            if (_textLines != null && _textLines.Count > 0)
            {
                // Moves yStart up to where the top line will sit, so the lines can then be drawn
                // downward from it.
                yStart += headerLineGap * drawingScale;
                // Stops before index 0 because the first line is the top one; lines starting with
                // "offset" add no height here.
                for (int i = _textLines.Count - 1; i > 0; i--)
                {
                    if (!_textLines[i].Text.ToLower().StartsWith("offset"))
                    {
                        yStart += _textLines[i].Height * 1.5;
                    }
                }

                foreach (StickLogStratumLabel textLine in _textLines)
                {
                    textLine.Alignment = AttachmentPoint.BaseCenter;
                    textLine.X = 0;
                    if (textLine.Text.ToLower().StartsWith("offset"))
                    {
                        // An "offset" line only steps down by the header gap instead of a full
                        // line pitch.
                        yStart -= headerLineGap * drawingScale;
                    }
                    textLine.Y = yStart;
                    textLine.Render(block, _textColor);

                    // The last line does not step down, so the centre line ends one gap below its
                    // baseline.
                    if (textLine != _textLines.Last())
                    {
                        yStart -= textLine.Height * 1.5;
                    }
                }

                yStart -= headerLineGap * drawingScale;

                // CENTER LINE (this line starts from above the title to the center of the Stickog below)
                var topPoint = new Point3d(0, 0, 0);
                var bottomPoint = new Point3d(0, yStart, 0);
                var centerLine = new Line(topPoint, bottomPoint);
                block.AppendEntity(centerLine);
                _docService.AddNewlyCreatedDBObject(centerLine, true);
            }
           
            // Insert into modelspace
            return _docService.InsertBlock(block, new Point3d(X, Y, 0), 0);
        }

        /// <summary>
        /// add a line of text to the header.
        /// </summary>
        /// <param name="text">the text of the new line.</param>
        /// <param name="height">the height of the new line.</param>
        public void AddTextLine(string text, double height)
        {
            if (_textLines == null) _textLines = new List<StickLogStratumLabel>();
            var textLine = new StickLogStratumLabel(_docService, _isMetric);
            textLine.Text = text;
            textLine.Height = height;
            _textLines.Add(textLine);
        }

    }
}
