/*
 * Drives a WinForms dialog that builds borehole stick-log subsurface profiles along a Civil 3D
 * alignment, sitting between the view interface and the drawing services. Every public action that
 * touches the drawing follows the same shape: start a transaction on the active document, lock it,
 * do the work inside try, show any exception through MessageHelper, and commit in finally. Form
 * load fills the combo boxes, then applies saved application settings, then applies any
 * configuration stored with an existing diagram, so later steps override earlier ones. Creating a
 * profile gathers the selected borehole point group, turns the view's fields into a
 * StickLogConfiguration, draws the profile view and then the stick-log diagram. Dialog values flow
 * three ways: view to saved application settings, saved settings to view, and view to or from a
 * diagram's StickLogConfiguration.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Colors;
using Autodesk.GisPlatformSamples.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles
{
    /// <summary>
    /// Presenter for the subsurface profile dialog; the drawing, repository and settings fields
    /// assigned in the constructor but not declared here (_docService, _boreholeRepository,
    /// _landServices, _boreholeManager, _mapServices, _applicationSettingsRepository,
    /// _applicationSettings) come from PresenterBase.
    /// </summary>
    public class SubsurfaceProfilesPresenter : PresenterBase, ISubsurfaceProfilesPresenter
    {
        private ISubsurfaceProfilesView _view;
        private ApplicationConfig _appConfig = null;
        private MapUtil _mapUtil;
        private StickLogDiagramFactory _stickLogDiagramFactory;
        private ProfileService _profileService;
        private DiagramingService _diagrammingService;
        private StratumService _stratumService;
        private StratumVisibilityService _stratumVisibilityService;
        private DebugLogger _logger;

        /// <summary>
        /// Profile view corner points saved by CopySubsurfaceProfileTo3D so the keyword handler can
        /// run a crossing-window selection over them; the value stays from the last copy until the
        /// next copy replaces it.
        /// </summary>
        private Point3dCollection _profileViewBounds = null;

        public SubsurfaceProfilesPresenter(ISubsurfaceProfilesView view,
                                           IApplicationConfig appConfig,
                                           AcadDocumentService docService,
                                           AGMBoringRepository repository,
                                           ApplicationSettingsRepository applicationSettingsRepository,
                                           LandServices landServices,
                                           BoreholeManager boreholeManager,
                                           StickLogDiagramFactory stickLogDiagramFactory,
                                           ProfileService profileService,
                                           DiagramingService diagrammingService,
                                           MapServices mapServices,
                                           StratumService stratumService,
                                           StratumVisibilityService stratumVisibilityService,
                                           DebugLogger logger)
        {
            _view = view;
            // Registers this presenter with the view so the view's events can call back into it.
            _view.SetPresenter(this);
            // The interface is cast to the concrete ApplicationConfig, so passing any other
            // IApplicationConfig implementation throws InvalidCastException here.
            _appConfig = (ApplicationConfig)appConfig;

            _docService = docService;

            _boreholeRepository = repository;
            _mapUtil = new MapUtil();

            // The settings repository is assigned before GetApplicationSettings is called, so that
            // call runs with the repository passed to this constructor already in the field.
            _applicationSettingsRepository = applicationSettingsRepository;
            GetApplicationSettings();

            _landServices = landServices;
            _boreholeManager = boreholeManager;
            _stickLogDiagramFactory = stickLogDiagramFactory;
            _profileService = profileService;
            _diagrammingService = diagrammingService;
            _mapServices = mapServices;
            _stratumService = stratumService;
            _stratumVisibilityService = stratumVisibilityService;
            _logger = logger;
        }

        public string ProjectId
        {
            // Read from _applicationSettings, so it reflects whatever project the loaded settings
            // hold, not a value kept by this presenter.
            get { return _applicationSettings.ProjectId; }
        }

        public bool LoggingEnabled
        {
            // Pass-through to the shared logger, so turning logging off here also turns it off for
            // anyone else holding the same DebugLogger.
            get { return _logger.IsEnabled; }
            set { _logger.IsEnabled = value; }
        }

        public void OnFormLoad()
        {
            // The transaction is opened before the document lock and committed inside the lock's
            // scope, a pattern every drawing action in this class repeats.
            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        _view.IsMetric = _docService.GetIsMetric();
                        // Order matters: PopulateView fills the lists first,
                        // RestoreApplicationSettings then picks saved names from those lists, and
                        // RestoreStickLogDiagramSettings runs last so a saved diagram's own
                        // configuration overrides the general settings.
                        PopulateView(transMgr);
                        RestoreApplicationSettings(transMgr);
                        RestoreStickLogDiagramSettings(transMgr);
                        _view.EnableControls();
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        // Commit runs even after an exception, so any partial changes made before
                        // the failure are kept rather than rolled back.
                        transMgr.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the project id, the geology field counts and the surface, alignment and profile
        /// view lists; it selects nothing itself, which is left to the restore steps.
        /// </summary>
        public void PopulateView(AcadTransactionManager transMgr)
        {
            _view.DisplayProjectId(_applicationSettings.ProjectId);

            SetGeologyFields(transMgr);

            RefreshValuesFromDrawing(transMgr);
        }

        public void SetGeologyFields(AcadTransactionManager transMgr)
        {
            // Only boreholes in the point group named here are counted; the values of the point
            // number lookup are used as the boring ids passed to the repository.
            PointGroup pointGroupForPointsToInclude = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            List<string> boringIdsToInclude = _landServices.PointGroupManager.GetPointNumberLookup(pointGroupForPointsToInclude).Values.ToList();
            var geologyFields = _boreholeRepository.GetGeologyFieldsCount(_applicationSettings.ProjectId, true, boringIdsToInclude);
            _view.SetGeologyFields(geologyFields);
        }

        public void RefreshValuesFromDrawing(AcadTransactionManager transMgr)
        {
            // Surface names keep the order returned by GetSurfaces, while alignment names below
            // are sorted alphabetically.
            List<string> surfaceNames = _landServices.GetSurfaces().Select(o => o.Name).ToList();
            _view.DisplaySurfaces(surfaceNames, null);

            List<string> alignmentNames = _landServices.GetAlignmentLookup().Select(o => o.Key).OrderBy(o => o).ToList();
            _view.DisplayAlignments(alignmentNames, null);

            // The profile view list depends on the alignment selected after DisplayAlignments
            // refills its list, so these steps cannot be reordered.
            var selectedAlignmentName = _view.GetSelectedAlignmentName();

            var profileVieNames = _landServices.GetProfileViewNames(selectedAlignmentName);
            _view.DisplayProfileViews(profileVieNames, null);
        }

        /// <summary>
        /// Lets the user pick boreholes in the drawing for the alignment's stick log and returns
        /// how many were selected; the count is 0 when no alignment is given or an exception is
        /// caught.
        /// </summary>
        public int SelectStickLogBoreholes(string alignmentName)
        {
            int selectedBoreholesCount = 0;

            if (string.IsNullOrWhiteSpace(alignmentName))
            {
                MessageHelper.ShowMessageBox(_view, "Please select or define an alignment");
                return selectedBoreholesCount;
            }

            // Focus goes to the drawing window and the dialog is hidden so the user can pick
            // points there; the finally block shows the form again on every path that reaches this
            // point.
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();

            _view.Form.Hide();

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        var startStationRawValue = _view.ProfileViewStationStart;
                        var endStationRawValue = _view.ProfileViewStationEnd;
                        (int selectedCount, List<CogoPoint> boreholesOutOfRange) = _boreholeManager.SelectStickLogDiagramBoreholes(alignmentName, startStationRawValue, endStationRawValue);
                        selectedBoreholesCount = selectedCount;

                        if (boreholesOutOfRange.Count > 0)
                        {
                            List<string> boringIdsBeyondEndsOfAlignment = new List<string>();
                            foreach (CogoPoint cogoPoint in boreholesOutOfRange)
                            {
                                boringIdsBeyondEndsOfAlignment.Add(cogoPoint.RawDescription);
                                // Out-of-range points are highlighted and graphics are flushed
                                // before the modal message box, so the highlight is visible while
                                // the message lists their raw descriptions.
                                cogoPoint.Highlight();
                            }

                            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();

                            var msg = "The following (highlighted) borehole points were beyond the ends of the profile view and have been excluded.\r\n\r\n" +
                                string.Join(", ", boringIdsBeyondEndsOfAlignment);

                            MessageHelper.ShowMessageBox(_view, msg);
                        }

                        // Regen redraws the drawing so the new selection state appears.
                        _docService.AcadDoc.Editor.Regen();
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                        _view.Form.Show();
                    }
                }
            }

            return selectedBoreholesCount;
        }

        /// <summary>
        /// Erases the selected-borehole point group; it returns at once without a transaction when
        /// there is no Civil document.
        /// </summary>
        public void ClearBoreholeSelection()
        {
            if (_landServices.CivilDoc is null)
            {
                return;
            }

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        int count = _landServices.PointGroupManager.ErasePointGroup("GM - Selected Subsurface Profile Points");
                        // Regen runs only when at least one point was erased, so clearing an empty
                        // selection does not redraw.
                        if (count > 0)
                        {
                            // updates the view
                            _docService.AcadDoc.Editor.Regen();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                        // The form is shown in finally even though this method does not hide it.
                        _view.Form.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a StickLogConfiguration from the view's current values, returning null when the
        /// point group is null or empty, or when vertical exaggeration still holds -1, the value
        /// this method treats as unset.
        /// </summary>
        public StickLogConfiguration GetStickLogConfiguration(PointGroup boreholesToUseInStickLog)
        {
            var alignmentName = _view.GetSelectedAlignmentName();

            var verticalExaggeration = _view.VerticalExaggeration;

            if (boreholesToUseInStickLog is null || boreholesToUseInStickLog.PointsCount == 0)
            {
                return null;
            }

            if (verticalExaggeration == -1)
            {
                MessageHelper.ShowMessageBox(_view, "Please set the subsurface profile's vertical exaggeration.");
                return null;
            }

            // -9999 marks "no point seen yet"; the first point sets both the top and bottom
            // bounds, later points only widen them.
            double minElevFromStickLogDiagram = -9999;
            double maxElevFromStickLogDiagram = -9999;

            // Calculate the max and min elevations for the profile.
            //
            foreach (var pointPair in _landServices.PointGroupManager.GetCogoPointByPointNumberLookup(boreholesToUseInStickLog))
            {
                CogoPoint cogoPoint = pointPair.Value;

                var boreholeTopElev = cogoPoint.Elevation;
                // Bottom elevation is the point elevation minus its ScaleZ, so ScaleZ is used as
                // the borehole depth.
                var boreholeBottomElev = boreholeTopElev - cogoPoint.ScaleZ;

                if (minElevFromStickLogDiagram == -9999)
                {
                    maxElevFromStickLogDiagram = boreholeTopElev;
                    minElevFromStickLogDiagram = boreholeBottomElev;
                }
                else
                {
                    if (boreholeTopElev > maxElevFromStickLogDiagram)
                    {
                        maxElevFromStickLogDiagram = boreholeTopElev;
                    }

                    if (boreholeBottomElev < minElevFromStickLogDiagram)
                    {
                        minElevFromStickLogDiagram = boreholeBottomElev;
                    }
                }
            }

            // Bounds are rounded outward to multiples of 10; for example tops of 105.3 and 98 with
            // ScaleZ 20 and 35 give bottoms 85.3 and 63, so min 63 becomes 60 and max 105.3
            // becomes 110.
            minElevFromStickLogDiagram = Math.Floor(minElevFromStickLogDiagram / 10) * 10;
            maxElevFromStickLogDiagram = Math.Ceiling(maxElevFromStickLogDiagram / 10) * 10;

            StickLogConfiguration stickLogDiagramConfig = new StickLogConfiguration();

            stickLogDiagramConfig.ProfileViewStationStart = _view.ProfileViewStationStart;
            stickLogDiagramConfig.ProfileViewStationEnd = _view.ProfileViewStationEnd;
            stickLogDiagramConfig.GridLinesVisible = _view.GridLinesVisible;
            stickLogDiagramConfig.SampleTypeVisible = _view.SampleTypeVisible;
            stickLogDiagramConfig.SampleCodesVisible = _view.SampleCodesVisible;
            stickLogDiagramConfig.WaterContentVisible = _view.WaterContentVisible;
            stickLogDiagramConfig.BlowCountVisible = _view.BlowCountVisible;
            stickLogDiagramConfig.NValueVisible = _view.NValueVisible;

            stickLogDiagramConfig.AxisTickLabelHeight = _view.AxisTickLabelHeight;
            stickLogDiagramConfig.AxisTickLength = _view.AxisTickLength;
            stickLogDiagramConfig.AxisSpacing = _view.AxisSpacing;
            // The boolean SamplesAxisLeft maps to AxisSide.Left, and any false value maps to
            // AxisSide.Right.
            if (_view.SamplesAxisLeft)
            {
                stickLogDiagramConfig.SamplesAxisPosition = AxisSide.Left;
            }
            else
            {
                stickLogDiagramConfig.SamplesAxisPosition = AxisSide.Right;
            }

            stickLogDiagramConfig.StickLogWidth = _view.StickLogWidth;
            stickLogDiagramConfig.StickLogLabelHeight = _view.StickLogLabelHeight;

            stickLogDiagramConfig.LocationLabelVisible = _view.LocationLabelVisible;
            stickLogDiagramConfig.LocationLineVisible = _view.LocationLineVisible;
            stickLogDiagramConfig.LocationLineWidth = _view.LocationLineWidth;
            // Blue (0,0,255) is the fallback location line colour, kept when ColorValidator
            // reports the view's text as invalid through BoringIdValid.
            Belretec.Dalretro.CADServices.Color locationLineColor = new Belretec.Dalretro.CADServices.Color(0, 0, 255);
            var colorRetrievalResult = ColorValidator.ValidateColor(_view.LocationLineColor);
            if (colorRetrievalResult.BoringIdValid)
            {
                locationLineColor = new Belretec.Dalretro.CADServices.Color(colorRetrievalResult.Color.ColorValue);
            }
            stickLogDiagramConfig.LocationLineColor = locationLineColor;

            stickLogDiagramConfig.ProfileGeologyField = _view.ProfileGeologyField;
            stickLogDiagramConfig.StratumType = _view.StratumType;
            stickLogDiagramConfig.SolidFilledStrata = _view.SolidFilledStrata;
            stickLogDiagramConfig.MaterialSymbolVisible = _view.MaterialSymbolVisible;
            stickLogDiagramConfig.MaterialColorVisible = _view.MaterialColorVisible;

            stickLogDiagramConfig.WaterTableLevelVisible = _view.WaterTableLevelVisible;

            stickLogDiagramConfig.MaterialNameVisible = _view.MaterialNameVisible;
            stickLogDiagramConfig.MaterialLabelHeight = _view.MaterialLabelHeight;
            stickLogDiagramConfig.MaterialLabelSpace = _view.MaterialLabelSpace;
            stickLogDiagramConfig.MaterialDepthVisible = _view.MaterialDepthVisible;

            stickLogDiagramConfig.StratumProfiles = _view.StratumProfiles;
            stickLogDiagramConfig.WaterTableProfile = _view.WaterTableProfile;
            stickLogDiagramConfig.VerticalExaggeration = verticalExaggeration;
            stickLogDiagramConfig.DiagramDirection = _view.DiagramDirection;

            // These rounded bounds can be replaced later: CreateSubsurfaceProfile2D overwrites
            // MinElev and MaxElev with values computed from the borehole data.
            stickLogDiagramConfig.MinElev = minElevFromStickLogDiagram;
            stickLogDiagramConfig.MaxElev = maxElevFromStickLogDiagram;

            return stickLogDiagramConfig;
        }

        /// <summary>
        /// Reverse of GetStickLogConfiguration: pushes a stored configuration back into the view,
        /// starting with the station range for the currently selected alignment.
        /// </summary>
        public void SetStickLogDiagramParameters(StickLogConfiguration config)
        {
            var alignmentName = _view.GetSelectedAlignmentName();

            // SetStartAndEndStations does nothing when the alignment is not found, leaving the
            // view's stations unchanged.
            SetStartAndEndStations(alignmentName, config.ProfileViewStationStart, config.ProfileViewStationEnd);

            _view.GridLinesVisible = config.GridLinesVisible;
            _view.SampleTypeVisible = config.SampleTypeVisible;
            _view.SampleCodesVisible = config.SampleCodesVisible;
            _view.WaterContentVisible = config.WaterContentVisible;
            _view.BlowCountVisible = config.BlowCountVisible;
            _view.NValueVisible = config.NValueVisible;

            _view.AxisTickLabelHeight = config.AxisTickLabelHeight;
            _view.AxisTickLength = config.AxisTickLength;
            _view.AxisSpacing = config.AxisSpacing;
            _view.SamplesAxisLeft = config.SamplesAxisPosition == AxisSide.Left;

            _view.StickLogWidth = config.StickLogWidth;
            _view.StickLogLabelHeight = config.StickLogLabelHeight;

            _view.LocationLabelVisible = config.LocationLabelVisible;
            _view.LocationLineVisible = config.LocationLineVisible;
            _view.LocationLineWidth = config.LocationLineWidth;

            Belretec.Dalretro.CADServices.Color locationLineColor = config.LocationLineColor;
            // The colour is written back as "R,G,B" text, for example 0,0,255 becomes "0,0,255",
            // the same string property GetStickLogConfiguration later hands to ColorValidator.
            string locationLineColorString = string.Format("{0},{1},{2}", locationLineColor.R, locationLineColor.G, locationLineColor.B);
            _view.LocationLineColor = locationLineColorString;

            _view.ProfileGeologyField = config.ProfileGeologyField;
            _view.StratumType = config.StratumType;
            _view.SolidFilledStrata = config.SolidFilledStrata;
            _view.MaterialSymbolVisible = config.MaterialSymbolVisible;
            _view.MaterialColorVisible = config.MaterialColorVisible;

            _view.WaterTableLevelVisible = config.WaterTableLevelVisible;

            _view.MaterialNameVisible = config.MaterialNameVisible;
            _view.MaterialLabelHeight = config.MaterialLabelHeight;
            _view.MaterialLabelSpace = config.MaterialLabelSpace;
            _view.MaterialDepthVisible = config.MaterialDepthVisible;

            _view.StratumProfiles = config.StratumProfiles;
            _view.WaterTableProfile = config.WaterTableProfile;
            // Any stored exaggeration below 0.1, including 0 from a configuration that never set
            // it, is replaced by 5.
            if (config.VerticalExaggeration < 0.1)
            {
                _view.VerticalExaggeration = 5;
            }
            else
            {
                _view.VerticalExaggeration = config.VerticalExaggeration;
            }

            _view.DiagramDirection = config.DiagramDirection;
        }

        /// <summary>
        /// Reapplies what an existing diagram for the selected alignment and profile view
        /// remembers: its configuration, then its borehole selection.
        /// </summary>
        public void RestoreStickLogDiagramSettings(AcadTransactionManager transMgr)
        {
            var selectedAlignmentName = _view.GetSelectedAlignmentName();
            var selectedProfileViewName = _view.GetSelectedProfileViewName();

            StickLogDiagram stickLogDiagram = _stickLogDiagramFactory.GetExistingDiagram(selectedAlignmentName, selectedProfileViewName);

            if (stickLogDiagram is null)
            {
                // With no diagram, the view keeps whatever values the earlier restore steps put
                // there.
                return; // nothing to restore
            }

            if (stickLogDiagram.StickLogConfiguration is not null)
            {
                SetStickLogDiagramParameters(stickLogDiagram.StickLogConfiguration);
            }

            // Blank boring ids are dropped before the selection is rebuilt from the diagram's
            // stick logs.
            List<string> boringIdsFromDiagram = stickLogDiagram.StickLogs.Select(o => o.BoringId).Where(o => string.IsNullOrWhiteSpace(o) == false).ToList();
            (int selectCount, List<CogoPoint> boreholesOutOfRange) = _boreholeManager.SetBoreholeSelection(selectedAlignmentName, boringIdsFromDiagram);
            // The count shown is what SetBoreholeSelection reports, which can be smaller than the
            // number of ids in the diagram when points fall outside the alignment.
            _view.DisplayBoreholesSelected(selectCount);
            if (boreholesOutOfRange.Count > 0)
            {
                List<string> boringIdsBeyondEndsOfAlignment = new List<string>();
                foreach (CogoPoint cogoPoint in boreholesOutOfRange)
                {
                    boringIdsBeyondEndsOfAlignment.Add(cogoPoint.RawDescription);
                    // Same highlight, flush and message sequence as SelectStickLogBoreholes, so
                    // excluded points stay visible while the message is open.
                    cogoPoint.Highlight();
                }

                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();

                var msg = "The following (highlighted) borehole points were beyond the ends of the profile view and have been excluded.\r\n\r\n" +
                    string.Join(", ", boringIdsBeyondEndsOfAlignment);

                MessageHelper.ShowMessageBox(_view, msg);
            }

            _docService.AcadDoc.Editor.Regen();
        }

        public void OnSelectedAlignmentChanged()
        {
            // Changes raised while the view is filling its combo boxes are ignored, which keeps
            // this handler from running for each item added.
            if (_view.IsComboboxesBeingPopulated)
            {
                return;
            }

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        // The selection point group is erased on every alignment change, and the
                        // displayed count is reset only when something was actually removed.
                        int selectedBoreholesCount = _landServices.PointGroupManager.ErasePointGroup("GM - Selected Subsurface Profile Points");
                        if (selectedBoreholesCount > 0)
                        {
                            _view.DisplayBoreholesSelected(0);
                            _docService.AcadDoc.Editor.Regen(); // update
                        }

                        var selectedAlignmentName = _view.GetSelectedAlignmentName();
                        var selectedProfileViewName = _view.GetSelectedProfileViewName();
                        var profileViewNames = _landServices.GetProfileViewNames(selectedAlignmentName);
                        _view.DisplayProfileViews(profileViewNames, null);
                        // The profile view list is refilled for the new alignment before a default
                        // is picked, since the old list belongs to the previous alignment.
                        _view.SetDefaultProfileViewName();

                        Autodesk.Civil.DatabaseServices.Alignment selectedAlignment = _landServices.GetAlignment(selectedAlignmentName);
                        // Stations are reset to the full alignment range first;
                        // RestoreStickLogDiagramSettings on the next step can then overwrite them
                        // with a saved diagram's range.
                        SetStartAndEndStations(selectedAlignmentName, selectedAlignment.StartingStation, selectedAlignment.EndingStation);

                        RestoreStickLogDiagramSettings(transMgr);

                        // The selected profile view name is read again here because the restore
                        // step above can change the selection.
                        Autodesk.Civil.DatabaseServices.ProfileView profileView = _landServices.GetProfileView(selectedAlignmentName, _view.GetSelectedProfileViewName());
                        var profileViewExists = profileView is not null;
                        _view.ProfileViewExists = profileViewExists;

                        _view.EnableControls();
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a new profile view choice: restores any saved diagram for it and records whether
        /// that profile view already exists in the drawing.
        /// </summary>
        public void OnSelectedProfileViewNameChanged()
        {
            if (_view.IsComboboxesBeingPopulated)
            {
                return;
            }

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        RestoreStickLogDiagramSettings(transMgr);

                        var selectedProfileViewName = _view.GetSelectedProfileViewName();

                        Autodesk.Civil.DatabaseServices.ProfileView profileView = _landServices.GetProfileView(_view.GetSelectedAlignmentName(), selectedProfileViewName);
                        var profileViewExists = profileView is not null;

                        _view.ProfileViewExists = profileViewExists;
                        _view.EnableControls();
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Returns (true, "", "") when the combo boxes are filling, when the selected name exists
        /// under the selected alignment, or when no profile view anywhere has that name; otherwise
        /// returns false with the owning alignment and that view's stored name.
        /// </summary>
        private (bool, string, string) ValidateProfileViewName(AcadTransactionManager transMgr)
        {
            if (_view.IsComboboxesBeingPopulated)
            {
                return (true, "", "");
            }

            var selectedProfileViewName = _view.GetSelectedProfileViewName();
            if (_landServices.GetProfileView(_view.GetSelectedAlignmentName(), selectedProfileViewName) is null)
            {
                var profileViewLookupForCivilDocument = _landServices.GetAllProfileViewNames();
                foreach (var kvp in profileViewLookupForCivilDocument)
                {
                    foreach (var profileViewName in kvp.Value)
                    {
                        // The match ignores case through ToLower, so selecting "PV-1" on alignment
                        // A when only "pv-1" exists on alignment B returns (false, "B", "pv-1").
                        if (profileViewName.ToLower() == selectedProfileViewName.ToLower())
                        {
                            return (false, kvp.Key, profileViewName);
                        }
                    }
                }
            }

            return (true, "", "");
        }

        public (bool, string, string) ValidateProfileViewName()
        {
            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        // The return inside try still runs the finally block, so the transaction
                        // is committed before the tuple reaches the caller.
                        return ValidateProfileViewName(transMgr);
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }

            // Reached only after an exception, so a failure reports the name as valid.
            return (true, "", "");
        }

        /// <summary>
        /// Asks the user to pick a station on the alignment and returns both the raw station and
        /// its display string; both are null when the name is blank, the pick fails or an exception
        /// is caught.
        /// </summary>
        public (double?, string) SelectStationOnAlignment(string alignmentName)
        {
            double? stationValueRaw = null;
            string stationValueString = null;

            if (string.IsNullOrWhiteSpace(alignmentName))
            {
                MessageHelper.ShowMessageBox(_view, "Please select or define an alignment");
                return (null, null);
            }

            // The dialog is hidden for the pick and shown again in finally.
            _view.Form.Hide();

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        (stationValueRaw, stationValueString) = _boreholeManager.SelectStationOnAlignment(alignmentName);
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                        _view.Form.Show();
                    }
                }
            }

            return (stationValueRaw, stationValueString);
        }

        /// <summary>
        /// Copies objects the user selects around the profile view into a 3D stick-log diagram for
        /// the selected alignment and profile view.
        /// </summary>
        public void CopySubsurfaceProfileTo3D()
        {

            // The waypoint is logged before any check, so it is recorded even when the command
            // stops early.
            WaypointHelper.LogCopyProfileTo3D();

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        // The command requires a plan view; returning inside try still commits the
                        // empty transaction in finally.
                        if (_docService.GetIs3DView())
                        {
                            var question = "Please switch to PLAN view before running this command.";
                            MessageHelper.ShowMessageBox(_view, question);
                            return;
                        }

                        var alignmentName = _view.GetSelectedAlignmentName();
                        var profileViewName = _view.GetSelectedProfileViewName();

                        var prfileView = _landServices.GetProfileView(alignmentName, profileViewName);

                        if (prfileView is null)
                        {
                            MessageHelper.ShowMessageBox(_view, "A subsurface profile does not exist.");
                            return;
                        }

                        // The bounds are stored in the field rather than a local because the
                        // keyword handler, which runs during GetSelection, needs them.
                        _profileViewBounds = _profileService.GetProfileViewBounds(alignmentName, profileViewName);

                        var selectionOptions = new PromptSelectionOptions();
                        selectionOptions.MessageForAdding = "Select objects to copy to 3D [Select automatically]: ";
                        // Typing S at the prompt raises KeywordInput, which selects the profile
                        // view area automatically instead of picking objects by hand.
                        selectionOptions.Keywords.Add("S");
                        selectionOptions.KeywordInput += OnKeywordInputForCopyStickLogDiagramTo3D;

                        var selection = _docService.AcadDoc.Editor.GetSelection(selectionOptions);

                        // Value is null when the selection prompt does not finish with a
                        // selection, for example when it is cancelled.
                        if (selection.Value is null)
                        {
                            return;
                        }

                        var objectIds = new ObjectIdCollection(selection.Value.GetObjectIds());

                        if (objectIds.Count == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("No objects were selected.");
                            return;
                        }

                        // Erasing comes before creating, and both use the same alignment and
                        // profile view names, so the new 3D diagram is built after the existing
                        // one for that pair has been removed.
                        _profileService.EraseStickLogDiagram3D(alignmentName, profileViewName);

                        _profileService.CreateStickLogDiagram3D(alignmentName, profileViewName, objectIds, _view.DiagramDirection);

                        MessageHelper.ShowMessageBox(_view, "The selected objects been copied to 3D and will only be visible in Model view.");
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }
        /// <summary>
        /// Removes the 3D stick-log diagram for the selected alignment and profile view, doing
        /// nothing when either name is blank.
        /// </summary>
        public void EraseStickLogProfile3D()
        {

            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        var alignmentName = _view.GetSelectedAlignmentName();
                        var profileViewName = _view.GetSelectedProfileViewName();

                        if (string.IsNullOrWhiteSpace(alignmentName) || string.IsNullOrWhiteSpace(profileViewName))
                        {
                            return;
                        }

                        _profileService.EraseStickLogDiagram3D(alignmentName, profileViewName);
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }
        /// <summary>
        /// Keyword handler for the S option of the copy-to-3D prompt; it needs at least two stored
        /// bound points and uses the first two as opposite corners of a crossing window.
        /// </summary>
        private void OnKeywordInputForCopyStickLogDiagramTo3D(object sender, SelectionTextInputEventArgs e)
        {
            Editor editor = _docService.AcadDoc.Editor;
            if (_profileViewBounds is null || _profileViewBounds.Count < 2)
            {
                return;
            }

            editor.SelectCrossingWindow(_profileViewBounds[0], _profileViewBounds[1]);
            // The queued SELECT command takes P, the previous selection set, and the trailing
            // spaces act as Enter on the command line.
            _docService.AcadDoc.SendStringToExecute("select p  ", true, false, true); // finish rest of selection
        }

        /// <summary>
        /// Builds or updates the 2D subsurface profile view and draws stick logs for the selected
        /// boreholes, then reports how many were drawn and which were excluded.
        /// </summary>
        public void CreateSubsurfaceProfile2D()
        {
            //Catch any unsaved edits (such as the latest diagram config) and save
            SaveApplicationSettings(Application.DocumentManager.MdiActiveDocument);

            // Logs method entry; the matching exit log at the end runs after the transaction and
            // lock are released.
            _logger.LogMethod(MethodBase.GetCurrentMethod(), true);

            _view.Form.Hide();

            _logger.LogInfo("Start transaction");
            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                _logger.LogInfo("Lock document");
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    FormProgress formProgress = null;
                    string message = null;
                    try
                    {
                        var alignmentName = _view.GetSelectedAlignmentName();
                        var profileViewName = _view.GetSelectedProfileViewName();

                        // The origin is kept as the insert point when the profile view already
                        // exists; a new profile view uses the point the user picks below.
                        Point3d insertPoint = new Point3d(0, 0, 0);

                        _logger.LogInfo("get existing profile view");
                        if (_landServices.GetProfileView(alignmentName, profileViewName) is null)
                        {
                            (bool validNameResult, string profileViewAlignmentName, string profileViewName) profileViewValidationResult = ValidateProfileViewName(transMgr);
                            if (profileViewValidationResult.validNameResult == false)
                            {
                                var msg = $"Profile view '{profileViewValidationResult.profileViewName}' is used by alignment '{profileViewValidationResult.profileViewAlignmentName}'.";
                                MessageHelper.ShowMessageBox(_view, msg);
                                return;
                            }

                            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();

                            PromptPointResult promptPointResult = _docService.AcadDoc.Editor.GetPoint("\nSelect location for profile:");

                            // Any result other than OK, such as a cancel, ends the command;
                            // finally still commits, shows the form and regenerates the drawing.
                            if (promptPointResult.Status != PromptStatus.OK)
                            {
                                return;
                            }

                            insertPoint = promptPointResult.Value;
                        }

                        // The progress form opens only after the point prompt, so it cannot cover
                        // the pick.
                        formProgress = MessageHelper.DisplayProgressForm(_view, "Creating borehole profile, please wait...");

                        var topSurfaceName = _view.GetSelectedTopSurfaceName();

                        string sticklogAlignmentName = alignmentName; //for now, both borehole and profile view alignment are the same

                        _logger.LogInfo("GetPointGroup(GM - Selected Subsurface Profile Points)");
                        // Boreholes come from the point group filled by SelectStickLogBoreholes or
                        // RestoreStickLogDiagramSettings.
                        PointGroup boreholesToUseInStickLog = _landServices.PointGroupManager.GetPointGroup("GM - Selected Subsurface Profile Points");
                        if (boreholesToUseInStickLog is null || boreholesToUseInStickLog.PointsCount == 0)
                        {
                            MessageHelper.ShowMessageBox(_view, "Please select at least one borehole to display in the subsurface profile.");
                            return;
                        }

                        _logger.LogInfo("GetStickLogConfiguration");
                        // A null configuration here means vertical exaggeration is unset;
                        // GetStickLogConfiguration has already shown the message.
                        StickLogConfiguration stickLogDiagramConfig = GetStickLogConfiguration(boreholesToUseInStickLog);
                        if (stickLogDiagramConfig is null)
                        {
                            return;
                        }

                        _logger.LogInfo("GetBoreholes");
                        List<Borehole> allBoreholes = _boreholeRepository.GetBoreholes(_applicationSettings.ProjectId);
                        _logger.LogInfo("GetBoreholesFromPointGroup");
                        // All project boreholes are loaded, then only those matching the point
                        // group are kept.
                        var boreholesToDisplay = _landServices.PointGroupManager.GetBoreholesFromPointGroup(boreholesToUseInStickLog, allBoreholes);

                        // Remove boreholes with no strata
                        foreach (var borehole in boreholesToDisplay.ToList())
                        {
                            if (borehole.Strata == null || borehole.Strata.Count == 0)
                            {
                                // Remove the borehole with no strata
                                boreholesToDisplay.Remove(borehole);
                            }
                        }

                        // Bounds here come from the borehole records rather than from the
                        // CogoPoints, and are not rounded.
                        double? minElev = null;
                        double? maxElev = null;
                        foreach (var borehole in boreholesToDisplay)
                        {
                            if (maxElev is null || borehole.Elevation > maxElev.GetValueOrDefault())
                            {
                                maxElev = borehole.Elevation;
                            }

                            // Bottom is the lowest of elevation minus TotalDepth and elevation
                            // minus the last stratum's top and base depths; for example elevation
                            // 100, TotalDepth 30 and last stratum base 32 give 70, then 68, so min
                            // becomes 68.
                            double elev = borehole.Elevation - borehole.TotalDepth;
                            if (minElev is null || elev < minElev.GetValueOrDefault())
                            {
                                minElev = elev;
                            }

                            // Compute Bottom elevation taking into account the bottom Strata elevation
                            var lastStrata = borehole.Strata.LastOrDefault();
                            if (lastStrata != null)
                            {
                                elev = borehole.Elevation - lastStrata.TopDepth;
                                if (elev < minElev.GetValueOrDefault())
                                {
                                    minElev = elev;
                                }
                                elev = borehole.Elevation - lastStrata.BaseDepth;
                                if (elev < minElev.GetValueOrDefault())
                                {
                                    minElev = elev;
                                }
                            }
                        }
                        // If every borehole was removed above, both bounds are still null and
                        // Value throws InvalidOperationException, which the catch block reports.
                        stickLogDiagramConfig.MinElev = minElev.Value;
                        stickLogDiagramConfig.MaxElev = maxElev.Value;

                        // Hatch styles are assigned to the boreholes' strata by the chosen geology
                        // field before anything is drawn, so the diagram renders with them.
                        GeologyHatchStyleConfiguration geologyHatchStyleConfiguration = GeologyHatchingService.AssignHatchStylesToBoreholeStrata(_docService, _appConfig.GeologyHatchStyleConfigurationPath, _applicationSettings.ProjectId, boreholesToDisplay, stickLogDiagramConfig.ProfileGeologyField);

                        _logger.LogInfo("CreateStickLogProfile");

                        var alignment = _landServices.GetAlignment(alignmentName);

                        // The profile station range reflects the boreholes selected, but not the selected stations
                        var startStation = _view.ProfileViewStationStart;
                        var endStation = _view.ProfileViewStationEnd;
                        // Any station more than 0.001 from the alignment end it is compared with
                        // is logged as an update; for example start 0 equals an alignment start of
                        // 0, but an end of 1500 against 1523.4 differs by 23.4, so true is logged.
                        if (Math.Abs(startStation - alignment.StartingStation) > 0.001 || Math.Abs(endStation - alignment.EndingStation) > 0.001) // counted as update
                        {
                            WaypointHelper.LogCreateProfileView(true);
                        }
                        else
                        {
                            WaypointHelper.LogCreateProfileView(false);
                        }

                        // The profile view is created or updated first; the Matrix3d? it returns
                        // is handed to CreateStickLogDiagram below.
                        Matrix3d? matrix = _profileService.CreateStickLogProfile(insertPoint, alignment, profileViewName, startStation, endStation, topSurfaceName, stickLogDiagramConfig, geologyHatchStyleConfiguration);

                        //we now have a profile view
                        if (_landServices.GetProfileView(alignmentName, profileViewName) is not null)
                        {
                            // Only set to true; a profile view that still cannot be found leaves
                            // the flag as it was.
                            _view.ProfileViewExists = true;
                        }

                        // The project supplies CSCode for the diagram.
                        Project project = _boreholeRepository.GetProject(_applicationSettings.ProjectId);

                        _logger.LogInfo($"CreateStickLogDiagram");
                        double drawingScale = _landServices.GetDrawingScale();
                        var diagramResult = _diagrammingService.CreateStickLogDiagram(boreholesToDisplay, project.CSCode, sticklogAlignmentName, profileViewName, stickLogDiagramConfig, drawingScale, matrix);

                        var profileViewNames = _landServices.GetProfileViewNames(alignmentName);
                        // The list is refilled and the just-used profile view name is passed as
                        // the selection.
                        _view.DisplayProfileViews(profileViewNames, profileViewName);

                        _logger.LogInfo($"render diagram");
                        StickLogDiagram stickLogDiagram = diagramResult.stickLogDiagram;
                        // Render returns the number of diagrams drawn and the number of boreholes
                        // without strata, which feed the summary message.
                        var renderResult = stickLogDiagram.Render(); // use diagram callout counters

                        _logger.LogInfo("SetDrawOrderForSolidFilledStickLogObjects");
                        // Draw order is set after rendering, once the solid-filled objects it
                        // arranges exist.
                        _profileService.SetDrawOrderForSolidFilledStickLogObjects(stickLogDiagram);
                        message = $"{renderResult.diagramCount:N0} sticklogs have been created.";
                        if (renderResult.boreholeCountWithNoStrata > 0)
                        {
                            message += $"\r\n\r\n" + $"{renderResult.boreholeCountWithNoStrata:N0} boreholes do not contain any strata and were excluded.";
                        }

                        if (diagramResult.boreholesBeyondEndsOfAlignment.Count > 0)
                        {
                            var boringIdsBeyondEndsOfAlignment = diagramResult.boreholesBeyondEndsOfAlignment.Select(o => o.BoringId);

                            // Boring ids from the diagram result are matched against the point
                            // group's lookup to find the CogoPoints that were excluded.
                            IEnumerable<CogoPoint> boreholesOutOfRange = _landServices.PointGroupManager.GetBoringIdCogoPointLookup(boreholesToUseInStickLog)
                                .Where(o => boringIdsBeyondEndsOfAlignment.Contains(o.Key))
                                .Select(o => o.Value);


                            // Excluded points are put in the implied selection instead of being
                            // highlighted, which is why the message calls them selected.
                            _docService.AcadDoc.Editor.SetImpliedSelection(boreholesOutOfRange.Select(o => o.ObjectId).ToArray());
                            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();

                            message += $"\r\n\r\nThe following (selected) borehole points were beyond the ends of the alignment and have been excluded.\r\n\r\n" +
                                string.Join(", ", boringIdsBeyondEndsOfAlignment);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        _logger.LogInfo("CommitTransaction");
                        // The finally block commits, closes the progress form, shows the dialog
                        // and regenerates before the summary appears, so the message opens over
                        // the updated drawing.
                        transMgr.CommitTransaction();

                        if (formProgress is not null)
                        {
                            formProgress.Close();
                        }

                        _view.Form.Show();
                        _docService.AcadDoc.Editor.Regen();

                        // message stays null after an early return or an exception, so no summary
                        // is shown then.
                        if (message is not null)
                        {
                            MessageHelper.ShowMessageBox(_view, message);
                        }
                    }
                }
            }

            _logger.LogMethod(MethodBase.GetCurrentMethod(), false);
        }

        /// <summary>
        /// Reverses the 3D profile text for the selected alignment and profile view, then
        /// regenerates so the change shows.
        /// </summary>
        public void Reverse3DStickLogProfileText()
        {
            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        var alignmentName = _view.GetSelectedAlignmentName();
                        var profileViewName = _view.GetSelectedProfileViewName();

                        _profileService.Reverse3DProfileText(alignmentName, profileViewName);

                        _docService.AcadDoc.Editor.Regen();
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and tells the user to choose an alignment when no alignment with that name
        /// is found.
        /// </summary>
        public bool ValidateAlignmentName(string alignmentName)
        {
            var alignment = _landServices.GetAlignment(alignmentName);
            if (alignment is null)
            {
                MessageHelper.ShowMessageBox(_view, "Please select or define an alignment");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the dialog's current values into _applicationSettings and saves them through the
        /// repository into the given document.
        /// </summary>
        public void SaveApplicationSettings(Autodesk.AutoCAD.ApplicationServices.Document documentToSaveTo)
        {
            // The transaction and lock are taken on the active document, while the repository call
            // receives documentToSaveTo.
            using (var transMgr = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (var documentLocker = _docService.AcadDoc.LockDocument())
                {

                    try
                    {
                        _applicationSettings.TopSurfaceName = _view.GetSelectedTopSurfaceName();
                        _applicationSettings.AlignmentName = _view.GetSelectedAlignmentName();
                        _applicationSettings.ProfileViewName = _view.GetSelectedProfileViewName();

                        // Stations and the samples axis side are not among the saved values; they
                        // are carried only in a diagram's StickLogConfiguration.
                        _applicationSettings.ProfileStickLogSettings.GridLinesVisible = _view.GridLinesVisible;
                        _applicationSettings.ProfileStickLogSettings.WaterContentVisible = _view.WaterContentVisible;
                        _applicationSettings.ProfileStickLogSettings.SampleTypeVisible = _view.SampleTypeVisible;
                        _applicationSettings.ProfileStickLogSettings.BlowCountVisible = _view.BlowCountVisible;
                        _applicationSettings.ProfileStickLogSettings.NValueVisible = _view.NValueVisible;
                        _applicationSettings.ProfileStickLogSettings.SampleCodesVisible = _view.SampleCodesVisible;

                        _applicationSettings.ProfileStickLogSettings.AxisTickLabelHeight = _view.AxisTickLabelHeight;
                        _applicationSettings.ProfileStickLogSettings.AxisTickLength = _view.AxisTickLength;
                        _applicationSettings.ProfileStickLogSettings.AxisSpacing = _view.AxisSpacing;

                        _applicationSettings.ProfileStickLogSettings.StickLogWidth = _view.StickLogWidth;
                        _applicationSettings.ProfileStickLogSettings.StickLogLabelHeight = _view.StickLogLabelHeight;

                        _applicationSettings.ProfileStickLogSettings.LocationLabelVisible = _view.LocationLabelVisible;
                        _applicationSettings.ProfileStickLogSettings.LocationLineVisible = _view.LocationLineVisible;
                        _applicationSettings.ProfileStickLogSettings.LocationLineWidth = _view.LocationLineWidth;
                        _applicationSettings.ProfileStickLogSettings.LocationLineColor = _view.LocationLineColor;

                        _applicationSettings.ProfileStickLogSettings.ProfileGeologyField = _view.ProfileGeologyField;
                        _applicationSettings.ProfileStickLogSettings.StratumType = _view.StratumType;
                        _applicationSettings.ProfileStickLogSettings.SolidFilledStrata = _view.SolidFilledStrata;
                        _applicationSettings.ProfileStickLogSettings.MaterialSymbolVisible = _view.MaterialSymbolVisible;
                        _applicationSettings.ProfileStickLogSettings.MaterialColorVisible = _view.MaterialColorVisible;

                        _applicationSettings.ProfileStickLogSettings.WaterTableLevelVisible = _view.WaterTableLevelVisible;

                        _applicationSettings.ProfileStickLogSettings.MaterialNameVisible = _view.MaterialNameVisible;
                        _applicationSettings.ProfileStickLogSettings.MaterialLabelHeight = _view.MaterialLabelHeight;
                        _applicationSettings.ProfileStickLogSettings.MaterialLabelSpace = _view.MaterialLabelSpace;
                        _applicationSettings.ProfileStickLogSettings.MaterialDepthVisible = _view.MaterialDepthVisible;

                        _applicationSettings.ProfileStickLogSettings.DisplayStratumProfiles = _view.StratumProfiles;
                        _applicationSettings.ProfileStickLogSettings.DisplayWaterTableProfile = _view.WaterTableProfile;

                        _applicationSettings.ProfileStickLogSettings.VerticalExaggeration = _view.VerticalExaggeration;
                        _applicationSettings.ProfileStickLogSettings.DiagramDirection = _view.DiagramDirection;

                        // The SubsurfaceProfiles settings type tells the repository which group
                        // these settings belong to.
                        _applicationSettingsRepository.SaveApplicationSettings(_applicationSettings, documentToSaveTo, ApplicationSettingsRepository.SettingsType.SubsurfaceProfiles);
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowException(_view, ex);
                    }
                    finally
                    {
                        transMgr.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the alignment's full station range and the profile view's station range in the
        /// view, using the alignment ends wherever a profile view station is null.
        /// </summary>
        private void SetStartAndEndStations(string alignmentName, double? profileViewRawStationStart, double? profileViewRawStationEnd)
        {
            var alignment = _landServices.GetAlignment(alignmentName);

            if (alignment is null)
            {
                // No alignment means nothing in the view is changed.
                return;
            }

            _view.AlignmentStationStart = alignment.StartingStation;
            var stationString = GetStationStringWithEquations(alignment, alignment.StartingStation);
            _view.SetAlignmentStationStartString(stationString);
            // For example with an alignment from 0 to 1250, a null start and an end of 900, the
            // profile view gets start 0 with the alignment start string, and end 900 with its own
            // station string.
            if (profileViewRawStationStart.HasValue == false)
            {
                _view.ProfileViewStationStart = alignment.StartingStation;
                _view.SetProfileViewStationStartString(stationString);
            }
            else
            {
                _view.ProfileViewStationStart = profileViewRawStationStart.GetValueOrDefault();
                stationString = GetStationStringWithEquations(alignment, profileViewRawStationStart.GetValueOrDefault());
                _view.SetProfileViewStationStartString(stationString);
            }

            _view.AlignmentStationEnd = alignment.EndingStation;
            stationString = GetStationStringWithEquations(alignment, alignment.EndingStation);
            _view.SetAlignmentStationEndString(stationString);
            if (profileViewRawStationEnd.HasValue == false)
            {
                _view.ProfileViewStationEnd = alignment.EndingStation;
                _view.SetProfileViewStationEndString(stationString);
            }
            else
            {
                _view.ProfileViewStationEnd = profileViewRawStationEnd.GetValueOrDefault();
                stationString = GetStationStringWithEquations(alignment, profileViewRawStationEnd.GetValueOrDefault());
                _view.SetProfileViewStationEndString(stationString);
            }
        }

        /// <summary>
        /// The DALT-SELSAVEL does not return the correct raw value if the station is near a station equation.
        /// This method return a work around solution until that is fixed.
        /// </summary>
        /// <param name="align"></param>
        /// <param name="rawStation"></param>
        /// <returns>station string</returns>
        private string GetStationStringWithEquations(Autodesk.Civil.DatabaseServices.Alignment align, double rawStation)
        {
            // Only the display string is replaced in the fallback; the raw station the caller
            // stored in the view is left unchanged.
            string stationString = "";
            try
            {
                stationString = align.GetStationStringWithEquations(rawStation);
            }
            catch
            {
                // The DALT-SELSAVEL does not return the correct raw value if the station is near a station equation.
                // Workaround: Use the station at the nearer end of the alignment.
                if (Math.Abs(align.StartingStation - rawStation) < Math.Abs(align.EndingStation - rawStation))
                {
                    stationString = align.GetStationStringWithEquations(align.StartingStation);
                }
                else
                {
                    stationString = align.GetStationStringWithEquations(align.EndingStation);
                }
            }
            return stationString;
        }

        /// <summary>
        /// Puts saved settings into the view, using defaults for blank surface, alignment and
        /// profile view names and 5 for a missing vertical exaggeration.
        /// </summary>
        public void RestoreApplicationSettings(AcadTransactionManager transMgr)
        {
            if (string.IsNullOrWhiteSpace(_applicationSettings.TopSurfaceName))
            {
                _view.SetSelectedTopSurfaceName("GM - Top Surface");
            }
            else
            {
                _view.SetSelectedTopSurfaceName(_applicationSettings.TopSurfaceName);
            }

            if (string.IsNullOrWhiteSpace(_applicationSettings.AlignmentName))
            {
                _view.SetDefaultAlignmentName();
            }
            else
            {
                _view.SetSelectedAlignmentName(_applicationSettings.AlignmentName);
            }

            if (string.IsNullOrWhiteSpace(_applicationSettings.ProfileViewName))
            {
                _view.SetDefaultProfileViewName();
            }
            else
            {
                _view.SetSelectedProfileViewName(_applicationSettings.ProfileViewName);
            }

            // The profile view list is refilled for whichever alignment ended up selected, which
            // may be the default rather than the saved one.
            var selectedAlignmentName = _view.GetSelectedAlignmentName();
            var profileVieNames = _landServices.GetProfileViewNames(selectedAlignmentName);
            _view.DisplayProfileViews(profileVieNames, null);

            // Stations are set to the full alignment range here; a saved diagram restored
            // afterwards can narrow them.
            SetStartAndEndStations(selectedAlignmentName, null, null);

            // The profile view is chosen again after the list refill, and ProfileViewExists is set
            // only when the saved alignment and profile view name point to a real profile view; it
            // is never set to false here.
            if (string.IsNullOrWhiteSpace(_applicationSettings.ProfileViewName))
            {
                _view.SetDefaultProfileViewName();
            }
            else if (_landServices.GetProfileView(_applicationSettings.AlignmentName, _applicationSettings.ProfileViewName) is not null)
            {
                _view.SetSelectedProfileViewName(_applicationSettings.ProfileViewName);
                _view.ProfileViewExists = true;
            }

            _view.GridLinesVisible = _applicationSettings.ProfileStickLogSettings.GridLinesVisible;
            _view.WaterContentVisible = _applicationSettings.ProfileStickLogSettings.WaterContentVisible;
            _view.SampleTypeVisible = _applicationSettings.ProfileStickLogSettings.SampleTypeVisible;
            _view.BlowCountVisible = _applicationSettings.ProfileStickLogSettings.BlowCountVisible;
            _view.NValueVisible = _applicationSettings.ProfileStickLogSettings.NValueVisible;
            _view.SampleCodesVisible = _applicationSettings.ProfileStickLogSettings.SampleCodesVisible;

            // These settings are nullable and read with Value, so each must hold a value or
            // InvalidOperationException is thrown.
            _view.AxisTickLabelHeight = _applicationSettings.ProfileStickLogSettings.AxisTickLabelHeight.Value;
            _view.AxisTickLength = _applicationSettings.ProfileStickLogSettings.AxisTickLength.Value;
            _view.AxisSpacing = _applicationSettings.ProfileStickLogSettings.AxisSpacing.Value;

            _view.StickLogWidth = _applicationSettings.ProfileStickLogSettings.StickLogWidth.Value;
            _view.StickLogLabelHeight = _applicationSettings.ProfileStickLogSettings.StickLogLabelHeight.Value;

            _view.LocationLabelVisible = _applicationSettings.ProfileStickLogSettings.LocationLabelVisible;
            _view.LocationLineVisible = _applicationSettings.ProfileStickLogSettings.LocationLineVisible;
            _view.LocationLineWidth = _applicationSettings.ProfileStickLogSettings.LocationLineWidth.Value;
            _view.LocationLineColor = _applicationSettings.ProfileStickLogSettings.LocationLineColor;

            // The stratum surfaces geology field is used only when it is set and the profile's own
            // geology field is blank.
            if (!string.IsNullOrWhiteSpace(_applicationSettings.StratumSurfacesGeologyField) && string.IsNullOrWhiteSpace(_applicationSettings.ProfileStickLogSettings.ProfileGeologyField))
            {
                _view.ProfileGeologyField = _applicationSettings.StratumSurfacesGeologyField;
            }
            else
            {
                _view.ProfileGeologyField = _applicationSettings.ProfileStickLogSettings.ProfileGeologyField;
            }

            _view.StratumType = _applicationSettings.ProfileStickLogSettings.StratumType;
            _view.SolidFilledStrata = _applicationSettings.ProfileStickLogSettings.SolidFilledStrata;
            _view.MaterialSymbolVisible = _applicationSettings.ProfileStickLogSettings.MaterialSymbolVisible;
            _view.MaterialColorVisible = _applicationSettings.ProfileStickLogSettings.MaterialColorVisible;

            _view.WaterTableLevelVisible = _applicationSettings.ProfileStickLogSettings.WaterTableLevelVisible;

            _view.MaterialNameVisible = _applicationSettings.ProfileStickLogSettings.MaterialNameVisible;
            _view.MaterialLabelHeight = _applicationSettings.ProfileStickLogSettings.MaterialLabelHeight.Value;
            _view.MaterialLabelSpace = _applicationSettings.ProfileStickLogSettings.MaterialLabelSpace.Value;
            _view.MaterialDepthVisible = _applicationSettings.ProfileStickLogSettings.MaterialDepthVisible;

            _view.StratumProfiles = _applicationSettings.ProfileStickLogSettings.DisplayStratumProfiles;
            _view.WaterTableProfile = _applicationSettings.ProfileStickLogSettings.DisplayWaterTableProfile;
            if (_applicationSettings.ProfileStickLogSettings.VerticalExaggeration is null)
            {
                _view.VerticalExaggeration = 5;
            }
            else
            {
                _view.VerticalExaggeration = _applicationSettings.ProfileStickLogSettings.VerticalExaggeration.Value;
            }

            _view.DiagramDirection = _applicationSettings.ProfileStickLogSettings.DiagramDirection;
        }

        public double GetDrawingScale()
        {
            // Pass-through to the land services' drawing scale.
            return _landServices.GetDrawingScale();
        }
    }
}
