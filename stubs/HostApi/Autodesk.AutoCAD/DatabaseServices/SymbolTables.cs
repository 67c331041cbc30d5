// Stand-in for the CAD host's symbol tables (blocks, layers, text styles, dimension styles, linetypes, registered
// applications, viewports, views) and their records. Record names are matched without regard to case.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> _records = new List<ObjectId>();

        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);

        public bool Has(string name) => Find(name) != null;

        public bool Has(ObjectId id) => _records.Contains(id) && !id.IsErased;

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Find(record.Name) != null)
                throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
            Touch();
            var id = (_db ?? throw new Runtime.Exception(ErrorStatus.NotInDatabase)).AddObject(record, ObjectId);
            _records.Add(id);
            return id;
        }

        internal SymbolTableRecord Find(string name) =>
            _records.Select(id => id.Find() as SymbolTableRecord).FirstOrDefault(r => r != null && !r.IsErased && string.Equals(r.Name, name, System.StringComparison.OrdinalIgnoreCase));

        public IEnumerator<ObjectId> GetEnumerator() => _records.Where(id => !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class BlockTable : SymbolTable
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        internal List<ObjectId> _entities = new List<ObjectId>();
        private ObjectId _drawOrderTableId;

        public static string ModelSpace => "*Model_Space";

        public static string PaperSpace => "*Paper_Space";

        public Point3d Origin { get; set; }

        // The draw order table is made when first asked for.
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (_db != null && (_drawOrderTableId.IsNull || _drawOrderTableId.IsErased))
                {
                    Touch();
                    _drawOrderTableId = _db.AddObject(new DrawOrderTable(), ObjectId);
                }
                return _drawOrderTableId;
            }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            Touch();
            var id = (_db ?? throw new Runtime.Exception(ErrorStatus.NotInDatabase)).AddObject(entity, ObjectId);
            _entities.Add(id);
            return id;
        }

        /// <summary>
        /// Both arguments are ignored, so the result lists only references whose block is this
        /// record itself, whereas AutoCAD with directOnly false also lists references nested
        /// through other blocks.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(_db.Objects.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == ObjectId).Select(r => r.ObjectId).ToArray());

        public IEnumerator<ObjectId> GetEnumerator() => _entities.Where(id => !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);

        public bool IsOff { get; set; }

        public bool IsFrozen { get; set; }

        public bool IsPlottable { get; set; } = true;
    }

    public class TextStyleTable : SymbolTable
    {
    }

    /// <summary>
    /// Only a name is kept here, while AutoCAD's text style record also holds the font file, text
    /// height and other style settings.
    /// </summary>
    public class TextStyleTableRecord : SymbolTableRecord
    {
    }

    public class DimStyleTable : SymbolTable
    {
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class RegAppTable : SymbolTable
    {
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }

        public double Height { get; set; } = 1;

        public double Width { get; set; } = 1;

        public Vector3d ViewDirection { get; set; } = new Vector3d(0, 0, 1);
    }

    public class ViewportTable : SymbolTable
    {
    }

    public class ViewportTableRecord : AbstractViewTableRecord
    {
    }

    public class ViewTable : SymbolTable
    {
    }

    public class ViewTableRecord : AbstractViewTableRecord
    {
    }
}
