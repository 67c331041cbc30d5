/*
 * Gives AutoCAD Map 3D code one entry point to FDO SDF connections, the map's feature and resource
 * services, and layer definitions of the current map. A MapUtil created in the constructor
 * supplies the SDF provider name, the feature and resource services, and feature-source creation.
 * The coordinate system manager is built only on first use. Layer work runs from GetLayers through
 * GetLayer to GetLayerDefinitionXml, and GetSpatialFilterFromLayerDefinition reads that XML to
 * build query options.
 */
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.Platform;
using Autodesk.GisPlatformSamples.Common;
using Autodesk.GisPlatformSamples.Common.Extensions;
using Autodesk.GisPlatformSamples.Common.Helpers;
using OSGeo.FDO.Commands.Feature;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Expression;
using OSGeo.MapGuide;
using System.Text;
using System.Xml;

namespace Belretec.Dalretro.CADServices
{
    public class MapServices 
    {
        /// <summary>
        /// Stays null until the CoordinateSystemManager getter first runs; the getter then creates
        /// it once and returns that same instance on every later call.
        /// </summary>
        private CoordinateSystemManager? _coordinateSystemManager;
        private MapUtil _mapUtil;

        public MapServices() 
        {
            _mapUtil = new MapUtil();
        }

        public CoordinateSystemManager CoordinateSystemManager
        {
            get
            {
                if (_coordinateSystemManager == null)
                    _coordinateSystemManager = new CoordinateSystemManager(this);

                return _coordinateSystemManager;
            }
        }

        /// <summary>
        /// Returns a connection to the SDF provider with File set to sdfFilePath and ReadOnly set
        /// to false. It is not opened here, so the caller must open it before issuing commands.
        /// </summary>
        public IConnection CreateFdoSdfConnection(string sdfFilePath)
        {
            IConnection fdoConnection = OSGeo.FDO.ClientServices.FeatureAccessManager.GetConnectionManager().CreateConnection(_mapUtil.SDFProviderName);

            // The file is ReadOnly (ReadOnly=true) by default, RW access mode (ReadOnly=false) is used to create new features in the data file.
            IConnectionPropertyDictionary fdoConnectionPropertyDict = fdoConnection.ConnectionInfo.ConnectionProperties;
            fdoConnectionPropertyDict.SetProperty("File", sdfFilePath);
            fdoConnectionPropertyDict.SetProperty("ReadOnly", "false");

            return fdoConnection;
        }

        /// <summary>
        /// Builds a text report with one block per connection property: its value, default,
        /// localized name, and the required, protected and enumerable flags. Possible values are
        /// listed only for properties that are both enumerable and required, each on its own
        /// tab-indented line.
        /// </summary>
        public StringBuilder ListFdoConnectionProperties(IConnection fdoConnection)
        {
            var strBuilder = new StringBuilder("\n\n\nConnection Properties for " + fdoConnection.ConnectionInfo.ProviderName + ":");
            var fdoConnectionPropertyDict = fdoConnection.ConnectionInfo.ConnectionProperties;

            foreach (string propertyName in fdoConnection.ConnectionInfo.ConnectionProperties.PropertyNames)
            {
                strBuilder.AppendFormat("\n\nProperty Name: {0}", propertyName);
                strBuilder.AppendFormat("\nGetProperty: {0}", fdoConnectionPropertyDict.GetProperty(propertyName));
                strBuilder.AppendFormat("\nGetPropertyDefault: {0}", fdoConnectionPropertyDict.GetPropertyDefault(propertyName));               
                strBuilder.AppendFormat("\nGetLocalizedName: {0}", fdoConnectionPropertyDict.GetLocalizedName(propertyName));
                
                bool isRequired = fdoConnectionPropertyDict.IsPropertyRequired(propertyName);
                strBuilder.AppendFormat("\nIsPropertyRequired: {0}", isRequired);
                
                strBuilder.AppendFormat("\nIsPropertyProtected: {0}", fdoConnectionPropertyDict.IsPropertyProtected(propertyName));
                
                bool isEnumerable = fdoConnectionPropertyDict.IsPropertyEnumerable(propertyName);
                strBuilder.AppendFormat("\nIsPropertyEnumerable: {0}", isEnumerable);

                // enumerate
                if (isEnumerable && isRequired)
                {
                    foreach( string value in fdoConnectionPropertyDict.EnumeratePropertyValues(propertyName))
                    {   
                        strBuilder.AppendFormat("\n\t{0}", value);
                    }                    
                }
            }

            return strBuilder;
        }

        public MapApplication GetMapApplication()
        {
            return HostMapApplicationServices.Application;
        }

        public MgFeatureService GetMapFeatureService()
        {
            return _mapUtil.FeatureService;
        }

        /// <summary>
        /// Makes sure an SDF feature source exists for libraryPath + dataFileName, then returns an
        /// identifier built from the feature source name that MapUtil derives from dataFileName.
        /// The two parts are joined with no separator, so libraryPath must already end with one.
        /// </summary>
        public MgResourceIdentifier CreateResourceIdentifier(string libraryPath, string dataFileName, bool readOnly)
        {
            _mapUtil.CreateSdfFeatureSourceDefinition(libraryPath + dataFileName, readOnly); //create feature source if it does not exist
            return new MgResourceIdentifier(_mapUtil.PopulateFeatureSourceName(dataFileName));
        }

        public MgLayerCollection GetLayers()
        {
            var acMap = AcMapMap.GetCurrentMap();

            return acMap.GetLayers();
        }

        /// <summary>
        /// Returns null when the current map has no layer collection; otherwise the lookup by name
        /// is left to GetItem.
        /// </summary>
        public MgLayerBase GetLayer(string layerName)
        {
            var layersCollection = GetLayers();

            if (layersCollection == null) return null;

            return layersCollection.GetItem(layerName);
        }

        public XmlDocument GetLayerDefinitionXml(MgLayerBase layer)
        {
            if (layer == null) return null;

            // The layer's LayerDefinition value names the stored resource whose content is read as
            // the XML text.
            MgResourceIdentifier resourceIdentifier = new MgResourceIdentifier(layer.LayerDefinition.ToString());
            var byteReader = _mapUtil.ResourceService.GetResourceContent(resourceIdentifier);

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            // PreserveWhitespace keeps the definition text as stored, so the filter text read from it
            // later is not reformatted.
            doc.LoadXml(byteReader.ToString());

            return doc;
        }

        public MgFeatureQueryOptions GetSpatialFilterFromLayerDefinition(MgLayerBase layer)
        {
            if (layer == null) return null;

            MgFeatureQueryOptions filterOptions = new MgFeatureQueryOptions();

            var layerDefDoc = GetLayerDefinitionXml(layer);

            // The path is relative to the root element, so only a Filter element directly under a
            // VectorLayerDefinition child of the root is found; other layer kinds yield no filter.
            var filterNode = layerDefDoc.DocumentElement.SelectSingleNode("VectorLayerDefinition/Filter");

            if (filterNode != null)
            {
                var filterExp = filterNode.InnerText;

                // An empty Filter element leaves the options without a filter, the same as a
                // missing element, and the options object is returned in both cases.
                if (filterExp != "")
                    filterOptions.SetFilter(filterExp);
            }

            return filterOptions;
        }
    }
}
