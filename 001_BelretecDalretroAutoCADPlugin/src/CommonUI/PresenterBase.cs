using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ApplicationSettings;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// Base of the dialog presenters: the services they share, the drawing's application settings and
/// the project checks that gate each dialog command.
/// </summary>
public abstract class PresenterBase
{
    protected AcadDocumentService _docService;
    protected AGMBoringRepository _boreholeRepository;
    protected ApplicationSettingsRepository _applicationSettingsRepository;
    protected IApplicationSettings _applicationSettings;
    protected LandServices _landServices;
    protected BoreholeManager _boreholeManager;
    protected MapServices _mapServices;

    /// <summary>
    /// Reads the settings saved in the active drawing; needs only _docService and
    /// _applicationSettingsRepository.
    /// </summary>
    protected void GetApplicationSettings()
    {
        using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            try
            {
                _applicationSettings = _applicationSettingsRepository.GetApplicationSettings();
            }
            catch (Exception ex)
            {
                MessageHelper.ShowException(ex);
            }
            finally
            {
                transaction.CommitTransaction();
            }
        }
    }

    /// <summary>
    /// What the drawing holds for the dialogs: an assigned project, borehole points, surfaces and
    /// alignments.
    /// </summary>
    public ProjectStatus GetProjectStatus()
    {
        var status = new ProjectStatus { ProjectIsAssigned = !string.IsNullOrWhiteSpace(_applicationSettings?.ProjectId) };
        using (var transaction = _docService.StartTransaction(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument))
        {
            try
            {
                status.BoreholePointsExist = _landServices.PointGroupManager.GetPointNumberLookup().Count > 0;
                status.SurfacesExist = _landServices.GetSurfaces().Count > 0;
                status.AlignmentsExist = _landServices.GetAlignmentLookup().Count > 0;
            }
            finally
            {
                transaction.CommitTransaction();
            }
        }
        return status;
    }

    /// <summary>
    /// True, after telling the user, when the drawing's project is not in the project database.
    /// </summary>
    public bool ProjectIsMissing()
    {
        if (!IsAssignedProjectMissing())
        {
            return false;
        }
        MessageBox.Show(MissingProjectMessage() + "Select or create a project in the Manage Data window.");
        return true;
    }

    /// <summary>
    /// Lets the user go on to pick another project when the drawing's project is not in the
    /// project database.
    /// </summary>
    public bool ContinueIfProjectIsMissing()
    {
        if (!IsAssignedProjectMissing())
        {
            return true;
        }
        return MessageBox.Show(MissingProjectMessage() + "Continue and select or create another project?", "Project Missing", MessageBoxButtons.YesNo) == DialogResult.Yes;
    }

    private bool IsAssignedProjectMissing()
    {
        var projectId = _applicationSettings?.ProjectId;
        return !string.IsNullOrWhiteSpace(projectId) && _boreholeRepository.GetProject(projectId) == null;
    }

    private string MissingProjectMessage()
    {
        return $"The project '{_applicationSettings.ProjectId}' assigned to this drawing was not found in the project database.\r\n\r\n";
    }
}
