/*
 * Builds and manages stick log diagrams drawn on a profile view along an alignment. Borehole plan
 * coordinates are converted into the project's coordinate system by CoordinateTransformer and
 * projected onto the diagram. They are then turned into ProfileStickLog objects, with header text
 * lines and sample axes, through the injected factories. CreateStickLogDiagram also spaces the
 * sticks so each takes half the gap to its neighbours; AddBoreholesToStickLogDiagram adds sticks
 * to an existing diagram without that spacing. Visibility works only through layers: hiding moves
 * a stick log's group entities onto GM-STICKLOG-HIDDEN, and showing moves them to
 * GM-PROF-STICKLOG-2D.
 */
namespace Belretec.Dalretro.CADServices
{
    using Belretec.Dalretro.Domain;
    using Belretec.Dalretro.Domain.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using BlockReference = Autodesk.AutoCAD.DatabaseServices.BlockReference;
    using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
    using Group = Autodesk.AutoCAD.DatabaseServices.Group;
    using ResultBuffer = Autodesk.AutoCAD.DatabaseServices.ResultBuffer;
    using TypedValue = Autodesk.AutoCAD.DatabaseServices.TypedValue;

    public class DiagramingService
    {
        private AcadDocumentService _docService;
        private IApplicationConfig _appConfig;
        private StickLogFactory _stickLogFactory;
        private StickLogDiagramFactory _diagramFactory;
        private MapServices _mapServices;
        private DebugLogger _logger;

        /// <summary>
        /// Only stores the collaborators; nothing is created or opened here.
        /// </summary>
        public DiagramingService(AcadDocumentService docService, IApplicationConfig appConfig,
            StickLogFactory stickLogFactory, StickLogDiagramFactory diagramFactory, MapServices mapServices, DebugLogger logger)
        {
            _docService = docService;
            _appConfig = appConfig;
            _stickLogFactory = stickLogFactory;
            _diagramFactory = diagramFactory;
            _mapServices = mapServices;
            _logger = logger;
        }


        /// <summary>
        /// Creates a stick log object only if you pass a location. If you do not pass a location it will return null.
        /// </summary>
        /// <param name="alignmentName"></param>
        /// <param name="profileViewName"></param>
        /// <param name="borehole"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public ProfileStickLog CreateStickLog(string alignmentName, string profileViewName, Borehole borehole, StickLogLocation location)
        {
            // The factory builds the stick log for the borehole. Position and side widths are then
            // copied from location, which is dereferenced and so must be supplied.
            ProfileStickLog stickLog = _stickLogFactory.CreateStickLog(alignmentName, profileViewName, borehole);
            
            stickLog.X = location.XCoord;
            stickLog.Y = location.YCoord;
            stickLog.LeftWidth = location.leftWidth;
            stickLog.RightWidth = location.rightWidth;

            return stickLog;
        }

        /// <summary>
        /// Looks up the diagram already stored for this alignment and profile view pair through the
        /// diagram factory; it does not create one.
        /// </summary>
        public StickLogDiagram GetStickLogDiagram(string alignmentName, string profileViewName)
        {
            return _diagramFactory.GetExistingDiagram(alignmentName, profileViewName);
        }

        /// <summary>
        /// Returns the diagram together with the boreholes whose positions could not be projected
        /// onto it. The work runs in three passes: project every borehole, space the projected
        /// sticks along X, then build and add one stick log per projected borehole.
        /// </summary>
        public (StickLogDiagram stickLogDiagram, List<Borehole> boreholesBeyondEndsOfAlignment) CreateStickLogDiagram(List<Borehole> boreholes, 
            string csCode, string alignmentName, string profileViewName, StickLogConfiguration config, double drawingScale,
            Matrix3d? displacement)
        {
            _logger.LogMethod(MethodInfo.GetCurrentMethod(), true);
            _logger.LogInfo($"CreateDiagram({alignmentName})");
            var stickLogDiagram = _diagramFactory.CreateDiagram(alignmentName, profileViewName);
            stickLogDiagram.StickLogConfiguration = config;
            stickLogDiagram.LegendScaleFactor = drawingScale;

            var boreholesNotDrawn = new List<Borehole>();
            _logger.LogInfo($"new CoordinateTransformer({csCode})");
            // csCode names the system the borehole coordinates are stored in. If it matches the
            // project system, or either system is unknown, coordinates pass through unchanged.
            var transformer = new CoordinateTransformer(_mapServices.CoordinateSystemManager, csCode);
           
            if (stickLogDiagram != null)
            {
                _logger.LogInfo("get the sticklogs in order from left to right");
                var orderedStickLogs = new List<(Double, StickLogLocation)>();
                var stickLogLocations = new Dictionary<string, StickLogLocation>();
                foreach (var borehole in boreholes)
                {
                    Location location = borehole.Location;
                    var xy = transformer.Transform(location.X, location.Y);
                    bool projectionSuccess;
                    // A failed projection sends the borehole to the returned list, and no stick
                    // log is made for it.
                    Point2dProjection projection = stickLogDiagram.GetProjectedPoint(xy.X, xy.Y, location.Elevation, out projectionSuccess);
                    if (projectionSuccess)
                    {
                        // apply the displacement vector to account for diagram scale/elev ratio
                        if (displacement != null)
                        {
                            var pt = new Point3d(projection.X, projection.Y, 0);
                            var deltaPt = pt.TransformBy(displacement.Value);
                            projection.X = deltaPt.X;
                            // we don't change the Y because we need it to stay in position along the alignment
                        }

                        var stickLogLoc = new StickLogLocation
                                              {
                                                  XCoord = projection.X,
                                                  YCoord = projection.Y,
                                                  PerpendicularOffset = projection.Offset
                                              };

                        orderedStickLogs.Add((stickLogLoc.XCoord, stickLogLoc));
                        // BoringId is the key that ties the three passes together, so ids must be
                        // unique: Dictionary.Add throws ArgumentException on a duplicate.
                        stickLogLocations.Add(borehole.BoringId, stickLogLoc);
                    }
                    else
                    {
                        boreholesNotDrawn.Add(borehole);
                    }
                }

                // OrderBy is lazy and is enumerated again by First and Last below. Each element
                // holds the same StickLogLocation object, so widths written through it are the
                // ones later read back from stickLogLocations.
                var sortedStickLogs = orderedStickLogs.OrderBy(o => o.Item1);
                _logger.LogInfo("calculate the distance between each sticklog");
                StickLogLocation lastStickLog = null;
                foreach(var stickLog in sortedStickLogs)
                {
                    var curStickLog = stickLog.Item2;
                    if (lastStickLog != null)
                    {
                        // Neighbours split the gap evenly. Sticks at X 100 and 140 give 20 to the
                        // right width of the first and to the left width of the second.
                        var halfWidth = Math.Abs(curStickLog.XCoord - lastStickLog.XCoord) / 2;
                        lastStickLog.rightWidth = halfWidth;
                        curStickLog.leftWidth = halfWidth;
                    }
                    lastStickLog = curStickLog;
                }

                _logger.LogInfo("set the left width of the first sticklog and the right width of the last sticklok");
                Double startX = 0;
                Double startY = 0;
                Double endX = 0;
                Double endY = 0;

                // Only the X values are used. They mark the diagram's horizontal start and end,
                // found at elevation 0 at the view's first and last station.
                stickLogDiagram.ProfileView.FindXYAtStationAndElevation(stickLogDiagram.ProfileView.StationStart, 0, ref startX, ref startY);
                stickLogDiagram.ProfileView.FindXYAtStationAndElevation(stickLogDiagram.ProfileView.StationEnd, 0, ref endX, ref endY);

                // This guard keeps First and Last from throwing when no borehole projected.
                if (orderedStickLogs.Count > 0) 
                {
                    //set the left width of the first sticklog.
                    _logger.LogInfo("set the left width of the first sticklog");
                    var firstStickLog = sortedStickLogs.First().Item2;
                    // Example: a first stick at X 130 with startX 100 and right width 20 gets left
                    // width 20; with right width 40 it would be capped to 30.
                    var alignmentDistance = Math.Abs(firstStickLog.XCoord - startX);
                    // The first stick's left width is its right width, capped by the distance to
                    // the view start. With a single stick, only the distance to the view start applies.
                    firstStickLog.leftWidth = (orderedStickLogs.Count > 1 && firstStickLog.rightWidth < alignmentDistance) ? firstStickLog.rightWidth : alignmentDistance;
               
                    //set the right width of the last stickLog.
                    _logger.LogInfo(" set the right width of the last sticklog");
                    var lastStickLogTemp = sortedStickLogs.Last().Item2;
                    alignmentDistance = Math.Abs(lastStickLogTemp.XCoord - endX);
                    // The last stick's right width is its left width, capped by the distance to
                    // the view end. With one stick at X 130 and a view from 100 to 200, the left
                    // width is 30 and the end is 70 away, so the right width is 30.
                    lastStickLogTemp.rightWidth = (lastStickLogTemp.leftWidth < alignmentDistance) ? lastStickLogTemp.leftWidth : alignmentDistance;
                }

                // With one decimal digit, the "N" format prints the offset with group separators,
                // so 1234.56 becomes 1,234.6.
                var culture = new CultureInfo("en-US", false).NumberFormat;
                culture.NumberDecimalDigits = 1;
                _logger.LogInfo("create the sticklogs for each borehole");
                foreach (var borehole in boreholes)
                {
                    // Boreholes that failed projection have no entry and are skipped here.
                    if (stickLogLocations.ContainsKey(borehole.BoringId))
                    {
                        var location = stickLogLocations[borehole.BoringId];
                        _logger.LogInfo($"CreateStickLog({borehole.BoringId})");
                        var stickLog = CreateStickLog(alignmentName, profileViewName, borehole, location);
                        stickLog.DrawingScale = drawingScale;
                        _logger.LogInfo("create header");
                        // Text heights are the configured heights multiplied by the drawing scale,
                        // so 2.5 at scale 10 gives 25.
                        stickLog.Header.AddTextLine(borehole.BoringId, config.StickLogLabelHeight * drawingScale);
                        // The elevation uses the current culture's default number formatting,
                        // unlike the offset, which uses the en-US format above.
                        stickLog.Header.AddTextLine($"El:{borehole.Location.Elevation}", config.StickLogLabelHeight * drawingScale);
                        if (config.LocationLabelVisible)
                        {
                            stickLog.Header.AddTextLine($"Offset {location.PerpendicularOffset.ToString("N", culture)}", config.StickLogLabelHeight * drawingScale);
                        }
                        stickLog.X = location.XCoord;
                        stickLog.Y = location.YCoord;
                        // add blow count axis on the configured side
                        _logger.LogInfo("add blow counts");
                        if (config.BlowCountVisible)
                        {
                            // Inside this branch BlowCountVisible is true, so the axis is always
                            // created visible; the configured side decides where it goes.
                            StickLogAxis axis = CreateBlowCountAxis(stickLog, borehole, config.SamplesAxisPosition, config.BlowCountVisible);
                            axis.Title = "BC";
                            axis.TickLabelHeight = config.AxisTickLabelHeight;
                            axis.TickLength = config.AxisTickLength;
                            axis.Spacing = config.AxisSpacing;
                        }
                        
                        // add sample type axis
                        _logger.LogInfo("add sample types");
                        if (config.SampleTypeVisible)
                        {
                            StickLogAxis stAxis = CreateSampleTypeAxis(stickLog, borehole, config.SamplesAxisPosition, config.SampleTypeVisible);
                            stAxis.Title = "ST";
                            stAxis.TickLabelHeight = config.AxisTickLabelHeight;
                            stAxis.TickLength = config.AxisTickLength;
                            stAxis.Spacing = config.AxisSpacing;
                        }
                        
                        // The location line length is the negated perpendicular offset from the
                        // projection.
                        stickLog.LocationLineLength = -location.PerpendicularOffset;
                        _logger.LogInfo("add sticklog to diagram");
                        stickLogDiagram.AddStickLog(stickLog);
                    }
                }
            }
            _logger.LogMethod(MethodInfo.GetCurrentMethod(), false);
            return (stickLogDiagram, boreholesNotDrawn);
        }

        /// <summary>
        /// Adds sticks to an existing diagram by a lighter path than CreateStickLogDiagram. There
        /// is no displacement and no width spacing, and boreholes that fail projection are dropped
        /// without being reported. The blow count axis is always added on the left, with
        /// config.BlowCountVisible deciding its visibility, and no sample type axis is added. Each
        /// stick log is rendered as soon as it joins the diagram.
        /// </summary>
        public void AddBoreholesToStickLogDiagram(string alignmentName, string profileViewName,
                StickLogDiagram diagram, List<Borehole> boreholes, string csCode, StickLogConfiguration config, double scaleFactor)
        {
            diagram.StickLogConfiguration = config;
            diagram.LegendScaleFactor = scaleFactor;
            var transformer = new CoordinateTransformer(_mapServices.CoordinateSystemManager, csCode);
            if (diagram != null)
            {
                // determine locations of the sticklogs
                var stickLogLocations = new Dictionary<string, StickLogLocation>();
                foreach (var borehole in boreholes)
                {
                    Location location = borehole.Location;
                    var xy = transformer.Transform(location.X, location.Y);
                    bool projectionSuccess;
                    Point2dProjection projection = diagram.GetProjectedPoint(xy.X, xy.Y, location.Elevation, out projectionSuccess);
                    if (projectionSuccess)
                    {
                        var stickLogLoc = new StickLogLocation
                                              {
                                                  XCoord = projection.X,
                                                  YCoord = projection.Y,
                                                  PerpendicularOffset = projection.Offset
                                              };

                        // The same unique BoringId rule applies here.
                        stickLogLocations.Add(borehole.BoringId, stickLogLoc);
                    }
                }

                var culture = new CultureInfo("en-US", false).NumberFormat;
                culture.NumberDecimalDigits = 1;
                foreach (var borehole in boreholes)
                {
                    if (stickLogLocations.ContainsKey(borehole.BoringId))
                    {
                        var location = stickLogLocations[borehole.BoringId];
                        var stickLog = CreateStickLog(alignmentName, profileViewName, borehole, location);
                        stickLog.DrawingScale = scaleFactor;
                        stickLog.Header.AddTextLine(borehole.BoringId, config.StickLogLabelHeight * scaleFactor);
                        stickLog.Header.AddTextLine($"El:{borehole.Location.Elevation}", config.StickLogLabelHeight * scaleFactor);
                        if (config.LocationLabelVisible)
                        {
                            stickLog.Header.AddTextLine($"Offset {location.PerpendicularOffset.ToString("N", culture)}", config.StickLogLabelHeight * scaleFactor);
                        }
                        stickLog.X = location.XCoord;
                        stickLog.Y = location.YCoord;
                        StickLogAxis axis = CreateBlowCountAxis(stickLog, borehole, AxisSide.Left, config.BlowCountVisible);
                        axis.Title = "BC";
                        axis.TickLabelHeight = config.AxisTickLabelHeight;
                        axis.TickLength = config.AxisTickLength;
                        axis.Spacing = config.AxisSpacing;
                        stickLog.LocationLineLength = -location.PerpendicularOffset;
                        diagram.AddStickLog(stickLog);
                        // Render is called after AddStickLog, so the stick log is already part of
                        // the diagram when it is drawn.
                        stickLog.Render();
                    }
                }
            }
        }


        /// <summary>
        /// Collects one value per sample with a non-blank SampleType, each spanning that sample's
        /// top to bottom depth, and adds them as an axis titled ST. Samples with blank types are
        /// left out.
        /// </summary>
        public StickLogAxis CreateSampleTypeAxis(ProfileStickLog stickLog, Borehole borehole, AxisSide position, Boolean visible)
        {
            var stickLogValues = new List<StickLogValue>();
            var samples = borehole.Samples;
            foreach (var sample in samples)
            {
                var value = sample.SampleType;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    stickLogValues.Add(new StickLogValue(sample.TopDepth, sample.BottomDepth, value));
                }
            }
            var axis = stickLog.AddAxis("ST", stickLogValues, position, visible);
            return axis;
        }

        /// <summary>
        /// Works like the sample type axis but reads BlowCount, which is a string here, and titles
        /// the axis BC.
        /// </summary>
        public StickLogAxis CreateBlowCountAxis(ProfileStickLog stickLog, Borehole borehole, AxisSide position, Boolean visible)
        {
            var stickLogValues = new List<StickLogValue>();
            var samples = borehole.Samples;
            foreach (var sample in samples)
            {
                var value = sample.BlowCount;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    stickLogValues.Add(new StickLogValue(sample.TopDepth, sample.BottomDepth, value));
                }
            }
            var axis = stickLog.AddAxis("BC", stickLogValues, position, visible);
            return axis;
        }

        /// <summary>
        /// Recognises stick log blocks by their name prefix and reads the xdata stored under the
        /// application name. Exactly three values are expected: the registered application name, a
        /// string key starting with StickLogId, and the id itself, which the stick log factory
        /// resolves. Any other shape returns null.
        /// </summary>
        public ProfileStickLog GetStickLogFromBlockReference(BlockReference blkRef)
        {
            ProfileStickLog pStickLog = null;
            if (blkRef.Name.StartsWith("GM - StickLog - "))
            {
                using (ResultBuffer rb = (blkRef as DBObject).GetXDataForApplication("AutodeskGeotechnicalModeler"))
                {
                    if (rb != null)
                    {
                        var values = rb.AsArray();
                        if (values.Length == 3)
                        {

                            TypedValue xKeyType = values[1];
                            TypedValue xValueType = values[2];
                            if (xKeyType.TypeCode == (int)DxfCode.ExtendedDataAsciiString &&
                            (xKeyType.Value as string).StartsWith("StickLogId"))
                            {
                                string id = xValueType.Value as string;
                                pStickLog = this.GetExistingStickLog(id);
                            }
                        }
                    }
                }
            }
            return pStickLog;
        }

        public ProfileStickLog GetExistingStickLog(string stickLogId)
        {
            return _stickLogFactory.GetStickLog(stickLogId);
        }

        /// <summary>
        /// Moves every entity in the group named by the stick log's id onto the GM-STICKLOG-HIDDEN
        /// layer. The entities stay in the drawing; only their layer changes.
        /// </summary>
        public void HideStickLog(ProfileStickLog stickLog)
        {
            string stickLogId = stickLog.Id;
            var stickLogGroup = _docService.GetGroup(stickLogId);
            var numEnts = stickLogGroup.NumEntities;
            var layerId = _docService.GetLayerId("GM-STICKLOG-HIDDEN", true);

            foreach (var id in stickLogGroup.GetAllEntityIds())
            {
                var ent = (Entity)_docService.GetObject(id, OpenMode.ForWrite, false);
                ent.LayerId = layerId;
            }
        }

        /// <summary>
        /// Scans every group in the document for a StickLogDiagramId tag. In those groups, entities
        /// on the hidden layer move to GM-PROF-STICKLOG-2D whatever layer they had before, and
        /// entities on other layers are left alone.
        /// </summary>
        public void ShowAllStickLogs()
        {
            foreach (var group in _docService.GetGroupLookup().Select(o => o.Value))
            {
                var stickLogDiagramId = XDataRepository.GetObjectTag(_docService, group, "StickLogDiagramId");
                if (stickLogDiagramId != null && stickLogDiagramId != string.Empty)
                {
                    foreach (var id in group.GetAllEntityIds())
                    {
                        // show all the stick logs
                        var ent = (Entity) _docService.GetObject(id, OpenMode.ForWrite, false);
                        if (ent.Layer == "GM-STICKLOG-HIDDEN")
                        {
                            ent.Layer = "GM-PROF-STICKLOG-2D";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any entity of the stick log's group is on the hidden layer. A
        /// missing group, or a group with no such entity, returns false.
        /// </summary>
        public Boolean IsStickLogHidden(ProfileStickLog stickLog)
        {
            string stickLogId = stickLog.Id;
            var stickLogGroup = _docService.GetGroup(stickLogId);
            if (stickLogGroup != null)
            {
                foreach (var id in stickLogGroup.GetAllEntityIds())
                {
                    var ent = (Entity)_docService.GetObject(id, OpenMode.ForWrite, false);
                    if (ent.Layer == "GM-STICKLOG-HIDDEN")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
