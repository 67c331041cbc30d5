// Stand-in for the CAD host's dictionaries, xrecords, result buffers, groups and draw order tables.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public override string ToString() => $"({TypeCode},{Value})";
    }

    public class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> _values;

        public ResultBuffer(params TypedValue[] values)
        {
            _values = new List<TypedValue>(values);
        }

        public void Add(TypedValue value) => _values.Add(value);

        public TypedValue[] AsArray() => _values.ToArray();

        public IEnumerator<TypedValue> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }
    }

    // Keys are matched without regard to case; entries whose object is erased are not seen, nor are those of an
    // object that was erased before the dictionary was copied (their id in the copy is null).
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private List<DBDictionaryEntry> _entries = new List<DBDictionaryEntry>();

        private IEnumerable<DBDictionaryEntry> Live => _entries.Where(e => !e.Value.IsNull && !e.Value.IsErased);

        public ObjectId this[string key] => GetAt(key);

        public bool Contains(string key) => !Find(key).IsNull;

        public ObjectId GetAt(string key)
        {
            var id = Find(key);
            return id.IsNull ? throw new Runtime.Exception(ErrorStatus.KeyNotFound) : id;
        }

        // Adds the object to the drawing when it is new; an object already under the key is erased.
        public ObjectId SetAt(string key, DBObject value)
        {
            Touch();
            var id = value.Database == null ? (_db ?? throw new Runtime.Exception(ErrorStatus.NotInDatabase)).AddObject(value, ObjectId) : value.ObjectId;
            value._ownerId = ObjectId;
            var old = Find(key);
            if (!old.IsNull && old != id)
                old.Find().Erase();
            Put(key, id);
            return id;
        }

        public ObjectId Remove(string key)
        {
            var id = GetAt(key);
            Remove(id);
            return id;
        }

        public void Remove(ObjectId id)
        {
            Touch();
            if (_entries.RemoveAll(e => e.Value == id) == 0)
                throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        }

        internal ObjectId Find(string key) => Live.FirstOrDefault(e => string.Equals(e.Key, key, System.StringComparison.OrdinalIgnoreCase)).Value;

        internal string KeyOf(ObjectId id) => _entries.FirstOrDefault(e => e.Value == id).Key;

        internal void Put(string key, ObjectId id)
        {
            _entries.RemoveAll(e => string.Equals(e.Key, key, System.StringComparison.OrdinalIgnoreCase));
            _entries.Add(new DBDictionaryEntry(key, id));
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Xrecord : DBObject, IEnumerable<TypedValue>
    {
        private List<TypedValue> _data = new List<TypedValue>();

        public ResultBuffer Data
        {
            get => _data.Count == 0 ? null : new ResultBuffer(_data.ToArray());
            set
            {
                Touch();
                _data = value?.ToList() ?? new List<TypedValue>();
            }
        }

        public IEnumerator<TypedValue> GetEnumerator() => _data.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A group's name is its key in the group dictionary; erased members drop out.
    public class Group : DBObject
    {
        private List<ObjectId> _entityIds = new List<ObjectId>();

        public Group()
        {
        }

        public Group(string description, bool selectable)
        {
            Description = description;
            Selectable = selectable;
        }

        public string Description { get; set; }

        public bool Selectable { get; set; }

        public string Name => (OwnerId.Find() as DBDictionary)?.KeyOf(ObjectId) ?? "";

        public int NumEntities => GetAllEntityIds().Length;

        public ObjectId[] GetAllEntityIds() => _entityIds.Where(id => !id.IsErased).ToArray();

        public void Append(ObjectId id)
        {
            Touch();
            _entityIds.Add(id);
        }

        public void Append(ObjectIdCollection ids)
        {
            foreach (var id in ids)
                Append(id);
        }

        public void SetLayer(ObjectId layerId)
        {
            foreach (var id in GetAllEntityIds())
                ((Entity)id.GetObject(OpenMode.ForWrite)).LayerId = layerId;
        }
    }

    // The block's entities in drawing order: the first is drawn first (bottom), the last on top.
    public class DrawOrderTable : DBObject
    {
        private List<ObjectId> _order = new List<ObjectId>();

        private List<ObjectId> Current()
        {
            var block = (BlockTableRecord)OwnerId.Find();
            return _order.Where(block._entities.Contains).Concat(block._entities.Where(id => !_order.Contains(id))).ToList();
        }

        public void MoveToTop(ObjectIdCollection ids)
        {
            Touch();
            _order = Current().Where(id => !ids.Contains(id)).Concat(ids).ToList();
        }

        public void MoveToBottom(ObjectIdCollection ids)
        {
            Touch();
            _order = ids.Concat(Current().Where(id => !ids.Contains(id))).ToList();
        }
    }
}
