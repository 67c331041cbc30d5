// Stand-in for the CAD host's database object base classes: identity in a drawing, ownership, open state, erasing,
// extended data (XData) and extension dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class DBObject : RXObject
    {
        [NonSerialized] internal Database _db;
        [NonSerialized] internal long _handle;
        [NonSerialized] internal bool _write;
        [NonSerialized] internal Transaction _tx;
        internal ObjectId _ownerId;
        private ObjectId _extensionDictionary;
        internal bool _erased;
        // Extended data as the host hands it out: for each application a 1001 entry with its name, then its values.
        private List<TypedValue> _xdata = new List<TypedValue>();

        public ObjectId ObjectId => new ObjectId(_db, _handle);

        public ObjectId Id => ObjectId;

        public Handle Handle => new Handle(_handle);

        public ObjectId OwnerId => _ownerId;

        public Database Database => _db;

        public bool IsErased => _erased;

        public bool IsWriteEnabled => _db == null || _write;

        public bool IsTransactionResident => _tx != null;

        public ObjectId ExtensionDictionary => _extensionDictionary;

        public void CreateExtensionDictionary()
        {
            if (!_extensionDictionary.IsNull)
                return;
            // The extension dictionary is created here even when the object is not open for write,
            // unlike AutoCAD, which throws eNotOpenForWrite.
            Touch();
            _extensionDictionary = (_db ?? throw new Runtime.Exception(ErrorStatus.NotInDatabase)).AddObject(new DBDictionary(), ObjectId);
        }

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            // Erasing works here even when the object is not open for write, unlike AutoCAD, which
            // throws eNotOpenForWrite.
            Touch();
            _erased = erasing;
        }

        public void UpgradeOpen()
        {
            Touch();
            _write = true;
        }

        public virtual void SetDatabaseDefaults()
        {
        }

        public ResultBuffer XData
        {
            get => _xdata.Count == 0 ? null : new ResultBuffer(_xdata.ToArray());
            set
            {
                Touch();
                // This stub does not check application names against the drawing's registered
                // applications, unlike AutoCAD, which throws eRegAppIdNotFound for a name that is
                // not registered.
                var items = value?.AsArray() ?? new TypedValue[0];
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].TypeCode != 1001)
                        continue;
                    int end = Array.FindIndex(items, i + 1, v => v.TypeCode == 1001);
                    var group = items.Skip(i).Take((end < 0 ? items.Length : end) - i).ToList();
                    var (at, count) = Find((string)items[i].Value);
                    _xdata.RemoveRange(at, count);
                    if (group.Count > 1)
                        _xdata.InsertRange(at, group);
                }
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var (at, count) = Find(applicationName);
            return count == 0 ? null : new ResultBuffer(_xdata.Skip(at).Take(count).ToArray());
        }

        // Position and length of an application's extended data (length 0 and the end position when it has none).
        private (int, int) Find(string applicationName)
        {
            int at = _xdata.FindIndex(v => v.TypeCode == 1001 && string.Equals((string)v.Value, applicationName, StringComparison.OrdinalIgnoreCase));
            if (at < 0)
                return (_xdata.Count, 0);
            int end = _xdata.FindIndex(at + 1, v => v.TypeCode == 1001);
            return (at, (end < 0 ? _xdata.Count : end) - at);
        }

        internal IEnumerable<string> XDataApplications => _xdata.Where(v => v.TypeCode == 1001).Select(v => (string)v.Value);

        // Records the object's state in the running transaction before it changes, so an abort can restore it.
        internal void Touch() => _db?.TransactionManager.TopTransaction?.Open(this, true);

        // A drawing-resident object stays with its drawing; only a free object is released.
        public override void Dispose()
        {
            if (_db == null)
                base.Dispose();
        }

        public override object Clone()
        {
            var copy = (DBObject)base.Clone();
            copy._db = null;
            copy._handle = 0;
            copy._write = false;
            copy._tx = null;
            copy._ownerId = ObjectId.Null;
            copy._extensionDictionary = ObjectId.Null;
            return copy;
        }
    }

    public class DBObjectCollection : DisposableWrapper, IEnumerable<DBObject>
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public int Count => _items.Count;

        public DBObject this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public int Add(DBObject value)
        {
            _items.Add(value);
            return _items.Count - 1;
        }

        public void Clear() => _items.Clear();

        public IEnumerator<DBObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public static Database WorkingDatabase { get; set; }

        // Nobody can press the cancel key in the stand-in.
        public bool UserBreak() => false;
    }
}
