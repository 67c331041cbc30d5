/*
 * Draws a standalone 2D stick log for one borehole straight into the drawing. For each stratum it
 * draws an outline rectangle, a hatch when the stratum is tall enough, and optional name and
 * bottom-depth labels, all hung below the insertion point. Render reads the drawing scale and
 * settings into fields, then RenderGeologyHatching appends the entities and collects them in
 * _stickLogItems. Render then puts every item on one layer, rotates the items about the insertion
 * point and appends them to the group the caller passed in. The class only appends to that group;
 * it never creates or registers one.
 */
using GeometryExtensions;
using Belretec.Dalretro.Domain;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.CADServices
{
    public class StickLog2D
    {
        private AcadDocumentService _docService;
        private LandServices _landServices;

        /// <summary>
        /// Top centre of the log, and the pivot for the rotation.
        /// </summary>
        private Point3d _insertPt;
        private Borehole _borehole;
        private StickLog2DSettings _settings;
        private Group _stickLogObjectsGroup;

        //These get initialized in the Render method
        private List<Entity> _stickLogItems;
        /// <summary>
        /// Read from LandServices each time Render runs, so a changed drawing scale takes effect on
        /// the next render.
        /// </summary>
        private double _drawingScale;
        private double _width;
        /// <summary>
        /// Multiplies depths into Y offsets; unlike the width, it is not multiplied by the drawing
        /// scale.
        /// </summary>
        private double _verticalExag;

        //---------------------------------------------------------------------------
        public StickLog2D(LandServices landServices, Borehole borehole, Point3d insertPt, StickLog2DSettings stickLogSettings, Group group)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _insertPt = insertPt;
            _borehole = borehole;
            _settings = stickLogSettings;
            _stickLogObjectsGroup = group;
            _stickLogItems = new List<Entity>();
        }

        //---------------------------------------------------------------------------
        public bool Render()
        {
            _drawingScale = _landServices.GetDrawingScale();
            // A width setting of 2 at drawing scale 20 gives a log 40 units wide.
            _width = (double)_settings.Width.Value * _drawingScale;
            _verticalExag = (double)_settings.VerticalExaggeration.Value;

            ObjectId layer = _docService.GetLayerId("GM-STICKLOG-2D", true);

            List<StratumDefinition> stratumData = _borehole.GetStrataByFieldName(_settings.GeologyField).ToList();
            // With no strata for the field, nothing is drawn and the group is left untouched.
            if (stratumData.Count == 0)
                return false;

            RenderGeologyHatching(stratumData);

            // The setting is in degrees; 90 becomes about 1.5708 radians.
            double rads = (double)_settings.Rotation.Value * Math.PI / 180.0;
            Matrix3d rotationMatrix = Matrix3d.Rotation(rads, Vector3d.ZAxis, _insertPt);
            
            //Put them on the layer, rotate them and add them to the group.
            foreach (Entity ent in _stickLogItems)
            {
                ent.LayerId = layer;

                if ( Math.Abs(rads) > 0.001 )  //hypothetically, it works but this prevents unecessary transform.
                {
                    ent.TransformBy(rotationMatrix);
                }
            }

            // Items join the group only after they are on the layer and rotated.
            ObjectId[] ids = _stickLogItems.Select(o => o.ObjectId ).ToArray();
            _stickLogObjectsGroup.Append(new ObjectIdCollection(ids));

            return true;
        }

        //---------------------------------------------------------------------------
        private void RenderGeologyHatching(List<StratumDefinition> stratumData)
        {
            // Top-left corner of the log, half the width left of the insertion point.
            Point3d ul = new Point3d(_insertPt.X - (_width / 2.0), //X location
                                  _insertPt.Y,                   //y location
                                  0.0);                          //z 

            //puts the height of the text relative to the drawing scale
            double height = (double)_settings.GeologyLabelHeight.Value * _drawingScale;
            // Half the text height is used as the gap between a label and the rectangle.
            double heightOffset = height / 2.0;

            double depthHeight = (double)_settings.DepthLabelHeight.Value * _drawingScale;
            double depHeightOffset = depthHeight / 2.0;

            TextStyleTableRecord textStyle = _docService.GetTextStyle("GM - Annotative");

            
            foreach (StratumDefinition stratum in stratumData)
            {
                // With TopDepth 1, BottomDepth 3 and exaggeration 5, ty is Y-5, by is Y-15 and h
                // is 10.
                double ty = ul.Y - ((stratum.TopDepth - 0.0) * _verticalExag);
                double by = ul.Y - ((stratum.BottomDepth - 0.0) * _verticalExag);
                double h = ty - by;

                Point3d p1 = new Point3d(ul.X, ty, ul.Z);
                Rectangle rect = new Rectangle(_width, h);
                var polyAndUL = rect.CreatePolyline(_docService, p1.Convert2d());
                Polyline poly = polyAndUL.Item1;
                // Each outline is appended and kept, even for a zero-height stratum that gets no
                // hatch.
                _docService.AppendEntity(poly);
                _stickLogItems.Add(poly);

                //we can't create a hatch if the polyline has an area of zero.
                if ( h >= 0.1)
                {
                    Hatch hatch = GeologyHatchingService.RenderHatch(_docService,
                                                                     null,
                                                                     poly,
                                                                     stratum.HatchStyle,
                                                                     _drawingScale);
                    // The hatch service can return null; only a real hatch is collected for the
                    // layer, rotation and group steps.
                    if (hatch != null)
                    {
                        _stickLogItems.Add(hatch);
                    }
                }

                if (_settings.GeologyLabelVisible)
                {
                    //place it beside the middle of the right edge, slightly to the right.
                    Point3d labelLocation = polyAndUL.Item2.Convert3d().Add(Vector3d.XAxis * heightOffset);

                    DBText text = new DBText
                    {
                        Position = labelLocation,
                        Height = height,

                        TextString = stratum.Name,
                        Justify = AttachmentPoint.MiddleLeft,
                        TextStyleId = textStyle.ObjectId,
                    };
                    // With a justification other than left, DBText is placed by its
                    // AlignmentPoint, so the alignment point is set to the same spot.
                    text.AlignmentPoint = labelLocation;

                    _docService.AppendEntity(text);
                    _stickLogItems.Add(text);
                }

                //depth labels 
                if (_settings.DepthLabelVisible)
                {
                    //place it near the lower left corner, but slightly left.
                    Point3d depthLabelLocation = poly.GeometricExtents.MinPoint
                        .Subtract(Vector3d.XAxis * depHeightOffset); //should give a slight buffer zone

                    // The depth label is placed at the rectangle's lower-left extent, shifted left
                    // by half its text height and right-justified so it ends there. It shows
                    // BottomDepth unscaled with two decimals, so 3 becomes "3.00".
                    DBText text = new DBText
                    {
                        Position = depthLabelLocation,
                        Height = depthHeight,

                        TextString = stratum.BottomDepth.ToString("0.00"),
                        Justify = AttachmentPoint.MiddleRight,
                        TextStyleId = textStyle.ObjectId,
                    };
                    text.AlignmentPoint = depthLabelLocation;

                    _docService.AppendEntity(text);
                    _stickLogItems.Add(text);
                }

            }
        }


        //---------------------------------------------------------------------------
        private void RenderAxes(List<Entity> sticklogItems)
        {
        }
    }
}
