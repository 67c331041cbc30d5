/*
 * Serves as the plugin's entry point inside AutoCAD: Initialize prepares tracing and the IoC
 * container mappings and hooks system-variable and document events, and Terminate disposes the
 * container. Each dialog command follows one order: run the expiry check, close the other dialogs,
 * begin a container scope held in a paired field, import styles once per session, resolve the view
 * and then a presenter given that view as its "view" argument, and check project status before
 * showing the dialog modeless. A dialog's FormClosed handler releases the view, disposes its scope
 * and clears the static field, so the next call of its command builds a fresh view. Document
 * lock-mode events close dialogs on CLOSE commands and save settings of three dialogs on SAVE
 * commands.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Castle.Core;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StyleImporter;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.DomainPersistence;
using Belretec.Dalretro.WpfUI;
using Belretec.Dalretro.WpfUI.Views;
using Belretec.Dalretro.AutoCADPlugin.BuildSurfaces;
using Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay;
using Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles;
using Belretec.Dalretro.AutoCADPlugin.StickLogs2D;
using Belretec.Dalretro.AutoCADPlugin.Boreholes3D;
using Belretec.Dalretro.AutoCADPlugin.ManageData;
using Belretec.Dalretro.AutoCADPlugin.Export3D;
using Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;
using Belretec.Dalretro.AutoCADPlugin.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Data;

namespace Belretec.Dalretro.AutoCADPlugin
{
    public partial class CADController : IExtensionApplication
    {
        /// <summary>
        /// Set to true only after a template import in ImportStyles commits, so a failed import
        /// leaves it false and the next dialog command tries the import again.
        /// </summary>
        private bool _styleCheckPerformed = false;
        /// <summary>
        /// Pushed into the DebugLogger by the logging commands and handed to a SubsurfaceProfiles
        /// presenter only when that presenter is first created; a presenter already open keeps the
        /// value it was given.
        /// </summary>
        private bool _loggingEnabled = false;
        /// <summary>
        /// Each static view field is non-null while its dialog instance exists, and its command
        /// reuses that instance instead of resolving a new one; the matching FormClosed handler
        /// sets it back to null.
        /// </summary>
        private static ManageDataView _viewManageData;
        /// <summary>
        /// Each scope field holds the container scope begun when its view was created; the matching
        /// FormClosed handler disposes it, and the SAVE branch tests it as a sign that the view was
        /// opened.
        /// </summary>
        private IDisposable _viewManageDataScope;
        private static BuildSurfacesView _viewBuildSurfaces;
        private IDisposable _viewBuildSurfacesScope;
        private static StratumSurfaceDisplayView _viewStratumSurfaceDisplay;
        private IDisposable _viewStratumSurfaceDisplayScope;
        private static SubsurfaceProfilesView _viewSubsurfaceProfiles;
        private IDisposable _viewSubsurfaceProfilesScope;
        private static StickLogs2DView _viewStickLogs2D;
        private IDisposable _viewStickLogs2DScope;
        private static Boreholes3DView _viewBoreholes3D;
        private IDisposable _viewBoreholes3DScope;
        private static Export3DView _viewExport3D;
        private IDisposable _viewExport3DScope;
        private static GeologyHatchStyleEditorView _viewGeologyHatchStyleEditor;
        private IDisposable _viewGeologyHatchStyleEditorScope;

        private Vector3d _prevViewDir = Vector3d.YAxis;

        /// <summary>
        /// While false, both expiry checks return false at once without writing any message, and
        /// GM_About shows the plain file version.
        /// </summary>
        private bool _isBeta = false;
        /// <summary>
        /// Read only by TimeBombCheckStaticDate, and only when _isBeta is true.
        /// </summary>
        private DateTime _expireDate = new DateTime(2022, 9, 30);

        #region Initialization
        /// <summary>
        /// A listener named "Default" is added only if none is registered, so repeated
        /// initialization does not duplicate trace output.
        /// </summary>
        public void Initialize()
        {
            if(Trace.Listeners["Default"] == null)
            {
                Trace.Listeners.Add(new DefaultTraceListener());
            }
            
            // Registrations must exist before any event handler or command below resolves services
            // from IoC.
            IoCMappings.Init();

            // The VIEWDIR change drives 2D/3D layer switching; the two document events drive
            // dialog closing and settings saving. The other document handlers in this class are
            // not subscribed here.
            Application.SystemVariableChanged += new SystemVariableChangedEventHandler(SystemVariableChangedEventHandler);
            Application.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(DocumentToBeDeactivatedEventHandler);
            Application.DocumentManager.DocumentLockModeChanged += new DocumentLockModeChangedEventHandler(DocumentLockModeChangedEventHandler);
        }

        /// <summary>
        /// Disposing the Windsor container releases the components it tracks, so no IoC resolve
        /// should run after this point.
        /// </summary>
        public void Terminate()
        {
            IoC.Container.Dispose();
        }
        #endregion

        #region Event Handlers

        // Switch layers when the 'VIEWDIR' system variable changes
        private void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e)
        {
            // Every other system variable change is ignored.
            if (e.Name == "VIEWDIR")
            {
                Toggle2d3dLayerVisibility();
            }
        }

        /// <summary>
        /// Switching away from a drawing closes the six dialogs covered by CloseDialogs, so none
        /// stays open with an ActiveDocument from the drawing being left.
        /// </summary>
        protected void DocumentToBeDeactivatedEventHandler(object sender, DocumentCollectionEventArgs e)
        {
            CloseDialogs(true, true, true, true, true, true);
        }

        /// <summary>
        /// Each flag selects one dialog, and a dialog is closed only when its field is non-null and
        /// its form is visible; once it closes, its FormClosed handler clears the field and
        /// disposes the scope. Commands pass false for their own dialog so that instance stays open
        /// and is reused. Export3D and the hatch style editor have no flag here.
        /// </summary>
        private void CloseDialogs(bool closeManageData, bool closeBuildSurfaces, bool closeStratumSurfaceDisplay, bool closeSubsurfaceProfiles, bool closeStickLogs2D, bool closeBoreholes3D)
        {
            if (closeManageData && _viewManageData != null && _viewManageData.Form.Visible)
            { 
                _viewManageData.Close(); 
            }
            if (closeBuildSurfaces && _viewBuildSurfaces != null && _viewBuildSurfaces.Form.Visible) 
            { 
                _viewBuildSurfaces.Close(); 
            }
            if (closeStratumSurfaceDisplay && _viewStratumSurfaceDisplay != null && _viewStratumSurfaceDisplay.Form.Visible) 
            { 
                _viewStratumSurfaceDisplay.Close(); 
            }
            if (closeSubsurfaceProfiles && _viewSubsurfaceProfiles != null && _viewSubsurfaceProfiles.Form.Visible) 
            { 
                _viewSubsurfaceProfiles.Close(); 
            }
            if (closeBoreholes3D && _viewBoreholes3D != null && _viewBoreholes3D.Form.Visible) 
            { 
                _viewBoreholes3D.Close(); 
            }
            if (closeStickLogs2D && _viewStickLogs2D != null && _viewStickLogs2D.Form.Visible) 
            { 
                _viewStickLogs2D.Close();
            }
        }

        /// <summary>
        /// These four handlers have empty bodies and Initialize does not subscribe them.
        /// </summary>
        protected void DocumentToBeActivatedEventHandler(object sender, DocumentCollectionEventArgs e) { }

        protected void DocumentActivatedEventHandler(object sender, DocumentCollectionEventArgs e) { }

        protected void DocumentActivationChangedEventHandler(object sender, DocumentActivationChangedEventArgs e) { }

        private void DocumentBecameCurrentEventHandler(object sender, DocumentCollectionEventArgs e) { }

        // Close all dialogs when document is saved or closed
        // Also save application settings for Manage Data, StratumSurfaceDisplay and SubsurfaceProfiles.
        protected void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e)
        {
            string command = e.GlobalCommandName;

            // Commands whose global name begins with "#" are ignored entirely: no dialog is closed
            // and no settings are saved.
            if (command.StartsWith("#")) { return; }

            // A substring test, so any command name containing CLOSE triggers closing; a name
            // containing both CLOSE and SAVE takes only this branch and saves nothing.
            if (command.Contains("CLOSE"))
            {
                CloseDialogs(true, true, true, true, true, true);
            }
            else if (command.Contains("SAVE"))
            {
                // Only these three dialogs save settings; each is saved when its scope and view
                // fields are both set, meaning the view was created and has not been closed.
                if (_viewManageDataScope != null && _viewManageData != null) { _viewManageData.SaveApplicationSettings(); }
                if (_viewStratumSurfaceDisplayScope != null && _viewStratumSurfaceDisplay != null) { _viewStratumSurfaceDisplay.SaveApplicationSettings(); }
                if (_viewSubsurfaceProfilesScope != null && _viewSubsurfaceProfiles != null) { _viewSubsurfaceProfiles.SaveApplicationSettings(); }
            }
        }
        #endregion

        #region Plugin Forms Metadata

        /// <summary>
        /// Also called directly with null arguments when a command aborts setup, which tears the
        /// view down the same way an actual form close does.
        /// </summary>
        private void viewManageData_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewManageDataScope.Dispose();
            _viewManageData = null;
        }

        private void viewBuildSurfaces_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewBuildSurfacesScope.Dispose();
            _viewBuildSurfaces = null;
        }

        private void viewStratumSurfaceDisplay_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewStratumSurfaceDisplayScope.Dispose();
            _viewStratumSurfaceDisplay = null;
        }

        private void viewSubsurfaceProfiles_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewSubsurfaceProfilesScope.Dispose();
            _viewSubsurfaceProfiles = null;
        }

        private void viewStickLogs2D_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewStickLogs2DScope.Dispose();
            _viewStickLogs2D = null;
        }

        private void viewBoreholes3D_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewBoreholes3DScope.Dispose();
            _viewBoreholes3D = null;
        }

        private void viewExport3D_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewExport3DScope.Dispose();
            _viewExport3D = null;
        }

        private void viewGeologyHatchStyleEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            IoC.Container.Release(sender);
            _viewGeologyHatchStyleEditorScope.Dispose();
            _viewGeologyHatchStyleEditor = null;
        }
        #endregion

        /// <summary>
        /// Returns true only in beta builds once the expiry date has passed, which makes every
        /// caller return before doing any work; otherwise the remaining days are written to the
        /// command line and false is returned.
        /// </summary>
        private bool TimeBombCheckStaticDate()
        {
            if (!_isBeta)
            {
                return false;
            }
            // TimeSpan.Days truncates toward zero, so on the expiry day itself the count is 0, the
            // check passes and the message reads "will expire in 0 days"; the next day gives -1
            // and expiry.
            int remainingDays = (_expireDate - DateTime.Today).Days;
            if (remainingDays < 0)
            {
                MessageBox.Show(@"The Autodesk Civil 3D Geotechnical Modeler preview has expired. Please install a newer version if one is available.", "Expiration");
                return true;
            }
            else
            {
                string msg = "\n**** The Autodesk Civil 3D Geotechnical Modeler preview will expire in " + remainingDays + " days. ****";
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg);
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("");
                return false;
            }
        }

        /// <summary>
        /// Same pattern as TimeBombCheckStaticDate, but the window is 30 days after the build time
        /// read by GetLinkerTime; a build made 5 days ago reports 25 days remaining.
        /// </summary>
        private bool TimeBombCheckThirtyDays()
        {
            if (!_isBeta)
            {
                return false;
            }
            var dllLinkedTime = GetLinkerTime(Assembly.GetExecutingAssembly());
            int remainingDays = (dllLinkedTime.AddDays(30) - DateTime.Today).Days;
            if (remainingDays < 0)
            {
                MessageBox.Show(@"The preview of Autodesk Civil 3D Geotechnical Modeler has expired. Please uninstall it and install a new version when it becomes available. ", "Expiration");
                return true;
            }
            else
            {
                string msg = "\n**** The Autodesk Civil 3D Geotechnical Modeler preview will expire in " + remainingDays + " days. ****";
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg);
                return false;
            }
        }

        /// <summary>
        /// Returns the timestamp written after "+build" in the informational version, parsed with
        /// the exact pattern below; text that does not match that pattern makes ParseExact throw
        /// FormatException. With no attribute, or no marker after the first character,
        /// default(DateTime) is returned, which makes the 30-day check report expiry.
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly)
        {
            const string InfoVersion = "+build";
            var attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute is not null)
            {
                if (attribute?.InformationalVersion is not null)
                {
                    var version = attribute.InformationalVersion;
                    var plusIndex = version.IndexOf(InfoVersion);
                    // The test is greater than zero, not zero or greater, so a marker at the very
                    // start of the string is treated as absent.
                    if (plusIndex > 0)
                    {
                        version = version.Substring(plusIndex + InfoVersion.Length);
                        return DateTime.ParseExact(version, "yyyy-MM-ddTHH:mm:ss:fffZ", CultureInfo.InvariantCulture);
                    }
                }
            }
            return new DateTime();
        }

        /// <summary>
        /// Imports every style kind from the template into the active drawing, keeping styles that
        /// already exist, inside one committed transaction. A failure is reported on the command
        /// line with the template path and the exception text, is not rethrown, and leaves the
        /// once-per-session flag unset.
        /// </summary>
        private void ImportStyles()
        {
            // Declared outside the try so the error message can include the path; it stays null if
            // the failure happens before the importer is resolved.
            string templatePath = null;

            // Only import styles once per session
            if (_styleCheckPerformed) { return; }

            try
            {
                Database defaultDatabase = Application.DocumentManager.MdiActiveDocument.Database;
                // Undo recording is turned off for the import and turned back on in the finally
                // block whether or not the import succeeds.
                defaultDatabase.DisableUndoRecording(true);

                string msg = "\nImporting Geotechnical Modeler styles from template...";
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg);

                // The resolved config is discarded; the resolve and cast only run for their effect
                // and throw InvalidCastException if the registered IApplicationConfig is not an
                // ApplicationConfig.
                _ = (ApplicationConfig)IoC.Resolve<IApplicationConfig>();
                var docService = IoC.Resolve<AcadDocumentService>();
                using (var tm = docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
                {
                    var importer = IoC.Resolve<StyleImporter>();
                    templatePath = importer.StyleTemplatePath;
                    // Passing false matches the "No" choice in GM_LoadStylesFromTemplate: existing
                    // styles are retained and only missing ones are imported.
                    importer.ImportStylesFromTemplate(StyleImporter.StyleType.All, false);
                    tm.CommitTransaction();
                    // Set only after the commit succeeds, so any exception above keeps later
                    // dialog commands retrying the import.
                    _styleCheckPerformed = true;
                }

                msg = "\nGeotechnical Modeler styles were imported successfully...";
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg);
            }
            catch (Exception ex)
            {
                string err = "An error occurred while loading the styles required by the Geotechnical Modeler.\r\nThis error will not affect the performance of the application if the 'GM' styles already exist in the active drawing.\r\n\r\nPlease ensure that the style template drawing exists at the following location\r\n\r\n" + templatePath + "\r\n\r\nFor more details see the full error message below...\r\n\r\n" + ex.ToString() + "\r\n\r\n**** ERROR OCCURRED LOADING STYLES FROM TEMPLATES, SEE TEXT WINDOW FOR DETAILS. ****";

                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(err);
            }
            finally
            {
                Application.DocumentManager.MdiActiveDocument.Database.DisableUndoRecording(false);
            }
        }
        #region Plugin Commands
        /// <summary>
        /// Lets the user choose how to import: Yes maps to reimport true (replace existing styles),
        /// No to false (add only missing ones), Cancel returns. Because each return is inside the
        /// try, the finally commit runs on every path, including cancel and a caught exception.
        /// This command neither reads nor sets _styleCheckPerformed.
        /// </summary>
        [CommandMethod("GM_LoadStylesFromTemplate")]
        public void GM_LoadStylesFromTemplate()
        {
            if (TimeBombCheckStaticDate()) { return; }

            IoC.Container.BeginScope();
            _ = (ApplicationConfig)IoC.Resolve<IApplicationConfig>();

            var docService = IoC.Resolve<AcadDocumentService>();
            using (var tm = docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                try
                {
                    var importer = IoC.Resolve<StyleImporter>();
                    var msg = "This will load the default styles used by the Geotechncial Modeler from the style template drawing at the following location.\r\n" + importer.StyleTemplatePath + "\r\n\r\nIf any of the styles exist in the current drawing, you have two options...\r\n\r\nClick YES to replace existing styles in the drawing with styles from the style template drawing.\r\nClick NO to retain the existing styles and only import styles that do not exist in the current drawing.";
                    var sel = MessageBox.Show(msg, "Load Styles From Template", MessageBoxButtons.YesNoCancel);
                    if (sel == DialogResult.Cancel) { return; }

                    var reimport = (sel == DialogResult.Yes);
                    importer.ImportStylesFromTemplate(StyleImporter.StyleType.All, reimport);
                    MessageBox.Show("Styles were imported successfully.");
                    return;
                }
                catch (Exception ex)
                {
                    MessageHelper.ShowException(ex);
                    return;
                }
                finally
                {
                    tm.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Reuses the open ManageData view if one exists; otherwise it begins a scope, imports
        /// styles, resolves the view and its presenter, and asks the presenter whether to go on
        /// when the project is missing.
        /// </summary>
        [CommandMethod("GM_ManageData")]
        public void GM_ManageData()
        {
            if (TimeBombCheckStaticDate()) { return; }

            try
            {
                CloseDialogs(false, true, true, true, true, true);
                if (_viewManageData == null)
                {
                    // The scope is stored so the FormClosed handler can dispose it when this
                    // dialog closes.
                    _viewManageDataScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewManageData = (ManageDataView)IoC.Resolve<IManageDataView>();
                    _viewManageData.FormClosed += viewManageData_FormClosed;
                    // Instantiate presenter by resolving, then asset continue
                    var presenter = IoC.Container.Resolve<ManageDataPresenter>(new Dictionary<string, object> { { "view", _viewManageData } });
                    // A false answer tears the view down through the closed handler with null
                    // arguments and returns before anything is shown.
                    if (!presenter.ContinueIfProjectIsMissing()) { viewManageData_FormClosed(null, null); _viewManageData = null; return; }
                }
                // Refreshed on every call, including reuse, so the dialog follows the drawing that
                // is active now.
                _viewManageData.ActiveDocument = Application.DocumentManager.MdiActiveDocument;
                _viewManageData.StartPosition = FormStartPosition.CenterParent;
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewManageData);
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Runs the surface folder upgrade in its own transaction, committing only when the upgrade
        /// reports changes; with no changes the transaction is disposed without a commit.
        /// </summary>
        private void UpgradeSurfacesToNewFolderStructure()
        {
            var currentDoc = Application.DocumentManager.MdiActiveDocument;

            IoC.Container.BeginScope();
            _ = (ApplicationConfig)IoC.Resolve<IApplicationConfig>();

            var acadDocSvc = IoC.Resolve<AcadDocumentService>();
            var landSvcs = IoC.Container.Resolve<LandServices>();

            using (var tm = acadDocSvc.StartTransaction(currentDoc))
            {
                try
                {
                    var updates = (new TinSurfaceManager(acadDocSvc, landSvcs)).UpgradeSurfacesToNewFolderStructure();
                    if (updates)
                    {
                        tm.CommitTransaction();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Opens Build Surfaces after closing the other dialogs and upgrading surface folders. A
        /// new view is kept only when a project is assigned, borehole points exist and the
        /// presenter does not report the project missing.
        /// </summary>
        [CommandMethod("GM_BuildSurfaces")]
        public void GM_BuildSurfaces()
        {
            if (TimeBombCheckStaticDate()) { return; }

            try
            {

                CloseDialogs(true, false, true, true, true, true);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewBuildSurfaces == null)
                {
                    _viewBuildSurfacesScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewBuildSurfaces = (BuildSurfacesView)IoC.Resolve<IBuildSurfacesView>();
                    _viewBuildSurfaces.FormClosed += viewBuildSurfaces_FormClosed;
                    // Instantiate presenter by resolving, then asset continue

                    var presenter = IoC.Container.Resolve<BuildSurfacesPresenter>(new Dictionary<string, object> { { "view", _viewBuildSurfaces } });

                    // The status is checked in order: with no project assigned, only the project
                    // message is shown, even when borehole points are also absent.
                    var sts = presenter.GetProjectStatus();
                    string msg = null;

                    if (!sts.ProjectIsAssigned)
                    {
                        msg = "A project has not been selected.\r\n\r\nSelect or create a project in the Manage Data window.";
                    }
                    else if(!sts.BoreholePointsExist)
                    {
                        msg = "This feature requires Borehole Points.\r\n\r\nAdd borehole points to the drawing in the Manage Data window.";
                    }

                    if(msg != null)
                        MessageBox.Show(msg);

                    // Because of the short-circuit ||, ProjectIsMissing runs only when no status
                    // message was set; either condition tears the new view down and returns.
                    if (msg != null || presenter.ProjectIsMissing()) 
                    { 
                        viewBuildSurfaces_FormClosed(null, null); 
                        _viewBuildSurfaces = null; 
                        return; 
                    }

                }
                
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewBuildSurfaces);
                _viewBuildSurfaces.StartPosition = FormStartPosition.CenterParent;

            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Same flow as GM_BuildSurfaces, but this dialog also needs stratum surfaces; a project
        /// with borehole points and no surfaces gets the combined message and no dialog.
        /// </summary>
        [CommandMethod("GM_StratumSurfaceDisplay")]
        public void GM_StratumSurfaceDisplay()
        {
            if (TimeBombCheckStaticDate()) { return; }

            try
            {

                CloseDialogs(true, true, false, true, true, true);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewStratumSurfaceDisplay == null)
                {
                    _viewStratumSurfaceDisplayScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewStratumSurfaceDisplay = (StratumSurfaceDisplayView)IoC.Resolve<IStratumSurfaceDisplayView>();
                    _viewStratumSurfaceDisplay.FormClosed += viewStratumSurfaceDisplay_FormClosed;

                    // Instantiate presenter by resolving, then asset continue
                    var presenter = IoC.Container.Resolve<StratumSurfaceDisplayPresenter>(new Dictionary<string, object> { { "view", _viewStratumSurfaceDisplay } });

                    var sts = presenter.GetProjectStatus();
                    string msg = null;
                    if (!sts.ProjectIsAssigned)
                    {
                        msg = "A project has not been selected.\r\n\r\nSelect or create a project in the Manage Data window.";
                    }
                    else if (!sts.BoreholePointsExist || !sts.SurfacesExist)
                    {
                        msg = "This feature requires Borehole Points and Stratum Surfaces.\r\n\r\nAdd borehole points to the drawing in the Manage Data window and create stratum surfaces in the Build Stratum Surfaces Window.";
                    }

                    if (msg != null)
                        MessageBox.Show(msg);

                    if (msg != null || presenter.ProjectIsMissing())
                    {
                        viewStratumSurfaceDisplay_FormClosed(null, null);
                        _viewStratumSurfaceDisplay = null;
                        return;
                    }
                }
                // Set on reused views too, so a dialog kept open is bound to the drawing active at
                // this call.
                _viewStratumSurfaceDisplay.ActiveDocument = Application.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewStratumSurfaceDisplay);
                _viewStratumSurfaceDisplay.StartPosition = FormStartPosition.CenterParent;
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Same flow as GM_StratumSurfaceDisplay with alignments added to the requirements; all
        /// three must exist for the dialog to open.
        /// </summary>
        [CommandMethod("GM_SubsurfaceProfiles")]
        public void GM_SubsurfaceProfiles()
        {
            if (TimeBombCheckStaticDate()) { return; }
            try
            {

                CloseDialogs(true, true, true, false, true, true);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewSubsurfaceProfiles == null)
                {
                    _viewSubsurfaceProfilesScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewSubsurfaceProfiles = (SubsurfaceProfilesView)IoC.Resolve<ISubsurfaceProfilesView>();
                    _viewSubsurfaceProfiles.FormClosed += viewSubsurfaceProfiles_FormClosed;

                    // Instantiate presenter by resolving, then asset continue
                    var presenter = IoC.Container.Resolve<SubsurfaceProfilesPresenter>(new Dictionary<string, object> { { "view", _viewSubsurfaceProfiles } });

                    var sts = presenter.GetProjectStatus();
                    string msg = null;
                    if (!sts.ProjectIsAssigned)
                    {
                        msg = "A project has not been selected.\r\n\r\nSelect or create a project in the Manage Data window.";
                    }
                    else if (!sts.BoreholePointsExist || !sts.SurfacesExist || !sts.AlignmentsExist)
                    {
                        msg = "This feature requires Borehole Points, Surfaces and Alignments.\r\n\r\nAdd borehole points to the drawing in the Manage Data window and create stratum surfaces in the Build Stratum Surfaces Window.";
                    }

                    if (msg != null)
                        MessageBox.Show(msg);

                    if (msg != null || presenter.ProjectIsMissing()) 
                    { 
                        viewSubsurfaceProfiles_FormClosed(null, null); 
                        _viewSubsurfaceProfiles = null; 
                        return; 
                    }

                    // Reached only for a newly created presenter that passed every check, so the
                    // current logging flag is copied once at creation.
                    presenter.LoggingEnabled = _loggingEnabled;

                }

                _viewSubsurfaceProfiles.ActiveDocument = Application.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewSubsurfaceProfiles);
                _viewSubsurfaceProfiles.StartPosition = FormStartPosition.CenterParent;
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Same setup and checks as GM_BuildSurfaces: a project must be assigned and borehole
        /// points must exist.
        /// </summary>
        [CommandMethod("GM_2DStickLogs")]
        public void GM_2DStickLogs()
        {
            if (TimeBombCheckStaticDate()) { return; }
            try
            {

                CloseDialogs(true, true, true, true, false, true);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewStickLogs2D == null)
                {
                    _viewStickLogs2DScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewStickLogs2D = (StickLogs2DView)IoC.Resolve<IStickLogs2DView>();
                    _viewStickLogs2D.FormClosed += viewStickLogs2D_FormClosed;
                    
                    // Instantiate presenter by resolving, then asset continue
                    var presenter = IoC.Container.Resolve<StickLogs2DPresenter>(new Dictionary<string, object> { { "view", _viewStickLogs2D } });
                    
                    var sts = presenter.GetProjectStatus();
                    string msg = null;
                    if (!sts.ProjectIsAssigned)
                    {
                        msg = "A project has not been selected.\r\n\r\nSelect or create a project in the Manage Data window.";
                    }
                    else if (!sts.BoreholePointsExist)
                    {
                        msg = "This feature requires Borehole Points.\r\n\r\nAdd borehole points to the drawing in the Manage Data window.";
                    }

                    if (msg != null)
                        MessageBox.Show(msg);

                    if (msg != null || presenter.ProjectIsMissing()) 
                    { 
                        viewStickLogs2D_FormClosed(null, null); 
                        _viewStickLogs2D = null; 
                        return; 
                    }
                }

                // The active drawing is refreshed on every call before the dialog is shown.
                _viewStickLogs2D.ActiveDocument = Application.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewStickLogs2D);
                _viewStickLogs2D.StartPosition = FormStartPosition.CenterParent;
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Same checks as GM_2DStickLogs; unlike the other status-checked dialogs, no
        /// ActiveDocument is assigned to this view.
        /// </summary>
        [CommandMethod("GM_3DBoreholes")]
        public void GM_3DBoreholes()
        {
            if (TimeBombCheckStaticDate()) { return; }
            try
            {
                CloseDialogs(true, true, true, true, true, false);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewBoreholes3D == null)
                {
                    _viewBoreholes3DScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewBoreholes3D = (Boreholes3DView)IoC.Resolve<IBoreholes3DView>();
                    _viewBoreholes3D.FormClosed += viewBoreholes3D_FormClosed;
                    // Instantiate presenter by resolving, then asset continue
                    var presenter = IoC.Container.Resolve<Boreholes3DPresenter>(new Dictionary<string, object> { { "view", _viewBoreholes3D } });
                    
                    var sts = presenter.GetProjectStatus();
                    string msg = null;
                    if (!sts.ProjectIsAssigned)
                    {
                        msg = "A project has not been selected.\r\n\r\nSelect or create a project in the Manage Data window.";
                    }
                    else if (!sts.BoreholePointsExist)
                    {
                        msg = "This feature requires Borehole Points.\r\n\r\nAdd borehole points to the drawing in the Manage Data window.";
                    }

                    if (msg != null)
                        MessageBox.Show(msg);

                    if (msg != null || presenter.ProjectIsMissing()) 
                    { 
                        viewBoreholes3D_FormClosed(null, null); 
                        _viewBoreholes3D = null; 
                        return; 
                    }
                }
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewBoreholes3D);
                _viewBoreholes3D.StartPosition = FormStartPosition.CenterParent;
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        [CommandMethod("GM_3DFenceDiagrams")]
        public void GM_3DFenceDiagrams()
        {
            // Shows an alert and does nothing else; there is no expiry check or dialog.
            Application.ShowAlertDialog("This command has not been implemented.");
        }

        /// <summary>
        /// Export3D skips the style import and the project status checks; the resolved presenter is
        /// discarded, and CloseDialogs is passed true for all six covered dialogs.
        /// </summary>
        [CommandMethod("GM_3DExport")]
        public void GM_3DExport()
        {
            if (TimeBombCheckStaticDate()) { return; }
            try
            {
                CloseDialogs(true, true, true, true, true, true);
                UpgradeSurfacesToNewFolderStructure();
                if (_viewExport3D == null)
                {
                    _viewExport3DScope = IoC.Container.BeginScope();
                    _viewExport3D = (Export3DView)IoC.Resolve<IExport3DView>();
                    _viewExport3D.FormClosed += viewExport3D_FormClosed;
                    // Instantiate presenter by resolving, then asset continue
                    IoC.Container.Resolve<Export3DPresenter>(new Dictionary<string, object> { { "view", _viewExport3D } });
                }
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewExport3D);
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// The hatch style editor neither closes other dialogs nor upgrades surfaces and has no
        /// project check; it only imports styles and resolves its view and presenter on first use.
        /// </summary>
        [CommandMethod("GM_HatchStyleEditor")]
        public void GM_HatchStyleEditor()
        {
            if (TimeBombCheckStaticDate()) { return; }
            try
            {
                if (_viewGeologyHatchStyleEditor == null)
                {
                    _viewGeologyHatchStyleEditorScope = IoC.Container.BeginScope();
                    ImportStyles();
                    _viewGeologyHatchStyleEditor = (GeologyHatchStyleEditorView)IoC.Resolve<IGeologyHatchStyleEditorView>();
                    _viewGeologyHatchStyleEditor.FormClosed += viewGeologyHatchStyleEditor_FormClosed;
                    IoC.Container.Resolve<GeologyHatchStyleEditorPresenter>(new Dictionary<string, object> { { "view", _viewGeologyHatchStyleEditor } });
                }
                _viewGeologyHatchStyleEditor.StartPosition = FormStartPosition.CenterParent;
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(_viewGeologyHatchStyleEditor);
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        [CommandMethod("GM_Help")]
        public void GM_Help()
        {
            // Opens the help topic named by the second argument within the help set named by the
            // first.
            HelpHelper.OpenHelpContent("GeoTechModHelp", "AboutGeotechnicalModeler");
        }

        /// <summary>
        /// Builds the About box: it finds the release label from a loaded assembly's version,
        /// writes that label into the RTF resource, and shows the plugin's file version.
        /// </summary>
        [CommandMethod("GM_About")]
        public void GM_About()
        {
            var ab = new AboutBox();

            // Get Civil 3D version to update AboutBox.rtf with compatible version string
            var appdomain = System.AppDomain.CurrentDomain;
            var loadedAssemblies = appdomain.GetAssemblies();
            // Stays at this default when no matching assembly is loaded or its version matches
            // none of the prefixes below.
            var civil3dAsmVer = "2026";

            foreach (var asm in loadedAssemblies)
            {
                var name = asm.FullName.ToLower();
                // The second comma-separated part of an assembly's full name is its "Version=..."
                // entry; removing the prefix and trimming leaves the bare version number.
                var ver = asm.FullName.Split(',')[1];
                ver = ver.Replace("Version=", "").Trim();
                //Only update version for BelretecUiWindows assembly
                if (name.Contains("aeccuiwindows"))
                {
                    var longCivil3dAsmVer = ver + " Civil 3D";
                    // Prefix tests on the version string: a version beginning 13.4 gives the
                    // "2022" label, and a prefix with no branch, such as 13.1, leaves the current
                    // value unchanged.
                    if (longCivil3dAsmVer.StartsWith("13.0")) { civil3dAsmVer = "2019"; }
                    else if (longCivil3dAsmVer.StartsWith("13.2")) { civil3dAsmVer = "2020"; }
                    else if (longCivil3dAsmVer.StartsWith("13.3")) { civil3dAsmVer = "2021"; }
                    else if (longCivil3dAsmVer.StartsWith("13.4")) { civil3dAsmVer = "2022"; }
                    else if (longCivil3dAsmVer.StartsWith("13.5")) { civil3dAsmVer = "2023"; }
                    else if (longCivil3dAsmVer.StartsWith("13.6")) { civil3dAsmVer = "2024"; }
                    else if (longCivil3dAsmVer.StartsWith("13.7")) { civil3dAsmVer = "2025"; }
                    else if (longCivil3dAsmVer.StartsWith("13.8")) { civil3dAsmVer = "2026"; }
                }
            }

            var ms0 = new MemoryStream(Encoding.Default.GetBytes(Resources.GeotechnicalModelerAbout));
            var contents = Encoding.Default.GetString(ms0.ToArray());
            // Every occurrence of "2020" in the RTF text is replaced, not only the one in the
            // version sentence.
            contents = contents.Replace("2020", civil3dAsmVer);
            var ms1 = new MemoryStream(Encoding.Default.GetBytes(contents));            
            ab.SetAboutRtf(ms1);

            // Taken from the file version of the executing assembly; the "Beta - " prefix is added
            // only when _isBeta is true.
            var dlVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            if (_isBeta)
                dlVersion = "Beta - " + dlVersion;
            ab.SetVersionText(dlVersion);
            Application.ShowModalWindow(ab);
        }

       
        /// <summary>
        /// Lists stored project IDs on the command line, reads a comma-separated list of names, and
        /// deletes the ones that exist after a typed "yes" confirmation, then reports per-project
        /// deletion counts.
        /// </summary>
        [CommandMethod("GM_DeleteProject")]
        public void GM_DeleteProject()
        {
            if (TimeBombCheckStaticDate()) { return; }
            var msg = "";
            try
            {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                IoC.Container.BeginScope();
                var repos = IoC.Container.Resolve<AGMBoringRepository>();
                var existingProjects = repos.GetProjects();
                var existingProjectNames = existingProjects.Select(o => o.ProjectId).ToList();

                ed.WriteMessage("\nEXISTING PROJECT NAMES...");
                ed.WriteMessage("\n====================");
                foreach (var name in existingProjectNames) { ed.WriteMessage("\n" + name); }

                var pso = new PromptStringOptions("\nEnter Project Names to delete from list above (separated by commas): ");
                pso.AllowSpaces = true;
                var pr = ed.GetString(pso);
                // A cancelled prompt or blank input ends the command silently.
                if (pr.Status != PromptStatus.OK || string.IsNullOrWhiteSpace(pr.StringResult)) { return; }

                // Names are split on commas, trimmed and emptied entries dropped; with existing
                // project A, the input " A, ,B " gives [A, B], so A is set to be deleted and B is
                // listed as not existing.
                var userInputProjects = pr.StringResult.Split(',').ToList().Select(o => o.Trim()).Where(o => o != "").ToList();
                var doesNotExist = userInputProjects.Where(o => !existingProjectNames.Contains(o)).ToList();
                // Membership uses exact, case-sensitive string comparison, so "a" does not match a
                // project named "A".
                var exists = userInputProjects.Where(o => existingProjectNames.Contains(o)).ToList();

                msg = "The following projects will be deleted.\r\n\r\n" + string.Join(", ", exists);
                if (doesNotExist.Any()) { msg += "\r\n\r\n\r\nThe following projects do not exist.\r\n\r\n" + string.Join(",", doesNotExist); }
                msg += "\r\n\r\n\r\n\r\nEnter 'yes' to continue.";

                var inputStringDlg = new InputStringDlg("Delete Projects From Database?", msg, null, 600, 400);

                // Lower-casing the input makes the confirmation case-insensitive; cancelling the
                // dialog or typing anything other than yes aborts before any deletion.
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(inputStringDlg) != DialogResult.OK || inputStringDlg.InputText.ToLower() != "yes")
                {
                    Application.ShowAlertDialog("Project delete canceled.");
                    return;
                }

                // One tuple per attempted project, holding the success flag and the borehole,
                // stratum and orientation counts from the repository result.
                var results = new List<(string name, bool success, int boreholes, int stratums, int orientations)>();
                foreach (var name in exists)
                {
                    var result = repos.DeleteProject(name);
                    results.Add((name, result.success, result.boreholesDeleted, result.stratumsDeleted, result.orientationsDeleted));
                }

                // Each row is tab-separated name and three counts, matching the header line built
                // below.
                var deletedSuccessfully = results.Where(o => o.success == true).Select(o => $"\t{o.name}:\t{o.boreholes}\t{o.stratums}\t{o.orientations}");
                var didNotDelete = results.Where(o => o.success == false).Select(o => $"\t{o.name}:\t{o.boreholes}\t{o.stratums}\t{o.orientations}");

                msg = "The following projects were deleted successfully.\r\n\r\n\tName:\tBoreholes\tStratums\tOrientations\r\n" + string.Join("\r\n", deletedSuccessfully);
                if (didNotDelete.Any()) { msg += "\r\n\r\nThe following projects were unable to be deleted.\r\n\r\n\tName:\tBoreholes\tStratums\tOrientations\r\n" + string.Join("\r\n", didNotDelete); }
                Application.ShowAlertDialog(msg);
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        [CommandMethod("GM_EraseApplicationSettings")]
        public void GM_EraseApplicationSettings()
        {
            if (TimeBombCheckStaticDate()) { return; }

            // The confirmation runs before the try, so nothing is resolved or changed unless the
            // user types yes in any letter case.
            var msg = "This will erase the current application settings stored in the drawing.\r\nEnter 'Yes' to continue.";
            var inputStringDlg = new InputStringDlg("Erase Application Settings?", msg, null);
            var result = inputStringDlg.ShowDialog();
            if (result != DialogResult.OK || inputStringDlg.InputText.ToLower() != "yes") { return; }

            try
            {
                IoC.Container.BeginScope();
                var acadDocSvc = IoC.Resolve<AcadDocumentService>();
                var appSettingsRepos = IoC.Resolve<ApplicationSettingsRepository>();
                using (var tm = acadDocSvc.StartTransaction(Application.DocumentManager.MdiActiveDocument))
                {
                    // Erasing and committing share one transaction; an exception from the erase
                    // skips the commit and is shown through MessageHelper.
                    appSettingsRepos.EraseApplicationSettings();
                    tm.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Turns debug logging on: sets the flag, pushes it into the DebugLogger resolved in a new
        /// scope, and prints the log file path; the flag also reaches SubsurfaceProfiles presenters
        /// created afterwards.
        /// </summary>
        [CommandMethod("GM_DebugLogging_On")]
        public void GM_DebugLogging_On()
        {
            _loggingEnabled = true;
            IoC.Container.BeginScope();
            var logger = IoC.Container.Resolve<DebugLogger>();
            logger.IsEnabled = _loggingEnabled;
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nGeotechnical Modeler Debug Logging is ON.");
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nLogging file location...");
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + logger.LogFilePathName);
        }

        [CommandMethod("GM_DebugLogging_Off")]
        public void GM_DebugLogging_Off()
        {
            // Captured before clearing, so the log file path is printed only when logging had been
            // switched on through GM_DebugLogging_On.
            var wasEnabled = _loggingEnabled;
            _loggingEnabled = false;
            IoC.Container.BeginScope();
            var logger = IoC.Container.Resolve<DebugLogger>();
            logger.IsEnabled = _loggingEnabled;
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nGeotechnical Modeler Debug Logging is OFF.");

            if (wasEnabled == true)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nLogging file location...");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + logger.LogFilePathName);
            }
        }

        #endregion // Plugin Commands
    }
}
