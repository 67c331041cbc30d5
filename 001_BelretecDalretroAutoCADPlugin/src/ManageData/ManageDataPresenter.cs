/*
 * Drives the data-management form. It fills the view from the borehole database, from the
 * drawing's coordinate system and from saved settings, imports borehole files into the selected
 * project, places borehole points in the drawing and filters which of them are shown. Most public
 * entry points open a transaction on the active AutoCAD document through _docService and take a
 * document lock. Inside a try they do their work, any exception is shown through MessageHelper,
 * and a finally block commits, so the transaction is committed even after an error was reported.
 * The private InitializeView overload expects that transaction to be open already; it reads
 * database defaults and drawing point counts and then enables or disables view controls. Imports
 * follow one path: pick a file, optionally map fields in a modal dialog, import under a progress
 * form, then ShowImportBoreholesResult refreshes the view and reports the counts.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using Belretec.Dalretro.DomainPersistence;
using Belretec.Dalretro.DomainPersistence.Importers;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using OSGeo.MapGuide;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml.Linq;
using static Belretec.Dalretro.CADServices.ApplicationSettingsRepository;

#nullable enable
namespace Belretec.Dalretro.AutoCADPlugin.ManageData;

/// <summary>
/// Presenter for IManageDataView: the view calls the public methods and the presenter pushes state
/// back through the view's setters. _docService, _boreholeRepository, _applicationSettings and the
/// other service fields assigned in the constructor are not declared in this class and come from
/// PresenterBase.
/// </summary>
public class ManageDataPresenter : PresenterBase, IManageDataPresenter
{
    /// <summary>
    /// The form this presenter drives; the constructor registers the presenter with it before any
    /// other field is assigned.
    /// </summary>
    private IManageDataView _view;
    /// <summary>
    /// Cast to the concrete ApplicationConfig so that ShowImportBoreholesResult can read
    /// GeologyHatchStyleConfigurationPath; the cast throws InvalidCastException for any other
    /// IApplicationConfig implementation.
    /// </summary>
    private ApplicationConfig _appConfig;

    public ManageDataPresenter(IManageDataView view, IApplicationConfig appConfig, AcadDocumentService docService, AGMBoringRepository repository, ApplicationSettingsRepository applicationSettingsRepository, LandServices landServices, BoreholeManager boreholeManager, MapServices mapServices)
    {
        _view = view;
        _view.SetPresenter(this);
        _appConfig = (ApplicationConfig)appConfig;
        _docService = docService;
        _boreholeRepository = repository;
        _applicationSettingsRepository = applicationSettingsRepository;
        // GetApplicationSettings runs before _landServices, _boreholeManager and _mapServices are
        // assigned, so it cannot depend on those three fields being set.
        GetApplicationSettings();
        _landServices = landServices;
        _boreholeManager = boreholeManager;
        _mapServices = mapServices;
    }

    /// <summary>
    /// Runs when the form opens. It shows the drawing's current coordinate system, fills the
    /// project list and sets up the controls for whichever project ends up selected. A null
    /// projectId falls back to the ProjectId stored in the application settings, so the last saved
    /// project is preselected.
    /// </summary>
    public void OnFormLoad(string projectId = null)
    {
        using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    // A null definition selects the parameterless SetDrawingCoordinateSystem
                    // overload, which shows the drawing as having no coordinate system.
                    MgCoordinateSystem drawingCoordinateSystemDefinition = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystemDefinition();
                    if (drawingCoordinateSystemDefinition == null)
                    {
                        _view.SetDrawingCoordinateSystem();
                    }
                    else
                    {
                        _view.SetDrawingCoordinateSystem(drawingCoordinateSystemDefinition.EpsgCode, drawingCoordinateSystemDefinition.CsCode,
                            drawingCoordinateSystemDefinition.Description);
                    }

                    if (projectId == null)
                    {
                        projectId = _applicationSettings.ProjectId;
                    }

                    var projectList = _boreholeRepository.GetProjects();
                    // The flag is true only while DisplayProjects fills the list and preselects
                    // projectId.
                    _view.IsProjectListBeingPopulated = true;
                    _view.DisplayProjects(projectList, projectId);
                    _view.IsProjectListBeingPopulated = false;

                    var selectedProject = _view.GetSelectedProject();
                    // Only an Id above zero counts as a project to load. Any other Id, including
                    // the -9999 entry that OnSelectedProjectChanged handles, gets the layout from
                    // InitializeViewForNullProject.
                    if (selectedProject.Id > 0)
                    {
                        InitializeView(transMgr, selectedProject);
                    }
                    else
                    {
                        InitializeViewForNullProject();
                    }
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    // The commit sits in finally so the transaction is closed out on success and
                    // after a reported error alike; the using block then disposes it.
                    transMgr.CommitTransaction();
                }
            }
        }
    }

    /// <summary>
    /// Public refresh with its own transaction and document lock that re-reads the currently
    /// selected project. ShowImportBoreholesResult calls it so the counts on the form reflect a
    /// finished import.
    /// </summary>
    public void InitializeView()
    {
        using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    var selectedProject = _view.GetSelectedProject();
                    if (selectedProject.Id > 0)
                    {
                        InitializeView(transMgr, selectedProject);
                    }
                    else
                    {
                        InitializeViewForNullProject();
                    }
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
    /// Shared setup for a loaded project; the caller must already hold a transaction and the
    /// document lock. The order matters. Database defaults are written first, then
    /// RestoreApplicationSettings may overwrite the filter values with saved ones, and last the
    /// buttons are enabled from the database borehole count and the drawing point count.
    /// </summary>
    private void InitializeView(AcadTransactionManager transMgr, Project selectedProject)
    {
        // Callers check Id > 0 before calling, so this guard only catches a null passed in
        // directly; the caller's catch shows its message.
        if (selectedProject == null)
        {
            throw new Exception("InitalizeView cannot be called with selectedProject set to null. Call DisableView instead.");
        }
        var defaultsFromDatabase = _boreholeRepository.GetManageDataDefaults(selectedProject.ProjectId);
        // The Count of this lookup is passed on as the number of borehole points in the drawing,
        // and it later decides which controls are unlocked.
        var lookup = _landServices.PointGroupManager.GetPointNumberLookup();

        SetDefaultsFromDatabase(transMgr, defaultsFromDatabase, lookup.Count);

        RestoreApplicationSettings(transMgr);

        _view.EnableImportBoreholesButton(true);
        // The add button is only switched on here, never off. OnSelectedProjectChanged disables it
        // first through InitializeViewForNullProject, so a project with zero boreholes leaves it
        // disabled on that path.
        if (defaultsFromDatabase.BoreholeCount > 0)
        {
            _view.EnableAddBoreholesToDrawingButton(true);
        }
        // Example: 12 points in the drawing lock the project selector and enable the filter
        // controls; 0 points unlock the selector and disable the filters.
        if (lookup.Count > 0)
        {
            // Can't change project or coordinate system if borehole data have been imported
            _view.EnableProjectSelection(false);
            _view.EnableFilterControls(true);
        }
        else
        {
            _view.EnableProjectSelection(true);
            _view.EnableFilterControls(false);
        }
    }

    /// <summary>
    /// Layout used when no project can be loaded. Only project selection stays enabled, so the user
    /// must pick or create a project before importing, adding to the drawing or filtering.
    /// </summary>
    private void InitializeViewForNullProject()
    {
        _view.EnableProjectSelection(true);
        _view.EnableImportBoreholesButton(false);
        _view.EnableAddBoreholesToDrawingButton(false);
        _view.EnableFilterControls(false);
    }

    /// <summary>
    /// Copies the saved filter settings into the view, overriding the database defaults that
    /// SetDefaultsFromDatabase wrote just before. Nothing is restored until
    /// IsManageDataSettingsSaved is true.
    /// </summary>
    private void RestoreApplicationSettings(AcadTransactionManager transMgr)
    {
        if (!_applicationSettings.IsManageDataSettingsSaved)
        {
            return;
        }

        _view.BeginDateChecked = _applicationSettings.BeginDateChecked;
        _view.BeginDate = _applicationSettings.BeginDate;
        _view.EndDateChecked = _applicationSettings.EndDateChecked;
        _view.EndDate = _applicationSettings.EndDate;
        _view.MinimumDepthChecked = _applicationSettings.MinimumDepthChecked;
        _view.MinimumDepth = _applicationSettings.MinimumDepth;
        _view.SetSelectedLocationTypes(_applicationSettings.SelectedLocationTypes);

        _view.UseBoreholeBoundary = _applicationSettings.UsePolylineBoundary;
        _view.BoreholeBoundaryHandle = _applicationSettings.PolylineBoundaryHandle;
        // The message depends only on whether the handle text is blank. Whether the handle still
        // resolves to a polyline is checked only when ApplyBoreholeFilter uses it.
        if (string.IsNullOrWhiteSpace(_applicationSettings.PolylineBoundaryHandle))
        {
            _view.BoreholeBoundarySelectedMessage = "No polyline selected";
        }
        else
        {
            _view.BoreholeBoundarySelectedMessage = "1 polyline selected";
        }
    }

    /// <summary>
    /// Copies the current project and filter choices from the view into _applicationSettings and
    /// saves them under SettingsType.ManageData to documentToSaveTo, which need not be the active
    /// document. The transaction and the lock are still taken on the active document.
    /// </summary>
    public void SaveApplicationSettings(Autodesk.AutoCAD.ApplicationServices.Document documentToSaveTo)
    {
        using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    var selectedProject = _view.GetSelectedProject();
                    // ProjectId is overwritten only for a valid selection. With no project or the
                    // -9999 entry selected, the previously stored id is kept.
                    if (selectedProject is not null && selectedProject.Id > 0)
                    {
                        _applicationSettings.ProjectId = selectedProject.ProjectId;
                    }

                    _applicationSettings.BeginDateChecked = _view.BeginDateChecked;
                    _applicationSettings.BeginDate = _view.BeginDate;
                    _applicationSettings.EndDateChecked = _view.EndDateChecked;
                    _applicationSettings.EndDate = _view.EndDate;
                    _applicationSettings.MinimumDepthChecked = _view.MinimumDepthChecked;
                    _applicationSettings.MinimumDepth = _view.MinimumDepth;
                    _applicationSettings.UsePolylineBoundary = _view.UseBoreholeBoundary;
                    _applicationSettings.PolylineBoundaryHandle = _view.BoreholeBoundaryHandle;

                    _applicationSettings.SelectedLocationTypes = _view.GetSelectedLocationTypes();

                    _applicationSettingsRepository.SaveApplicationSettings(_applicationSettings, documentToSaveTo, SettingsType.ManageData);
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
    /// Pushes the project's stored defaults into the view: coordinate system, borehole counts,
    /// location type list, date range and depth range. The project coordinate system can be changed
    /// only while the database holds no boreholes for the project.
    /// </summary>
    private void SetDefaultsFromDatabase(AcadTransactionManager transMgr,
        ManageDataDefaults databaseDefaults, int boreholesInDrawingCount)
    {
        // CSCode comes from the project's database defaults. A null lookup result selects the
        // parameterless overload, which shows the no-coordinate-system state.
        var coordSystem = _mapServices.CoordinateSystemManager.GetCoordinateSystemDefinition(databaseDefaults.CSCode);
        if (coordSystem == null)
        {
            _view.SetProjectCoordinateSystem();
        }
        else
        {
            _view.SetProjectCoordinateSystem(coordSystem.EpsgCode, coordSystem.CsCode, coordSystem.Description);
        }

        _view.EnableSetProjectCoordinateSystem(databaseDefaults.BoreholeCount == 0);

        // Example: 40 points in the drawing and 55 boreholes in the database are passed as 40 and
        // 55, drawing count first.
        _view.DisplayBoreholeCount(boreholesInDrawingCount, databaseDefaults.BoreholeCount);
        _view.DisplayLocationTypes(databaseDefaults.LocationTypes);

        // A missing MinStartDate disables the begin date control and leaves its value as it was. A
        // DateTime.MinValue date is replaced by today's date.
        if (!databaseDefaults.MinStartDate.HasValue)
        {
            _view.EnableBeginDate(false);
        }
        else
        {
            if (databaseDefaults.MinStartDate == DateTime.MinValue)
            {
                //HACK: Hard code this so that dates don't get weird. 
                _view.BeginDate = DateTime.Now;
            }
            else
            {
                _view.BeginDate = databaseDefaults.MinStartDate;
            }
        }

        if (!databaseDefaults.MaxStartDate.HasValue)
        {
            _view.EnableEndDate(false);
        }
        if (databaseDefaults.MaxStartDate == DateTime.MinValue)
        {
            //HACK: Hard code this so that dates don't get weird. 
            _view.EndDate = DateTime.Now;
        }
        else
        {
            _view.EndDate = databaseDefaults.MaxStartDate;
        }

        // The depth range is passed as stored, with no fallback value like the dates get.
        _view.DisplayDepthRange(databaseDefaults.MinTotalDepth, databaseDefaults.MaxTotalDepth);
    }

    /// <summary>
    /// Lighter refresh used by ResetBoreholeFilter, with its own transaction. It reloads counts,
    /// dates and depth range but does not redisplay the coordinate system or the location type list
    /// and does not restore saved settings, so the location type choices in the view stay as they
    /// are.
    /// </summary>
    private void SetDefaultsFromDatabase(string projectId)
    {
        using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    var defaultsFromDatabase = _boreholeRepository.GetManageDataDefaults(projectId);
                    var lookup = _landServices.PointGroupManager.GetPointNumberLookup();

                    _view.EnableSetProjectCoordinateSystem(defaultsFromDatabase.BoreholeCount == 0);

                    // The drawing count comes straight from the lookup, just as InitializeView
                    // passes it to the other overload.
                    _view.DisplayBoreholeCount(lookup.Count, defaultsFromDatabase.BoreholeCount);

                    // A null date is not equal to DateTime.MinValue, so it takes the else branch
                    // and reaches the view as null.
                    if (defaultsFromDatabase.MinStartDate == DateTime.MinValue)
                    {
                        //HACK: Hard code this so that dates don't get weird. 
                        _view.BeginDate = DateTime.Now;
                    }
                    else
                    {
                        _view.BeginDate = defaultsFromDatabase.MinStartDate;
                    }

                    if (defaultsFromDatabase.MaxStartDate == DateTime.MinValue)
                    {
                        //HACK: Hard code this so that dates don't get weird. 
                        _view.EndDate = DateTime.Now;
                    }
                    else
                    {
                        _view.EndDate = defaultsFromDatabase.MaxStartDate;
                    }
                    _view.DisplayDepthRange(defaultsFromDatabase.MinTotalDepth, defaultsFromDatabase.MaxTotalDepth);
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
    /// Handles a change of project in the view. The view is first put into the disabled layout. The
    /// -9999 entry opens NewProjectNameDlg, and a confirmed name inserts a new project with the
    /// current project coordinate system and reselects it in a refreshed list. The outer catch
    /// covers the dialog and the insert; the inner one covers view setup.
    /// </summary>
    public void OnSelectedProjectChanged()
    {
        try
        {
            var selectedProject = _view.GetSelectedProject();

            // Clear all View settings while validating the new selected project.
            InitializeViewForNullProject();

            if (selectedProject.Id == -9999)
            {
                var dlg = new NewProjectNameDlg(_boreholeRepository.GetProjects().Select(o => o.ProjectId).ToList());
                var result = MessageHelper.ShowModalDialog(_view, dlg);
                if (result != DialogResult.OK)
                {
                    // On cancel the view resets its selection, but selectedProject still refers to
                    // the -9999 entry, so the Id > 0 block below is skipped on this call.
                    _view.ResetSelectedProject();
                }
                else
                {
                    var csCode = _view.GetProjectCoordinateSystem().CSCode;
                    // The returned project replaces selectedProject; if its Id is above zero, the
                    // block below sets up the view for it straight away.
                    selectedProject = _boreholeRepository.InsertProject(dlg.ProjectName, "", "", csCode);
                    var projectList = _boreholeRepository.GetProjects();
                    // Same bracketing as in OnFormLoad while the list is refilled with the new
                    // project preselected.
                    _view.IsProjectListBeingPopulated = true;
                    _view.DisplayProjects(projectList, selectedProject.ProjectId);
                    _view.IsProjectListBeingPopulated = false;
                }
            }

            // Reached both for an ordinary selection and right after a new project was created.
            // The transaction is opened only here, after any modal dialog has closed.
            if (selectedProject.Id > 0)
            {
                using (AcadTransactionManager transMgr = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
                {
                    using (_docService.AcadDoc.LockDocument())
                    {
                        try
                        {
                            InitializeView(transMgr, selectedProject);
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
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
    }

    /// <summary>
    /// Sends the chosen import type to its importer; any other ImportFileType value does nothing.
    /// </summary>
    public void ImportBoreholeDataFromFile(ImportFileType dataSourceType)
    {
        switch (dataSourceType)
        {
            case ImportFileType.AGS:
                ImportBoreholeDataFromAGS();
                break;
            case ImportFileType.CustomCSV:
                ImportBoreholeDataFromCustomCSV();
                break;
            case ImportFileType.GintCSV:
                ImportBoreholeDataFromGintCSV();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Imports an AGS file in one step, with no field-mapping dialog. The importer receives a
    /// Project built from the selected project id and the project coordinate system code. A failure
    /// reported by the importer ends the import, showing its error text only if there is some.
    /// </summary>
    private void ImportBoreholeDataFromAGS()
    {
        var openFileDialog1 = new OpenFileDialog();
        openFileDialog1.Title = "Select AGS File";
        openFileDialog1.Filter = "AGS (4.0 or 4.1) files (*.ags)|*.ags";

        // Cancelling the file dialog returns before the progress form exists.
        if (openFileDialog1.ShowDialog() != DialogResult.OK)
        {
            return;
        }
        string filePath = openFileDialog1.FileName;

        FormProgress progress = MessageHelper.DisplayProgressForm(_view, "Importing borehole data, please wait...");
        try
        {
            var projectId = _view.GetSelectedProject().ProjectId;
            var csCode = _view.GetProjectCoordinateSystem().CSCode;
            var agsFileDirectory = Path.GetDirectoryName(filePath);
            // Importers are resolved from the Domain IoC container on each import.
            var projectTableImporter = Domain.IoC.Container.Resolve<AGSDataImporter>();
            // Built from the selected id and the project CSCode, with empty strings for the other
            // two arguments, the same shape InsertProject receives in OnSelectedProjectChanged.
            Project project = new Project(projectId, "", "", csCode);
            (bool failed, string? errorDetails, InsertBoreholeProjectResult? importResult) results = projectTableImporter.ImportBoreholesFromAGS(project, filePath);

            // On this early return the finally block still closes the progress form.
            if (results.failed)
            {
                if (!string.IsNullOrWhiteSpace(results.errorDetails))
                {
                    MessageHelper.ShowMessageBox(_view, results.errorDetails);
                }
                return;
            }

            // The import is logged only after the importer reports success.
            WaypointHelper.LogImportAGS(new FileInfo(filePath));

            var importResult = results.importResult;
            var boreholesInserted = importResult.BoreholesInserted;
            var boreholesUpdated = importResult.BoreholesUpdated;

            // Closed here before the result message appears; the finally block also calls Close.
            if (progress != null)
            {
                progress.Close();
            }

            // This call runs inside the try, so errors from hatch style creation or from the view
            // refresh are shown by the catch below.
            ShowImportBoreholesResult(projectId, importResult);
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
        finally
        {
            if (progress != null)
            {
                progress.Close();
            }
        }
    }

    /// <summary>
    /// Imports a general CSV of borehole locations. Files with fixed names in the same folder are
    /// added as lithology and orientation tables when present. The user confirms or edits the field
    /// mapping in the ImportCustomCSV dialog, and only after OK is the import run.
    /// </summary>
    private void ImportBoreholeDataFromCustomCSV()
    {
        var openFileDialog1 = new OpenFileDialog();
        openFileDialog1.Title = "Select CSV File Containing Borehole Locations (Boring Ids and X/Y Coordinates)";
        openFileDialog1.Filter = "CSV files (*.csv)|*.csv";

        if (openFileDialog1.ShowDialog() != DialogResult.OK)
        {
            return;
        }
        string filePath = openFileDialog1.FileName;

        var projectData = new ProjectData();
        RetrievePreviewDataFromCustomCSV(filePath, ref projectData, CustomCsvTableType.Location);
        // If the first preview line contains **PROJECT, in any letter case, the user is pointed to
        // the GintCSV import instead. This reads Tables.First() and TextLines[0], so the preview
        // must hold at least one table and one line.
        if (projectData.Tables.First().DataPreview.TextLines[0].ToUpper().Contains("**PROJECT"))
        {
            var message = "The selected file constains gINT CSV data." +
                "\r\n" +
                "\r\nPlease try again using the Import gINT CSV option.";
            MessageHelper.ShowMessageBox(_view, message);
            return;
        }

        string? geologicDescriptionsFilePath = null;
        var fileDirectory = Path.GetDirectoryName(filePath);
        // Example: choosing data\locations.csv also looks for data\Field Geological
        // Descriptions.csv and data\Orientation and Inclination.csv; each one found is previewed
        // into the same ProjectData.
        var possibleFilePath = Path.Combine(fileDirectory, "Field Geological Descriptions.csv");
        if (File.Exists(possibleFilePath))
        {
            geologicDescriptionsFilePath = possibleFilePath;
            RetrievePreviewDataFromCustomCSV(geologicDescriptionsFilePath, ref projectData, CustomCsvTableType.Lithology);
        }

        string? orientationFilePath = null;
        var possibleOrientationFilePath = Path.Combine(fileDirectory, "Orientation and Inclination.csv");
        if (File.Exists(possibleOrientationFilePath))
        {
            orientationFilePath = possibleOrientationFilePath;
            RetrievePreviewDataFromCustomCSV(orientationFilePath, ref projectData, CustomCsvTableType.Orientation);
        }

        // Only the delimiter detected for the location table, Tables[0], is passed to
        // CreateForGeotechnicalModelerCsv, along with all three paths.
        var delimiter = projectData.Tables[0].DataPreview.AutoDetectedDelimiter;
        FieldMapConfiguration initialFieldMap = FieldMapConfiguration.CreateForGeotechnicalModelerCsv(
            filePath, geologicDescriptionsFilePath, orientationFilePath, delimiter);

        // The dialog receives the presenter, the preview and the initial map before it is shown
        // modally over the view's form. Any result other than OK returns before the progress form
        // or importer is involved.
        ImportCustomCSV dlg = new ImportCustomCSV(ImportFileType.CustomCSV);
        dlg.SetPresenter(this);
        dlg.SetProjectDataPreview(projectData, delimiter);
        dlg.SetPreviewData(initialFieldMap);
        dlg.RestoreFieldMapConfiguration(initialFieldMap);

        if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(_view.Form, dlg) != DialogResult.OK)
        {
            return;
        }

        FormProgress progress = MessageHelper.DisplayProgressForm(_view, "Importing borehole data, please wait...");
        try
        {
            var projectId = _view.GetSelectedProject().ProjectId;
            var csCode = _view.GetProjectCoordinateSystem().CSCode;
            Project project = new Project(projectId, "", "", csCode);

            // The mapping is read back from the dialog, so edits made there replace
            // initialFieldMap.
            var convertedConfig = dlg.GetFieldMapConfiguration();
            var importer = Domain.IoC.Container.Resolve<CustomCSVDataImporter>();
            (bool failed, string? errorDetails, InsertBoreholeProjectResult? importResult) results = importer.ImportBoreholesFromCustomCsvData(project, convertedConfig);

            if (results.failed)
            {
                if (!string.IsNullOrWhiteSpace(results.errorDetails))
                {
                    // CSV error details go to a 600 by 300 message window, whereas the AGS path
                    // uses a plain message box.
                    MessageHelper.ShowCustomMessage(_view, "Error Details", results.errorDetails, 600, 300);
                }
                return;
            }

            WaypointHelper.LogImportCSV(new FileInfo(filePath));

            var importResult = results.importResult;
            var boreholesInserted = importResult.BoreholesInserted;
            var boreholesUpdated = importResult.BoreholesUpdated;

            if (progress != null)
            {
                progress.Close();
            }

            ShowImportBoreholesResult(projectId, importResult);
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
        finally
        {
            if (progress != null)
            {
                progress.Close();
            }
        }
    }

    /// <summary>
    /// GintCSV import. The same importer instance previews the file and later runs the import. A
    /// preview with no tables is taken to mean the file is not in that format.
    /// </summary>
    private void ImportBoreholeDataFromGintCSV()
    {
        var openFileDialog1 = new OpenFileDialog();
        openFileDialog1.Title = "Select gINT CSV File";
        openFileDialog1.Filter = "gINT CSV files (*.csv)|*.csv";

        if (openFileDialog1.ShowDialog() != DialogResult.OK)
        {
            return;
        }
        string filePath = openFileDialog1.FileName;

        var importer = Domain.IoC.Container.Resolve<GINTCSVDataImporter>();
        var projectData = importer.RetrieveDataPreviewFromFile(filePath, true);
        if (projectData.Tables.Count == 0)
        {
            var message = "The selected file does not contain gINT CSV data." +
                "\r\n" +
                "\r\nPlease try again using a CSV file that contains gINT data or use the Import CSV option.";
            MessageHelper.ShowMessageBox(_view, message);
            return;
        }
        var delimiter = projectData.Tables[0].DataPreview.AutoDetectedDelimiter;
        // Unlike the custom CSV path, the initial map is built from the delimiter alone; the file
        // path is passed to ImportBoreholesFromGintData directly.
        FieldMapConfiguration initialFieldMap = FieldMapConfiguration.CreateForGintCsv(delimiter);

        ImportCustomCSV dlg = new ImportCustomCSV(ImportFileType.GintCSV);
        dlg.SetPresenter(this);
        dlg.SetProjectDataPreview(projectData, delimiter);
        dlg.SetPreviewData(initialFieldMap);
        dlg.RestoreFieldMapConfiguration(initialFieldMap);

        if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(_view.Form, dlg) != DialogResult.OK)
        {
            return;
        }

        FormProgress progress = MessageHelper.DisplayProgressForm(_view, "Importing borehole data, please wait...");
        try
        {
            var projectId = _view.GetSelectedProject().ProjectId;
            _view.GetProjectCoordinateSystem();
            var csCode = string.Empty;
            Project project = new Project(projectId, "", "", csCode);

            (bool failed, string? errorDetails, InsertBoreholeProjectResult? importResult) results = importer.ImportBoreholesFromGintData(project, filePath, dlg.GetFieldMapConfiguration());

            if (results.failed)
            {
                if (!string.IsNullOrWhiteSpace(results.errorDetails))
                {
                    MessageHelper.ShowCustomMessage(_view, "Error Details", results.errorDetails, 600, 300);
                }
                return;
            }

            WaypointHelper.LogImportCSV(new FileInfo(filePath));

            var importResult = results.importResult;
            var boreholesInserted = importResult.BoreholesInserted;
            var boreholesUpdated = importResult.BoreholesUpdated;

            if (progress != null)
            {
                progress.Close();
            }

            ShowImportBoreholesResult(projectId, importResult);
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
        finally
        {
            if (progress != null)
            {
                progress.Close();
            }
        }
    }

    /// <summary>
    /// Fills previewData in place for one table type through the resolved importer.
    /// ImportBoreholeDataFromCustomCSV calls it up to three times on one ProjectData, once per
    /// table type, and then reads the location table as Tables[0].
    /// </summary>
    public void RetrievePreviewDataFromCustomCSV(string customCsvFilePath, ref ProjectData previewData, CustomCsvTableType tableType)
    {
        var importer = Domain.IoC.Container.Resolve<CustomCSVDataImporter>();
        importer.RetrieveDataPreviewFromFile(customCsvFilePath, ref previewData, tableType, true);
    }

    private void ImportBoreholeDataFromGintGPV()
    {
        var openFileDialog1 = new OpenFileDialog();
        openFileDialog1.Title = "Select gINT Project File";
        openFileDialog1.Filter = "gINT Project files (*.gpv)|*.gpv";

        if (openFileDialog1.ShowDialog() != DialogResult.OK)
        {
            return;
        }
        string filePath = openFileDialog1.FileName;
    }

    /// <summary>
    /// Runs after every successful import. It first creates hatch styles for geology names that
    /// have none yet, using the configured hatch style file, then calls the public InitializeView
    /// so the form's counts are current, and only then builds and shows the summary.
    /// </summary>
    private void ShowImportBoreholesResult(string projectId, InsertBoreholeProjectResult importResult)
    {
        string? errorDetails = importResult.Report;
        int boreholesInserted = importResult.BoreholesInserted;
        int stratumsInserted = importResult.StratumsInserted;
        int samplesInserted = importResult.SamplesInserted;
        int boreholesUpdated = importResult.BoreholesUpdated;
        int stratumsUpdated = importResult.StratumsUpdated;
        int samplesUpdated = importResult.SamplesUpdated;

        GeologyHatchingService.CreateHatchStylesForUnassignedGeologyNames(_docService, _appConfig.GeologyHatchStyleConfigurationPath, projectId);

        // InitializeView reads the drawing's and the database's counts again and shows them.
        InitializeView();

        var userMessage = "";
        // The wording depends only on updated boreholes. Example: 3 inserted and 0 updated gives
        // the short "added" form; 3 inserted and 2 updated gives "5 boreholes imported (2 updated,
        // 3 added)". Updated strata or samples with no updated boreholes still get the short form,
        // which shows no update counts.
        if (boreholesUpdated == 0)
        {
            userMessage = "Borehole data imported successfully" +
                        $"\n" +
                        $"\n\t{boreholesInserted:N0} boreholes added" +
                        $"\n\t{stratumsInserted:N0} stratum added" +
                        $"\n\t{samplesInserted:N0} samples added";
        }
        else
        {
            var header = "Borehole data imported successfully\n";
            var boreholeStats = $"\n\t{(boreholesUpdated + boreholesInserted):N0} boreholes imported ({boreholesUpdated:N0} updated, {boreholesInserted:N0} added)";
            var stratumStats = $"\n\t{(stratumsUpdated + stratumsInserted):N0} strata imported ({stratumsUpdated:N0} updated, {stratumsInserted:N0} added)";
            var sampleStats = $"\n\t{(samplesUpdated + samplesInserted):N0} samples imported ({samplesUpdated:N0} updated, {samplesInserted:N0} added)";
            userMessage = $"{header}" +
                        $"{boreholeStats}" +
                        $"{stratumStats}" +
                        $"{sampleStats}";
        }

        if (!string.IsNullOrWhiteSpace(errorDetails))
        {
            // A non-blank report is appended and shown in the larger 800 by 600 window. Each & is
            // doubled so Windows Forms text shows it as a literal ampersand rather than as a
            // mnemonic marker.
            userMessage += "\r\n" + errorDetails.Replace("&", "&&");
            MessageHelper.ShowCustomMessage(_view, "Import Results", userMessage, 800, 600);
        }
        else
        {
            MessageHelper.ShowMessageBox(_view, userMessage);
        }
    }

    /// <summary>
    /// Places or refreshes borehole points in the drawing for every location of the selected
    /// project, converting their coordinates from the project coordinate system, then offers to
    /// zoom to them. The progress form stays up until either the early close below or the finally
    /// block.
    /// </summary>
    public void AddBoreholesToDrawing()
    {
        using (AcadTransactionManager transMgr =
                              _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                FormProgress progress = MessageHelper.DisplayProgressForm(_view, "Adding boreholes to drawing, please wait...");
                // Declared before the try so the conversion catch can use it in its message; it
                // holds the project's CSCode.
                var drawingCoordinateSystem = _view.GetProjectCoordinateSystem().CSCode;
                try
                {
                    var selectedProject = _view.GetSelectedProject();
                    var projectId = selectedProject.ProjectId;
                    var locations = _boreholeRepository.GetBoreholeLocations(projectId);

                    // The result carries added, updated and deleted counts, the total now in the
                    // drawing, and the coordinate extents used for the zoom.
                    var results = _boreholeManager.InsertAllBoreholes(locations, drawingCoordinateSystem);
                    // A total of zero returns early without setting up the view again; the finally
                    // block still commits and closes the progress form.
                    if (results.TotalBoreholeCount == 0)
                    {
                        var msg = "No boreholes were found in the project database. Please use Import Data From File to add boreholes to the project.";
                        MessageHelper.ShowMessageBox(_view, msg);
                        return;
                    }

                    // Set up again before the message so the form's drawing count already includes
                    // the new points.
                    InitializeView(transMgr, selectedProject);

                    if (progress != null)
                    {
                        progress.Close();
                    }

                    var message = $"{results.TotalBoreholeCount:N0} borehole points exist in the drawing.\r\n" +
                                  $"\r\n\t{results.AddedCount:N0} added" +
                                  $"\r\n\t{results.UpdatedCount:N0} updated" +
                                  $"\r\n\t{results.DeletedCount:N0} deleted" +
                                  $"\r\n\r\nZoom to extents?";
                    var dr = MessageHelper.ShowMessageBox(_view, message, "", MessageBoxButtons.YesNo);
                    // The zoom runs only after Yes and only when both extents are set; every other
                    // case just regenerates the display.
                    if (dr == DialogResult.Yes && results.CoordinateMin != null && results.CoordinateMax != null)
                    {
                        _docService.ZoomWindow(results.CoordinateMinPt, results.CoordinateMaxPt);
                    }
                    else
                    {
                        _docService.AcadDoc.Editor.Regen();
                    }
                }
                catch (MgCoordinateSystemConversionFailedException coordEx)
                {
                    // A failed conversion is wrapped in a message naming the project code as the
                    // source and the drawing's current code as the target. The target stays empty
                    // when the drawing has no coordinate system. The original exception is kept as
                    // the inner exception.
                    var drawingCoordinateSystemName = "";
                    var coordSystem = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystemDefinition();
                    if (coordSystem != null)
                    {
                        drawingCoordinateSystemName = coordSystem.CsCode;
                    }
                    var ex = new Exception($"Error converting borehole location coordinates from {drawingCoordinateSystem} to {drawingCoordinateSystemName}.\r\n\r\n" +
                        "This can occur if the coordinate system assigned to the project does not match the borehole location coordinates.\r\n" +
                        "For example, the borehole location coordinates are in New York State Plane but the coordinate system assigned to the project is Lat Lon 84", coordEx);
                    MessageHelper.ShowException(_view, ex);
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    transMgr.CommitTransaction();
                    if (progress != null)
                    {
                        progress.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows every borehole point again with no filter, inside its own transaction and lock.
    /// </summary>
    public void TurnOffBoreholeFilter()
    {
        using (AcadTransactionManager transMgr =
                              _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    ClearFilterFromBoreholes(transMgr);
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
    /// Resets the filter controls to the project's database defaults without touching the drawing
    /// or applying a filter. Nothing happens unless a project with Id above zero is selected.
    /// </summary>
    public void ResetBoreholeFilter()
    {
        var selectedProject = _view.GetSelectedProject();
        if (selectedProject.Id > 0)
        {
            SetDefaultsFromDatabase(selectedProject.ProjectId);
        }
    }

    /// <summary>
    /// Called from TurnOffBoreholeFilter and ApplyBoreholeFilter, which both already hold a
    /// transaction and the document lock. Passing lookup.Count for both numbers reports every point
    /// as shown, for example 25 of 25.
    /// </summary>
    private void ClearFilterFromBoreholes(AcadTransactionManager transMgr)
    {
        var lookup = _landServices.PointGroupManager.GetPointNumberLookup();

        _boreholeManager.ClearFilterFromBoreholes();
        _view.DisplayFilterResults(lookup.Count, lookup.Count);
        _docService.AcadDoc.Editor.Regen();
    }

    /// <summary>
    /// Filters the borehole points in the drawing. A request that matches the unfiltered state just
    /// clears the filter. Otherwise the method logs which filters are active, queries matching
    /// locations from the database, keeps only those inside the boundary polyline when one is in
    /// use, and hands the rest to ApplyFilterToBoreholes.
    /// </summary>
    public void ApplyBoreholeFilter(List<string> locationTypes)
    {
        using (AcadTransactionManager transMgr =
                              _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                FormProgress progress = MessageHelper.DisplayProgressForm(_view, "Applying filter, please wait...");
                try
                {
                    var projectId = _view.GetSelectedProject().ProjectId;
                    var defaultsFromDatabase = _boreholeRepository.GetManageDataDefaults(projectId);
                    // Treated as no filter when as many location types are selected as the project
                    // has, no date or depth limit is set, and no boundary is in use. Only the
                    // number of types is compared, not their names. Example: 4 of 4 types, empty
                    // dates and depth, boundary off.
                    if (locationTypes.Count == defaultsFromDatabase.LocationTypes.Count &&
                    !_view.BeginDate.HasValue && !_view.EndDate.HasValue && !_view.MinimumDepth.HasValue &&
                    (!_view.UseBoreholeBoundary || string.IsNullOrWhiteSpace(_view.BoreholeBoundaryHandle)))
                    {
                        ClearFilterFromBoreholes(transMgr);
                        return;
                    }

                    var appliedFilters = new List<string>();
                    // This list only feeds the log call below; it has no effect on the query.
                    if (locationTypes.Count > 0) { appliedFilters.Add("LocationType"); }
                    if (_view.BeginDate != null) { appliedFilters.Add("BeginDate"); }
                    if (_view.EndDate != null) { appliedFilters.Add("EndDate"); }
                    if (_view.MinimumDepth != null) { appliedFilters.Add("MinimumDepth"); }
                    if (_view.UseBoreholeBoundary && !string.IsNullOrWhiteSpace(_view.BoreholeBoundaryHandle))
                    { appliedFilters.Add("Polyline"); }

                    WaypointHelper.LogFilterBoreholes(appliedFilters);

                    var filteredLocations = new List<BoreholeLocation>();
                    var rawLocations = new List<BoreholeLocation>();

                    // With no location type selected the query is skipped and filteredLocations
                    // stays empty, so ApplyFilterToBoreholes receives an empty list.
                    if (locationTypes.Count > 0)
                    {
                        rawLocations = _boreholeRepository.GetBoreholeLocations(projectId, locationTypes, _view.BeginDate, _view.EndDate, _view.MinimumDepth);
                        if (_view.UseBoreholeBoundary && !string.IsNullOrWhiteSpace(_view.BoreholeBoundaryHandle))
                        {
                            DBObject objectToErase = null;
                            // The stored handle is the hexadecimal text that
                            // SelectBoundaryPolyline took from Handle.ToString, parsed back in
                            // base 16. Text that is not hex throws FormatException, which the
                            // catch shows.
                            var handle = Convert.ToInt64(_view.BoreholeBoundaryHandle, 16);
                            var oldHandle = new Handle(handle);
                            // If the handle no longer resolves in this database, the stored handle
                            // is cleared and the method returns without changing the displayed
                            // points; finally still commits and closes the progress form.
                            if (!_docService.AcadDoc.Database.TryGetObjectId(oldHandle, out ObjectId objectId))
                            {
                                _view.BoreholeBoundaryHandle = null;
                                return;
                            }
                            // The direct cast throws InvalidCastException if the handle now
                            // belongs to an entity that is not a Polyline.
                            objectToErase = (Polyline)_docService.GetObject(objectId, OpenMode.ForRead, false);
                            var polyline = objectToErase as Polyline;
                            var elevation = polyline.Elevation;
                            foreach (var l in rawLocations)
                            {
                                // Each point takes the polyline's elevation as Z, so only X and Y
                                // decide whether it is inside.
                                var pStart = new Point3d(l.XCoord, l.YCoord, elevation);
                                if (Util.IsPointInsidePolyline(polyline, pStart))
                                {
                                    filteredLocations.Add(l);
                                }
                            }
                        }
                        else
                        {
                            filteredLocations = rawLocations;
                        }
                    }

                    var results = _boreholeManager.ApplyFilterToBoreholes(filteredLocations);
                    // The two counts go to DisplayFilterResults in the same order that
                    // ClearFilterFromBoreholes passes its two numbers.
                    _view.DisplayFilterResults(results.Item1, results.Item2);
                    _docService.AcadDoc.Editor.Regen();
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(_view, ex);
                }
                finally
                {
                    transMgr.CommitTransaction();
                    if (progress != null)
                    {
                        progress.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prompts on the command line for a polyline and stores its handle in the view. When
    /// SelectPolyline returns null, the handle is cleared but UseBoreholeBoundary keeps its value;
    /// a successful pick also switches UseBoreholeBoundary on.
    /// </summary>
    public void SelectBoundaryPolyline()
    {
        using (AcadTransactionManager transMgr =
                              _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            using (_docService.AcadDoc.LockDocument())
            {
                try
                {
                    Polyline? selectedPolyline = _docService.SelectPolyline("\nSelect a closed polyline to define the limits of the boreholes to work with (<Esc> to Cancel):", OpenMode.ForRead, true);
                    if (selectedPolyline == null)
                    {
                        _view.BoreholeBoundaryHandle = null;
                        _view.BoreholeBoundarySelectedMessage = "No polyline selected";
                    }
                    else
                    {
                        // Handle.ToString gives the hexadecimal text that ApplyBoreholeFilter
                        // parses back in base 16.
                        _view.BoreholeBoundaryHandle = selectedPolyline.Handle.ToString();
                        _view.BoreholeBoundarySelectedMessage = "1 polyline selected";
                        _view.UseBoreholeBoundary = true;
                    }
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
    /// Lets the user pick the project coordinate system with the ADESETCRDSYS command, which works
    /// on the drawing's current system. The method saves the drawing's code, temporarily makes the
    /// project code current, runs the command, and reads the result back as the project system. The
    /// finally block restores the drawing's original code and CMDDIA.
    /// </summary>
    public async void SelectProjectCoordinateSystem()
    {
        // CMDDIA is set to 1 so the command shows its dialog; the saved value is put back in
        // finally.
        short savedCmdDia = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDDIA");
        Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", 1);
        var originalDrawingCSCode = "";
        var coordSystem = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystemDefinition();
        if (coordSystem != null)
        {
            originalDrawingCSCode = coordSystem.CsCode;
        }
        // Changing the current coordinate system writes to the drawing, so it is done under a
        // document lock.
        using (_docService.AcadDoc.LockDocument())
        {
            var csCode = _view.GetProjectCoordinateSystem().CSCode;
            // A null project code is replaced by an empty string, so the command starts with no
            // current system.
            if (csCode == null)
            {
                _mapServices.CoordinateSystemManager.SetCurrentCoordinateSystem("");
            }
            else
            {
                _mapServices.CoordinateSystemManager.SetCurrentCoordinateSystem(csCode);
            }
        }
        try
        {
            var ed = _docService.AcadDoc.Editor;
            // Editor.Command is run through ExecuteInCommandContextAsync because it has to run in
            // command context; the definition is read only after that call finishes.
            await Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.ExecuteInCommandContextAsync(async (obj) =>
            {
                ed.Command("_.ADESETCRDSYS");
            }, null);
            coordSystem = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystemDefinition();
            if (coordSystem == null)
            {
                _view.SetProjectCoordinateSystem();
            }
            else
            {
                _view.SetProjectCoordinateSystem(coordSystem.EpsgCode, coordSystem.CsCode, coordSystem.Description);
            }
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
        finally
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", savedCmdDia);
            using (_docService.AcadDoc.LockDocument())
            {
                // Restored even after an error, so the drawing keeps its own system. An empty
                // originalDrawingCSCode means the drawing had none when the method started.
                _mapServices.CoordinateSystemManager.SetCurrentCoordinateSystem(originalDrawingCSCode);
            }
        }
    }

    /// <summary>
    /// Same command flow as SelectProjectCoordinateSystem, but the current system is neither saved
    /// nor restored, so the choice stays on the drawing and is then shown as the drawing coordinate
    /// system.
    /// </summary>
    public async void SelectDrawingCoordinateSystem()
    {
        short savedCmdDia = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDDIA");
        Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", 1);
        try
        {
            var ed = _docService.AcadDoc.Editor;
            await Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.ExecuteInCommandContextAsync(async (obj) =>
            {
                ed.Command("_.ADESETCRDSYS");
            }, null);
            var csDef = _mapServices.CoordinateSystemManager.GetCurrentCoordinateSystemDefinition();
            if (csDef == null)
            {
                _view.SetDrawingCoordinateSystem();
            }
            else
            {
                _view.SetDrawingCoordinateSystem(csDef.EpsgCode, csDef.CsCode, csDef.Description);
            }
        }
        catch (Exception ex)
        {
            MessageHelper.ShowException(_view, ex);
        }
        finally
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", savedCmdDia);
        }
    }
}
