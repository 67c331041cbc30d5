// Stand-in for the CAD host's drawing database: objects under handles, the symbol tables and dictionaries of a
// drawing, header values, cloning between drawings, and a plain JSON drawing file (SaveAs / ReadDwgFile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public sealed class Database : DisposableWrapper
    {
        private const string Format = "dalretro-drawing 1";

        [NonSerialized] private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        [NonSerialized] internal readonly List<Transaction> _transactions = new List<Transaction>();
        private TransactionManager _transactionManager;
        private long _handseed = 1;

        /// <summary>
        /// noDocument is ignored here, whereas the host ties the database to the current document
        /// when it is false; the default drawing built below also holds fewer objects than the
        /// host's, which, for example, keeps a layout dictionary under the named objects
        /// dictionary.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (!buildDefaultDrawing)
                return;
            BlockTableId = AddObject(new BlockTable(), ObjectId.Null);
            LayerTableId = AddObject(new LayerTable(), ObjectId.Null);
            TextStyleTableId = AddObject(new TextStyleTable(), ObjectId.Null);
            LinetypeTableId = AddObject(new LinetypeTable(), ObjectId.Null);
            DimStyleTableId = AddObject(new DimStyleTable(), ObjectId.Null);
            RegAppTableId = AddObject(new RegAppTable(), ObjectId.Null);
            ViewportTableId = AddObject(new ViewportTable(), ObjectId.Null);
            ViewTableId = AddObject(new ViewTable(), ObjectId.Null);
            NamedObjectsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
            GroupDictionaryId = ((DBDictionary)NamedObjectsDictionaryId.Find()).SetAt("ACAD_GROUP", new DBDictionary());
            var blocks = (SymbolTable)BlockTableId.Find();
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var linetypes = (SymbolTable)LinetypeTableId.Find();
            foreach (var name in new[] { "ByBlock", "ByLayer", "Continuous" })
                linetypes.Add(new LinetypeTableRecord { Name = name });
            Clayer = ((SymbolTable)LayerTableId.Find()).Add(new LayerTableRecord { Name = "0" });
            ((SymbolTable)TextStyleTableId.Find()).Add(new TextStyleTableRecord { Name = "Standard" });
            ((SymbolTable)DimStyleTableId.Find()).Add(new DimStyleTableRecord { Name = "Standard" });
            ((SymbolTable)RegAppTableId.Find()).Add(new RegAppTableRecord { Name = "ACAD" });
            CurrentViewportTableRecordId = ((SymbolTable)ViewportTableId.Find()).Add(new ViewportTableRecord { Name = "*Active" });
        }

        public ObjectId BlockTableId { get; private set; }

        public ObjectId LayerTableId { get; private set; }

        public ObjectId TextStyleTableId { get; private set; }

        public ObjectId DimStyleTableId { get; private set; }

        public ObjectId RegAppTableId { get; private set; }

        public ObjectId NamedObjectsDictionaryId { get; private set; }

        // Tables the project does not read, kept so that the installed template drawings load and clone as before.
        internal ObjectId LinetypeTableId { get; private set; }

        internal ObjectId ViewportTableId { get; private set; }

        internal ObjectId ViewTableId { get; private set; }

        public ObjectId GroupDictionaryId { get; private set; }

        public ObjectId CurrentViewportTableRecordId { get; private set; }

        internal ObjectId Clayer { get; private set; }

        public MeasurementValue Measurement { get; set; }

        public Point3d Extmin { get; private set; } = new Point3d(1e20, 1e20, 1e20);

        public Point3d Extmax { get; private set; } = new Point3d(-1e20, -1e20, -1e20);

        public Point3d Pextmin { get; private set; } = new Point3d(1e20, 1e20, 1e20);

        public Point3d Pextmax { get; private set; } = new Point3d(-1e20, -1e20, -1e20);

        public TransactionManager TransactionManager => _transactionManager ?? (_transactionManager = new TransactionManager(this));

        internal IEnumerable<DBObject> Objects => _objects.Values;

        private ObjectId[] RootIds => new[] { BlockTableId, LayerTableId, TextStyleTableId, LinetypeTableId, DimStyleTableId, RegAppTableId, ViewportTableId, ViewTableId, NamedObjectsDictionaryId, GroupDictionaryId };

        internal DBObject Find(long handle) => _objects.TryGetValue(handle, out var o) ? o : null;

        internal ObjectId AddObject(DBObject o, ObjectId owner)
        {
            if (o._db != null)
                throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            o._db = this;
            o._handle = _handseed++;
            o._ownerId = owner;
            _objects[o._handle] = o;
            TransactionManager.TopTransaction?.Added(o);
            return o.ObjectId;
        }

        internal void Remove(DBObject o)
        {
            _objects.Remove(o._handle);
            o._db = null;
            o._handle = 0;
            o._tx = null;
            o._write = false;
            o._disposed = true;
        }

        /// <summary>
        /// createIfNotFound and identifier are ignored here, so a handle with no object throws
        /// UnknownHandle; the host can hand back a new id when createIfNotFound is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) =>
            Find(objHandle.Value) != null ? new ObjectId(this, objHandle.Value) : throw new Runtime.Exception(ErrorStatus.UnknownHandle);

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = Find(handle.Value) != null ? new ObjectId(this, handle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        /// <summary>
        /// The body is empty here, while the host turns undo recording off or on for the database.
        /// </summary>
        public void DisableUndoRecording(bool disable)
        {
        }

        /// <summary>
        /// Does nothing here, since ReadDwgFile has already read the whole JSON file; the host
        /// loads the objects still left on disk and, if asked, closes the file.
        /// </summary>
        public void CloseInput(bool closeFile)
        {
        }

        // Extents of the entities in model space (Extmin/Extmax) and paper space (Pextmin/Pextmax).
        public void UpdateExt(bool bestFit)
        {
            (Extmin, Extmax) = Extents(BlockTableRecord.ModelSpace);
            (Pextmin, Pextmax) = Extents(BlockTableRecord.PaperSpace);
        }

        private (Point3d, Point3d) Extents(string space)
        {
            var ext = new Extents3d();
            bool any = false;
            foreach (var id in (BlockTableRecord)((SymbolTable)BlockTableId.Find())[space].Find())
                if ((id.Find() as Entity)?.Bounds is Extents3d e)
                {
                    ext.AddExtents(e);
                    any = true;
                }
            return any ? (ext.MinPoint, ext.MaxPoint) : (new Point3d(1e20, 1e20, 1e20), new Point3d(-1e20, -1e20, -1e20));
        }

        // Clones the objects into this drawing under the owner (symbol table records go to the matching table).
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // deferTranslation is ignored here and ids are mapped as each object is cloned,
            // whereas the host, with deferTranslation true, leaves that translation for a later
            // call.
            if (identifiers.Count == 0)
                return;
            var cloner = new Cloner(identifiers[0].Database, this, mapping, cloning);
            foreach (var source in identifiers)
                if (!mapping._pairs.ContainsKey(source))
                    cloner.Clone(source.Find(), id);
        }

        /// <summary>
        /// basePoint is ignored here, while the host records it as the output drawing's base point.
        /// </summary>
        public void Wblock(Database outputDatabase, ObjectIdCollection outObjIds, Point3d basePoint, DuplicateRecordCloning cloning) =>
            outputDatabase.WblockCloneObjects(outObjIds, ((SymbolTable)outputDatabase.BlockTableId.Find())[BlockTableRecord.ModelSpace], new IdMapping(), cloning, false);

        // Makes a block definition named blockName from the model space of the source drawing.
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var block = ((SymbolTable)BlockTableId.Find()).Add(new BlockTableRecord { Name = blockName });
            var cloner = new Cloner(dataBase, this, new IdMapping(), DuplicateRecordCloning.Ignore);
            foreach (var id in (BlockTableRecord)((SymbolTable)dataBase.BlockTableId.Find())[BlockTableRecord.ModelSpace].Find())
                cloner.Clone(id.Find(), block);
            return block;
        }

        // The drawing file: {"format", "header": the database's state, "objects": [{"handle", "class", "state"}]}.
        public void SaveAs(string fileName, DwgVersion version)
        {
            // Writes JSON rather than a DWG file and ignores the version argument, unlike the
            // host, which saves a DWG of the given version.
            var file = new JObject
            {
                ["format"] = Format,
                ["header"] = ObjectState.Write(this, typeof(Database)),
                ["objects"] = new JArray(_objects.Values.Where(o => !o._erased).OrderBy(o => o._handle).Select(o => new JObject
                {
                    ["handle"] = o.Handle.ToString(),
                    ["class"] = ObjectState.TypeName(o.GetType()),
                    ["state"] = ObjectState.Write(o, o.GetType())
                }))
            };
            File.WriteAllText(fileName, file.ToString(Formatting.Indented));
        }

        /// <summary>
        /// The fileSharing value is dropped, and each call goes on with OpenTryForReadShare.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password) =>
            ReadDwgFile(fileName, FileOpenMode.OpenTryForReadShare, allowCPConversion, password);

        /// <summary>
        /// Reads only the JSON that SaveAs writes, not DWG files, and allowCPConversion and
        /// password are ignored.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound);
            JObject file;
            using (var reader = new JsonTextReader(File.OpenText(fileName)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                file = JObject.Load(reader);
            if ((string)file["format"] != Format)
                throw new Runtime.Exception(ErrorStatus.BadDwgFile);
            _objects.Clear();
            ObjectState.ReadFields(this, (JObject)file["header"], this);
            var states = new List<(DBObject, JObject)>();
            foreach (JObject j in file["objects"])
            {
                var o = (DBObject)ObjectState.New(ObjectState.ResolveType((string)j["class"]));
                o._db = this;
                o._handle = Convert.ToInt64((string)j["handle"], 16);
                _objects[o._handle] = o;
                states.Add((o, (JObject)j["state"]));
            }
            foreach (var (o, state) in states)
                ObjectState.ReadFields(o, state, this);
        }

        private sealed class Cloner
        {
            private readonly Database _source;
            private readonly Database _target;
            private readonly IdMapping _mapping;
            private readonly DuplicateRecordCloning _cloning;
            private readonly Dictionary<ObjectId, ObjectId> _roots = new Dictionary<ObjectId, ObjectId>();
            private readonly HashSet<ObjectId> _created = new HashSet<ObjectId>();

            internal Cloner(Database source, Database target, IdMapping mapping, DuplicateRecordCloning cloning)
            {
                _source = source;
                _target = target;
                _mapping = mapping;
                _cloning = cloning;
                var (s, t) = (source.RootIds, target.RootIds);
                for (int i = 0; i < s.Length; i++)
                    if (!s[i].IsNull && !t[i].IsNull)
                        _roots[s[i]] = t[i];
            }

            // Ids inside a cloned object: the tables and root dictionaries map to the target's, other objects are cloned too.
            private ObjectId Map(ObjectId id)
            {
                if (id.IsNull || id.Database != _source)
                    return id;
                if (_roots.TryGetValue(id, out var root) || _mapping._pairs.TryGetValue(id, out root))
                    return root;
                var o = id.Find();
                return o == null || o.IsErased ? ObjectId.Null : Clone(o, Map(o.OwnerId));
            }

            internal ObjectId Clone(DBObject o, ObjectId owner)
            {
                if (o is SymbolTableRecord)
                    owner = Map(o.OwnerId);
                var ownerObject = owner.Find();
                var key = (o.OwnerId.Find() as DBDictionary)?.KeyOf(o.ObjectId);
                var existing = o is SymbolTableRecord r && ownerObject is SymbolTable table ? table.Find(r.Name)
                    : key != null && ownerObject is DBDictionary d ? d.Find(key).Find() : null;
                if (existing != null)
                {
                    _mapping._pairs[o.ObjectId] = existing.ObjectId;
                    if (_cloning == DuplicateRecordCloning.Replace && !(existing is BlockTableRecord || existing is DBDictionary))
                    {
                        existing.Touch();
                        var existingOwner = existing._ownerId;
                        ObjectState.CopyState(o, existing, Map);
                        existing._ownerId = existingOwner;
                    }
                    return existing.ObjectId;
                }
                var copy = (DBObject)ObjectState.New(o.GetType());
                var id = _target.AddObject(copy, owner);
                _created.Add(id);
                _mapping._pairs[o.ObjectId] = id;
                ObjectState.CopyState(o, copy, Map);
                copy._ownerId = owner;
                if (!_created.Contains(owner))
                {
                    ownerObject?.Touch();
                    if (ownerObject is SymbolTable t)
                        t._records.Add(id);
                    else if (ownerObject is BlockTableRecord b)
                        b._entities.Add(id);
                    else if (ownerObject is DBDictionary dictionary && key != null)
                        dictionary.Put(key, id);
                }
                var apps = (SymbolTable)_target.RegAppTableId.Find();
                foreach (var app in copy.XDataApplications.Where(a => apps != null && !apps.Has(a)).ToList())
                    apps.Add(new RegAppTableRecord { Name = app });
                return id;
            }
        }
    }
}
