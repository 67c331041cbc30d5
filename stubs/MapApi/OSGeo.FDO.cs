// Stand-in for the map add-on's feature data objects API (OSGeo.FDO.*): plain data holders for connections, schemas, overrides and geometry envelopes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OSGeo.FDO.Commands.Schema;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Providers.Rdbms.Override;

namespace OSGeo.FDO.ClientServices
{
    public interface IConnectionManager
    {
        IConnection CreateConnection(string providerName);
    }

    public static class FeatureAccessManager
    {
        private class Manager : IConnectionManager
        {
            /// <summary>
            /// Any provider name gives a connection here, unlike FDO, whose connection manager
            /// looks the name up among the registered providers and throws for one it does not
            /// know.
            /// </summary>
            public IConnection CreateConnection(string providerName) => new Connection(providerName);
        }

        public static IConnectionManager GetConnectionManager() => new Manager();

        private class Connection : IConnection, IConnectionInfo, IConnectionPropertyDictionary
        {
            private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

            public Connection(string providerName) => ProviderName = providerName;

            public IConnectionInfo ConnectionInfo => this;
            public IConnectionPropertyDictionary ConnectionProperties => this;
            public string ProviderName { get; }
            public string[] PropertyNames => _properties.Keys.ToArray();
            public string GetProperty(string name) => _properties.TryGetValue(name, out var v) ? v : "";
            public void SetProperty(string name, string value) => _properties[name] = value;
            /// <summary>
            /// The default value, the localized name and the required, protected and enumerable
            /// flags are fixed in this stub, while FDO reports them per property from the
            /// provider's connection property dictionary.
            /// </summary>
            public string GetPropertyDefault(string name) => "";
            public string GetLocalizedName(string name) => name;
            public bool IsPropertyRequired(string name) => false;
            public bool IsPropertyProtected(string name) => false;
            public bool IsPropertyEnumerable(string name) => false;
            public string[] EnumeratePropertyValues(string name) => new string[0];
            public void Dispose() { }
        }
    }
}

namespace OSGeo.FDO.Connections
{
    public interface IConnection : IDisposable
    {
        IConnectionInfo ConnectionInfo { get; }
    }

    public interface IConnectionInfo
    {
        IConnectionPropertyDictionary ConnectionProperties { get; }
        string ProviderName { get; }
    }

    public interface IConnectionPropertyDictionary
    {
        string[] PropertyNames { get; }
        string GetProperty(string name);
        void SetProperty(string name, string value);
        string GetPropertyDefault(string name);
        string GetLocalizedName(string name);
        bool IsPropertyRequired(string name);
        bool IsPropertyProtected(string name);
        bool IsPropertyEnumerable(string name);
        string[] EnumeratePropertyValues(string name);
    }
}

namespace OSGeo.FDO.Connections.Capabilities { internal static class NamespaceAnchor { } }

namespace OSGeo.FDO.Expression { internal static class NamespaceAnchor { } }

namespace OSGeo.FDO.Commands.Feature { internal static class NamespaceAnchor { } }

namespace OSGeo.FDO.Providers.Rdbms.Override.ODBC { internal static class NamespaceAnchor { } }

namespace OSGeo.FDO.Commands.SpatialContext
{
    public enum SpatialContextExtentType { }

    public interface ISpatialContextReader
    {
        string GetName();
        string GetDescription();
        string GetCoordinateSystem();
        string GetCoordinateSystemWkt();
        SpatialContextExtentType GetExtentType();
        byte[] GetExtent();
    }
}

namespace OSGeo.FDO.Geometry
{
    public interface IEnvelope
    {
        double MinX { get; }
        double MinY { get; }
        double MaxX { get; }
        double MaxY { get; }
    }

    public interface IGeometry : IDisposable
    {
        IEnvelope Envelope { get; }
    }

    public class FgfGeometryFactory : IDisposable
    {
        private class Geometry : IGeometry, IEnvelope
        {
            public IEnvelope Envelope => this;
            public double MinX { get; set; }
            public double MinY { get; set; }
            public double MaxX { get; set; }
            public double MaxY { get; set; }
            public void Dispose() { }
        }

        public IGeometry CreateGeometryFromFgf(byte[] fgf)
        {
            // Only the envelope of the bytes is kept here, whereas FDO's factory builds the full
            // geometry; Fgf.Envelope reads one point, one point list or polygon rings and has no
            // handling of its own for the multi-part or curved FGF types.
            var e = Fgf.Envelope(fgf);
            return new Geometry { MinX = e[0], MinY = e[1], MaxX = e[2], MaxY = e[3] };
        }

        public void Dispose() { }
    }

    // The binary geometry layout shared by FDO (FGF) and the map platform (AGF): type, dimensionality, then point, line or polygon rings.
    internal static class Fgf
    {
        internal static double[] Envelope(byte[] bytes)
        {
            var r = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
            int type = r.ReadInt32(), dim = r.ReadInt32(), skip = dim == 0 ? 0 : dim == 3 ? 2 : 1;
            var e = new[] { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
            for (int ring = 0, rings = type == 3 ? r.ReadInt32() : 1; ring < rings; ring++)
                for (int i = 0, n = type == 1 ? 1 : r.ReadInt32(); i < n; i++)
                {
                    double x = r.ReadDouble(), y = r.ReadDouble();
                    for (int k = 0; k < skip; k++) r.ReadDouble();
                    e = new[] { Math.Min(e[0], x), Math.Min(e[1], y), Math.Max(e[2], x), Math.Max(e[3], y) };
                }
            return e;
        }
    }
}

namespace OSGeo.FDO.Schema
{
    public class FdoCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        protected FdoCollection(IEnumerable<T> items = null) { if (items != null) _items.AddRange(items); }

        public int Count => _items.Count;
        public T this[int index] => _items[index];
        public int Add(T item) { _items.Add(item); return _items.Count - 1; }
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum PropertyType { PropertyType_DataProperty, PropertyType_GeometricProperty }

    public enum GeometricType { GeometricType_Point = 1 }

    public enum DataType { }

    public class SchemaElement : IDisposable
    {
        protected SchemaElement(string name, string description) { Name = name; Description = description; }

        public string Name { get; }
        public string Description { get; }
        public void Dispose() { }
    }

    public class FeatureSchema : SchemaElement
    {
        public FeatureSchema(string name, string description) : base(name, description) { }

        public ClassCollection Classes { get; } = new ClassCollection();
    }

    public class ClassDefinition : SchemaElement
    {
        protected ClassDefinition(string name, string description) : base(name, description)
        {
            Properties = new PropertyDefinitionCollection(this);
            IdentityProperties = new DataPropertyDefinitionCollection(this);
        }

        public ClassDefinition BaseClass { get; set; }
        public PropertyDefinitionCollection Properties { get; }
        public DataPropertyDefinitionCollection IdentityProperties { get; }

        public ReadOnlyPropertyDefinitionCollection GetBaseProperties() =>
            new ReadOnlyPropertyDefinitionCollection(BaseClass == null ? new PropertyDefinitionCollection(this) : Join(BaseClass.GetBaseProperties(), BaseClass.Properties, new PropertyDefinitionCollection(this)));

        public ReadOnlyDataPropertyDefinitionCollection BaseIdentityProperties =>
            new ReadOnlyDataPropertyDefinitionCollection(BaseClass == null ? new DataPropertyDefinitionCollection(this) : Join(BaseClass.BaseIdentityProperties, BaseClass.IdentityProperties, new DataPropertyDefinitionCollection(this)));

        private static TC Join<T, TC>(IEnumerable<T> first, IEnumerable<T> second, TC result) where TC : FdoCollection<T>
        {
            foreach (var p in first.Concat(second)) result.Add(p);
            return result;
        }
    }

    public class FeatureClass : ClassDefinition
    {
        public FeatureClass(string name, string description) : base(name, description) { }

        public GeometricPropertyDefinition GeometryProperty { get; set; }
    }

    public abstract class PropertyDefinition : SchemaElement
    {
        protected PropertyDefinition(string name, string description) : base(name, description) { }

        public abstract PropertyType PropertyType { get; }
    }

    public class DataPropertyDefinition : PropertyDefinition
    {
        public DataPropertyDefinition(string name, string description) : base(name, description) { }

        public override PropertyType PropertyType => PropertyType.PropertyType_DataProperty;
        public DataType DataType { get; set; }
        public bool Nullable { get; set; }
        public string DefaultValue { get; set; }
        public bool IsAutoGenerated { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public bool ReadOnly { get; set; }
        public int Scale { get; set; }
    }

    public class GeometricPropertyDefinition : PropertyDefinition
    {
        public GeometricPropertyDefinition(string name, string description) : base(name, description) { }

        public override PropertyType PropertyType => PropertyType.PropertyType_GeometricProperty;
        public string SpatialContextAssociation { get; set; }
        public int GeometryTypes { get; set; }
        public bool HasElevation { get; set; }
    }

    public class ClassCollection : FdoCollection<ClassDefinition> { }

    public class FeatureSchemaCollection : FdoCollection<FeatureSchema> { }

    public class PropertyDefinitionCollection : FdoCollection<PropertyDefinition>
    {
        /// <summary>
        /// The parent argument is ignored here and in DataPropertyDefinitionCollection, unlike FDO,
        /// where a collection made with a parent sets it as the parent of each element added.
        /// </summary>
        public PropertyDefinitionCollection(SchemaElement parent) { }

        public bool Contains(string name) => this.Any(p => p.Name == name);
    }

    public class DataPropertyDefinitionCollection : FdoCollection<DataPropertyDefinition>
    {
        public DataPropertyDefinitionCollection(SchemaElement parent) { }
    }

    public class ReadOnlyPropertyDefinitionCollection : FdoCollection<PropertyDefinition>
    {
        public ReadOnlyPropertyDefinitionCollection(PropertyDefinitionCollection items) : base(items) { }
    }

    public class ReadOnlyDataPropertyDefinitionCollection : FdoCollection<DataPropertyDefinition>
    {
        public ReadOnlyDataPropertyDefinitionCollection(DataPropertyDefinitionCollection items) : base(items) { }
    }
}

namespace OSGeo.FDO.Commands.Schema
{
    public class PhysicalSchemaMapping : IDisposable
    {
        public string Name { get; set; }
        public void Dispose() { }
    }

    public class PhysicalSchemaMappingCollection : OSGeo.FDO.Schema.FdoCollection<PhysicalSchemaMapping> { }
}

namespace OSGeo.FDO.Providers.Rdbms.Override
{
    public class OvSchemaElement : IDisposable
    {
        protected OvSchemaElement(string name) => Name = name;

        public string Name { get; }
        public void Dispose() { }
    }

    public class OvTable : OvSchemaElement { public OvTable(string name) : base(name) { } }

    public class OvColumn : OvSchemaElement { public OvColumn(string name) : base(name) { } }

    public class OvPropertyDefinition : OvSchemaElement { protected OvPropertyDefinition(string name) : base(name) { } }

    public class OvDataPropertyDefinition : OvPropertyDefinition
    {
        public OvDataPropertyDefinition(string name) : base(name) { }

        public OvColumn Column { get; set; }
    }

    public enum OvGeometricContentType { OvGeometricContentType_OrdinatesMultipleColumns }

    public class OvGeometricPropertyDefinition : OvPropertyDefinition
    {
        public OvGeometricPropertyDefinition(string name) : base(name) { }

        public OvGeometricContentType GeometricContentType { get; set; }
        public string XColumnName { get; set; }
        public string YColumnName { get; set; }
        public string ZColumnName { get; set; }
    }

    public class OvClassDefinition : OvSchemaElement
    {
        public OvClassDefinition(string name) : base(name) { }

        public OvPropertyDefinitionCollection Properties { get; } = new OvPropertyDefinitionCollection();
        public OvTable Table { get; set; }
    }

    public class OvPropertyDefinitionCollection : OSGeo.FDO.Schema.FdoCollection<OvPropertyDefinition> { }

    public class OvClassCollection : OSGeo.FDO.Schema.FdoCollection<OvClassDefinition> { }

    public class OvPhysicalSchemaMapping : PhysicalSchemaMapping
    {
        public OvClassCollection Classes { get; } = new OvClassCollection();
    }
}
