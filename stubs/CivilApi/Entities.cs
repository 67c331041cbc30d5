// Stand-in for the civil add-on's entity bases, sites, feature lines and the folders surfaces are sorted into.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    // The civil add-on's entities are curves to the CAD host.
    public abstract class Entity : Curve
    {
        internal string _name = "";
        internal string _description = "";
        internal ObjectId _styleId;

        public string Name
        {
            get => _name;
            set => this.Write()._name = value;
        }

        public string Description
        {
            get => _description;
            set => this.Write()._description = value;
        }

        public ObjectId StyleId
        {
            get => _styleId;
            set => this.Write()._styleId = value;
        }
    }

    public abstract class Feature : Entity
    {
    }

    public sealed class Site : DBObject
    {
        internal string _name = "";

        public string Name => _name;

        public static ObjectId Create(CivilDocument civilDocument, string name) => CivilDrawing.Add(civilDocument.Database, new Site { _name = name });

        public ObjectIdCollection GetFeatureLineIds() => CivilDrawing.Ids(CivilDrawing.Entities<FeatureLine>(Database).Where(f => f._siteId == ObjectId));
    }

    // A 3D line through the vertices of the curve it was made from.
    public sealed class FeatureLine : Feature
    {
        internal ObjectId _siteId;
        internal List<Point3d> _points = new List<Point3d>();

        public static ObjectId Create(string featureLineName, ObjectId entityId) => Create(featureLineName, entityId, ObjectId.Null);

        /// <summary>
        /// Only the curve's vertices are kept, joined by straight pieces, so an arc in the source
        /// curve becomes a chord. Civil 3D feature lines can keep arc segments.
        /// </summary>
        public static ObjectId Create(string featureLineName, ObjectId entityId, ObjectId siteId)
        {
            var line = new FeatureLine { _siteId = siteId, _points = TinSurface.PointsOf(entityId).ToList() };
            line._name = featureLineName;
            return CivilDrawing.AddEntity(entityId.Database, line);
        }

        public override Point3d StartPoint => _points.First();

        public override Point3d EndPoint => _points.Last();

        public override Extents3d GeometricExtents
        {
            get
            {
                var extents = new Extents3d(_points[0], _points[0]);
                _points.ForEach(extents.AddPoint);
                return extents;
            }
        }

        public override void TransformBy(Matrix3d transform) => this.Write()._points = _points.Select(p => p.TransformBy(transform)).ToList();
    }

    public sealed class Folder : DBObject
    {
        internal string _name = "";
        internal ObjectId _parentId;
        // For a root folder, the class of the entities it holds.
        internal string _rootOf;

        public string Name => _name;

        public ObjectIdCollection GetSubFolders() => CivilDrawing.Ids(CivilDrawing.Objects<Folder>(Database).Where(f => f._parentId == ObjectId));

        public ObjectId CreateFolder(string name) => CivilDrawing.Add(Database, new Folder { _name = name, _parentId = ObjectId });

        // Moves the surface into this folder.
        public void AddEntity(ObjectId entityId) => CivilDrawing.Open<Surface>(entityId, true)._folderId = ObjectId;

        public void DeleteFolder()
        {
            foreach (ObjectId id in GetSubFolders())
                CivilDrawing.Open<Folder>(id).DeleteFolder();
            this.Write().Erase();
        }
    }

    public static class FolderUtil
    {
        public static ObjectId GetNonAlignmentRootFolder(RXClass rxClass, Database database) =>
            CivilDrawing.Objects<Folder>(database).FirstOrDefault(f => f._rootOf == rxClass.Name)?.ObjectId
            ?? CivilDrawing.Add(database, new Folder { _name = rxClass.Name, _rootOf = rxClass.Name });
    }
}
