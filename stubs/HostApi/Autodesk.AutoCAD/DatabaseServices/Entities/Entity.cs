// Stand-in for the CAD host's entity base class: layer, colour, linetype, extents, transforms and intersections.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect
    {
        OnBothOperands,
        ExtendBoth
    }

    public abstract class Entity : DBObject
    {
        private string _layer = "0";
        private ObjectId _layerId;
        private Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        private string _linetype = "ByLayer";
        private double _linetypeScale = 1;

        // The layer must be one of the drawing's (the working drawing's for a free entity); with no drawing at all
        // just the name is kept.
        public string Layer
        {
            get => _layerId.Find() is SymbolTableRecord layer ? layer.Name : _layer;
            set
            {
                var db = Database ?? HostApplicationServices.WorkingDatabase;
                var layer = db == null ? null : LayerTable(db).Find(value) ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);
                Touch();
                (_layer, _layerId) = (layer?.Name ?? value, layer?.ObjectId ?? ObjectId.Null);
            }
        }

        public ObjectId LayerId
        {
            get => !_layerId.IsNull || Database == null ? _layerId : LayerTable(Database).Find(_layer)?.ObjectId ?? ObjectId.Null;
            set
            {
                var layer = value.Find() as SymbolTableRecord ?? throw new Runtime.Exception(ErrorStatus.NullObjectId);
                Touch();
                (_layer, _layerId) = (layer.Name, value);
            }
        }

        private static SymbolTable LayerTable(Database db) => (SymbolTable)db.LayerTableId.Find();

        public Color Color
        {
            get => _color;
            set
            {
                Touch();
                _color = value;
            }
        }

        // 256 is ByLayer and 0 ByBlock.
        public int ColorIndex
        {
            get => _color.ColorIndex;
            set => Color = Color.FromColorIndex(value == 256 ? ColorMethod.ByLayer : value == 0 ? ColorMethod.ByBlock : ColorMethod.ByAci, (short)value);
        }

        public string Linetype
        {
            get => _linetype;
            set
            {
                Touch();
                _linetype = value;
            }
        }

        public double LinetypeScale
        {
            get => _linetypeScale;
            set
            {
                Touch();
                _linetypeScale = value;
            }
        }

        // The drawing's current layer and by-layer colour and linetype.
        public override void SetDatabaseDefaults()
        {
            Touch();
            var layer = (Database ?? HostApplicationServices.WorkingDatabase)?.Clayer.Find() as SymbolTableRecord;
            (_layer, _layerId) = (layer?.Name ?? "0", layer?.ObjectId ?? ObjectId.Null);
            _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            _linetype = "ByLayer";
            _linetypeScale = 1;
        }

        // Highlighting only changes how the entity is shown on screen.
        public void Highlight()
        {
        }

        // The entity's outline as curve pieces in world coordinates (extended where extend is set, for lines).
        internal virtual List<Piece> Pieces(bool extend) => new List<Piece>();

        public virtual Extents3d GeometricExtents
        {
            get
            {
                var pieces = Pieces(false);
                if (pieces.Count == 0)
                    throw new Runtime.Exception(ErrorStatus.InvalidExtents);
                return CurveMath.Extents(pieces);
            }
        }

        public Extents3d? Bounds
        {
            get
            {
                try
                {
                    return GeometricExtents;
                }
                catch (Runtime.Exception)
                {
                    return null;
                }
            }
        }

        public virtual void TransformBy(Matrix3d transform) => throw new NotSupportedException(GetType().Name + " cannot be transformed");

        // The points where the two entities cross in plan, ordered along this entity; heights are this entity's.
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points)
        {
            var mine = Pieces(intersectType == Intersect.ExtendBoth);
            var theirs = entityPointer.Pieces(intersectType == Intersect.ExtendBoth);
            var hits = new List<(int, double, Point3d)>();
            for (int i = 0; i < mine.Count; i++)
                foreach (var other in theirs)
                    foreach (var (t, _) in CurveMath.Cross(mine[i], other))
                        hits.Add((i, t, mine[i].At(t)));
            foreach (var hit in hits.OrderBy(h => h.Item1).ThenBy(h => h.Item2))
                points.Add(hit.Item3);
        }

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points);

        // Entities that do not break into simpler ones here say so.
        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception(ErrorStatus.NotApplicable);

        // Gives a derived entity (a piece of an exploded one) this entity's layer, colour and linetype.
        internal T WithPropertiesOf<T>(T target) where T : Entity
        {
            target._layer = _layer;
            target._layerId = _layerId;
            target._color = _color;
            target._linetype = _linetype;
            target._linetypeScale = _linetypeScale;
            return target;
        }
    }
}
