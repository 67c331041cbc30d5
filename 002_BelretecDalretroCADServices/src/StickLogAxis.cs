using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Renders the depth axis of one stick log into its own block, with depths running downward
    /// from the block origin and then inserted at the inherited X, Y.
    /// </summary>
    public class StickLogAxis : StickLogEntity
    {
        private string _id;
        private double _tickLabelHeight;
        private double _axisSpacing;
        private double _tickLength;
        private bool _visible;
        private bool _gridLinesVisible;
        private AxisSide _side;

        public string Id { get => _id; set => _id = value; }
        public string Title { get => _title; set => _title = value; }
        public AxisSide Side { get => _side; set => _side = value; }

        private double _drawingScale = 1;
        private double _verticalScaleFactor = 1;

        private string _title = "";

        /// <summary>
        /// Constructor for a stick log axis element. 
        /// </summary>
        /// <param name="docService">the current AutoCad document service.</param>
        /// <param name="isMetric">whether the current CAD system is metric or not.</param>
        /// <param name="stickLogId">the id of the stick log with which this axis is associated.</param>
        /// <param name="values">the list of stick log values to render along the axis.</param>
        public StickLogAxis(AcadDocumentService docService, bool isMetric, string stickLogId, List<StickLogValue> values)
        {
            _docService = docService;
            _isMetric = isMetric;
            // The block definition is named from this id; ProfileStickLog.AddAxis appends the axis
            // name, so each axis of a stick log gets its own block.
            _id = stickLogId + " ~ Axis";
            ValueList = values;
        }

        /// <summary>
        /// the scale to use when drawing this stick log axis.
        /// </summary>
        public double DrawingScale { get => _drawingScale; set => _drawingScale = value; }
        
        /// <summary>
        /// the scale factor by which to increase or decrease the vertical scale from its
        /// normal value of 1.0.
        /// </summary>
        public double VerticalScaleFactor { get => _verticalScaleFactor; set => _verticalScaleFactor = value; }

        /// <summary>
        /// The height of the tick labels in Drawing Units. 
        /// </summary>
        public double TickLabelHeight { get => _tickLabelHeight; set => _tickLabelHeight = value; }

        /// <summary>
        /// the spacing between this axis and the sticklog to which it belongs. 
        /// </summary>
        public double Spacing { get => _axisSpacing; set => _axisSpacing = value; }

        /// <summary>
        /// the length of tick marks to draw next to this axis. 
        /// </summary>
        public double TickLength { get => _tickLength; set => _tickLength = value; }

        /// <summary>
        /// whether to render the axis element or not.
        /// </summary>
        public bool Visible { get => _visible; set => _visible = value; }
        
        /// <summary>
        /// whether to draw gridlines or not.
        /// </summary>
        public bool GridLinesVisible { get => _gridLinesVisible; set => _gridLinesVisible = value; }
        
        /// <summary>
        /// the list of stick log values to render along the axis. 
        /// </summary>
        public List<StickLogValue> ValueList { get; set; }

        /// <summary>
        /// Render the axis element.
        /// </summary>
        /// <returns>a BlockReference to the axis element block tbat contains all graphic entities.</returns>
        public BlockReference Render()
        {
            double labelX = 0;
            double labelY = 0;
            double tickY = 0;
            double x = 0;
            double y = 0;

            var block = _docService.CreateBlockDefinition(Id, new Point3d(labelX, labelY, 0));

            // Tick labels and the title use the same height, scaled by the drawing scale.
            double titleHeight = _tickLabelHeight * _drawingScale;
            var virtualTickLength = _tickLength * _drawingScale;
            // Only half of the configured spacing is used as the gap between tick end and label.
            var virtualSpacing = (_axisSpacing / 2) * _drawingScale;

            // A left-side axis mirrors ticks and label offsets to negative X, so both lengths flip
            // sign together.
            if (Side == AxisSide.Left)
            {
                virtualTickLength *= -1;
                virtualSpacing *= -1;
            }

            AttachmentPoint titleAlign;
            if (this.Side == AxisSide.Left) titleAlign = AttachmentPoint.BaseRight; else titleAlign = AttachmentPoint.BaseLeft;

            if (!string.IsNullOrWhiteSpace(_title))
            {
                // With grid lines on, the title sits past the tick ends; otherwise it stays at the
                // origin.
                if (GridLinesVisible) labelX = virtualTickLength + virtualSpacing;

                DrawLabel(labelX, tickY, titleHeight, _title, titleAlign, block);
            }

            // Value labels are centred vertically on their depth, unlike the title, which sits on
            // its baseline.
            if (this.Side == AxisSide.Left) titleAlign = AttachmentPoint.MiddleRight; else titleAlign = AttachmentPoint.MiddleLeft;
            foreach (var val in ValueList)
            {
                // A value with a bottom deeper than its top is drawn as an interval; equal or
                // reversed depths fall through to the single-depth branch.
                if (val.BottomDepth > val.TopDepth)
                {
                    if (GridLinesVisible)
                    {
                        // Draw interval depths
                        var topPoint = new Point3d(x, y - (val.TopDepth * VerticalScaleFactor), 0);
                        var bottomPoint = new Point3d(x, y - val.BottomDepth * VerticalScaleFactor, 0);

                        var line = new Line(topPoint, bottomPoint);
                        block.AppendEntity(line);
                        _docService.AddNewlyCreatedDBObject(line, true);

                        DrawTick(x, y - (val.TopDepth * VerticalScaleFactor), virtualTickLength, val.Label, block);

                        DrawTick(x, y - (val.BottomDepth * VerticalScaleFactor), virtualTickLength, val.Label, block);

                        labelX = virtualTickLength + virtualSpacing;
                    }
                    else
                    {
                        labelX = 0;
                    }

                    // The label goes at the interval midpoint, e.g. top 2 and bottom 6 with factor
                    // 1 puts it at y = -4.
                    var intervalLength = Math.Abs(val.BottomDepth - val.TopDepth);
                    labelY = y - ((val.TopDepth + (intervalLength / 2)) * VerticalScaleFactor);

                    DrawLabel(labelX, labelY, titleHeight, val.Label, titleAlign, block);
                }
                else
                {
                    if (GridLinesVisible)
                    {
                        // Draw Single Depth
                        DrawTick(x, y - (val.TopDepth * VerticalScaleFactor), virtualTickLength, val.Label, block);
                        // The label starts past the tick end, offset by the scaled spacing on the
                        // axis side, as for interval values.
                        labelX = x + virtualTickLength + virtualSpacing;
                    }
                    else
                    {
                        labelX = x - (0.025 * _drawingScale);
                    }

                    var intervalLength = Math.Abs(val.BottomDepth - val.TopDepth);
                    labelY = y - (val.TopDepth * VerticalScaleFactor);

                    DrawLabel(labelX, labelY, titleHeight, val.Label, titleAlign, block);
                }
            }

            // Map to AutoCAD Coords
            return _docService.InsertBlock(block, new Point3d(X, Y, 0), 0);
        }

        /// <summary>
        /// Render an axis label.
        /// </summary>
        /// <param name="x">the x-coordinate at which to position the bottom left of the label.</param>
        /// <param name="y">the y-coordinate at which to position the bottom left of the label.</param>
        /// <param name="labelHeight">the height of the label.</param>
        /// <param name="text">the text of the label.</param>
        /// <param name="justification">how to justify the label within the section's horizontal width.</param>
        /// <param name="block">the AutoCAD entity block in which the label will be rendered.</param>
        private void DrawLabel(double x, double y, double labelHeight, string text, AttachmentPoint justification, BlockTableRecord block)
        {
            var axisLabel = new StickLogAxisLabel(_docService, _isMetric, x, y, labelHeight, text, justification);

            // Draw Text
            axisLabel.Render(block);
        }

        /// <summary>
        /// Render an axis tick.
        /// </summary>
        /// <param name="x">the x-coordinate at which to position the bottom left of the tick.</param>
        /// <param name="y">the y-coordinate at which to position the bottom left of the tick.</param>
        /// <param name="length">the length of the tick in drawing units.</param>
        /// <param name="labelText">the text of the label that is rendered along with this tick.</param>
        /// <param name="block">the AutoCAD entity block in which the tick will be rendered.</param>
        private void DrawTick(double x, double y, double length, string labelText, BlockTableRecord block)
        {
            // The tick runs horizontally from the axis; a negative length draws it to the left.
            var p0 = new Point3d(x, y, 0);
            var p1 = new Point3d(x + length, y, 0);

            // Tick line
            var tickLine = new Line(p0, p1);
            block.AppendEntity(tickLine);
            _docService.AddNewlyCreatedDBObject(tickLine, true);
        }

    }
}
