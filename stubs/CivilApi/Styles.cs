// Stand-in for the civil add-on's styles: named objects of the drawing's civil dictionary, each in one collection,
// holding the display settings the code sets and reads; export copies them into another drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public enum SurfaceDisplayStyleType
    {
        Points,
        Triangles,
        Border,
        MajorContour,
        MinorContour,
        UserContours,
        Gridded,
        Directions,
        Elevations,
        Slopes,
        SlopeArrows,
        Watersheds,
        Boundary
    }

    public enum SurfaceDisplay3dType
    {
        UseSurfaceElevation,
        ExaggerateElevation
    }

    public enum ProfileDisplayStyleProfileType
    {
        Line,
        LineExtension
    }

    public enum ShapeDisplayStyleType
    {
        ShapesLinesMain,
        FillColor,
        FillAndBoundaryColor
    }

    public enum LabelStyleComponentType
    {
        Text
    }

    public class StyleBase : DBObject
    {
        internal string _name = "";
        internal string _collection = "";
        // Display settings by slot; a slot never set is visible and by layer.
        internal List<bool> _visible = new List<bool>();
        internal List<Color> _colors = new List<Color>();

        public string Name => _name;

        internal DisplayStyle Display(int slot) => new DisplayStyle(this, slot);

        public ObjectId CopyAsSibling(string newName)
        {
            var copy = (StyleBase)Clone();
            copy._name = newName;
            return CivilDrawing.Add(Database, copy);
        }

        // A style whose name is in the destination's collection already is kept (UseDestination) or takes the
        // imported settings (UseImport); the others are copied in.
        public static void ExportTo(ObjectIdCollection objectIds, Database destDb, StyleConflictResolverType resolver)
        {
            foreach (ObjectId id in objectIds)
            {
                var style = CivilDrawing.Open<StyleBase>(id);
                var existing = CivilDrawing.Styles(destDb, style._collection).FirstOrDefault(s => string.Equals(s._name, style._name, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                    CivilDrawing.Add(destDb, (StyleBase)style.Clone());
                else if (resolver == StyleConflictResolverType.UseImport)
                    existing.Write().Take(style);
            }
        }

        private void Take(StyleBase source)
        {
            var copy = source.Clone();
            for (var t = GetType(); t != typeof(DBObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(copy));
        }
    }

    /// <summary>
    /// This stub's DisplayStyle keeps only visibility and color per slot. Civil 3D's DisplayStyle
    /// also carries layer, linetype, linetype scale, lineweight and plot style, none of which exist
    /// here.
    /// </summary>
    public sealed class DisplayStyle
    {
        private readonly StyleBase _style;
        private readonly int _slot;

        internal DisplayStyle(StyleBase style, int slot)
        {
            _style = style;
            _slot = slot;
        }

        public bool Visible
        {
            get => _slot >= _style._visible.Count || _style._visible[_slot];
            set => Slot()._visible[_slot] = value;
        }

        public Color Color
        {
            get => _slot < _style._colors.Count ? _style._colors[_slot] : Color.FromColorIndex(ColorMethod.ByLayer, 256);
            set => Slot()._colors[_slot] = value;
        }

        private StyleBase Slot()
        {
            _style.Write();
            while (_style._visible.Count <= _slot)
            {
                _style._visible.Add(true);
                _style._colors.Add(Color.FromColorIndex(ColorMethod.ByLayer, 256));
            }
            return _style;
        }
    }

    public class PointStyle : StyleBase
    {
    }

    public class AlignmentStyle : StyleBase
    {
    }

    public class ProfileViewBandSetStyle : StyleBase
    {
    }

    public class LabelSetStyle : StyleBase
    {
    }

    public class AlignmentLabelSetStyle : LabelSetStyle
    {
    }

    public class ProfileLabelSetStyle : LabelSetStyle
    {
    }

    public class LabelStyle : StyleBase
    {
        // The stand-in's label styles carry no components.
        public ObjectIdCollection GetComponents(LabelStyleComponentType componentType) => new ObjectIdCollection();
    }

    public class LabelStyleComponent : DBObject
    {
        internal string _name = "";

        public string Name => _name;
    }

    public class LabelStyleTextComponent : LabelStyleComponent
    {
    }

    public class FeatureLineStyle : StyleBase
    {
        public DisplayStyle GetFeatureLineDisplayStylePlan() => Display(0);
    }

    public class ShapeStyle : StyleBase
    {
        public DisplayStyle GetDisplayStyleProfile(ShapeDisplayStyleType displayType) => Display((int)displayType);
    }

    public class ProfileStyle : StyleBase
    {
        public DisplayStyle GetDisplayStyleProfile(ProfileDisplayStyleProfileType profileType) => Display((int)profileType);

        public DisplayStyle GetChain3DDisplayStyleModel() => Display(2);

        public DisplayStyle GetProfileMarkerDisplayStyleSection() => Display(3);
    }

    public class ProfileViewStyle : StyleBase
    {
        internal double _verticalExaggeration = 1;

        public GraphStyle GraphStyle => new GraphStyle(this);
    }

    public sealed class GraphStyle
    {
        private readonly ProfileViewStyle _style;

        internal GraphStyle(ProfileViewStyle style)
        {
            _style = style;
        }

        public double VerticalExaggeration
        {
            get => _style._verticalExaggeration;
            set => _style.Write()._verticalExaggeration = value;
        }
    }

    public class SurfaceStyle : StyleBase
    {
        private const int Types = 13;
        // By component (boundary, contour, direction, elevation, grid, point, slope arrow, slope, triangle, watershed).
        internal List<SurfaceDisplay3dType> _displayModes = Enumerable.Repeat(SurfaceDisplay3dType.UseSurfaceElevation, 10).ToList();
        internal List<double> _exaggerations = Enumerable.Repeat(1.0, 10).ToList();
        internal bool _displayExteriorBoundaries = true;

        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType displayType) => Display((int)displayType);

        public DisplayStyle GetDisplayStyleModel(SurfaceDisplayStyleType displayType) => Display(Types + (int)displayType);

        public BoundaryStyle BoundaryStyle => new BoundaryStyle(this);

        public SurfaceStyleComponentBase ContourStyle => new SurfaceStyleComponentBase(this, 1);

        public SurfaceStyleComponentBase DirectionStyle => new SurfaceStyleComponentBase(this, 2);

        public SurfaceStyleComponentBase ElevationStyle => new SurfaceStyleComponentBase(this, 3);

        public SurfaceStyleComponentBase GridStyle => new SurfaceStyleComponentBase(this, 4);

        public SurfaceStyleComponentBase PointStyle => new SurfaceStyleComponentBase(this, 5);

        public SurfaceStyleComponentBase SlopeArrowStyle => new SurfaceStyleComponentBase(this, 6);

        public SurfaceStyleComponentBase SlopeStyle => new SurfaceStyleComponentBase(this, 7);

        public SurfaceStyleComponentBase TriangleStyle => new SurfaceStyleComponentBase(this, 8);

        public SurfaceStyleComponentBase WatershedStyle => new SurfaceStyleComponentBase(this, 9);
    }

    public class SurfaceStyleComponentBase
    {
        internal readonly SurfaceStyle _style;
        private readonly int _index;

        internal SurfaceStyleComponentBase(SurfaceStyle style, int index)
        {
            _style = style;
            _index = index;
        }

        public SurfaceDisplay3dType DisplayMode
        {
            get => _style._displayModes[_index];
            set => _style.Write()._displayModes[_index] = value;
        }

        public double ExaggerateElevationBy
        {
            get => _style._exaggerations[_index];
            set => _style.Write()._exaggerations[_index] = value;
        }
    }

    public sealed class BoundaryStyle : SurfaceStyleComponentBase
    {
        internal BoundaryStyle(SurfaceStyle style) : base(style, 0)
        {
        }

        public bool DisplayExteriorBoundaries
        {
            get => _style._displayExteriorBoundaries;
            set => _style.Write()._displayExteriorBoundaries = value;
        }
    }

    public abstract class StyleCollectionBase : IEnumerable<ObjectId>
    {
        private readonly Database _database;
        private readonly string _key;

        internal StyleCollectionBase(Database database, string key)
        {
            _database = database;
            _key = key;
        }

        internal abstract StyleBase New();

        private StyleBase Find(string name) => CivilDrawing.Styles(_database, _key).FirstOrDefault(s => string.Equals(s._name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new ArgumentException($"No style named '{name}'.");

        public ObjectId Add(string name)
        {
            if (Find(name) != null)
                throw new ArgumentException($"A style named '{name}' exists already.");
            var style = New();
            style._name = name;
            style._collection = _key;
            return CivilDrawing.Add(_database, style);
        }

        public void Remove(string name) => (Find(name) ?? throw new ArgumentException($"No style named '{name}'.")).Write().Erase();

        public IEnumerator<ObjectId> GetEnumerator() => CivilDrawing.Styles(_database, _key).Select(s => s.ObjectId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class StyleCollection<T> : StyleCollectionBase where T : StyleBase, new()
    {
        internal StyleCollection(Database database, string key) : base(database, key)
        {
        }

        internal override StyleBase New() => new T();
    }

    public sealed class StylesRoot
    {
        private readonly Database _db;

        internal StylesRoot(Database database)
        {
            _db = database;
        }

        public StyleCollection<AlignmentStyle> AlignmentStyles => new StyleCollection<AlignmentStyle>(_db, "AlignmentStyles");

        public StyleCollection<FeatureLineStyle> FeatureLineStyles => new StyleCollection<FeatureLineStyle>(_db, "FeatureLineStyles");

        public StyleCollection<PointStyle> PointStyles => new StyleCollection<PointStyle>(_db, "PointStyles");

        public StyleCollection<ProfileStyle> ProfileStyles => new StyleCollection<ProfileStyle>(_db, "ProfileStyles");

        public StyleCollection<ProfileViewBandSetStyle> ProfileViewBandSetStyles => new StyleCollection<ProfileViewBandSetStyle>(_db, "ProfileViewBandSetStyles");

        public StyleCollection<ProfileViewStyle> ProfileViewStyles => new StyleCollection<ProfileViewStyle>(_db, "ProfileViewStyles");

        public StyleCollection<ShapeStyle> ShapeStyles => new StyleCollection<ShapeStyle>(_db, "ShapeStyles");

        public StyleCollection<SurfaceStyle> SurfaceStyles => new StyleCollection<SurfaceStyle>(_db, "SurfaceStyles");

        public LabelSetStylesRoot LabelSetStyles => new LabelSetStylesRoot(_db);

        public LabelStylesRoot LabelStyles => new LabelStylesRoot(_db);
    }

    public sealed class LabelSetStylesRoot
    {
        private readonly Database _db;

        internal LabelSetStylesRoot(Database database)
        {
            _db = database;
        }

        public StyleCollection<AlignmentLabelSetStyle> AlignmentLabelSetStyles => new StyleCollection<AlignmentLabelSetStyle>(_db, "AlignmentLabelSetStyles");

        public StyleCollection<ProfileLabelSetStyle> ProfileLabelSetStyles => new StyleCollection<ProfileLabelSetStyle>(_db, "ProfileLabelSetStyles");
    }

    public sealed class LabelStylesRoot
    {
        internal LabelStylesRoot(Database database)
        {
            PointLabelStyles = new PointLabelStylesRoot(database);
            SurfaceLabelStyles = new SurfaceLabelStylesRoot(database);
        }

        public PointLabelStylesRoot PointLabelStyles { get; }

        public SurfaceLabelStylesRoot SurfaceLabelStyles { get; }
    }

    public sealed class PointLabelStylesRoot
    {
        internal PointLabelStylesRoot(Database database)
        {
            LabelStyles = new StyleCollection<LabelStyle>(database, "PointLabelStyles");
        }

        public StyleCollection<LabelStyle> LabelStyles { get; }
    }

    public sealed class SurfaceLabelStylesRoot
    {
        internal SurfaceLabelStylesRoot(Database database)
        {
            ContourLabelStyles = new StyleCollection<LabelStyle>(database, "ContourLabelStyles");
            SpotElevationLabelStyles = new StyleCollection<LabelStyle>(database, "SpotElevationLabelStyles");
        }

        public StyleCollection<LabelStyle> ContourLabelStyles { get; }

        public StyleCollection<LabelStyle> SpotElevationLabelStyles { get; }
    }
}
