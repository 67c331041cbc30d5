// Stand-in for the map add-on's application API (Autodesk.Gis.Map.*): one application whose active project holds the coordinate-system code.
using Autodesk.Gis.Map.Project;
using OSGeo.MapGuide;

namespace Autodesk.Gis.Map
{
    public static class HostMapApplicationServices
    {
        public static MapApplication Application { get; } = new MapApplication();
    }

    public class MapApplication
    {
        public ProjectModel ActiveProject { get; } = new ProjectModel();
    }
}

namespace Autodesk.Gis.Map.Project
{
    public class ProjectModel
    {
        public string Projection { get; set; } = "";
    }
}

namespace Autodesk.Gis.Map.Platform
{
    public class AcMapMap : MgMapBase
    {
        private static readonly AcMapMap _current = new AcMapMap();

        /// <summary>
        /// Every call gets this one shared map, unlike Map 3D, which returns the active drawing's
        /// map.
        /// </summary>
        public static AcMapMap GetCurrentMap() => _current;
    }
}

namespace Autodesk.Gis.Map.ObjectData { internal static class NamespaceAnchor { } }

namespace Autodesk.Gis.Map.DatabaseServices { internal static class NamespaceAnchor { } }
