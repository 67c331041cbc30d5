/*
 * Builds StickLogDiagram objects bound to an alignment and one of its profile views, taking the
 * vertical exaggeration from the profile view. CreateDiagram prepares an empty diagram for a new
 * drawing pass. GetExistingDiagram rebuilds a diagram already in the drawing, loading its stick
 * logs from the drawing's groups and its configuration from the records stored on the profile
 * view.
 */
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.Geometry;

namespace Belretec.Dalretro.CADServices
{
    public class StickLogDiagramFactory
    {
        AcadDocumentService _docService;

        LandServices _landServices;

        StickLogFactory _stickLogFactory;

        DebugLogger _logger;

        public StickLogDiagramFactory(LandServices landServices, StickLogFactory stickLogFactory, DebugLogger logger)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            _stickLogFactory = stickLogFactory;
            _logger = logger;
        }

        /// <summary>
        /// Reads no stored stick logs or configuration, so the caller must assign
        /// StickLogConfiguration before adding logs.
        /// </summary>
        public StickLogDiagram CreateDiagram(string alignmentName, string profileViewName)
        {
            StickLogDiagram diagram = new StickLogDiagram(_landServices, alignmentName, profileViewName, _logger);
            Alignment alignment = _landServices.GetAlignment(alignmentName);
            ProfileView pView = _landServices.GetProfileView(alignment, profileViewName);
            diagram.Alignment = alignment;
            diagram.ProfileView = pView;
            diagram.VerticalExaggeration = _landServices.GetProfileViewVerticalExaggeration(pView);
            return diagram;
        }

        /// <summary>
        /// Returns null for blank names, an alignment that is not found, or a profile view not
        /// found on that alignment.
        /// </summary>
        public StickLogDiagram GetExistingDiagram(string alignmentName, string profileViewName)
        {
            if (string.IsNullOrWhiteSpace(alignmentName) || string.IsNullOrWhiteSpace(profileViewName))
            {
                return null;
            }

            StickLogDiagram diagram = new StickLogDiagram(_landServices, alignmentName, profileViewName, _logger);
            var alignment = _landServices.GetAlignment(alignmentName);

            if (alignment == null)
            {
                return null;
            }

            diagram.Alignment = alignment;

            var pView = _landServices.GetProfileView(alignment, profileViewName);

            if (pView == null)
            {
                return null;
            }

            diagram.ProfileView = pView;
            diagram.VerticalExaggeration = _landServices.GetProfileViewVerticalExaggeration(pView);

            var stickLogs = _stickLogFactory.GetStickLogList(alignmentName, profileViewName);
            diagram.StickLogs = stickLogs;
            diagram.Labels = _stickLogFactory.GetLabels(alignmentName, profileViewName);

            // ReadConfiguration returns null when nothing has been stored on the profile view, so
            // the diagram can come back without a configuration.
            var configuration = diagram.ReadConfiguration();
            diagram.StickLogConfiguration = configuration;

            return diagram;
        }
    }
}
