// Stand-in for the CAD host's transactions: objects are opened through them, and an abort (or disposing an
// uncommitted transaction) puts back the state each object had when first opened for write, and removes new objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Transaction : RXObject
    {
        private readonly Database _db;
        private readonly Dictionary<DBObject, object[]> _saved = new Dictionary<DBObject, object[]>();
        private readonly HashSet<DBObject> _added = new HashSet<DBObject>();
        private readonly HashSet<DBObject> _opened = new HashSet<DBObject>();
        private bool _ended;

        internal Transaction(Database db)
        {
            _db = db;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        /// <summary>
        /// forceOpenOnLockedLayer is ignored and no layer lock is checked, whereas AutoCAD refuses
        /// to open an entity on a locked layer for write unless this flag is true.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull)
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            var o = id.Find();
            if (o == null || o._erased && !openErased)
                throw new Runtime.Exception(ErrorStatus.WasErased);
            Open(o, mode == OpenMode.ForWrite);
            return o;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            // A false flag does nothing in this stub, whereas AutoCAD then drops the object from
            // the transaction.
            if (add)
                Open(obj, true);
        }

        internal void Added(DBObject o)
        {
            _added.Add(o);
            Open(o, true);
        }

        internal void Open(DBObject o, bool write)
        {
            _opened.Add(o);
            o._tx = this;
            if (!write)
                return;
            if (!_added.Contains(o) && !_saved.ContainsKey(o))
                _saved[o] = ObjectState.Save(o);
            o._write = true;
        }

        public void Commit() => End(true);

        public virtual void Abort() => End(false);

        public override void Dispose()
        {
            if (!_ended)
                Abort();
            base.Dispose();
        }

        private void End(bool commit)
        {
            if (_ended)
                return;
            _ended = true;
            var stack = _db._transactions;
            int at = stack.IndexOf(this);
            stack.Remove(this);
            var parent = at > 0 ? stack[at - 1] : null;
            if (!commit)
            {
                foreach (var s in _saved)
                    ObjectState.Restore(s.Key, s.Value);
                foreach (var o in _added.Where(o => o._db != null))
                    o._db.Remove(o);
            }
            else if (parent != null)
            {
                foreach (var s in _saved.Where(s => !parent._saved.ContainsKey(s.Key) && !parent._added.Contains(s.Key)))
                    parent._saved[s.Key] = s.Value;
                parent._added.UnionWith(_added);
            }
            foreach (var o in _opened.Where(o => o._db != null))
            {
                o._tx = parent;
                o._write = parent != null && (parent._saved.ContainsKey(o) || parent._added.Contains(o));
                parent?._opened.Add(o);
            }
        }
    }

    public class TransactionManager : RXObject
    {
        private readonly Database _db;

        public TransactionManager(Database database)
        {
            _db = database;
        }

        public Transaction TopTransaction => _db._transactions.LastOrDefault();

        public virtual Transaction StartTransaction()
        {
            var tr = new Transaction(_db);
            _db._transactions.Add(tr);
            return tr;
        }
    }
}
