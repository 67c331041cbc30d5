using System.IO;
using OSGeo.MapGuide;

namespace Autodesk.GisPlatformSamples.Common
{
    /// <summary>
    /// The map platform's services, and SDF feature sources kept in its resource repository.
    /// </summary>
    public class MapUtil
    {
        public string SDFProviderName => "OSGeo.SDF";

        public MgFeatureService FeatureService { get; } = new MgFeatureService();

        public MgResourceService ResourceService { get; } = new MgResourceService();

        public string PopulateFeatureSourceName(string fileName)
        {
            return "Library://" + Path.GetFileNameWithoutExtension(fileName) + ".FeatureSource";
        }

        public void CreateSdfFeatureSourceDefinition(string filePath, bool readOnly)
        {
            var resource = new MgResourceIdentifier(PopulateFeatureSourceName(Path.GetFileName(filePath)));
            // SetResource adds the resource or replaces it. readOnly is written as "True" or
            // "False".
            ResourceService.SetResource(resource, $"<FeatureSource><Provider>{SDFProviderName}</Provider>" +
                $"<Parameter><Name>File</Name><Value>{filePath}</Value></Parameter>" +
                $"<Parameter><Name>ReadOnly</Name><Value>{readOnly}</Value></Parameter></FeatureSource>");
        }
    }
}
