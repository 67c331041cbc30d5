/*
 * Runs the 2D stick log dialog against the active drawing. On load it shows the project id and the
 * geology fields counted for the boreholes in the "GM - Filtered Boreholes" point group, then
 * copies the saved settings into the view. Creating stick logs first writes the view's values to
 * the drawing, keeps only the boreholes found in that point group, assigns hatch styles, deletes
 * earlier stick logs and draws new ones. Every operation opens its own transaction and document
 * lock and commits in finally, even after an exception has been shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StickLog;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.AutoCADPlugin.StickLogs2D
{
    /// <summary>
    /// The services other than the view, config and stick log service are stored in fields not
    /// declared here, so they come from PresenterBase and are shared with its helpers.
    /// </summary>
    public class StickLogs2DPresenter : PresenterBase, IStickLogs2DPresenter
    {
        private IStickLogs2DView _view;
        private ApplicationConfig _appConfig;
        private StickLog2DService _stickLog2DService;

        public StickLogs2DPresenter(IStickLogs2DView view, IApplicationConfig appConfig, AcadDocumentService docService,
            AGMBoringRepository repository, ApplicationSettingsRepository applicationSettingsRepository, 
            LandServices landServices, BoreholeManager boreholeManager, MapServices mapServices, StickLog2DService stickLog2DService)
        {
            _view = view;
            _view.SetPresenter(this);
            // The cast throws InvalidCastException for any other IApplicationConfig
            // implementation; the concrete type is needed for GeologyHatchStyleConfigurationPath.
            _appConfig = (ApplicationConfig)appConfig;
            _docService = docService;
            _boreholeRepository = repository;
            _applicationSettingsRepository = applicationSettingsRepository;
            // ProjectId and the settings methods read _applicationSettings, so they depend on
            // whatever this call sets up during construction.
            GetApplicationSettings();
            _landServices = landServices;
            _boreholeManager = boreholeManager;
            _mapServices = mapServices;
            _stickLog2DService = stickLog2DService;
        }

        public string ProjectId => _applicationSettings.ProjectId;

        public void OnFormLoad()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The transaction is opened before the lock, so the lock is released first when the
            // using blocks unwind.
            using (var transMgr = _docService.StartTransaction(doc))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    _view.IsMetric = _docService.GetIsMetric();
                    PopulateView(transMgr);
                    RestoreApplicationSettings(transMgr);
                    _view.EnableControls();
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    // Commits even if populating the view threw, so the transaction is always
                    // closed.
                    transMgr.CommitTransaction();
                }
            }
        }

        public void PopulateView(AcadTransactionManager transMgr)
        {
            _view.DisplayProjectId(_applicationSettings.ProjectId);
            SetGeologyFields(transMgr);
        }

        public void SetGeologyFields(AcadTransactionManager transMgr)
        {
            // Get the boring Ids for the boreholes to include
            var pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            // Only the point numbers (the lookup's values) are passed on, so the repository counts
            // fields just for boreholes in the filtered group.
            var pointNumbers = _landServices.PointGroupManager.GetPointNumberLookup(pointGroup).Values.ToList();

            var geologyTable = _boreholeRepository.GetGeologyFieldsCount(_applicationSettings.ProjectId, true, pointNumbers);
            _view.DisplayGeologyFields(geologyTable);
        }

        public void Create2DStickLogs()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // Saving runs in its own transaction and lock before this one opens, so the chosen
            // settings are stored in the drawing even if creation later fails.
            SaveApplicationSettings(doc);
            _view.Form.Hide();
            FormProgress frmProgress = MessageHelper.DisplayProgressForm(_view, "Creating 2D sticklogs, please wait...");
            using (var transMgr = _docService.StartTransaction(doc))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    var projectId = _applicationSettings.ProjectId;
                    var boreholes = _boreholeRepository.GetBoreholes(projectId);

                    // Filter out boreholes not in the point group
                    var pointGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
                    var boringIdCogoPointLookup = _landServices.PointGroupManager.GetBoringIdCogoPointLookup(pointGroup);
                    var includedBoreholes = new List<Borehole>();
                    foreach (var borehole in boreholes)
                    {
                        // Boreholes whose BoringId is not in the point group are skipped; each
                        // borehole that is kept has its location overwritten with the COGO point's
                        // easting and northing, so a moved point moves its stick log.
                        if (boringIdCogoPointLookup.TryGetValue(borehole.BoringId, out CogoPoint cogoPoint))
                        {
                            includedBoreholes.Add(borehole);
                            borehole.Location.X = cogoPoint.Easting;
                            borehole.Location.Y = cogoPoint.Northing;
                        }
                    }

                    // Assign the appropriate hatch styles to each borehole strata
                    var settings = _applicationSettings.StickLog2DSettings;
                    // Uses the geology field just copied from the view in SaveApplicationSettings,
                    // so the hatching matches the field the user picked.
                    GeologyHatchingService.AssignHatchStylesToBoreholeStrata(_docService, _appConfig.GeologyHatchStyleConfigurationPath, 
                        projectId, includedBoreholes, settings.GeologyField);

                    // Delete the previous 2d sticklogs
                    _stickLog2DService.Delete2DStickLogs();

                    // Create the stick logs
                    int numberOfStickLogsCreated = _stickLog2DService.Create2DStickLogs(includedBoreholes, settings);
                    ((TransactionManager)_docService.AcadDoc.TransactionManager).QueueForGraphicsFlush();
                    // The flush and screen update make the new entities visible before any message
                    // box below blocks the user.
                    _docService.AcadDoc.TransactionManager.FlushGraphics();
                    _docService.AcadDoc.Editor.UpdateScreen();
                    var commandMsg = $"{numberOfStickLogsCreated:N0} 2D sticklogs have been created.";
                    _view.SetStripStatusText(commandMsg, true);

                    // Notify user of any boreholes that were not included
                    int numberNotIncluded = includedBoreholes.Count - numberOfStickLogsCreated;
                    if (numberNotIncluded > 0)
                    {
                        commandMsg += "\r\n\r\n" + $"{numberNotIncluded:N0} boreholes do not contain any strata and were excluded.";
                        MessageHelper.ShowMessageBox(_view, commandMsg);
                    }
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    // Commit, progress close and form show all happen whether creation succeeded
                    // or not, so the dialog always comes back.
                    transMgr.CommitTransaction();
                    if (frmProgress != null)
                        frmProgress.Close();
                    _view.Form.Show();
                }
            }
        }

        /// <summary>
        /// Mirrors Create2DStickLogs: hide form, show progress, delete inside a transaction, then
        /// restore the form in finally.
        /// </summary>
        public void Erase2DStickLogs()
        {
            _view.Form.Hide();
            FormProgress frmProgress = MessageHelper.DisplayProgressForm(_view, "Erasing 2D sticklogs, please wait...");
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (var transMgr = _docService.StartTransaction(doc))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    _stickLog2DService.Delete2DStickLogs();
                    // Clears the count message left by the last create, since those stick logs no
                    // longer exist.
                    _view.SetStripStatusText("", true);
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    transMgr.CommitTransaction();
                    if (frmProgress != null)
                        frmProgress.Close();
                    _view.Form.Show();
                }
            }
        }

        /// <summary>
        /// The transaction and lock are taken on the active document, while the settings are
        /// written to documentToSaveTo.
        /// </summary>
        public void SaveApplicationSettings(Document documentToSaveTo)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (var transMgr = _docService.StartTransaction(doc))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // The settings object is changed in place inside _applicationSettings, so the
                    // new values stay in memory even if writing them to the drawing throws.
                    var settings = _applicationSettings.StickLog2DSettings;
                    settings.GeologyField = _view.GeologyField;
                    settings.Width = _view.StickLogWidth;
                    settings.VerticalExaggeration = _view.VerticalExaggeration;
                    settings.Rotation = _view.Rotation;
                    settings.DepthLabelVisible = _view.DepthLabelVisible;
                    settings.DepthLabelHeight = _view.DepthLabelHeight;
                    settings.GeologyLabelVisible = _view.GeologyLabelVisible;
                    settings.GeologyLabelHeight = _view.GeologyLabelHeight;

                    // Save the application settings to the drawing
                    _applicationSettingsRepository.SaveApplicationSettings(
                        _applicationSettings, documentToSaveTo, ApplicationSettingsRepository.SettingsType.StickLogs2D);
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

        /// <summary>
        /// The geology field falls back to the stratum surfaces field and then to the profile stick
        /// log field; if all three are blank, the view keeps its current selection.
        /// </summary>
        public void RestoreApplicationSettings(AcadTransactionManager transMgr)
        {
            var settings = _applicationSettings.StickLog2DSettings;
            if (!string.IsNullOrWhiteSpace(settings.GeologyField))
            {
                _view.GeologyField = settings.GeologyField;
            }
            else if (!string.IsNullOrWhiteSpace(_applicationSettings.StratumSurfacesGeologyField))
            {
                // Just piggyback off what was done last time
                _view.GeologyField = _applicationSettings.StratumSurfacesGeologyField;
            }
            else if (!string.IsNullOrWhiteSpace(_applicationSettings.ProfileStickLogSettings.ProfileGeologyField))
            {
                // Just piggyback off what was done last time
                _view.GeologyField = _applicationSettings.ProfileStickLogSettings.ProfileGeologyField;
            }

            // Width, exaggeration, rotation and both label heights must hold values, because
            // .Value on an empty nullable throws InvalidOperationException, which OnFormLoad then
            // shows as an error.
            _view.StickLogWidth = settings.Width.Value;
            _view.VerticalExaggeration = settings.VerticalExaggeration.Value;
            _view.Rotation = settings.Rotation.Value;
            _view.DepthLabelVisible = settings.DepthLabelVisible;
            _view.DepthLabelHeight = settings.DepthLabelHeight.Value;
            _view.GeologyLabelVisible = settings.GeologyLabelVisible;
            _view.GeologyLabelHeight = settings.GeologyLabelHeight.Value;
        }

        public double GetDrawingScale()
        {
            // Passes the scale straight through from the land services.
            return _landServices.GetDrawingScale();
        }
    }
}
