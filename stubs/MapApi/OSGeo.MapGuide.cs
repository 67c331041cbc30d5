// Stand-in for the map add-on's platform API (OSGeo.MapGuide): a small coordinate-system catalogue (CoordinateSystems.txt) with
// reprojection by ProjNET, plus in-memory resources, layers and geometry readers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace OSGeo.MapGuide
{
    public class MgGuardDisposable : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, unlike MapGuide, where disposing an Mg object
        /// releases the native object behind it.
        /// </summary>
        public void Dispose() { }
    }

    public class MgDisposable : MgGuardDisposable { }

    public class MgException : Exception
    {
        public MgException(string message = null) : base(message) { }
    }

    public class MgCoordinateSystemConversionFailedException : MgException
    {
        public MgCoordinateSystemConversionFailedException(string message) : base(message) { }
    }

    public class MgDisposableCollection : MgDisposable
    {
        private readonly List<MgDisposable> _items;

        internal MgDisposableCollection(IEnumerable<MgDisposable> items) => _items = items.ToList();

        public MgDisposable GetItem(int index) => _items[index];
    }

    public class MgCoordinate : MgDisposable
    {
        internal MgCoordinate(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }
    }

    public class MgCoordinateSystem : MgDisposable
    {
        internal MgCoordinateSystem(string csCode, int epsgCode, string description, double[] extent, CoordinateSystem definition)
        {
            CsCode = csCode;
            EpsgCode = epsgCode;
            Description = description;
            (MinX, MinY, MaxX, MaxY) = (extent[0], extent[1], extent[2], extent[3]);
            Definition = definition;
        }

        internal CoordinateSystem Definition { get; }
        public string CsCode { get; }
        public int EpsgCode { get; }
        public string Description { get; }
        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
    }

    public class MgCoordinateSystemTransform : MgDisposable
    {
        private readonly MgCoordinateSystem _source, _target;
        private readonly MathTransform _transform;

        internal MgCoordinateSystemTransform(MgCoordinateSystem source, MgCoordinateSystem target)
        {
            (_source, _target) = (source, target);
            _transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.Definition, target.Definition).MathTransform;
        }

        public MgCoordinate Transform(double x, double y)
        {
            var (tx, ty) = OutOfRange(_source, x, y) ? (double.NaN, double.NaN) : _transform.Transform(x, y);
            if (OutOfRange(_target, tx, ty))
                throw new MgCoordinateSystemConversionFailedException($"({x}, {y}) cannot be converted from {_source.CsCode} to {_target.CsCode}.");
            return new MgCoordinate(tx, ty);
        }

        private static bool OutOfRange(MgCoordinateSystem cs, double x, double y) =>
            double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y) ||
            cs.Definition is GeographicCoordinateSystem && (Math.Abs(x) > 180 || Math.Abs(y) > 90);
    }

    public class MgCoordinateSystemEnum : MgDisposable
    {
        private int _next;

        public MgDisposableCollection Next(int count)
        {
            var items = MgCoordinateSystemDictionary.Systems.Skip(_next).Take(count).ToList();
            _next += items.Count;
            return new MgDisposableCollection(items);
        }
    }

    public class MgCoordinateSystemDictionary : MgDisposable
    {
        internal static readonly List<MgCoordinateSystem> Systems = Load();

        private static List<MgCoordinateSystem> Load()
        {
            using (var reader = new StreamReader(typeof(MgCoordinateSystemDictionary).Assembly.GetManifestResourceStream("CoordinateSystems.txt")))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !line.StartsWith("#")).Select(line =>
                {
                    var f = line.Trim().Split('|');
                    var extent = f[2].Split(' ').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    return new MgCoordinateSystem(f[0], int.Parse(f[1]), f[3], extent, new CoordinateSystemFactory().CreateFromWkt(f[4]));
                }).ToList();
        }

        public MgCoordinateSystem GetCoordinateSystem(string csCode) => Systems.FirstOrDefault(cs => cs.CsCode == csCode);
        public int GetSize() => Systems.Count;
        public MgCoordinateSystemEnum GetEnum() => new MgCoordinateSystemEnum();
    }

    public class MgCoordinateSystemCatalog : MgDisposable
    {
        public MgCoordinateSystemDictionary GetCoordinateSystemDictionary() => new MgCoordinateSystemDictionary();
    }

    public class MgCoordinateSystemFactory : MgDisposable
    {
        public MgCoordinateSystemCatalog GetCatalog() => new MgCoordinateSystemCatalog();

        public MgCoordinateSystem Create(string wkt)
        {
            var definition = new CoordinateSystemFactory().CreateFromWkt(wkt);
            return MgCoordinateSystemDictionary.Systems.FirstOrDefault(cs => cs.EpsgCode == definition.AuthorityCode)
                ?? new MgCoordinateSystem(definition.Name, (int)definition.AuthorityCode, definition.Name, new double[4], definition);
        }

        public MgCoordinateSystemTransform GetTransform(MgCoordinateSystem source, MgCoordinateSystem target) => new MgCoordinateSystemTransform(source, target);
    }

    public class MgByteReader : MgDisposable
    {
        internal MgByteReader(byte[] bytes) => Bytes = bytes;

        internal byte[] Bytes { get; }

        public override string ToString() => Encoding.UTF8.GetString(Bytes);
    }

    public class MgEnvelope : MgDisposable
    {
        /// <summary>
        /// The four corner arguments are ignored here, so the envelope holds no coordinates, unlike
        /// MapGuide's MgEnvelope, which keeps them as its lower-left and upper-right corners.
        /// </summary>
        public MgEnvelope(double minX, double minY, double maxX, double maxY) { }
    }

    public class MgGeometricEntity : MgDisposable
    {
        private readonly MgEnvelope _envelope;

        internal MgGeometricEntity(MgEnvelope envelope) => _envelope = envelope;

        public MgEnvelope Envelope() => _envelope;
    }

    public class MgGeometry : MgGeometricEntity
    {
        internal MgGeometry(MgEnvelope envelope) : base(envelope) { }
    }

    public class MgPoint : MgDisposable { }

    public class MgColor : MgDisposable { }

    public class MgAgfReaderWriter : MgDisposable
    {
        public MgGeometry Read(MgByteReader reader)
        {
            var e = OSGeo.FDO.Geometry.Fgf.Envelope(reader.Bytes);
            return new MgGeometry(new MgEnvelope(e[0], e[1], e[2], e[3]));
        }
    }

    public class MgSpatialContextReader : MgDisposable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CoordinateSystem { get; set; }
        public string CoordinateSystemWkt { get; set; }
        public int ExtentType { get; set; }
        public MgByteReader Extent { get; set; }
    }

    public class MgResourceIdentifier : MgDisposable
    {
        private readonly string _resource;

        public MgResourceIdentifier(string resource) => _resource = resource;

        public override string ToString() => _resource;
    }

    public class MgService : MgDisposable { }

    public class MgFeatureService : MgService { }

    public class MgResourceService : MgService
    {
        private readonly Dictionary<string, string> _content = new Dictionary<string, string>();

        public void SetResource(MgResourceIdentifier resource, string content) => _content[resource.ToString()] = content;

        public MgByteReader GetResourceContent(MgResourceIdentifier resource) => new MgByteReader(Encoding.UTF8.GetBytes(_content[resource.ToString()]));
    }

    public class MgFeatureQueryOptions : MgDisposable
    {
        /// <summary>
        /// The filter is dropped in this stub, unlike MapGuide, where it limits which features a
        /// query with these options returns.
        /// </summary>
        public void SetFilter(string filter) { }
    }

    public class MgLayerBase : MgDisposable
    {
        public MgResourceIdentifier LayerDefinition { get; set; }
    }

    public class MgLayerCollection : MgDisposable
    {
        private readonly Dictionary<string, MgLayerBase> _layers = new Dictionary<string, MgLayerBase>();

        public MgLayerBase GetItem(string name) => _layers.TryGetValue(name, out var layer) ? layer : null;
    }

    public class MgMapBase : MgDisposable
    {
        private readonly MgLayerCollection _layers = new MgLayerCollection();

        public MgLayerCollection GetLayers() => _layers;
    }
}
