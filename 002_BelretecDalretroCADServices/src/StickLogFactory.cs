/*
 * Creates ProfileStickLog objects, either new ones for a borehole or ones rebuilt from an existing
 * stick log id. Each receives the lithologic pattern files path from the application
 * configuration. GetStickLogList finds the stick logs of one diagram by scanning the drawing's
 * groups for names built from the alignment and profile view names.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices
{
    public class StickLogFactory
    {
        AcadDocumentService _docService;

        LandServices _landServices;

        IApplicationConfig _appConfig;

        DebugLogger _logger;

        public StickLogFactory(LandServices landServices, IApplicationConfig appConfig, DebugLogger logger)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _appConfig = appConfig;
            _logger = logger;
        }

        public ProfileStickLog CreateStickLog(string alignmentName, string profileViewName, Borehole borehole)
        {
            // The borehole's BoringId is passed as the identifier of the new stick log.
            return new ProfileStickLog(_landServices, _appConfig.LithologicPatternFilesPath, alignmentName, profileViewName, borehole.BoringId, borehole, _logger);
        }

        public ProfileStickLog GetStickLog(string stickLogId)
        {
            return new ProfileStickLog(_landServices, _appConfig.LithologicPatternFilesPath, stickLogId, _logger);
        }

        public List<ProfileStickLog> GetStickLogList(string alignmentName, string profileViewName)
        {
            List<ProfileStickLog> diagrams = new List<ProfileStickLog>();
            var groups = _docService.GetGroupLookup();
            var startName = $"GM - Profile - 2D - StickLog ~ {alignmentName} ~ {profileViewName} ~ ";
            var stickLogs = groups.Select(o => o.Value).ToList();
            foreach (var group in stickLogs)
            {
                // For example, with alignment A1 and view PV1, a group named "GM - Profile - 2D -
                // StickLog ~ A1 ~ PV1 ~ B7" is loaded, and one ending in " - Labels" is skipped.
                // The full group name serves as the stick log id.
                if (group.Name.StartsWith(startName) && !group.Name.EndsWith(" - Labels"))
                {
                    var log = GetStickLog(group.Name);
                    if (log != null)
                    {
                        diagrams.Add(log);
                    }
                }
            }

            return diagrams;
        }

        public StickLogLabels GetLabels(string alignmentName, string profileViewName)
        {
            return null;
        }

        public StickLogLabels GetLabelsObject(string hatchAreaId)
        {
            // Wraps the labels group with the given name; the group is looked up during
            // construction.
            StickLogLabels labels = new StickLogLabels(_landServices, hatchAreaId);
            return labels;
        }
    }
}
