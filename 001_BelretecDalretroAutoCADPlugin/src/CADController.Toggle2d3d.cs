using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Belretec.Dalretro.AutoCADPlugin
{
    public partial class CADController
    {
        /// <summary>
        /// Shows the 2D sticklog and borehole layers ("GM-...-2D") in plan view and the 3D ones
        /// ("GM-...-3D") in any other view; nothing changes while the view direction stays the same.
        /// </summary>
        private void Toggle2d3dLayerVisibility()
        {
            var viewDir = (Vector3d)Application.GetSystemVariable("VIEWDIR");
            if ((viewDir - _prevViewDir).Length < 1e-9) { return; }
            _prevViewDir = viewDir;

            bool isPlan = Math.Abs(viewDir.X) < 1e-9 && Math.Abs(viewDir.Y) < 1e-9;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead))
                {
                    var layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    bool is2d = layer.Name.StartsWith("GM-") && layer.Name.EndsWith("-2D");
                    bool is3d = layer.Name.StartsWith("GM-") && layer.Name.EndsWith("-3D");
                    if (is2d || is3d)
                    {
                        layer.UpgradeOpen();
                        layer.IsFrozen = is2d != isPlan;
                    }
                }
                tr.Commit();
            }
        }
    }
}
