// Stand-in for the civil add-on's surfaces: the triangulation a surface computed from its data, elevations on it,
// its border, and when it is rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil
{
    public enum SurfaceBoundaryType
    {
        Outer = 0,
        Hide = 1,
        DataClip = 3
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public enum SurfaceExtractionSettingsType
    {
        Plan = 0
    }

    public abstract class Surface : Feature
    {
        // The triangulation as last built, filed with the surface: its points, and its triangles' corners three by three.
        private List<Point3d> _tinPoints = new List<Point3d>();
        private List<int> _tinCorners = new List<int>();
        [NonSerialized] private TinMesh _mesh;
        [NonSerialized] private List<int> _meshOf;
        private bool _autoRebuild;
        private bool _outOfDate;
        internal ObjectId _folderId;

        public ObjectId FolderId => _folderId;

        public bool IsOutOfDate => _outOfDate;

        public bool AutoRebuild
        {
            get => _autoRebuild;
            set
            {
                this.Write()._autoRebuild = value;
                if (value && _outOfDate)
                    Rebuild();
            }
        }

        internal abstract TinMesh Compute();

        internal TinMesh Mesh
        {
            get
            {
                if (_meshOf != _tinCorners)
                    (_mesh, _meshOf) = (new TinMesh(_tinPoints, _tinCorners), _tinCorners);
                return _mesh;
            }
            set
            {
                this.Write()._tinPoints = value.P.ToList();
                _tinCorners = value.T.SelectMany(t => t).ToList();
                (_mesh, _meshOf) = (value, _tinCorners);
            }
        }

        public void Rebuild()
        {
            Mesh = Compute();
            _outOfDate = false;
        }

        // The surface's data changed: it is rebuilt at once only when it rebuilds automatically.
        internal void Changed()
        {
            _outOfDate = true;
            if (_autoRebuild)
                Rebuild();
        }

        public override Extents3d GeometricExtents => CivilDrawing.Extents(Mesh.T.SelectMany(t => t).Select(i => Mesh.P[i]));

        public double FindElevationAtXY(double x, double y) => Mesh.ElevationAt(x, y) ?? throw new PointNotOnEntityException();

        public ObjectIdCollection ExtractBorder(SurfaceExtractionSettingsType settingsType)
        {
            var ids = new ObjectIdCollection();
            foreach (var loop in Mesh.Borders())
                ids.Add(CivilDrawing.AddEntity(Database, new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(loop.ToArray()), true)));
            return ids;
        }

        // A new surface in the model space; it rebuilds automatically when the drawing's surface settings say so.
        internal static ObjectId Add(Database db, Surface surface, string name, ObjectId styleId)
        {
            surface.Name = name;
            surface.StyleId = styleId;
            var id = CivilDrawing.AddEntity(db, surface);
            surface._autoRebuild = CivilDocument.GetCivilDocument(db).Settings.GetSettings<SettingsSurface>().Defaults.AutoRebuild.Value;
            return id;
        }
    }
}
