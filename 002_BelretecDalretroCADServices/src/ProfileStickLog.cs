/*
 * Draws a borehole stick log into a profile view and collects it in a named AutoCAD group. The log
 * is a block holding one outlined, hatched rectangle per stratum, plus axes, optional solid side
 * fills, an optional location line, a header and an optional water-table marker. The object either
 * builds its id from alignment, profile view and boring names, or parses those names back out of
 * an existing id; that id keys the group, names the body block definition and is the value of the
 * xdata tags. A caller sets the configuration (which loads the strata), adds axes, sets X, Y,
 * scale and side widths, and then calls Render. Render replaces the group entry, draws each piece
 * relative to X, Y, puts every piece on one layer and appends them all to the group. Delete erases
 * the group's entities and then removes the group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using GeometryExtensions;
using Belretec.Dalretro.Domain;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

namespace Belretec.Dalretro.CADServices
{
    //******************************************************************************
    public class ProfileStickLog : StickLogEntity
    {
        private LandServices _landServices;
        private string _lithologicPatternFilesPath;
        private double _drawingScale = 1.0;    //initialize in case user never sets.
        private StickLogConfiguration _configuration;
        /// <summary>
        /// Axes keyed by the name given to AddAxis. The dictionary is created on the first AddAxis
        /// call, so it stays null when no axis was added, which RenderAxes treats as nothing to
        /// draw.
        /// </summary>
        private IDictionary<string, StickLogAxis> _axes;
        private Borehole _borehole;
        private StickLogHeader _header;
        /// <summary>
        /// Length handed to the location line in RenderLocationLine; DrawingScale is passed to it
        /// separately.
        /// </summary>
        private double _locationLineLength;
        /// <summary>
        /// Multiplies stratum depths and the water depth into Y offsets below the insertion point;
        /// a depth of 5 with a factor of 10 lands 50 units down.
        /// </summary>
        private double _verticalScaleFactor = 1.0;
        /// <summary>
        /// Alignment and profile view names joined by " ~ "; written onto the group as its
        /// StickLogDiagramId tag.
        /// </summary>
        private string _diagramId;
        /// <summary>
        /// Full key in the form prefix ~ alignment ~ profile view ~ boring. It is the group
        /// dictionary key, the body block definition name, the StickLogId tag value and the start
        /// of every axis id.
        /// </summary>
        private string _id;
        private string _alignmentName;
        private string _profileViewName;
        private string _boringId;
        /// <summary>
        /// Group holding every entity from the last Render, or the group found by id for an
        /// existing log.
        /// </summary>
        private Group _stickLogObjectsGroup;
        /// <summary>
        /// Distances from the log centre to the furthest data on the left and on the right, used
        /// only by the solid fill; zero means nothing lies on that side.
        /// </summary>
        private double _leftWidth;
        private double _rightWidth;
        /// <summary>
        /// Strata loaded by SetConfiguration; null until that call.
        /// </summary>
        private List<StratumDefinition> _stratumData;
        private DebugLogger _logger;

        //----------------------------------------------------------------------
        //used for an existing sticklog.
        public ProfileStickLog(LandServices landServices, string lithologicPatternFilesPath, string id, DebugLogger logger) 
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _lithologicPatternFilesPath = lithologicPatternFilesPath;
            _isMetric = _docService.GetIsMetric();
            _id = id;
            // Fills the alignment, profile view, boring and diagram fields from the id; the
            // borehole stays null on this path.
            GetValuesFromStickLogId( id );
            // Finds the group stored under the id, so Delete and GetAutoCADObjects can reach
            // entities drawn earlier.
            GetAcadStickLogObjectsGroup();
            _header = new StickLogHeader(_docService, _isMetric, _id);
            _logger = logger;
        }

        //----------------------------------------------------------------------
        //used to create a new stick log
        public ProfileStickLog(LandServices landServices, string lithologicPatternFilesPath, string alignmentName, string profileViewName, string boringId, Borehole borehole, DebugLogger logger) 
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _lithologicPatternFilesPath = lithologicPatternFilesPath;
            _isMetric = _docService.GetIsMetric();
            _alignmentName = alignmentName;
            _profileViewName = profileViewName;
            _boringId = boringId;
            _diagramId = alignmentName + " ~ " + profileViewName;
            // The three names are joined by " ~ " after a fixed prefix, so GetValuesFromStickLogId
            // can split them back. For alignment A, view P and boring B1 the parts are the prefix,
            // A, P and B1.
            _id = $"GM - Profile - 2D - StickLog ~ {alignmentName} ~ {profileViewName} ~ {boringId}";
            _borehole = borehole;
            _header = new StickLogHeader(_docService, _isMetric, _id);
            _logger = logger;
        }

        //----------------------------------------------------------------------
        private void GetValuesFromStickLogId(string id)
        {
            if (String.IsNullOrWhiteSpace( id )) return;

            // Splits on the same " ~ " separator the creating constructor uses. A name that itself
            // contains " ~ " produces more than four parts.
            string[] values = id.Split(new string[] { " ~ " }, StringSplitOptions.None);
            // With any other part count, the names and the diagram id stay null.
            if (values.Count() != 4) return;   //something is wrong

            _alignmentName = values[1];
            _profileViewName = values[2];
            _boringId = values[3];

            _diagramId = _alignmentName + " ~ " + _profileViewName;

        }

        //----------------------------------------------------------------------
        #region  properties

        public string Id
        {
            get { return _id; }
        }

        public string DiagramId
        {
            get { return _diagramId; }
        }

        public string AlignmentName
        {
            get { return _alignmentName; }
        }

        public string ProfileViewName
        {
            get { return _profileViewName; }
        }

        public string BoringId
        {
            get { return _boringId; }
        }

        public double DrawingScale
        {
            get { return _drawingScale; }
            set { _drawingScale = value; }
        }

        public StickLogConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
        }

        public StickLogHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public double LocationLineLength
        {
            get { return _locationLineLength; }
            set { _locationLineLength = value; }
        }

        public double VerticalScaleFactor
        {
            get { return _verticalScaleFactor; }
            set { _verticalScaleFactor = value; }
        }

        public double LeftWidth
        {
            get { return _leftWidth; }
            set { _leftWidth = value; }
        }

        public double RightWidth
        {
            get { return _rightWidth; }
            set { _rightWidth = value; }
        }

        #endregion

        //--------------------------------------------------------------------------
        public void SetConfiguration(StickLogConfiguration config)
        {
            // Must be called before Render, which reads both the configuration and _stratumData.
            _configuration = config;

            // Needs a borehole, so it throws when the object came from the existing-log
            // constructor. Depths are kept in borehole units and are only
            // multiplied by the vertical scale factor when drawn.
            _stratumData = _borehole.GetStrataByFieldName(_configuration.ProfileGeologyField, isDynamicDifferential:false).ToList();
        }

        //--------------------------------------------------------------------------
        #region ParentId
        //Returns the id of the parent (e.g. ProfileView) when it is known. 
        //Otherwise returns null.  There is no preferred method for storing this.  
        //It could be stored in Xdata, as an object tag (i.e. notes) or as an BelretecDocument property
        private string ReadParentId()
        {
            string parentId = null;

            // Returns null when no group has been found or rendered yet.
            if (_stickLogObjectsGroup != null)
            {
                parentId = XDataRepository.GetObjectTag(_docService, _stickLogObjectsGroup, "StickLogDiagramId");
            }

            return parentId;
        }

        private void StoreParentId()
        {
            // Writes xdata on the group, so it needs _stickLogObjectsGroup to exist; Render calls
            // it only after creating and registering the new group.
            XDataRepository.SetObjectTag(_docService, _stickLogObjectsGroup, "StickLogDiagramId", _diagramId);
        }

        #endregion

        //--------------------------------------------------------------------------
        //gets the autoCAD object.  If it can't find it, makes a new one
        private void GetAcadStickLogObjectsGroup()
        {
            // Keyed by the full id, the same key Render uses when it registers a new group.
            _stickLogObjectsGroup = _docService.GetGroup(this.Id);
        }

        //--------------------------------------------------------------------------
        public StickLogAxis AddAxis( string name, 
                                     List<StickLogValue> values, 
                                     AxisSide side, 
                                     bool visible)
        {
            // Created lazily, so a log without axes never allocates the dictionary.
            if (_axes == null)
            {
                _axes = new Dictionary<string, StickLogAxis>();
            }

            // Each axis id is the stick log id plus a space and the axis name, e.g. "<id> Depth"
            // for the name Depth.
            StickLogAxis axis = new StickLogAxis(_docService, _isMetric, this.Id, values);
            axis.Id += " " + name;
            axis.Visible = visible;
            axis.Side = side;
            // Dictionary.Add throws if an axis with the same name was already added, so each name
            // can be used only once per log.
            _axes.Add(name, axis);

            return axis;
        }

        //--------------------------------------------------------------------------
        public void Delete()
        {
            // Walks the ids captured from the group; the group itself is removed only after the
            // loop ends.
            foreach (ObjectId stickLogObjectId in _stickLogObjectsGroup.GetAllEntityIds())
            {
                DBObject dbObject = _docService.GetObject(stickLogObjectId, OpenMode.ForRead, openErased: false);
                // Block references here are the body or axis blocks. Their definitions are erased
                // as well, so the hatching stored inside them goes too.
                if (dbObject is BlockReference)
                {
                    BlockReference blkRef = (BlockReference)dbObject;
                    // The definition is opened for write up front because it is erased right after
                    // its reference.
                    BlockTableRecord blkDef = (BlockTableRecord)blkRef.BlockTableRecord.GetObject(OpenMode.ForWrite, false);

                    if (!blkRef.IsWriteEnabled)
                    {
                        blkRef.UpgradeOpen();
                    }
                    blkRef.Erase();

                    //Erasing the reference alone doesn't remove the hatching it contains.
                    blkDef.Erase();
                }
                else
                {
                    if (!dbObject.IsWriteEnabled)
                    {
                        dbObject.UpgradeOpen();
                    }
                    dbObject.Erase();
                }
            }

            //Erase the group last... because as erasing objects, they are removed from the group, which then messes with the group-specific ID collection used by the loop above.
            _docService.GetGroupDbDictionary().Remove(_stickLogObjectsGroup.Id);
        }

       
        //--------------------------------------------------------------------------
        public bool Render()
        {
            _logger.LogMethod( System.Reflection.MethodInfo.GetCurrentMethod(), true);

            _logger.LogInfo($"Rendering {_borehole.BoringId}");

            // When the borehole has no strata for the configured field, nothing is drawn, no group
            // is created and the caller gets false.
            if ( _stratumData.Count == 0 ) return false;

            List<Entity> sticklogItems = new List<Entity>();

            _logger.LogInfo("remove the existing group and add a new one");
            // SetAt under the stick log id replaces whatever group is stored under that key with a
            // new one, created with an empty description and selectable set to false.
            DBDictionary groupDictionary = _docService.GetGroupDbDictionary();
            _stickLogObjectsGroup = new Group("", false);
            groupDictionary.SetAt(this.Id, _stickLogObjectsGroup);
            _docService.AddNewlyCreatedDBObject(_stickLogObjectsGroup, true);
            // Tagging must follow SetAt and AddNewlyCreatedDBObject, because it writes xdata on
            // the group that was just registered.
            StoreParentId();

            _logger.LogInfo("render pieces of the sticklog");
            _logger.LogInfo("RenderBody");
            // The body holds the outlines and pattern hatches; everything rendered after it is
            // positioned against the same X, Y.
            BlockReference body = RenderBody();
            sticklogItems.Add(body);

            if ( Configuration.SolidFilledStrata)
            {
                _logger.LogInfo("RenderSolidFillToLeftAndRightOfStickLog");
                // Colour fills beside the log are drawn only when SolidFilledStrata is on.
                RenderSolidFillToLeftAndRightOfStickLog(sticklogItems);
            }

            _logger.LogInfo("RenderAxes");
            RenderAxes(sticklogItems);

            if (_configuration.LocationLabelVisible)
            {
                _logger.LogInfo("RenderLocationLabel"); 
                RenderLocationLabel(sticklogItems);
            }

            if (_configuration.LocationLineVisible)
            {
                _logger.LogInfo("RenderLocationLine");
                RenderLocationLine(sticklogItems);
            }

            _logger.LogInfo("RenderHeader");
            RenderHeader(sticklogItems);

            if (_configuration.WaterTableLevelVisible)
            {
                _logger.LogInfo("RenderWaterLabel");
                RenderWaterTabelLabel(sticklogItems);
            }

            // Every collected piece goes on this one layer, regardless of the layer the helpers
            // gave it.
            ObjectId layer = _docService.GetLayerId( "GM-PROF-STICKLOG-2D", true);
            foreach( Entity item in sticklogItems)
            {
                item.LayerId = layer;
            }

            _logger.LogInfo("add sticklog items to group");
            // Entities join the group only at the end, once each has been added to the database
            // and has an object id.
            ObjectId[] ids = sticklogItems.Select( o => o.ObjectId ).ToArray();
            _stickLogObjectsGroup.Append(new ObjectIdCollection(ids));

            _logger.LogMethod(System.Reflection.MethodInfo.GetCurrentMethod(), false);

            return true;
        }

       
        //--------------------------------------------------------------------------
        private BlockReference RenderBody()
        {
            // The block definition takes the id as its name, and its origin becomes the top centre
            // of the log once the block is inserted at X, Y.
            BlockTableRecord blockDef = _docService.CreateBlockDefinition(this.Id, Point3d.Origin);

            RenderGeologyHatching(blockDef);

            //if here, then a block reference containing the hatching is inserted into the database
            BlockReference sticklogBody = _docService.InsertBlock(blockDef, new Point3d(this.X, this.Y, 0.0), 0.0);

            // The StickLogId tag links the body back to this log.
            TagObject(sticklogBody);

            return sticklogBody;
        }

        //--------------------------------------------------------------------------
        private void RenderAxes(List<Entity> sticklogItems)
        {
            if (_axes == null || _axes.Count == 0)
                return;

            // Each side keeps a running offset that grows outward by every rendered axis' width
            // plus the spacing.
            double offsetX = 0;
            double rightOffsetX = 0;

            foreach (StickLogAxis axis in _axes.Values)
            {
                // Axes with no values are skipped and take up no room.
                if (axis.ValueList.Count > 0)
                {
                    axis.VerticalScaleFactor = this.VerticalScaleFactor;
                    axis.DrawingScale = this.DrawingScale;

                    // The sign of -1 places left-side axes to the left of the centre; +1 places
                    // right-side axes to the right.
                    int orientationMultiplier = -1;
                    if (axis.Side == AxisSide.Right)
                    {
                        orientationMultiplier = 1;
                    }

                    // The base distance is half the log width plus the axis spacing, times the
                    // scale. With width 2, spacing 0.5 and scale 10, the first left axis sits at
                    // X-15 and the first right axis at X+15.
                    axis.X = this.X + (axis.Side == AxisSide.Right ? rightOffsetX : offsetX) + ((orientationMultiplier * (this._configuration.StickLogWidth / 2.0 + _configuration.AxisSpacing)) * DrawingScale);
                    axis.Y = this.Y;
                    axis.TickLabelHeight = this._configuration.AxisTickLabelHeight;
                    axis.TickLength = this._configuration.AxisTickLength;
                    axis.Spacing = this._configuration.AxisSpacing;
                    axis.GridLinesVisible = this._configuration.GridLinesVisible;

                    BlockReference axisBlockRef = axis.Render();

                    //need this value to calculate offset for the next one.
                    Extents3d ext = axisBlockRef.GeometricExtents;
                    // The rendered width comes from the block's extents, so the next axis clears
                    // whatever this axis actually drew. With width 8 and spacing 5, the next left
                    // axis moves 13 further out, to X-28.
                    double axisWidth = ext.MaxPoint.X - ext.MinPoint.X;

                    double spacing = this.DrawingScale * _configuration.AxisSpacing;

                    // Each side keeps its own running offset, so axes on one side stack
                    // independently of axes on the other side.
                    if (axis.Side == AxisSide.Right)
                        rightOffsetX = rightOffsetX + (orientationMultiplier * (axisWidth + spacing));
                    else
                        offsetX = offsetX + (orientationMultiplier * (axisWidth + spacing));

                    TagObject(axisBlockRef);

                    sticklogItems.Add(axisBlockRef);
                }
            }
        }

        //--------------------------------------------------------------------------
        //Adds hatch rectangles to the left and right of the sticklog.
        //The width to the left or right of the sticklog is determined from the data.
        //If the sticklog doesn't have anything to the left (considering all sticklogs within the alignment)
        //then the width of the sticklog is used instead.
        private void RenderSolidFillToLeftAndRightOfStickLog(List<Entity> sticklogItems)
        {
            List<Entity> fills = new List<Entity>();

            // With StickLogWidth 2 and DrawingScale 10, the log is 20 wide and each half is 10.
            double width = this._configuration.StickLogWidth * this.DrawingScale;

            //calculates how much width should go on each side of the fill
            double sideWidth = width / 2.0;

            // _leftWidth and _rightWidth are measured from the log centre, so half the log width
            // is taken off. A _leftWidth of 50 with a 20-wide log leaves a fill 40 wide.
            double leftWidth = _leftWidth - sideWidth;
            double rightWidth = _rightWidth - sideWidth;

            // A side with no data borrows the other side's computed width. When both sides are
            // zero, each side gets one full log width.
            if (_leftWidth == 0.0)
            {
                if( _rightWidth == 0.0 ) //both are zero, e.g. sticklog was the only thing in the alignment
                {
                    leftWidth = width;
                }
                else
                {
                    leftWidth = rightWidth;
                }

            }

            if (_rightWidth == 0.0)
            {
                if (_leftWidth == 0.0) //both are zero, e.g. sticklog was the only thing in the alignment
                {
                    rightWidth = width;
                }
                else
                {
                    // Reached only when _leftWidth is non-zero, so leftWidth already holds its
                    // computed value here.
                    rightWidth = leftWidth;
                }
            }

            // The left fill starts at leftLX and ends at the log's left edge; the right fill
            // starts at the right edge. Both are relative to a log centre at the origin.
            double leftLX = 0.0 - sideWidth - leftWidth;
            double rightLX = 0.0 + sideWidth;

            Point3d leftPt = new Point3d(leftLX, 0.0, 0.0);
            Point3d rightPt = new Point3d(rightLX, 0.0, 0.0);

            foreach (StratumDefinition stratum in _stratumData)
            {
                // With TopDepth 2, BottomDepth 5 and factor 10, ty is -20, by is -50 and h is 30.
                double ty = leftPt.Y - (stratum.TopDepth - 0.0) * _verticalScaleFactor;
                double by = leftPt.Y - (stratum.BottomDepth - 0.0) * _verticalScaleFactor;
                double h = ty - by;

                // Strata thinner than 0.1 drawing units get no fill.
                if (h >= 0.1)
                {
                    GeologyHatchStyle hatchStyle = stratum.HatchStyle;

                    // A width of 0.1 or less draws nothing on that side, including a negative
                    // width when the neighbouring data lies inside the log's half width.
                    if (leftWidth > 0.1)
                    {
                        Point3d leftHatchPt = new Point3d(leftPt.X, ty, leftPt.Z);
                        Rectangle rect = new Rectangle(leftWidth, h);
                        var polyInfo = rect.CreatePolyline(_docService, leftHatchPt.Convert2d());

                        //this has to be added in order for the polyline to be positioned correctly when later transformed.
                        _docService.AppendEntity(polyInfo.Item1);

                        // The rectangle is built around the origin and shifted to X, Y, because
                        // these fills are separate entities, not part of the body block.
                        Matrix3d move = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(new Point3d(this.X, this.Y, 0.0)));
                        polyInfo.Item1.TransformBy(move);
                        Hatch leftHatch = GeologyHatchingService.RenderSolidHatch(_docService,
                                                                                  polyInfo.Item1,
                                                                                  hatchStyle.HatchColor);

                        fills.Add(leftHatch);

                        polyInfo.Item1.Erase(); //don't need the polyline in the drawing after the hatch is created.
                    }

                    // Mirrors the left-side steps for the fill that starts at the log's right
                    // edge.
                    if (rightWidth > 0.1)
                    {
                        Point3d rightHatchPt = new Point3d(rightPt.X, ty, rightPt.Z);
                        Rectangle rect = new Rectangle(rightWidth, h);
                        var polyInfo = rect.CreatePolyline(_docService, rightHatchPt.Convert2d());

                        _docService.AppendEntity(polyInfo.Item1);

                        Matrix3d move = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(new Point3d(this.X, this.Y, 0.0)));
                        polyInfo.Item1.TransformBy(move);
                        Hatch rightHatch = GeologyHatchingService.RenderSolidHatch(_docService,
                                                                                   polyInfo.Item1,
                                                                                   hatchStyle.HatchColor);

                        fills.Add(rightHatch);

                        polyInfo.Item1.Erase(); //don't need the polyline in the drawing after the hatch is created.
                    }
                }
            }

            //finally, put all the hatch colored rectangles in the group 
            foreach (Entity fill in fills)
            {
                sticklogItems.Add(fill);
            }
        }

        //--------------------------------------------------------------------------
        //adds an outline, hatching and an optional name label for each stratum to the block definition
        private void RenderGeologyHatching(BlockTableRecord blockDef)
        {
            double width = _configuration.StickLogWidth;
            // Left edge in block coordinates, where the origin is the log's top centre; width 2 at
            // scale 10 gives -10.
            double lx = 0.0 - ((width * DrawingScale) / 2.0);

            Point3d leftPt = new Point3d(lx, 0.0, 0.0);

             foreach (StratumDefinition stratum in _stratumData)
            {
                // Depths are scaled only by the vertical factor, not by DrawingScale, while the
                // width uses DrawingScale.
                double ty = leftPt.Y - (stratum.TopDepth - 0.0) * _verticalScaleFactor;
                double by = leftPt.Y - (stratum.BottomDepth - 0.0) * _verticalScaleFactor;
                double h = ty - by;

                Point3d p1 = new Point3d(leftPt.X, ty, leftPt.Z);
                Rectangle rect = new Rectangle(_configuration.StickLogWidth * this.DrawingScale, h);
                var polyAndUL = rect.CreatePolyline(_docService, p1.Convert2d() );
                Polyline poly = polyAndUL.Item1;
                // The outline goes into the block definition for every stratum, even one too thin
                // to hatch.
                blockDef.AppendEntity(poly);
                _docService.AddNewlyCreatedDBObject(poly, true);

                if (h >= 0.1)
                {
                    // The pattern hatch is written into the block definition, which is why Delete
                    // erases definitions along with references.
                    GeologyHatchingService.RenderHatch(_docService, blockDef, poly, stratum.HatchStyle, DrawingScale);
                }

                if (_configuration.MaterialNameVisible)
                {
                    // The label starts at the middle of the rectangle's right edge, which
                    // CreatePolyline returns, shifted right by MaterialLabelSpace times
                    // DrawingScale.
                    var ul = polyAndUL.Item2.Add(Vector2d.XAxis * (this._configuration.MaterialLabelSpace * DrawingScale));
                    double height = _configuration.MaterialLabelHeight * DrawingScale;

                    StickLogStratumLabel label = new StickLogStratumLabel(_docService,
                                                                          this._isMetric,
                                                                          ul.X,
                                                                          ul.Y,
                                                                          height,
                                                                          stratum.Name);
                    // Middle-left attachment centres the text vertically on the stratum, with the
                    // text running to the right of the gap.
                    label.Alignment = AttachmentPoint.MiddleLeft;
                    label.Render(blockDef);
                }
            }
        }

        //--------------------------------------------------------------------------
        private void RenderHeader(List<Entity> sticklogItems)
        {
            Header.X = this.X;
            Header.Y = this.Y;
            // The header is placed at the log's own X, Y and receives the drawing scale for its
            // sizes.
            Entity headerEnt = Header.Render(this.DrawingScale);
            sticklogItems.Add(headerEnt);
        }

        //--------------------------------------------------------------------------
        private void RenderLocationLabel(List<Entity> sticklogItems)
        {
        }

        //--------------------------------------------------------------------------
        private void RenderLocationLine(List<Entity> sticklogItems)
        {
            // Uses the configured line width and colour; the colour is converted to an AutoCAD
            // colour before rendering.
            StickLogLocationLine locationLine = new StickLogLocationLine(_docService, _isMetric, this.Id)
            {
                DrawingScale = this.DrawingScale,
                Width = this._configuration.LocationLineWidth,
                X = this.X,
                Y = this.Y,
                Length = this.LocationLineLength,
                Color = this._configuration.LocationLineColor.ConvertToAcadColor(),
            };

            Entity locationLineEnt = locationLine.Render();
            sticklogItems.Add(locationLineEnt);
        }

        //--------------------------------------------------------------------------
        private void RenderWaterTabelLabel(List<Entity> sticklogItems)
        {
            // A depth to water under 0.01 counts as no water level, so no marker is drawn.
            if (_borehole.DepthToWater < 0.01) return;  

            // The marker sits on the log's right edge, at the water depth scaled by the vertical
            // factor below Y.
            double wtlX = this.X + (this._configuration.StickLogWidth * this.DrawingScale / 2.0);
            double wtlY = this.Y - (_borehole.DepthToWater * _verticalScaleFactor);
            Point3d wtPt = new Point3d(wtlX, wtlY, 0.0);

            //"WaterTable" block file must resides in same folder as "LithologicPatterns.dwg" file
            string waterBlock = Path.Combine(_lithologicPatternFilesPath, "WaterTable.dwg");
            // The marker block is loaded from a drawing file in the same folder that was given to
            // the constructor.
            BlockTableRecord watBlock = _docService.GetFileBasedBlockDefFromFilePathandName(waterBlock, OpenMode.ForRead);
            BlockReference wt = _docService.InsertBlock(watBlock, wtPt, 0.0);
            // Metric drawings multiply the drawing scale by 25.4, so scale 20 gives 508; imperial
            // drawings use the drawing scale alone.
            double scalefactor = _isMetric ? _drawingScale * 25.4 : _drawingScale;
            wt.ScaleFactors = new Scale3d(scalefactor);
            sticklogItems.Add(wt);
        }

        //--------------------------------------------------------------------------
        private void TagObject(Entity entity)
        {
            // Writes the log's id into the StickLogId tag on the entity.
            XDataRepository.SetObjectTag(_docService, entity, "StickLogId", this.Id);
        }

        public Group GetAutoCADObjects()
        {
            // Returns null when neither the id lookup nor Render has supplied a group.
            return _stickLogObjectsGroup;
        }
    }
}
