// Stand-in for the civil add-on's COGO points, point groups and user-defined point properties. Points are numbered
// when added; a point group's members are worked out from its query against the drawing's points when read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public sealed class CogoPoint : Entity
    {
        internal uint _number;
        internal Point3d _location;
        internal string _rawDescription = "";
        internal ObjectId _labelStyleId;
        internal double _scaleZ = 1;

        public uint PointNumber => _number;

        public string RawDescription => _rawDescription;

        public double Easting
        {
            get => _location.X;
            set => this.Write()._location = new Point3d(value, _location.Y, _location.Z);
        }

        public double Northing
        {
            get => _location.Y;
            set => this.Write()._location = new Point3d(_location.X, value, _location.Z);
        }

        public double Elevation
        {
            get => _location.Z;
            set => this.Write()._location = new Point3d(_location.X, _location.Y, value);
        }

        public ObjectId LabelStyleId
        {
            get => _labelStyleId;
            set => this.Write()._labelStyleId = value;
        }

        public double ScaleZ
        {
            get => _scaleZ;
            set => this.Write()._scaleZ = value;
        }

        public override Point3d StartPoint => _location;

        public override Point3d EndPoint => _location;

        public override Extents3d GeometricExtents => new Extents3d(_location, _location);

        public override void TransformBy(Matrix3d transform) => this.Write()._location = _location.TransformBy(transform);
    }

    public sealed class CogoPointCollection : IEnumerable<ObjectId>
    {
        private readonly Database _database;

        internal CogoPointCollection(Database database)
        {
            _database = database;
        }

        internal List<CogoPoint> Points => CivilDrawing.Entities<CogoPoint>(_database);

        public int Count => Points.Count;

        public ObjectId Add(Point3d location, bool useNextPointNumSetting) => Add(location, "", useNextPointNumSetting);

        // The point takes the drawing's next point number, skipping numbers in use.
        public ObjectId Add(Point3d location, string rawDescription, bool useNextPointNumSetting)
        {
            var state = CivilDrawing.State(_database).Write();
            var used = new HashSet<uint>(Points.Select(p => p._number));
            uint number = state._nextPointNumber;
            while (used.Contains(number))
                number++;
            state._nextPointNumber = number + 1;
            return CivilDrawing.AddEntity(_database, new CogoPoint { _number = number, _location = location, _rawDescription = rawDescription ?? "" });
        }

        public IEnumerator<ObjectId> GetEnumerator() => Points.Select(p => p.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class PointGroupQuery
    {
    }

    /// <summary>
    /// Only point numbers and group names are kept. The Civil 3D query can also filter by
    /// elevation, description, name and exclusions, and this stub has none of those criteria.
    /// </summary>
    public sealed class StandardPointGroupQuery : PointGroupQuery
    {
        // Point numbers and ranges, e.g. "1,5,9-12".
        public string IncludeNumbers { get; set; } = "";

        // Names of point groups whose points are included.
        public List<string> PointGroups { get; internal set; } = new List<string>();
    }

    public sealed class PointGroup : DBObject
    {
        internal string _name = "";
        internal string _includeNumbers = "";
        internal List<string> _includeGroups = new List<string>();
        internal ObjectId _pointStyleId;
        internal ObjectId _pointLabelStyleId;
        internal bool _isPointStyleOverridden;
        internal bool _isPointLabelStyleOverridden;

        public string Name => _name;

        public ObjectId PointStyleId
        {
            get => _pointStyleId;
            set => this.Write()._pointStyleId = value;
        }

        public ObjectId PointLabelStyleId
        {
            get => _pointLabelStyleId;
            set => this.Write()._pointLabelStyleId = value;
        }

        public bool IsPointStyleOverridden
        {
            get => _isPointStyleOverridden;
            set => this.Write()._isPointStyleOverridden = value;
        }

        public bool IsPointLabelStyleOverridden
        {
            get => _isPointLabelStyleOverridden;
            set => this.Write()._isPointLabelStyleOverridden = value;
        }

        public PointGroupQuery GetQuery() => new StandardPointGroupQuery { IncludeNumbers = _includeNumbers, PointGroups = _includeGroups.ToList() };

        /// <summary>
        /// In Civil 3D a new query changes the group's members only after Update is called. Here
        /// Members reads the stored query on every call, so the change shows at once and Update is
        /// an empty body.
        /// </summary>
        public void SetQuery(PointGroupQuery query)
        {
            var q = (StandardPointGroupQuery)query;
            Ranges(q.IncludeNumbers);
            this.Write()._includeNumbers = q.IncludeNumbers ?? "";
            _includeGroups = q.PointGroups.ToList();
        }

        // The members are worked out when read, so the group is always up to date.
        public void Update()
        {
        }

        public uint[] GetPointNumbers() => Members().Select(p => p._number).OrderBy(n => n).ToArray();

        public bool ContainsPoint(uint pointNumber) => GetPointNumbers().Contains(pointNumber);

        public uint PointsCount => (uint)Members().Count;

        public void DeletePoints()
        {
            foreach (var point in Members())
                point.Write().Erase();
        }

        private List<CogoPoint> Members() => Members(new CogoPointCollection(Database).Points, new HashSet<string>(StringComparer.OrdinalIgnoreCase));

        private List<CogoPoint> Members(List<CogoPoint> points, HashSet<string> visited)
        {
            if (!visited.Add(_name))
                return new List<CogoPoint>();
            var ranges = Ranges(_includeNumbers);
            var fromGroups = new HashSet<uint>(CivilDrawing.Objects<PointGroup>(Database)
                .Where(g => _includeGroups.Contains(g._name, StringComparer.OrdinalIgnoreCase))
                .SelectMany(g => g.Members(points, visited)).Select(p => p._number));
            return points.Where(p => fromGroups.Contains(p._number) || ranges.Any(r => p._number >= r.Item1 && p._number <= r.Item2)).ToList();
        }

        private static List<Tuple<uint, uint>> Ranges(string numbers) =>
            (numbers ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s =>
            {
                var ends = s.Split('-').Select(e => uint.Parse(e.Trim())).ToArray();
                return ends.Length <= 2 ? Tuple.Create(ends[0], ends.Last()) : throw new FormatException($"'{s}' is not a point number range.");
            }).ToList();
    }

    public sealed class PointGroupCollection : IEnumerable<ObjectId>
    {
        private readonly Database _database;

        internal PointGroupCollection(Database database)
        {
            _database = database;
        }

        // The groups in draw order, the first on top.
        private List<ObjectId> Order => CivilDrawing.State(_database)._pointGroupOrder.Where(id => !id.IsErased).ToList();

        public ObjectIdCollection DrawOrder
        {
            get => new ObjectIdCollection(Order.ToArray());
            set
            {
                var order = Order;
                var given = value.Where(order.Contains).Distinct().ToList();
                CivilDrawing.State(_database).Write()._pointGroupOrder = given.Concat(order.Where(id => !given.Contains(id))).ToList();
            }
        }

        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new ArgumentException($"No point group named '{name}'.");

        private PointGroup Find(string name) => Order.Select(id => CivilDrawing.Open<PointGroup>(id)).FirstOrDefault(g => string.Equals(g._name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId Add(string name)
        {
            if (Find(name) != null)
                throw new ArgumentException($"A point group named '{name}' exists already.");
            var id = CivilDrawing.Add(_database, new PointGroup { _name = name });
            CivilDrawing.State(_database).Write()._pointGroupOrder.Add(id);
            return id;
        }

        // Removing a group deletes it; its points stay.
        public void Remove(ObjectId id)
        {
            if (!id.IsErased)
                CivilDrawing.Open<PointGroup>(id, true).Erase();
            CivilDrawing.State(_database).Write()._pointGroupOrder.Remove(id);
        }

        public void Remove(string name) => Remove(this[name]);

        public IEnumerator<ObjectId> GetEnumerator() => Order.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class AttributeTypeInfo
    {
        protected AttributeTypeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool UseDefaultValue { get; set; }
    }

    public sealed class AttributeTypeInfoDouble : AttributeTypeInfo
    {
        public AttributeTypeInfoDouble(string name) : base(name)
        {
        }

        public double DefaultValue { get; set; }
    }

    public sealed class AttributeTypeInfoString : AttributeTypeInfo
    {
        public AttributeTypeInfoString(string name) : base(name)
        {
        }

        public string DefaultValue { get; set; } = "";
    }

    public class UDP
    {
        internal string _name = "";

        public string Name => _name;
    }

    public sealed class UDPDouble : UDP
    {
    }

    public sealed class UDPString : UDP
    {
    }

    public sealed class UDPClassification : DBObject
    {
        internal string _name = "";
        internal List<UDP> _udps = new List<UDP>();

        public string Name => _name;

        public UDPCollection UDPs => new UDPCollection(_udps);

        /// <summary>
        /// The type info's DefaultValue and UseDefaultValue are not stored, only its name. In Civil
        /// 3D the new property takes that default.
        /// </summary>
        public UDPDouble CreateUDP(AttributeTypeInfoDouble attributeTypeInfo) =>
            Created(new UDPDouble { _name = attributeTypeInfo.Name });

        public UDPString CreateUDP(AttributeTypeInfoString attributeTypeInfo) =>
            Created(new UDPString { _name = attributeTypeInfo.Name });

        private T Created<T>(T udp) where T : UDP
        {
            if (_udps.Any(u => string.Equals(u._name, udp._name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"A property named '{udp._name}' exists already.");
            this.Write()._udps.Add(udp);
            return udp;
        }

        public void RemoveUDP(UDP udp) => this.Write()._udps.RemoveAll(u => string.Equals(u._name, udp._name, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class UDPCollection : IEnumerable<UDP>
    {
        private readonly List<UDP> _udps;

        internal UDPCollection(List<UDP> udps)
        {
            _udps = udps;
        }

        public int Count => _udps.Count;

        public IEnumerator<UDP> GetEnumerator() => _udps.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class UDPClassificationCollection : IEnumerable<UDPClassification>
    {
        private readonly Database _database;

        private UDPClassificationCollection(Database database)
        {
            _database = database;
        }

        public static UDPClassificationCollection GetPointUDPClassifications(Database database) => new UDPClassificationCollection(database);

        public UDPClassification Add(string name) =>
            CivilDrawing.Open<UDPClassification>(CivilDrawing.Add(_database, new UDPClassification { _name = name }));

        public IEnumerator<UDPClassification> GetEnumerator() => CivilDrawing.Objects<UDPClassification>(_database).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
