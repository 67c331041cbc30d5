// Declares the Helpers and Extensions namespaces that MapServices imports; nothing in them is used
// (MapUtil is in the root namespace, the one that every caller imports).
namespace Autodesk.GisPlatformSamples.Common.Helpers
{
    internal static class NamespaceAnchor { }
}

namespace Autodesk.GisPlatformSamples.Common.Extensions
{
    internal static class NamespaceAnchor { }
}
