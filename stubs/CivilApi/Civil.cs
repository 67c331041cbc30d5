// Stand-in for the civil add-on's root namespace (exceptions, enums) and the plumbing that keeps a drawing's civil
// objects in the drawing itself: styles, point groups, sites, folders and settings are objects in a dictionary of the
// named objects dictionary, civil entities sit in model space, so all of it is saved and read back with the drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil
{
    public class CivilException : System.Exception
    {
        public CivilException(string message) : base(message)
        {
        }
    }

    public class PointNotOnEntityException : CivilException
    {
        public PointNotOnEntityException() : base("The point is not on the entity.")
        {
        }
    }

    public enum StyleConflictResolverType
    {
        UseImport,
        UseDestination
    }

    // The drawing-wide civil state that is not an object of its own.
    internal sealed class CivilState : DBObject
    {
        internal List<ObjectId> _pointGroupOrder = new List<ObjectId>();
        internal uint _nextPointNumber = 1;
        internal string _coordinateSystemCode = "";
        internal double _drawingScale = 1;
        internal bool _surfaceAutoRebuild;
    }

    internal static class CivilDrawing
    {
        private const string Key = "CIVIL_DOCUMENT";

        // Opens through the running transaction, or through a short one of its own when none runs.
        internal static T Open<T>(ObjectId id, bool write = false) where T : DBObject
        {
            var tm = id.Database.TransactionManager;
            if (tm.TopTransaction != null)
                return (T)tm.TopTransaction.GetObject(id, write ? OpenMode.ForWrite : OpenMode.ForRead, false);
            using (var tr = tm.StartTransaction())
            {
                var o = (T)tr.GetObject(id, write ? OpenMode.ForWrite : OpenMode.ForRead, false);
                tr.Commit();
                return o;
            }
        }

        // Records the object in the running transaction before it changes, so an abort undoes the change.
        internal static T Write<T>(this T o) where T : DBObject
        {
            o.UpgradeOpen();
            return o;
        }

        private static DBDictionary Dictionary(Database db)
        {
            var nod = Open<DBDictionary>(db.NamedObjectsDictionaryId);
            return nod.Contains(Key) ? Open<DBDictionary>(nod.GetAt(Key)) : Open<DBDictionary>(nod.Write().SetAt(Key, new DBDictionary()));
        }

        internal static ObjectId Add(Database db, DBObject o) => Dictionary(db).Write().SetAt(Guid.NewGuid().ToString("N"), o);

        internal static List<T> Objects<T>(Database db) where T : DBObject =>
            Dictionary(db).Select(e => Open<DBObject>(e.Value)).OfType<T>().ToList();

        internal static CivilState State(Database db)
        {
            var d = Dictionary(db);
            return Open<CivilState>(d.Contains("STATE") ? d.GetAt("STATE") : d.Write().SetAt("STATE", new CivilState()));
        }

        internal static List<StyleBase> Styles(Database db, string collection) => Objects<StyleBase>(db).Where(s => s._collection == collection).ToList();

        private static BlockTableRecord ModelSpace(Database db, bool write) =>
            Open<BlockTableRecord>(Open<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace], write);

        internal static List<T> Entities<T>(Database db) where T : Entity =>
            ModelSpace(db, false).Select(id => Open<DBObject>(id)).OfType<T>().ToList();

        internal static ObjectId AddEntity(Database db, Entity e)
        {
            var id = ModelSpace(db, true).AppendEntity(e);
            e.SetDatabaseDefaults();
            return id;
        }

        // The extents of an entity's points; an entity with none has no extents.
        internal static Extents3d Extents(IEnumerable<Point3d> points)
        {
            var extents = new Extents3d();
            bool any = false;
            foreach (var p in points)
            {
                extents.AddPoint(p);
                any = true;
            }
            return any ? extents : throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.InvalidExtents);
        }

        internal static ObjectIdCollection Ids(IEnumerable<DBObject> objects) => new ObjectIdCollection(objects.Select(o => o.ObjectId).ToArray());
    }
}

namespace Autodesk.Civil.Labels
{
    public static class LabelsNamespaceAnchor
    {
    }
}

namespace Autodesk.Aec.DatabaseServices
{
    public static class AecNamespaceAnchor
    {
    }
}
