/*
 * Drives the 3D export dialog. On load it fills the view with the project id, the full stratum and
 * lens surface names and both vertical exaggerations. On Export it asks for a target .dwg file,
 * then passes the current coordinate system and the user's choices to Export3DService inside a
 * transaction with the document locked. Failures are shown to the user rather than thrown, and the
 * transaction is committed in every case.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.Export3D;

/// <summary>
/// Presenter for the 3D export dialog: lists the stratum and lens surfaces and copies the chosen
/// surfaces and the 3D boreholes into a new drawing through Export3DService.
/// </summary>
public class Export3DPresenter : PresenterBase, IExport3DPresenter
{
    private IExport3DView _view;
    private Export3DService _export3DService;
    private StratumVisibilityService _stratumVisibilityService;

    public Export3DPresenter(IExport3DView view,
        AcadDocumentService docService,
        AGMBoringRepository repository,
        ApplicationSettingsRepository applicationSettingsRepository,
        LandServices landServices,
        MapServices mapServices,
        Export3DService export3DService,
        StratumVisibilityService stratumVisibilityService)
    {
        _view = view;
        // The view gets its presenter first, so its Load handler can call back into OnFormLoad.
        _view.SetPresenter(this);
        _docService = docService;
        _boreholeRepository = repository;
        _applicationSettingsRepository = applicationSettingsRepository;
        // This call comes after the document service and settings repository are assigned, the two
        // members GetApplicationSettings uses.
        GetApplicationSettings();
        _landServices = landServices;
        _mapServices = mapServices;
        _export3DService = export3DService;
        _stratumVisibilityService = stratumVisibilityService;
    }

    public void OnFormLoad()
    {
        // The finally block commits this transaction even when filling the view throws.
        using var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            _view.DisplayProjectId(_applicationSettings.ProjectId);
            _view.DisplaySurfaces(_landServices.GetStratumAndLensSurfaces().GetFullStratumAndLensSurfaces().Select(o => o.Name));
            var visibilitySettings = _stratumVisibilityService.GetStratumVisibilitySettings();
            _view.SetVerticalExaggeration(_applicationSettings.Borehole3DVerticalExaggeration,
                visibilitySettings.UseVerticalExaggeration ? visibilitySettings.VerticalExag : 1.0);
        }
        catch (Exception exc)
        {
            MessageHelper.ShowException(_view, exc);
        }
        finally
        {
            transaction.CommitTransaction();
        }
    }

    public void Export(bool exportBoreholes3D, List<string> surfacesToExport, StratumVisibilityDisplaySettings surfaceComponents)
    {
        // When nothing is selected, the user gets a self-clearing hint and no file dialog.
        if (!exportBoreholes3D && surfacesToExport.Count == 0)
        {
            _view.SetStripStatusText("Select 3D boreholes or surfaces to export.", true);
            return;
        }

        using var dlg = new SaveFileDialog { Title = "Export 3D Objects", Filter = "Drawing (*.dwg)|*.dwg", DefaultExt = "dwg", AddExtension = true };
        // The save dialog runs before any transaction or lock, so cancelling it leaves the drawing
        // untouched.
        if (dlg.ShowDialog(_view.Form) != DialogResult.OK)
        {
            return;
        }

        using var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            var csCode = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystem();
            var result = _export3DService.ExportObjectsToNewDrawing(dlg.FileName, csCode, exportBoreholes3D, surfacesToExport, surfaceComponents);
            // An out-of-date surface is reported first, even when objects were counted. A zero
            // count gets a hint that clears itself, while the success message stays.
            if (result.HasOutOfDateSurface)
            {
                MessageHelper.ShowMessageBox(_view, "A selected surface is out of date. Rebuild it and export again.");
            }
            else if (result.ObjectCount == 0)
            {
                _view.SetStripStatusText("Nothing was found to export; no drawing was written.", true);
            }
            else
            {
                _view.SetStripStatusText($"{result.ObjectCount} objects exported to {dlg.FileName}", false);
            }
        }
        catch (Exception exc)
        {
            MessageHelper.ShowException(_view, exc);
        }
        finally
        {
            transaction.CommitTransaction();
        }
    }
}
