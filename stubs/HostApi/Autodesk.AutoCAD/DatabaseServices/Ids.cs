// Stand-in for the CAD host's object ids, handles, id collections, id mappings and the plain enums of its drawing database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Ids resolve to objects through the drawing they name and are opened through its top
    /// transaction; several enums hold fewer members than the host's.
    /// </summary>
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public enum DuplicateRecordCloning
    {
        Ignore = 1,
        Replace = 2
    }

    public enum DwgVersion
    {
        Current = 0
    }

    public enum FileOpenMode
    {
        OpenTryForReadShare = 4
    }

    public enum MeasurementValue
    {
        English = 0,
        Metric = 1
    }

    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        ExtendedDataAsciiString = 1000
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomRight = 9,
        BaseLeft = 10,
        BaseCenter = 11,
        BaseRight = 12
    }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool Equals(Handle other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Handle h && Equals(h);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("X");
    }

    // An id is the drawing plus the handle of the object in it.
    public struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>
    {
        private readonly Database _db;
        private readonly long _handle;

        internal ObjectId(Database db, long handle)
        {
            _db = handle == 0 ? null : db;
            _handle = db == null ? 0 : handle;
        }

        public static ObjectId Null => default;

        public bool IsNull => _db == null;

        public bool IsErased => !IsNull && (Find()?.IsErased ?? true);

        public Handle Handle => new Handle(_handle);

        public Database Database => _db;

        public RXClass ObjectClass => Find() is DBObject o ? RXObject.GetClass(o.GetType()) : null;

        internal DBObject Find() => _db?.Find(_handle);

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        /// <summary>
        /// The locked-layer flag is ignored, unlike the host, where it allows opening an entity on
        /// a locked layer for write.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var tr = _db?.TransactionManager.TopTransaction ?? throw new Runtime.Exception(IsNull ? ErrorStatus.NullObjectId : ErrorStatus.NoActiveTransactions);
            return tr.GetObject(this, mode, openErased);
        }

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public bool Equals(ObjectId other) => _db == other._db && _handle == other._handle;

        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);

        public override int GetHashCode() => _handle.GetHashCode();

        public int CompareTo(ObjectId other) => _handle.CompareTo(other._handle);

        public override string ToString() => $"({_handle})";
    }

    public class ObjectIdCollection : DisposableWrapper, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _ids;

        public ObjectIdCollection()
        {
            _ids = new List<ObjectId>();
        }

        public ObjectIdCollection(ObjectId[] ids)
        {
            _ids = new List<ObjectId>(ids);
        }

        public int Count => _ids.Count;

        public ObjectId this[int index]
        {
            get => _ids[index];
            set => _ids[index] = value;
        }

        public int Add(ObjectId id)
        {
            _ids.Add(id);
            return _ids.Count - 1;
        }

        public void Insert(int index, ObjectId id) => _ids.Insert(index, id);

        public void Remove(ObjectId id) => _ids.Remove(id);

        public IEnumerator<ObjectId> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Source id -> destination id of a clone between drawings.
    public class IdMapping : DisposableWrapper
    {
        /// <summary>
        /// The host's mapping also offers lookup and enumeration of its pairs; here the pairs are
        /// reachable only from inside this assembly.
        /// </summary>
        internal readonly Dictionary<ObjectId, ObjectId> _pairs = new Dictionary<ObjectId, ObjectId>();
    }
}
