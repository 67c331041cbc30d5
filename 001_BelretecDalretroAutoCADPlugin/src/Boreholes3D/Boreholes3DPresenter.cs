/*
 * Drives a form that builds and erases 3D borehole solids in the active drawing. On load it lists
 * geology fields with counts for the boreholes in the "GM - Filtered Boreholes" point group, then
 * restores the saved form values. Creating saves those values, keeps only repository boreholes
 * whose boring ID matches a point in that group, moves each one to its point's easting and
 * northing, assigns hatch styles, and replaces any existing 3D boreholes. Each action opens a
 * transaction, locks the document, reports exceptions through the view and commits in a finally
 * block, using settings and services held in inherited fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Borehole3D;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.AutoCADPlugin.Boreholes3D;

public class Boreholes3DPresenter : PresenterBase, IBoreholes3DPresenter
{
    private IBoreholes3DView _view;
    private ApplicationConfig _appConfig;
    private Borehole3DService _borehole3DService;

    public Boreholes3DPresenter(IBoreholes3DView view,
        IApplicationConfig appConfig,
        AcadDocumentService docService,
        AGMBoringRepository repository,
        ApplicationSettingsRepository applicationSettingsRepository,
        LandServices landServices,
        BoreholeManager boreholeManager,
        MapServices mapServices,
        Borehole3DService borehole3DService)
    {
        _view = view;
        _view.SetPresenter(this);
        // The cast throws if an IApplicationConfig of another type is passed; the concrete type
        // supplies the hatch style configuration path used by Create3DBoreholes.
        _appConfig = (ApplicationConfig)appConfig;
        _docService = docService;
        _boreholeRepository = repository;
        _applicationSettingsRepository = applicationSettingsRepository;
        // This must run before ProjectId or OnFormLoad is used, because both read
        // _applicationSettings.
        GetApplicationSettings();
        _landServices = landServices;
        _boreholeManager = boreholeManager;
        _mapServices = mapServices;
        _borehole3DService = borehole3DService;
    }

    public string ProjectId => _applicationSettings.ProjectId;

    public void OnFormLoad()
    {
        // The commit sits in finally, so the transaction is committed even when loading throws and
        // the exception is shown.
        using var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            _view.IsMetric = _docService.GetIsMetric();

            _view.DisplayProjectId(_applicationSettings.ProjectId);
            // The flag is raised only while the geology list is being filled, so the view can tell
            // that filling apart from a user selection.
            _view.IsComboboxesBeingPopulated = true;
            SetGeologyFields(transaction);
            _view.IsComboboxesBeingPopulated = false;

            // This runs after the list is filled, so the saved geology field is assigned once the
            // entries exist.
            RestoreApplicationSettings();

            _view.EnableControls();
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

    public void SetGeologyFields(AcadTransactionManager transMgr)
    {
        // Counts are limited to the point numbers of the filtered group, and the saved field is
        // passed so the view can preselect it.
        var boreholesGroup = _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
        var boreholePointNumbers = _landServices.PointGroupManager.GetPointNumberLookup(boreholesGroup).Values.ToList();
        var geologyFieldCounts =
            _boreholeRepository.GetGeologyFieldsCount(_applicationSettings.ProjectId, true, boreholePointNumbers);
        _view.DisplayGeologyFields(geologyFieldCounts, _applicationSettings.Borehole3DGeologyField);
    }

    public void Create3DBoreholes()
    {
        // Saving opens and commits its own transaction before this method starts the one used for
        // creation.
        SaveApplicationSettings();

        _view.Form.Hide();

        var dlgProgress = MessageHelper.DisplayProgressForm(_view, "Creating 3D boreholes, please wait...");

        using var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            var geologyField = _view.GeologyField;
            // The view values are decimals and are converted to double for the 3D service.
            var labelHeight = (double)_view.LabelHeight.Value;
            var diameter = (double)_view.Diameter.Value;
            var verticalExaggeration = (double)_view.VerticalExaggeration.Value;
            var projectId = _applicationSettings.ProjectId;

            var boreholes = _boreholeRepository.GetBoreholes(projectId);

            var filteredPointGroup =
                _landServices.PointGroupManager.GetPointGroup("GM - Filtered Boreholes");
            var boreholesByNumberFilterCogoPointLookup =
                _landServices.PointGroupManager.GetBoringIdCogoPointLookup(filteredPointGroup);
            var filteredBoreholes = new List<Borehole>();
            // A borehole with no matching point in the filtered group is dropped. A matched
            // borehole has its X and Y overwritten with the point's easting and northing, so the
            // solids are placed at the drawing's point positions.
            foreach (var borehole in boreholes)
            {
                if (boreholesByNumberFilterCogoPointLookup.TryGetValue(borehole.BoringId, out var cogoPoint))
                {
                    filteredBoreholes.Add(borehole);
                    borehole.Location.X = cogoPoint.Easting;
                    borehole.Location.Y = cogoPoint.Northing;
                }
            }

            GeologyHatchingService.AssignHatchStylesToBoreholeStrata(
                _docService, _appConfig.GeologyHatchStyleConfigurationPath,
                projectId, filteredBoreholes, geologyField);

            // Existing 3D boreholes are deleted first, so running the command again replaces them
            // rather than adding duplicates.
            _borehole3DService.Delete3DBoreholes();
            var numCreated = _borehole3DService.Create3DBoreholes(filteredBoreholes, labelHeight, diameter,
                verticalExaggeration, geologyField);

            // Graphics are flushed and the screen is updated so the new solids are drawn before
            // any message box blocks.
            _docService.AcadDoc.TransactionManager.QueueForGraphicsFlush();
            _docService.AcadDoc.TransactionManager.FlushGraphics();
            _docService.AcadDoc.Editor.UpdateScreen();

            // For example, with 10 filtered boreholes and 8 created while not in a 3D view, the
            // message holds two paragraphs separated by a blank line. In a 3D view with all 10
            // created, the message stays empty and no box is shown.
            var message = "";
            if (!_docService.GetIs3DView())
            {
                message += string.Concat(numCreated.ToString("N0"),
                    " 3D boreholes have been created and will only be visible in Model view.");
            }

            // Every filtered borehole that the service did not create is reported as having no
            // strata.
            var numUncreated = filteredBoreholes.Count - numCreated;
            if (numUncreated > 0)
            {
                if (message != "")
                {
                    message += "\r\n\r\n";
                }

                message += string.Concat(numUncreated.ToString("N0"),
                    " boreholes do not contain any strata and were excluded.");
            }

            if (message != "")
            {
                MessageHelper.ShowMessageBox(_view, message);
            }
        }
        catch (Exception exc)
        {
            MessageHelper.ShowException(_view, exc);
        }
        finally
        {
            // Whether creation succeeds or fails, the transaction is committed, the progress
            // dialog is closed if it was shown, and the hidden form is shown again.
            transaction.CommitTransaction();
            dlgProgress?.Close();
            _view.Form.Show();
        }
    }

    public void Erase3DBoreholes()
    {
        _view.Form.Hide();

        var dlgProgress = MessageHelper.DisplayProgressForm(_view, "Erasing 3D boreholes, please wait...");

        using var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            _borehole3DService.Delete3DBoreholes();
            // The status strip text is cleared after erasing.
            _view.SetStripStatusText("", false);
        }
        catch (Exception exc)
        {
            MessageHelper.ShowException(_view, exc);
        }
        finally
        {
            transaction.CommitTransaction();
            dlgProgress?.Close();
            _view.Form.Show();
        }
    }

    public void SaveApplicationSettings()
    {
        using var transaction =
            _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                .MdiActiveDocument);
        using var _ = _docService.AcadDoc.LockDocument();
        try
        {
            // The current form values are copied into the shared settings object and then
            // persisted for the active document under the Boreholes3D settings type.
            _applicationSettings.Borehole3DGeologyField = _view.GeologyField;
            _applicationSettings.Borehole3DLabelHeight = _view.LabelHeight;
            _applicationSettings.Borehole3DDiameter = _view.Diameter;
            _applicationSettings.Borehole3DVerticalExaggeration =
                _view.VerticalExaggeration;

            _applicationSettingsRepository.SaveApplicationSettings(
                _applicationSettings,
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument,
                ApplicationSettingsRepository.SettingsType.Boreholes3D);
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

    public void RestoreApplicationSettings()
    {
        // These are plain assignments to the view, with no transaction or document lock.
        _view.GeologyField = _applicationSettings.Borehole3DGeologyField;
        _view.LabelHeight = _applicationSettings.Borehole3DLabelHeight;
        _view.Diameter = _applicationSettings.Borehole3DDiameter;
        _view.VerticalExaggeration =
            _applicationSettings.Borehole3DVerticalExaggeration;
    }
}
