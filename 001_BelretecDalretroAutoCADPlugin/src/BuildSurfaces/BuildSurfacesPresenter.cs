/*
 * Presenter for the stratum-surface dialog. It fills the view from the drawing and the borehole
 * repository, saves and restores the dialog's settings, and runs three kinds of build: an older
 * lens build, the current lens build with Escape-key cancelling, and a full stratum-surface build.
 * Each public operation opens its own transaction on the active document and locks that document.
 * Builds commit in a finally block, so work done before an exception is kept; the read-only
 * stratum-name lookup aborts its transaction instead. Each build first calls
 * SaveApplicationSettings, which commits its own transaction before the build opens one. The
 * status dialog is kept in a field between lens builds, and any earlier dialog is closed when a
 * new build starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Dialogs;
using static Belretec.Dalretro.CADServices.GeologyHatchingService;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;
using Belretec.Dalretro.CADServices.Lensing;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.DomainPersistence;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using GraphService = Belretec.Dalretro.CADServices.StratumServices.GraphServices.GraphService;

namespace Belretec.Dalretro.AutoCADPlugin.BuildSurfaces
{
    /// <summary>
    /// Fields that are not declared in this class (document service, repositories, land and map
    /// services, borehole manager, application settings) belong to PresenterBase and are assigned
    /// or loaded by the constructor.
    /// </summary>
    public class BuildSurfacesPresenter : PresenterBase, IBuildSurfacesPresenter
    {
        /// <summary>
        /// The dialog this presenter drives; the constructor registers the presenter with it before
        /// anything else runs.
        /// </summary>
        private IBuildSurfacesView _view;
        /// <summary>
        /// Held as the concrete ApplicationConfig so that GeologyHatchStyleConfigurationPath can be
        /// read. The cast in the constructor throws if a different IApplicationConfig
        /// implementation is passed in.
        /// </summary>
        private ApplicationConfig _appConfig;
        /// <summary>
        /// Assigned in the constructor. BuildFullStratumSurfaces does not use it; it creates a
        /// local StratumService around a new GraphService.
        /// </summary>
        private StratumService _stratumService;
        private StratumVisibilityService _stratumVisibilityService;
        /// <summary>
        /// Progress window for the lens builds. It stays open after a build so its text can still
        /// be read, and the next lens build closes and disposes it before creating a new one.
        /// </summary>
        private StatusDialog _statusDiag;

        /// <summary>
        /// The view is wired up first. GetApplicationSettings is called only after the settings
        /// repository has been assigned.
        /// </summary>
        public BuildSurfacesPresenter(IBuildSurfacesView view, IApplicationConfig appConfig,
            AcadDocumentService docService, AGMBoringRepository repository,
            ApplicationSettingsRepository applicationSettingsRepository, LandServices landServices,
            BoreholeManager boreholeManager, MapServices mapServices, StratumService stratumService,
            StratumVisibilityService stratumVisibilityService)
        {
            this._view = view;
            this._view.SetPresenter(this);
            this._appConfig = (ApplicationConfig) appConfig;
            this._docService = docService;
            this._boreholeRepository = repository;
            this._applicationSettingsRepository = applicationSettingsRepository;
            this.GetApplicationSettings();
            this._landServices = landServices;
            this._boreholeManager = boreholeManager;
            this._mapServices = mapServices;
            this._stratumService = stratumService;
            this._stratumVisibilityService = stratumVisibilityService;
        }

        /// <summary>
        /// Read straight from the loaded application settings, so it reflects the project the
        /// settings were loaded for.
        /// </summary>
        public string ProjectId
        {
            get { return _applicationSettings.ProjectId; }
        }

        /// <summary>
        /// The view is populated first and restored settings are applied afterwards, so saved
        /// choices overwrite what PopulateView set. Non-lensing controls are enabled only if both
        /// steps succeed. The transaction is committed even after an error, and the error is shown
        /// to the user.
        /// </summary>
        public void OnFormLoad()
        {
            using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    PopulateView(transMgr);
                    RestoreApplicationSettings(transMgr);
                    _view.EnableNonLensingControls();
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(this._view, e);
                }
                finally
                {
                    transMgr.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Shows the project id, then geology field counts from the repository, then surface names
        /// from the drawing.
        /// </summary>
        public void PopulateView(AcadTransactionManager transMgr)
        {
            _view.DisplayProjectId(this._applicationSettings.ProjectId);
            SetGeologyFields(transMgr);
            RefreshValuesFromDrawing(transMgr);
        }

        /// <summary>
        /// Geology field counts are limited to boreholes whose ids are the values of the
        /// point-number lookup of the point group named "GM - Filtered Boreholes". The tuples are
        /// passed to the view unchanged.
        /// </summary>
        public void SetGeologyFields(AcadTransactionManager transMgr)
        {
            PointGroup filteredPointGroup = this._landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            List<string> boreholeIds = this._landServices.PointGroupManager.GetPointNumberLookup(filteredPointGroup).Values.ToList();

            List<(string, int, int)> geologyFields =
                this._boreholeRepository.GetGeologyFieldsCount(this._applicationSettings.ProjectId, true, boreholeIds);
            _view.DisplayGeologyFields(geologyFields);
        }
        
        /// <summary>
        /// Lists the names of every surface LandServices returns from the drawing. The second
        /// argument is passed as null.
        /// </summary>
        public void RefreshValuesFromDrawing(AcadTransactionManager transMgr)
        {
            List<string> s = _landServices.GetSurfaces().Select(o => o.Name).ToList();
            _view.DisplayTopSurfaceNames(s, null);
        }

        /// <summary>
        /// Reads the geology field currently chosen in the view, looks up that field's stratum
        /// names in the repository and displays them. Nothing in the drawing is changed, so the
        /// transaction is aborted rather than committed.
        /// </summary>
        public void DisplayStratumNames()
        {
            using (AcadTransactionManager transMgr = _docService.StartTransaction(
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    string geologyField = _view.StratumSurfaceGeologyField;
                    List<string> stratumNames = _boreholeRepository.GetStratumNames(_applicationSettings.ProjectId, geologyField);
                    _view.DisplayStratumNames(stratumNames);
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(this._view, e);
                }
                finally
                {
                    transMgr.AbortTransaction();
                }
            }
        }

        /// <summary>
        /// Older lens build. A "Top Surface" entry in stratumNames requests that a top surface be
        /// built from all boreholes. The main dialog is hidden while the modeless status dialog
        /// shows progress and any exception text.
        /// </summary>
        public void BuildLensSurfaces_Ver1(List<string> stratumNames)
        {
            // Persists the current dialog values before the build, so the same settings can be
            // restored and repeated later.
            SaveApplicationSettings();

            _view.Form.Hide();
            if (_statusDiag != null && !_statusDiag.IsDisposed)
            {
                _statusDiag.Close();
                _statusDiag.Dispose();
            }

            // The status dialog is owned by the view window. Update paints it immediately, before
            // the long-running work starts on the same thread.
            _statusDiag = new StatusDialog("Build Stratum Surfaces", "Building surfaces...", new System.Drawing.Size(620, 400));
            _statusDiag.EnableControls(true);
            Application.ShowModelessDialog((System.Windows.Forms.IWin32Window)this._view, _statusDiag);
            _statusDiag.Update();

            using (AcadTransactionManager transMgr =
                _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // A snapshot of every build option from the view. StratumNames holds the
                    // caller's list itself, not a copy, so later removals from that list also show
                    // up here.
                    BuildLensSurfaceSettings buildSettings = new BuildLensSurfaceSettings
                    {
                        GeologyField = _view.StratumSurfaceGeologyField,
                        IsDynamicDifferential = _view.DynamicDifferential,
                        TrimEdgeTriangles = _view.TrimEdgeTriangles,
                        EdgeTrianglesUseTrimmedMean = _view.EdgeTrianglesUseTrimmedMean,
                        EdgeTrianglesTrimmedMeanPercent = _view.EdgeTrianglesTrimmedMeanPercent,
                        EdgeTrianglesMaximumLength = _view.EdgeTrianglesMaximumLength,
                        MatchStrataBy = _view.MatchStrataBy,
                        LensExtensionPercent = _view.LensExtensionPercent,
                        InsertNodeElevationCalculation = _view.InsertNodeElevationCalculation,
                        ExtensionNodeElevationCalculation = _view.ExtensionNodeElevationCalculation,
                        ExtensionPointDistanceMethod = _view.ExtensionPointDistanceMethod,
                        ExtensionPointDistance = _view.ExtensionPointDistance,
                        ShowLensPolylines = _view.ShowLensPolylines,
                        LensBoundaryPolylineType = _view.LensBoundaryPolylineType,
                        StratumNames = stratumNames
                    };

                    // An existing ground surface is used as the top only when no top surface is
                    // built and dynamic differential is selected. Otherwise TopSurfaceName stays
                    // unset here.
                    if (!_view.BuildTopSurface && _view.DynamicDifferential)
                        buildSettings.TopSurfaceName = _view.ExistingGroundSurfaceName;

                    // Get borehole details.
                    List<Borehole> allBoreholes = _boreholeRepository.GetBoreholes(_applicationSettings.ProjectId);

                    // Hatch styles from the configured file are assigned to the strata of every
                    // borehole in the project for the chosen geology field, before any surface is
                    // built.
                    GeologyHatchingService.AssignHatchStylesToBoreholeStrata(this._docService,
                        _appConfig.GeologyHatchStyleConfigurationPath,
                        _applicationSettings.ProjectId, allBoreholes, buildSettings.GeologyField);

                    // One stopwatch runs over the whole build. Its elapsed seconds are appended to
                    // status lines with two decimals, e.g. " (3.47 sec)".
                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    // If the build top surface option is selected, build the surface and substitute the surface name
                    // that is used for building the lens surfaces. First remove to prevent two surfaces from being created.
                    if (stratumNames.Contains("Top Surface"))
                    {
                        // The top surface replaces any TopSurfaceName set above. "Top Surface" is
                        // then removed from the list, which is the caller's list as well as
                        // buildSettings.StratumNames, so it is not handled again as a stratum.
                        _statusDiag.AddStatusText("Creating top surface...");
                        string topSurfaceName = _boreholeManager.CreateTopSurfaceFromAllBoreholes(
                            buildSettings.TrimEdgeTriangles, buildSettings.EdgeTrianglesMaximumLength);

                        _statusDiag.AddStatusText(" (" + stopWatch.Elapsed.TotalSeconds.ToString("0.00") + " sec)\r\n");
                        buildSettings.TopSurfaceName = topSurfaceName;
                        stratumNames.Remove("Top Surface");
                    }

                    // The lensing service reports its progress through the same stopwatch and
                    // status dialog.
                    LensingService_Ver1 lensingService = new LensingService_Ver1(this._landServices, allBoreholes, stopWatch, _statusDiag);
                    lensingService.BuildStratumSurfaces(buildSettings);

                    stopWatch.Stop();
                }
                catch (Exception e)
                {
                    // Exceptions are written into the status dialog rather than shown in a message
                    // box, so the log stays with the build output.
                    this._statusDiag.AddStatusText("\r\n\r\nThe following exception occurred...\r\n\r\n" + e.ToString());
                }
                finally
                {
                    // Committing in finally keeps surfaces created before a failure. The main
                    // dialog comes back, and the status dialog's controls are switched back only
                    // if the dialog still exists.
                    transMgr.CommitTransaction();
                    _view.Form.Show();
                    if (_statusDiag != null && !_statusDiag.IsDisposed)
                        _statusDiag.EnableControls(false);
                }
            }
        }

        /// <summary>
        /// Current lens build. It follows the same hide, status-dialog and transaction steps as
        /// BuildLensSurfaces_Ver1, but it decides whether to build a top surface from the settings,
        /// and the run can be cancelled with Escape.
        /// </summary>
        public void BuildLensSurfaces(List<string> stratumNames)
        {
            SaveApplicationSettings();

            _view.Form.Hide();
            if (_statusDiag != null && !_statusDiag.IsDisposed)
            {
                _statusDiag.Close();
                _statusDiag.Dispose();
            }

            _statusDiag = new StatusDialog("Build Stratum Surfaces", "Building surfaces...", new System.Drawing.Size(620, 400));
            _statusDiag.EnableControls(true);
            Application.ShowModelessDialog((System.Windows.Forms.IWin32Window)this._view, _statusDiag);
            _statusDiag.Update();

            using (AcadTransactionManager transMgr =
                _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // Same option snapshot as the older build; StratumNames again refers to the
                    // caller's list.
                    BuildLensSurfaceSettings buildSettings = new BuildLensSurfaceSettings
                    {
                        GeologyField = _view.StratumSurfaceGeologyField,
                        IsDynamicDifferential = _view.DynamicDifferential,
                        TrimEdgeTriangles = _view.TrimEdgeTriangles,
                        EdgeTrianglesUseTrimmedMean = _view.EdgeTrianglesUseTrimmedMean,
                        EdgeTrianglesTrimmedMeanPercent = _view.EdgeTrianglesTrimmedMeanPercent,
                        EdgeTrianglesMaximumLength = _view.EdgeTrianglesMaximumLength,
                        MatchStrataBy = _view.MatchStrataBy,
                        LensExtensionPercent = _view.LensExtensionPercent,
                        InsertNodeElevationCalculation = _view.InsertNodeElevationCalculation,
                        ExtensionNodeElevationCalculation = _view.ExtensionNodeElevationCalculation,
                        ExtensionPointDistanceMethod = _view.ExtensionPointDistanceMethod,
                        ExtensionPointDistance = _view.ExtensionPointDistance,
                        ShowLensPolylines = _view.ShowLensPolylines,
                        LensBoundaryPolylineType = _view.LensBoundaryPolylineType,
                        StratumNames = stratumNames
                    };

                    // TopSurfaceName is set only for this one combination. With BuildTopSurface
                    // off and DynamicDifferential off, it stays null and a top surface is still
                    // built below.
                    if (!_view.BuildTopSurface && _view.DynamicDifferential)
                        buildSettings.TopSurfaceName = _view.ExistingGroundSurfaceName;

                    // Get borehole details.
                    List<Borehole> allBoreholes = _boreholeRepository.GetBoreholes(_applicationSettings.ProjectId);

                    // Hatch styles are assigned to all project boreholes before any surface is
                    // built, as in the older build.
                    GeologyHatchingService.AssignHatchStylesToBoreholeStrata(this._docService, _appConfig.GeologyHatchStyleConfigurationPath, 
                        _applicationSettings.ProjectId, allBoreholes, buildSettings.GeologyField);

                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();

                    // If the build top surface option is selected, build the surface and substitute the surface name
                    // that is used for building the lens surfaces.
                    if (buildSettings.TopSurfaceName == null)
                    {
                        // Runs whenever no existing ground surface was chosen above, that is, when
                        // BuildTopSurface is on or DynamicDifferential is off. The new surface's
                        // name becomes the top for the lens build.
                        _statusDiag.AddStatusText("Building top surface");

                        string topSurfaceName = _boreholeManager.CreateTopSurfaceFromAllBoreholes(
                            buildSettings.TrimEdgeTriangles, buildSettings.EdgeTrianglesMaximumLength);

                        _statusDiag.AddStatusText(" (" + stopWatch.Elapsed.TotalSeconds.ToString("0.00") + " sec)\r\n");
                        buildSettings.TopSurfaceName = topSurfaceName;
                    }

                    // Unlike the older build, the settings are given to the service's constructor
                    // rather than to the build call.
                    LensingService lensingService = new LensingService(this._landServices, allBoreholes,
                        buildSettings, stopWatch, _statusDiag);

                    // Establish an escape key filter so the lens surface builds can be canceled.
                    var escKeyFilter = new EscapeKeyFilter();
                    // The filter sees the application's message loop while the lens surfaces are
                    // generated, and the lensing service checks it so the build can be stopped
                    // with Escape.
                    System.Windows.Forms.Application.AddMessageFilter(escKeyFilter);

                    // The inner try handles cancelling separately. After a cancel the stopwatch is
                    // still stopped and empty surface folders are still removed, and the outer
                    // catch does not record it as an error.
                    try
                    {
                        // Start generating the lens surfaces.
                        lensingService.GenerateLensSurfaces(escKeyFilter);
                    }
                    catch (CancelRequestedException)
                    {
                        this._statusDiag.AddStatusText("\r\nCanceled\r\n");
                    }
                    finally
                    {
                        // Removed in finally so the filter never stays installed after a normal
                        // finish, a cancel or an exception.
                        System.Windows.Forms.Application.RemoveMessageFilter(escKeyFilter);
                    }

                    stopWatch.Stop();

                    // Runs after both completion and cancelling, so a partly finished run does not
                    // leave empty folders behind.
                    lensingService.RemoveEmptySurfaceFolders();
                }
                catch (Exception e)
                {
                    // Any other exception, including one from folder cleanup, is logged into the
                    // status dialog. The transaction is still committed in finally.
                    this._statusDiag.AddStatusText("\r\n\r\nThe following exception occurred...\r\n\r\n" + e.ToString());
                }
                finally
                {
                    transMgr.CommitTransaction();
                    _view.Form.Show();
                    if (_statusDiag != null && !_statusDiag.IsDisposed)
                        _statusDiag.EnableControls(false);
                }
            }
        }

        /// <summary>
        /// Full build. It can build a top surface from all boreholes, then replaces the existing
        /// stratum surfaces with new ones, adding dynamic differential surfaces when requested.
        /// Progress is shown on a progress form instead of the status dialog.
        /// </summary>
        public void BuildFullStratumSurfaces()
        {
            SaveApplicationSettings();

            _view.Form.Hide();
            // The main dialog is hidden while the progress form is shown; finally closes the form
            // and shows the dialog again.
            FormProgress formProgress = MessageHelper.DisplayProgressForm(this._view, "Building surfaces, please wait...");

            using (AcadTransactionManager transMgr =
                _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // Get borehole details. These are required for building stratum surfaces.
                    List<Borehole> allBoreholes = this._boreholeRepository.GetBoreholes(this._applicationSettings.ProjectId);
                    string geologyFieldName = _view.StratumSurfaceGeologyField;

                    // Hatch styles are assigned before any surfaces are built, as in the lens
                    // builds.
                    GeologyHatchingService.AssignHatchStylesToBoreholeStrata(this._docService, _appConfig.GeologyHatchStyleConfigurationPath,
                        _applicationSettings.ProjectId, allBoreholes, geologyFieldName);

                    // Keeps track of the number of surfaces built.
                    int surfaceCount = 0;

                    // Get the stratum visibility settings before building surfaces.
                    IStratumVisibilitySettings visibilitySettings = this._stratumVisibilityService.GetStratumVisibilitySettings();

                    // Build the top surface from all boreholes before the stratum surfaces.
                    if (_view.BuildTopSurface)
                    {
                        // Counts as one surface. For example, a top surface plus 4 stratum
                        // surfaces gives the status text "5 surfaces generated."
                        formProgress.Label2.Text = "Creating top surface...";
                        _boreholeManager.CreateTopSurfaceFromAllBoreholes(_view.TrimEdgeTriangles, _view.EdgeTrianglesMaximumLength);
                        surfaceCount++;
                    }

                    // The stratum surfaces are built with a GraphService and StratumService
                    // created for this run from the boreholes loaded above.
                    if (_view.BuildStratumSurfaces)
                    {
                        formProgress.Label2.Text = "Retrieving borehole data for stratum surfaces...";
                        formProgress.Update();

                        GraphService graphService = new GraphService(this._landServices, allBoreholes);
                        StratumService stratumService = new StratumService(this._docService, this._landServices, graphService, _mapServices);

                        // Previous stratum surfaces and their data are deleted before the new ones
                        // are built.
                        stratumService.DeleteExistingStratumSurfacesAndData();

                        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                        stopWatch.Start();

                        formProgress.Label2.Text = "Graphing borehole strata...";
                        formProgress.Update();

                        // Dynamic differential applies only when no top surface is built from the
                        // boreholes. The same flag is passed to the graph build and decides
                        // whether the differential step below runs.
                        bool isDynamicDifferential = (!_view.BuildTopSurface && _view.DynamicDifferential);
                        graphService.BuildSubstrataGraphs(geologyFieldName, true, isDynamicDifferential);

                        if (isDynamicDifferential)
                            formProgress.Label2.Text = "Building depth surfaces...";
                        else
                            formProgress.Label2.Text = "Building stratum surfaces...";
                        formProgress.Update();

                        // The surfaces returned here are counted, and they are the inputs to the
                        // dynamic differential step.
                        List<TinSurface> s = stratumService.BuildStratumSurfaces(true);
                        surfaceCount += s.Count;

                        if (isDynamicDifferential)
                        {
                            formProgress.Label2.Text = "Building dynamic differential stratum surfaces...";
                            formProgress.Update();
                            // The existing ground surface is looked up by the name selected in the
                            // view.
                            TinSurface existingGroundSurface = this._landServices.GetSurface(_view.ExistingGroundSurfaceName);
                            stratumService.BuildDynamicDifferentialSurfaces(existingGroundSurface, s, formProgress);
                        }

                        formProgress.Label2.Text = "Removing temporary surface data...";
                        formProgress.Update();
                        // Temporary data added while graphing is erased after all surfaces,
                        // including the differential ones, have been built.
                        graphService.EraseTemporarySurfaceData();

                        stopWatch.Stop();

                        // The form is closed before the status strip text is set; finally closes
                        // it again.
                        if (formProgress != null)
                            formProgress.Close();

                        // The status strip is updated only when stratum surfaces were requested. A
                        // top-surface-only run leaves it unchanged.
                        string statusText = surfaceCount.ToString() + " surfaces generated.";
                        this._view.SetStripStatusText(statusText, true);
                    }

                    // Apply visibility settings after building the surfaces.
                    _stratumVisibilityService.ApplyStratumVisibilitySettings(visibilitySettings, GmSurfaceType.FullStratum);
                }
                catch (CancelRequestedException)
                {
                    // A cancelled build returns without an error message. The finally block still
                    // commits whatever was built and shows the dialog again.
                    return;
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(this._view, e);
                }
                finally
                {
                    transMgr.CommitTransaction();
                    if (formProgress != null)
                        formProgress.Close();
                    _view.Form.Show();
                }
            }
        }

        /// <summary>
        /// Copies every dialog option into the application settings and saves them for the active
        /// document under the BuildSurfaces settings type. Errors are shown to the user and the
        /// transaction is committed either way.
        /// </summary>
        public void SaveApplicationSettings()
        {
            // Save settings to support repeating.
            using (AcadTransactionManager transMgr =
                _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    this._applicationSettings.StratumSurfacesGeologyField = _view.StratumSurfaceGeologyField;
                    _applicationSettings.StratumSurfacesDynamicDifferential = _view.DynamicDifferential;
                    _applicationSettings.StratumSurfacesExistingGroundSurfaceName = _view.ExistingGroundSurfaceName;
                    _applicationSettings.StratumSurfacesTrimEdgeTriangles = _view.TrimEdgeTriangles;
                    _applicationSettings.StratumSurfacesEdgeTrianglesUseTrimmedMean = _view.EdgeTrianglesUseTrimmedMean;
                    _applicationSettings.StratumSurfacesEdgeTrianglesTrimmedMeanPercent = _view.EdgeTrianglesTrimmedMeanPercent;
                    // The maximum edge length is written only when it differs from the stored
                    // value by more than 0.0001. For example, a stored -1 (not yet set) and a view
                    // value of 250 causes 250 to be saved; 250.00005 against a stored 250 leaves
                    // the stored value as it is.
                    if (Math.Abs(_applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength - _view.EdgeTrianglesMaximumLength) > 0.0001)
                        _applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength = _view.EdgeTrianglesMaximumLength;
                    _applicationSettings.StratumSurfacesMatchStrataBy = _view.MatchStrataBy;
                    _applicationSettings.StratumSurfacesLensExtensionPercent = _view.LensExtensionPercent;
                    _applicationSettings.StratumSurfacesInsertNodeElevationCalculation = _view.InsertNodeElevationCalculation;
                    _applicationSettings.StratumSurfacesExtensionNodeElevationCalculation = _view.ExtensionNodeElevationCalculation;
                    _applicationSettings.StratumSurfacesExtensionPointDistanceMethod = _view.ExtensionPointDistanceMethod;
                    _applicationSettings.StratumSurfacesExtensionPointDistance = _view.ExtensionPointDistance;
                    _applicationSettings.StratumSurfacesShowLensPolylines = _view.ShowLensPolylines;
                    _applicationSettings.StratumSurfacesLensBoundaryPolylineType = _view.LensBoundaryPolylineType;
                    _applicationSettings.StratumSurfacesBuildTopSurface = _view.BuildTopSurface;
                    _applicationSettings.StratumSurfacesBuildStratumSurfaces = _view.BuildStratumSurfaces;

                    _applicationSettingsRepository.SaveApplicationSettings(_applicationSettings, Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument, ApplicationSettingsRepository.SettingsType.BuildSurfaces);
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(this._view, e);
                }
                finally
                {
                    transMgr.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Pushes saved settings back into the view, after a default maximum edge length has been
        /// computed for settings that do not have one.
        /// </summary>
        public void RestoreApplicationSettings(AcadTransactionManager transMgr)
        {
            // If the max length edge setting is not yet set, set it now.
            if (this._applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength < 0)
            {
                Extents3d extents = GetBoreholeExtents();
                double length = extents.MinPoint.GetVectorTo(extents.MaxPoint).Length / 5;
                _view.EdgeTrianglesMaximumLength = Math.Round(length, 0, MidpointRounding.AwayFromZero);
            }

            // The default length above is applied even when no build-surfaces settings have been
            // saved yet; nothing else in the view is changed in that case.
            if (!_applicationSettings.IsBuildSurfacesSettingsSaved)
                return;

            _view.StratumSurfaceGeologyField = this._applicationSettings.StratumSurfacesGeologyField;
            _view.DynamicDifferential = _applicationSettings.StratumSurfacesDynamicDifferential;
            _view.ExistingGroundSurfaceName = _applicationSettings.StratumSurfacesExistingGroundSurfaceName;
            _view.TrimEdgeTriangles = _applicationSettings.StratumSurfacesTrimEdgeTriangles;
            _view.EdgeTrianglesUseTrimmedMean = _applicationSettings.StratumSurfacesEdgeTrianglesUseTrimmedMean;
            _view.EdgeTrianglesTrimmedMeanPercent = _applicationSettings.StratumSurfacesEdgeTrianglesTrimmedMeanPercent;
            // Only a positive stored length replaces the view's value, so a stored negative keeps
            // the computed default and a stored zero keeps whatever the view already shows.
            if (this._applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength > 0)
                _view.EdgeTrianglesMaximumLength = _applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength;
            _view.MatchStrataBy = _applicationSettings.StratumSurfacesMatchStrataBy;
            _view.LensExtensionPercent = _applicationSettings.StratumSurfacesLensExtensionPercent;
            _view.InsertNodeElevationCalculation = _applicationSettings.StratumSurfacesInsertNodeElevationCalculation;
            _view.ExtensionNodeElevationCalculation = _applicationSettings.StratumSurfacesExtensionNodeElevationCalculation;
            _view.ExtensionPointDistanceMethod = _applicationSettings.StratumSurfacesExtensionPointDistanceMethod;
            _view.ExtensionPointDistance = _applicationSettings.StratumSurfacesExtensionPointDistance;
            _view.ShowLensPolylines = _applicationSettings.StratumSurfacesShowLensPolylines;
            _view.LensBoundaryPolylineType = _applicationSettings.StratumSurfacesLensBoundaryPolylineType;
            // The two build choices are restored last; they decide which steps
            // BuildFullStratumSurfaces runs and whether the lens builds use an existing ground
            // surface.
            _view.BuildTopSurface = _applicationSettings.StratumSurfacesBuildTopSurface;
            _view.BuildStratumSurfaces = _applicationSettings.StratumSurfacesBuildStratumSurfaces;
        }
        
        Extents3d GetBoreholeExtents()
        {
            // The extents start at the first borehole location and are widened by each AddPoint.
            // With no borehole locations nothing is added, and the caller then derives its length
            // from whatever the unset extents hold.
            Extents3d extents = new Extents3d();
            // Only X and Y are used and Z is fixed at 0, so the caller's diagonal is a plan-view
            // distance. For example, locations (10,20) and (50,5) give MinPoint (10,5,0) and
            // MaxPoint (50,20,0).
            List<BoreholeLocation> boreholeLocations = this._boreholeRepository.GetBoreholeLocations(this._applicationSettings.ProjectId);
            if (boreholeLocations.Count > 0)
                extents = new Extents3d(new Point3d(boreholeLocations[0].XCoord, boreholeLocations[0].YCoord, 0),
                    new Point3d(boreholeLocations[0].XCoord, boreholeLocations[0].YCoord, 0));
            // The first location is added again here. That does not change the extents, since the
            // extents already start at that point.
            foreach (BoreholeLocation boreholeLocation in boreholeLocations)
                extents.AddPoint(new Point3d(boreholeLocation.XCoord, boreholeLocation.YCoord, 0));
            return extents;
        }

    }

}
