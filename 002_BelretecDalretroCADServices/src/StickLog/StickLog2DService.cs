/*
 * Creates and deletes flat stick-log drawings for boreholes, each held in its own named group.
 * Create2DStickLogs freezes or thaws the 2D layer to match the current view, registers one group
 * per borehole and hands it to StickLog2D to draw. Delete2DStickLogs later finds those groups by
 * their shared name prefix, erases their members and removes the group entries.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices.StickLog;

public class StickLog2DService
{
    private AcadDocumentService _docService;
    private LandServices _landServices;
    
    public StickLog2DService(LandServices landServices) 
    {
        _docService = landServices.DocService;
        _landServices = landServices;
    }

    /// <summary>
    /// Deletes all StickLogs from the drawing.
    /// </summary>
    public void Delete2DStickLogs()
    {
        // Replacing the placeholder leaves "GM - StickLog - 2D - ", the part every group name
        // built by Create2DStickLogs starts with.
        var gmStickLog2DPrefix = "GM - StickLog - 2D - {0}".Replace("{0}", "");
        //Iterate through all the Group objects in the drawing
        var groupDictionary = _docService.GetGroupDbDictionary();
        foreach(var kvp in _docService.GetGroupLookup())
        {
            var key = kvp.Key;
            if (key.StartsWith(gmStickLog2DPrefix))
            {
                var gmStickLogGroup = kvp.Value;

                //Delete all objects that are in the group
                foreach (var objectId in gmStickLogGroup.GetAllEntityIds())
                {
                    var entity = _docService.GetObject(objectId, OpenMode.ForRead, false);
                    // Members are opened for read, so each is upgraded before Erase, which needs
                    // write access.
                    if (entity.IsWriteEnabled == false) { entity.UpgradeOpen(); }
                    entity.Erase();
                }

                if (gmStickLogGroup.IsWriteEnabled == false) { gmStickLogGroup.UpgradeOpen(); }
                // The group's dictionary entry is removed only after all of its member entities
                // are erased.
                groupDictionary.Remove(key);
            }
        }
    }

    public int Create2DStickLogs(List<Borehole> boreholes, StickLog2DSettings stickLogSettings)
    {
        var TextStyle = _docService.GetTextStyle("GM - Annotative").ObjectId;
        var groupDictionary = _docService.GetGroupDbDictionary();
        
        ObjectId layer2DId = _docService.GetLayerId("GM-STICKLOG-2D", true);
        LayerTableRecord layer2DRecord = (LayerTableRecord)_docService.GetObject(layer2DId, OpenMode.ForWrite, false);
        var inView = _docService.GetIs3DView();
        // The 2D layer is frozen when the current view is 3D.
        layer2DRecord.IsFrozen = inView ? true : false;

        int rendered = 0;
        foreach (var borehole in boreholes)
        {
            var groupName = string.Format("GM - StickLog - 2D - {0}", borehole.BoringId);
            // The group gets an empty description and is selectable; it is stored in the
            // dictionary under the borehole's name before being added to the transaction.
            Group group = new Group("", true);
            groupDictionary.SetAt(groupName, group);
            _docService.AddNewlyCreatedDBObject(group, true);

            // Z is set to 0, so the stick log is drawn in plan whatever the location's Z.
            var stickLogInsertPoint = new Point3d(borehole.Location.X, borehole.Location.Y, 0.0);
            var stickLog = new StickLog2D(_landServices, borehole, stickLogInsertPoint, stickLogSettings, group);
            if (stickLog.Render())
            {
                rendered++;
            }
        }
        // Only stick logs whose Render returned true are counted; a failed render does not stop
        // the loop.
        return rendered;

    }
}
