/*
 * Command methods that run stick-log and profile-view operations in the active AutoCAD/Civil 3D
 * drawing, using fixed alignment and profile view names. Each method except InsertSticklog opens a
 * transaction on the active document, makes one or a few service calls, shows any exception
 * through the message helper, and commits in a finally block, so whatever ran before a failure is
 * still committed. The constructor loads application settings as soon as the document service and
 * settings repository are assigned. InsertSticklog remembers its answers in fields and offers them
 * as defaults next time; it builds a borehole stick log, renders it, then moves it so its top-left
 * corner lands on the picked point.
 */
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ApplicationSettings;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Autodesk.GisPlatformSamples.Common;
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.AutoCADPlugin.Tests
{
    public class SticklogProfileTests
    {
        /// <summary>
        /// Held as the concrete ApplicationConfig; InsertSticklog reads
        /// GeologyHatchStyleConfigurationPath from it when loading hatch styles.
        /// </summary>
        private ApplicationConfig _appConfig;
        private AcadDocumentService _docService;
        private AGMBoringRepository _boreholeRepository;
        private ApplicationSettingsRepository _applicationSettingsRepository;
        private LandServices _landServices;
        private MapUtil _mapUtil;
        /// <summary>
        /// Filled by GetApplicationSettings during construction, and stays null if that load
        /// throws.
        /// </summary>
        private IApplicationSettings _applicationSettings;
        BoreholeManager _boreholeManager;
        StickLogFactory _stickLogFactory;
        StickLogDiagramFactory _stickLogDiagramFactory;
        ProfileService _profileService;
        DiagramingService _diagrammingService;
        MapServices _mapServices;
        StratumService _stratumService;
        StratumVisibilityService _stratumVisibilityService;
        /// <summary>
        /// Remembered answers for InsertSticklog: these starting values are the first defaults
        /// offered, and each accepted answer replaces them for the next run.
        /// </summary>
        string _selectedInsertSticklogProjectId = "Evvorix AGS";
        string _selectedInsertSticklogBoreholeId = "BH135";
        string _selectedInsertSticklogGeologyField = "LegendCode";
        string _selectedInsertSticklogAlignmentName = "Alignment - (1)";
        /// <summary>
        /// Point3d.Origin means no location chosen yet: while it equals the origin, no default is
        /// offered, so a point actually picked at 0,0,0 is also treated as unset.
        /// </summary>
        Point3d _selectedInsertSticklogLocation = Point3d.Origin;

        public SticklogProfileTests(
            IApplicationConfig appConfig,
            AcadDocumentService docService,
            AGMBoringRepository boreholeRepository,
            ApplicationSettingsRepository applicationSettingsRepository,
            LandServices landServices,
            BoreholeManager boreholeManager,
            StickLogFactory stickLogFactory,
            StickLogDiagramFactory stickLogDiagramFactory,
            ProfileService profileService,
            DiagramingService diagrammingService,
            MapServices mapServices,
            StratumService stratumService,
            StratumVisibilityService stratumVisibilityService)
        {

            // The cast throws InvalidCastException if a different IApplicationConfig
            // implementation is supplied.
            _appConfig = (ApplicationConfig)appConfig;
            _docService = docService;
            _boreholeRepository = boreholeRepository;
            _mapUtil = new MapUtil();
            _applicationSettingsRepository = applicationSettingsRepository;
            // Must come after _docService and _applicationSettingsRepository are set, because
            // GetApplicationSettings uses both; calling it earlier would dereference null fields.
            GetApplicationSettings();
            _landServices = landServices;
            _boreholeManager = boreholeManager;
            _stickLogFactory = stickLogFactory;
            _stickLogDiagramFactory = stickLogDiagramFactory;
            _profileService = profileService;
            _diagrammingService = diagrammingService;
            _mapServices = mapServices;
            _stratumService = stratumService;
            _stratumVisibilityService = stratumVisibilityService;
        }

        void GetApplicationSettings()
        {
            // The read happens inside a transaction on the active document, and the transaction is
            // committed in finally whether or not the read succeeds.
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    _applicationSettings = _applicationSettingsRepository.GetApplicationSettings();
                }
                catch (Exception ex)
                {
                    // A failed load is only reported to the user, so construction still completes
                    // with _applicationSettings left unset.
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Same call as DeleteStickLogProfile2 except that the third argument is false.
        /// </summary>
        public void SticklogProfileTestCommandsDeleteStickLogProfile1()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // If the service throws, the catch below shows the error and the transaction
                    // is still committed.
                    _profileService.DeleteStickLogProfile("Alignment - (2)", "ProfileView - 2", false);
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void DeleteStickLogProfile2()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // Differs from the previous command only in passing true as the third
                    // argument.
                    _profileService.DeleteStickLogProfile("Alignment - (2)", "ProfileView - 2", true);
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void DeleteOrphanedSticklogObjects()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // Removes the leftover stick-log objects for this alignment and profile view,
                    // then regenerates the drawing view while the transaction is still open.
                    _profileService.DeleteOrphanedStickLogObjects("Alignment - (2)", "ProfileView - 2");
                    _docService.AcadDoc.Editor.Regen();
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void GetProfileViewInsertPoint()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // The profile view is looked up by alignment name and view name, then passed
                    // as an object to the profile service.
                    var profileView = _landServices.GetProfileView("Alignment - (2)", "ProfileView - 2");
                    var p = _profileService.GetProfileViewInsertPoint(profileView);
                    // The point goes to the command line; a lookup failure comes out as an
                    // exception through the catch block instead.
                    _docService.AcadDoc.Editor.WriteMessage("\nProfile view insert point: " + p.ToString());
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void GetProfileViewBounds()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    var bounds = _profileService.GetProfileViewBounds("Alignment - (2)", "ProfileView - 2");
                    // The counter is pre-incremented, so the first point printed is numbered 1,
                    // the second 2, and so on.
                    int i = 0;
                    foreach (var p in bounds)
                        _docService.AcadDoc.Editor.WriteMessage($"\nBound point {++i}: {p.ToString()}");
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void CopyStickLogDiagramTo3D()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // The user picks the entities to copy; the selected object ids are handed to
                    // the profile service along with the fixed alignment and view names.
                    PromptSelectionOptions opts = new PromptSelectionOptions();
                    opts.MessageForAdding = "Select profile objects to copy to 3d:";
                    PromptSelectionResult selRes = _docService.AcadDoc.Editor.GetSelection(opts);
                    // Cancel or an empty selection returns early, but the return sits inside try,
                    // so finally still commits the transaction.
                    if (selRes.Status != PromptStatus.OK)
                        return;
                    ObjectIdCollection entities = new ObjectIdCollection(selRes.Value.GetObjectIds());
                    // The ids are wrapped in an ObjectIdCollection, and the diagram is built left
                    // to right.
                    _profileService.CreateStickLogDiagram3D("Alignment - (2)", "ProfileView - 2", entities, DiagramDirectionType.LeftToRight);
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void Reverse3DStickLogProfileText()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    // Acts on the fixed alignment and profile view; no user input is needed.
                    _profileService.Reverse3DProfileText("Alignment - (2)", "ProfileView - 2");
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        public void CreateStickLogProfile()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    var alignmentName = "Alignment - (2)";
                    var alignment = _landServices.GetAlignment(alignmentName);
                    var profileViewName = "ProfileView - 2";

                    Point3d location;

                    // A view that already exists supplies the insert point; if it is not found,
                    // the user must pick a location, and cancelling that prompt ends the command.
                    var profileView = _landServices.GetProfileView(alignmentName, profileViewName);
                    if (profileView == null)
                    {
                        PromptPointResult ppr = _docService.AcadDoc.Editor.GetPoint( "\nSelect location: ");

                        if (ppr.Status != PromptStatus.OK)
                            return;
                        location = ppr.Value;
                    }
                    else
                    {
                        location = _profileService.GetProfileViewInsertPoint(profileView);
                    }

                    var groupName = "GM - Selected Subsurface Profile Points";
                    // The boring-id-to-CogoPoint lookup for this point group supplies the
                    // elevation range of the profile.
                    var group = _landServices.PointGroupManager.GetPointGroup(groupName);

                    var dic = _landServices.PointGroupManager.GetBoringIdCogoPointLookup(group);

                    // -9999 is a sentinel for no point seen yet; if the group has no points, both
                    // limits stay -9999 and are passed on as they are.
                    double minElevation = -9999, maxElevation = -9999, height;
                    foreach (var kv in dic)
                    {
                        var cogoPoint = kv.Value;
                        // Each point's bottom elevation is its Elevation minus ScaleZ. For
                        // example, points (Elevation 100, ScaleZ 20) and (95, 30) give bottoms 80
                        // and 65, so maxElevation = 100 and minElevation = 65.
                        height = cogoPoint.Elevation - cogoPoint.ScaleZ;

                        // The first point sets both limits; each later point can only raise the
                        // top or lower the bottom.
                        if (minElevation == -9999)
                        {
                            maxElevation = cogoPoint.Elevation;
                            minElevation = height;
                        }
                        else
                        {
                            if (cogoPoint.Elevation > maxElevation)
                                maxElevation = cogoPoint.Elevation;
                            if (height < minElevation)
                                minElevation = height;
                        }

                    }


                    // Stratum and water table profiles are turned on with a vertical exaggeration
                    // of 4, inside the elevation range found above.
                    var config = new StickLogConfiguration();
                    config.StratumProfiles = true;
                    config.WaterTableProfile = true;
                    config.VerticalExaggeration = 4;
                    config.MinElev = minElevation;
                    config.MaxElev = maxElevation;

                    // The profile covers the whole alignment, from StartingStation to
                    // EndingStation, and is named after the fixed profile view.
                    var diagram = _profileService.CreateStickLogProfile(location, alignment, profileViewName, alignment.StartingStation, alignment.EndingStation,
                        "GM - Top Surface", config, null);
                }
                catch (Exception ex)
                {
                    CommonUI.MessageHelper.ShowException(ex);
                }
                finally
                {
                    transaction.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// The transaction and a document lock are held together, and there is no try/catch, so
        /// exceptions reach the caller. Any early return leaves without reaching CommitTransaction.
        /// </summary>
        public void InsertSticklog()
        {
            using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = _docService.AcadDoc.LockDocument())
            {
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

                PromptPointOptions ptOptions = new PromptPointOptions("\nSelect location: ");
                // Once a location has been chosen, the prompt shows it to two decimals and accepts
                // Enter. For example, (12.345, 6.7) appears as <12.35,6.70>.
                if (_selectedInsertSticklogLocation != Point3d.Origin)
                {
                    var selectedPoint = $"{_selectedInsertSticklogLocation.X.ToString("0.00")},{_selectedInsertSticklogLocation.Y.ToString("0.00")}";
                    ptOptions.Message = $"\nSelect location <{selectedPoint}>: ";
                    ptOptions.AllowNone = true;
                }
                PromptPointResult ptResult = _docService.AcadDoc.Editor.GetPoint(ptOptions);
                // Status None means the user pressed Enter on the default, which keeps the stored
                // location; any other non-OK status cancels the command.
                if (ptResult.Status != PromptStatus.None)
                {
                    if (ptResult.Status != PromptStatus.OK)
                        return;
                    _selectedInsertSticklogLocation = ptResult.Value;
                }
                PromptStringOptions stringOptions = new PromptStringOptions("\nProject Id: ");
                stringOptions.AllowSpaces = true;
                // With UseDefaultValue set, pressing Enter returns the remembered project id as
                // the result.
                if (!string.IsNullOrWhiteSpace(_selectedInsertSticklogProjectId))
                {
                    stringOptions.DefaultValue = _selectedInsertSticklogProjectId;
                    stringOptions.UseDefaultValue = true;
                }

                PromptResult pr = ed.GetString(stringOptions);
                if (pr.Status != PromptStatus.OK || string.IsNullOrWhiteSpace(pr.StringResult))
                    return;

                // The id is checked in the repository before it is stored, so an unknown project
                // is never offered as the next default.
                if (_boreholeRepository.GetProject(pr.StringResult) == null)
                {
                    ed.WriteMessage($"\nProject '{pr.StringResult}' does not exist in the database.");
                    return;
                }
                _selectedInsertSticklogProjectId = pr.StringResult;

                stringOptions = new PromptStringOptions("\nBorehole Number: ");
                stringOptions.AllowSpaces = true;
                if (!string.IsNullOrWhiteSpace(_selectedInsertSticklogBoreholeId))
                {
                    stringOptions.DefaultValue = _selectedInsertSticklogBoreholeId;
                    stringOptions.UseDefaultValue = true;
                }

                pr = ed.GetString(stringOptions);
                if (pr.Status != PromptStatus.OK || string.IsNullOrWhiteSpace(pr.StringResult))
                    return;

                // The borehole is looked up under the project id just accepted; only a borehole
                // that is found is remembered as the next default.
                var borehole = _boreholeRepository.GetBorehole(_selectedInsertSticklogProjectId, pr.StringResult);
                if (borehole == null)
                {
                    ed.WriteMessage($"\nBorehole '{pr.StringResult}' does not exist in the database for project '{_selectedInsertSticklogProjectId}'.");
                    return;
                }
                _selectedInsertSticklogBoreholeId = pr.StringResult;

                // Each keyword label maps to a stratum field name; the default branch leaves the
                // previous field unchanged.
                PromptKeywordOptions keywordOptions = new PromptKeywordOptions("\nGeology field: ");
                keywordOptions.Keywords.Add("LC - legend code");
                keywordOptions.Keywords.Add("GC1 - geology code 1");
                keywordOptions.Keywords.Add("GC2 - geology code 2");
                keywordOptions.Keywords.Add("BGS - bgs code");
                keywordOptions.Keywords.Default = "LC - legend code";
                pr = ed.GetKeywords(keywordOptions);
                if (pr.Status != PromptStatus.OK)
                    return;
                switch (pr.StringResult)
                {
                    case "LC - legend code":
                        _selectedInsertSticklogGeologyField = "LegendCode";
                        break;
                    case "GC1 - geology code 1":
                        _selectedInsertSticklogGeologyField = "GeologyCode1";
                        break;
                    case "GC2 - geology code 2":
                        _selectedInsertSticklogGeologyField = "GeologyCode2";
                        break;
                    case "BGS - bgs code":
                        _selectedInsertSticklogGeologyField = "BGSCode";
                        break;
                    default:
                        break;
                }
                stringOptions = new PromptStringOptions("\nAlignment name: ");
                stringOptions.AllowSpaces = true;
                if (!string.IsNullOrWhiteSpace(_selectedInsertSticklogAlignmentName))
                {
                    stringOptions.DefaultValue = _selectedInsertSticklogAlignmentName;
                    stringOptions.UseDefaultValue = true;
                }

                pr = ed.GetString(stringOptions);
                if (pr.Status != PromptStatus.OK || string.IsNullOrWhiteSpace(pr.StringResult))
                    return;
                // The entered name is remembered whether or not an alignment is found for it.
                Alignment alignment = _landServices.GetAlignment(pr.StringResult);
                _selectedInsertSticklogAlignmentName = pr.StringResult;

                var config = new GeologyHatchStyleConfiguration(_docService, _appConfig.GeologyHatchStyleConfigurationPath);
                // Hatch styles load from the configured file path, and any load errors are
                // combined into one exception that ends the command uncommitted.
                config.LoadFromFile(true);

                if(config.Errors.Count > 0)
                    throw new Exception(config.GetErrorMessage());
                // The strata get hatch styles from the lookup for the chosen geology field, with
                // the configured default style also supplied.
                borehole.AssignHatchStylesToStrata(_selectedInsertSticklogGeologyField, config.HatchStyleLookup, config.DefaultHatchStyle);

                var slocation = new StickLogLocation();
                slocation.XCoord = _selectedInsertSticklogLocation.X;
                slocation.YCoord = _selectedInsertSticklogLocation.Y;
                // The vertical range runs from the borehole collar elevation down by its total
                // depth. For example, elevation 50 and depth 12 give a range of 38 to 50.
                var maxElev = borehole.Location.Elevation;
                var minElev = maxElev - borehole.TotalDepth;

                // A narrow log with most annotations hidden; only material names are shown, and
                // stratum and water table profiles are off.
                var slogConfig = new StickLogConfiguration
                {
                    ProfileGeologyField = _selectedInsertSticklogGeologyField,
                    AxisSpacing = 0.025,
                    AxisTickLabelHeight = 0.05,
                    BlowCountVisible = false,
                    GridLinesVisible = false,
                    LocationLabelVisible = false,
                    LocationLineVisible = false,
                    LocationLineWidth = 0.025,
                    MaterialColorVisible = false,
                    MaterialDepthVisible = false,
                    MaterialLabelHeight = 0.1,
                    MaterialLabelSpace = 0.05,
                    MaterialNameVisible = true,
                    MaterialSymbolVisible = false,
                    MaxElev = maxElev,
                    MinElev = minElev,
                    NValueVisible = false,
                    SampleCodeVisible = false,
                    SolidFilledStrata = false,
                    StickLogLabelHeight = 0.1,
                    StickLogWidth = 0.4,
                    StratumProfiles = false,
                    StratumType = StratumType.Stratum,
                    VerticalExaggeration = 4,
                    WaterContentVisible = false,
                    WaterTableLevelVisible = false,
                    WaterTableProfile = false,
                };

                // Scale factors and configuration are set before Render, which draws the log; the
                // AutoCAD objects are read only after that.
                var stickLog = _stickLogFactory.CreateStickLog(_selectedInsertSticklogBoreholeId, "blah", borehole);
                stickLog.DrawingScale = _landServices.GetDrawingScale();
                stickLog.VerticalScaleFactor = 2;
                stickLog.SetConfiguration(slogConfig);
                stickLog.Render();
                var dboGroup = stickLog.GetAutoCADObjects();
                var groupExtents = new Extents3d();
                var groupEntities = new List<Entity>();
                // The extents of every rendered entity are merged, so groupExtents bounds the
                // whole stick log.
                var entityIds = dboGroup.GetAllEntityIds();
                foreach (var id in entityIds)
                {
                    var entity = (Entity)id.GetObject(OpenMode.ForRead, false);
                    groupEntities.Add(entity);
                    groupExtents.AddExtents(entity.GeometricExtents);
                }
                // The reference point is the top-left corner of the combined extents at Z 0. For
                // example, extents (10,5)-(14,25) and a picked point (100,200) give reference
                // (10,25) and a displacement of (90,175).
                var groupReferencePoint = new Point3d(groupExtents.MinPoint.X, groupExtents.MaxPoint.Y, 0);
                var groupTransform = Matrix3d.Displacement(groupReferencePoint.GetVectorTo(_selectedInsertSticklogLocation));
                // The same displacement is applied to every entity, so the log moves as one piece
                // with its layout unchanged.
                foreach (var entity in groupEntities)
                {
                    entity.TransformBy(groupTransform);
                }

                // Reached only after every prompt, lookup and the placement succeed; the commit
                // makes the new stick log part of the drawing.
                transaction.CommitTransaction();
            }
        }
    }
}
