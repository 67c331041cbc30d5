using OSGeo.FDO.Commands.Schema;
using OSGeo.FDO.Schema;

namespace Autodesk.GisPlatformSamples.Common
{
    /// <summary>
    /// Base of the FDO configuration documents: the feature schemas and the physical schema
    /// mappings that go with them.
    /// </summary>
    public abstract class ConfigDocument
    {
        protected string defaultSchemaNameField = "Default";

        public FeatureSchemaCollection Schemas { get; } = new FeatureSchemaCollection();

        public PhysicalSchemaMappingCollection SchemaMappings { get; } = new PhysicalSchemaMappingCollection();

        public bool IsValid { get; protected set; } = true;

        /// <summary>
        /// Index of the schema with this exact name, or -1.
        /// </summary>
        public int IndexOfSchemaCollection(string schemaName)
        {
            for (int i = 0; i < Schemas.Count; i++)
            {
                if (Schemas[i].Name == schemaName)
                    return i;
            }
            return -1;
        }
    }
}
