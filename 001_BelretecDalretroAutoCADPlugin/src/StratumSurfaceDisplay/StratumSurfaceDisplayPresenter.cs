/*
 * Connects a stratum surface display view to the drawing services. It counts surfaces, reads the
 * stratum visibility settings into the view, applies user-chosen visibility to the drawing, and
 * sets or clears a custom polyline boundary. Each drawing operation opens a transaction on the
 * active document and locks that document for the duration. Operations that only read abort their
 * transaction, and those that change visibility or boundaries commit theirs. Exceptions are
 * reported to the user through the view instead of being rethrown.
 */
using System;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay
{
    public class StratumSurfaceDisplayPresenter : AutoCADPlugin.CommonUI.PresenterBase,
        IStratumSurfaceDisplayPresenter
    {
        /// <summary>
        /// Adds and removes the custom boundary that limits the stratum surfaces.
        /// </summary>
        private StratumService _stratumService;
        private IStratumSurfaceDisplayView _view;
        /// <summary>
        /// Reads and applies the visibility settings for full stratum and lens surfaces.
        /// </summary>
        private StratumVisibilityService _stratumVisibilityService;

        #region Constructors, Properties and Initialization

        /// <summary>
        ///     Constructs a new StratumSurfaceDisplay Presenter
        /// </summary>
        public StratumSurfaceDisplayPresenter(
            IStratumSurfaceDisplayView view,
            AcadDocumentService docService,
            AGMBoringRepository repository,
            ApplicationSettingsRepository applicationSettingsRepository,
            LandServices landServices,
            BoreholeManager boreholeManager,
            StratumService stratumService,
            StratumVisibilityService stratumVisibilityService
        )
        {
            // The view gets a reference back to this presenter, so its events can call the methods
            // below. Fields that are assigned here but not declared in this class come from
            // PresenterBase.
            _view = view;
            _view.SetPresenter(this);
            _docService = docService;
            _boreholeRepository = repository;
            _applicationSettingsRepository = applicationSettingsRepository;
            // Runs after the settings repository field is set and before the remaining services
            // are stored.
            GetApplicationSettings();
            _landServices = landServices;
            _boreholeManager = boreholeManager;
            _stratumService = stratumService;
            _stratumVisibilityService = stratumVisibilityService;
        }

        /// <summary>
        /// Reads from the application settings loaded by the base class, which is also where
        /// PopulateView gets the value it shows.
        /// </summary>
        public string ProjectId => _applicationSettings.ProjectId;

        #endregion

        /// <summary>
        ///     Populates the view with the initial values
        /// </summary>
        public void PopulateView()
        {
            _view.DisplayProjectId(_applicationSettings.ProjectId);
            RefreshValuesFromDrawing();
        }

        /// <summary>
        ///     Returns the number of surfaces in the drawing
        /// </summary>
        public int GetSurfaceCount()
        {
            var surfaceIds = 0;
            // The transaction is aborted rather than committed because counting surfaces does not
            // change the drawing. For example, a drawing with three surfaces returns 3 and leaves
            // the database unchanged.
            using (var trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (_docService.AcadDoc.LockDocument())
                {
                    surfaceIds = _landServices.GetSurfaces().Count;
                }

                trans.AbortTransaction();
            }

            return surfaceIds;
        }

        public void RefreshValuesFromDrawing()
        {
        }

        /// <summary>
        ///     Save Character Surface Display Application Settings for the current drawing
        /// </summary>
        /// <param name="documentToSaveTo"></param>
        public void SaveApplicationSettings(Document documentToSaveTo)
        {
            ////We don't have anything to save at the moment.
            ////All of our settings in the view currently get persisted in the drawing.
        }

        /// <summary>
        ///     Fires when the view is loaded to give us a chance to read in settings
        /// </summary>
        public void RestoreApplicationSettings()
        {
            _ = _applicationSettings.IsStratumSurfaceDisplaySettingsSaved;
        }

        public void AddCustomStratumBoundary(IStratumVisibilitySettings stratumVisibilitySettings)
        {
            using (var trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // The leading newline keeps the prompt off the end of any text already on the
                    // command line.
                    var result = new PromptEntityOptions("\nSelect a polyline (<Esc> to Cancel):");
                    // In the AutoCAD API the reject message must be set before AddAllowedClass is
                    // called. With false as the second argument, the allowed class need not match
                    // exactly, so classes derived from Polyline are accepted too.
                    result.SetRejectMessage("\nYou must select a polyline!");
                    result.AddAllowedClass(typeof(Polyline), false);

                    var selRes = _docService.AcadDoc.Editor.GetEntity(result);
                    // A cancelled or failed pick returns early. The finally block still commits
                    // the transaction, which is empty at that point.
                    if (selRes.Status != PromptStatus.OK) return;

                    // The AddAllowedClass filter ensures the selected entity is a Polyline, so
                    // this cast matches the selection.
                    var ent = (Polyline)_docService.GetObject(selRes.ObjectId, OpenMode.ForRead, false);
                    _stratumService.AddCustomBoundary(ent);

                    // Settings are reapplied to both full stratum and lens surfaces so that both
                    // kinds reflect the new boundary. Regen then redraws the display so the change
                    // is visible at once.
                    _stratumVisibilityService.ApplyStratumVisibilitySettings(stratumVisibilitySettings,
                        CADServices.ValueObjects.GmSurfaceType.FullStratum);
                    _stratumVisibilityService.ApplyStratumVisibilitySettings(stratumVisibilitySettings,
                        CADServices.ValueObjects.GmSurfaceType.Lens);
                    _docService.AcadDoc.Editor.Regen();
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(_view, e);
                }
                finally
                {
                    // Commits on success, on cancel and after an exception alike. Any changes made
                    // before a failure are therefore kept.
                    trans.CommitTransaction();
                }
            }
        }

        public void RemoveCustomStratumBoundary(IStratumVisibilitySettings stratumVisibilitySettings)
        {
            using (var trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // Takes no argument, so whichever custom boundary is currently set is cleared.
                    // Both surface types then get the settings reapplied, as in
                    // AddCustomStratumBoundary.
                    _stratumService.RemoveCustomBoundary();

                    _stratumVisibilityService.ApplyStratumVisibilitySettings(stratumVisibilitySettings,
                        CADServices.ValueObjects.GmSurfaceType.FullStratum);
                    _stratumVisibilityService.ApplyStratumVisibilitySettings(stratumVisibilitySettings,
                        CADServices.ValueObjects.GmSurfaceType.Lens);
                    _docService.AcadDoc.Editor.Regen();
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(_view, e);
                }
                finally
                {
                    trans.CommitTransaction();
                }
            }
        }

        public void DisplayStratumVisibilitySettings()
        {
            // Read-only. The transaction and lock exist only so the service can read the drawing,
            // and the transaction is aborted at the end.
            using (var trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    var stratumVisibilitySettings = _stratumVisibilityService.GetStratumVisibilitySettings();

                    _view.DisplayStratumVisibilitySettings(stratumVisibilitySettings);
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(_view, e);
                }
                finally
                {
                    trans.AbortTransaction();
                }
            }
        }


        /// <summary>
        ///     Applies user selected stratum visibility settings
        /// </summary>
        public void ApplyStratumVisibilitySettings(IStratumVisibilitySettings stratumVisibilitySettings,
            GmSurfaceType surfaceType)
        {
            using (var trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    //check that there are stratum surfaces. necessary to filter the surfaces
                    var surfaces = _landServices.GetStratumAndLensSurfaces();

                    // The check passes if either list has entries, whatever surfaceType was asked
                    // for. For example, zero full stratum surfaces and two lens surfaces still
                    // continues when surfaceType is FullStratum.
                    if (surfaces.FullStratumSurfaces.Count == 0 && surfaces.LensSurfaces.Count == 0)
                    {
                        var message =
                            "This feature requires Stratum Surfaces.\r\n\r\nCreate stratum surfaces in the Build Stratum Surfaces window.";
                        // This early return goes through the finally block, which commits a
                        // transaction in which nothing was changed.
                        MessageHelper.ShowMessageBox(_view, message);
                        return;
                    }

                    // Unlike the boundary methods, this applies the settings only to the one
                    // surface type passed in.
                    _stratumVisibilityService.ApplyStratumVisibilitySettings(stratumVisibilitySettings, surfaceType);
                    _docService.AcadDoc.Editor.Regen();
                }
                catch (Exception e)
                {
                    MessageHelper.ShowException(_view, e);
                }
                finally
                {
                    trans.CommitTransaction();
                }
            }
        }
    }
}
