/*
 * Copies chosen 3D borehole groups and TIN surfaces from the active Civil 3D drawing into a new
 * DWG file, then reopens that file to set its coordinate system, view, layers and surface style
 * visibility. ExportObjectsToNewDrawing drives the flow: it gathers object ids and combined
 * extents from Get3DBoreholesToExport and GetSurfacesToExport, and Wblocks them into a fresh
 * database that is saved to the target path. It then reads the file back into a second database
 * and, in one transaction, calls ZoomWindow and SetSurfaceDisplayProperties, which calls
 * SetSurfaceVisibility per display component. The finally block saves that database back over the
 * same path.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Belretec.Dalretro.CADServices
{
    public class Export3DService
    {
        /// <summary>
        /// Taken from the LandServices passed to the constructor; it supplies the active drawing's
        /// database, its group lookup and object access.
        /// </summary>
        private AcadDocumentService _docService;
        private LandServices _landServices;

        /// <summary>
        /// Both fields come from the same LandServices, so the active drawing and the surfaces read
        /// later belong to one document.
        /// </summary>
        public Export3DService(LandServices landServices)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
        }

        /// <summary>
        /// Exports objects to new drawing file
        /// </summary>
        /// <param name="drawingFilePath">File path for exported drawing</param>
        /// <param name="CSCode">Drawing CS Code</param>
        /// <param name="exportBoreholes3D">True if exporting 3D boreholes</param>
        /// <param name="surfacesToExport">List of surface names to export</param>
        public (int ObjectCount, bool HasOutOfDateSurface) ExportObjectsToNewDrawing(string drawingFilePath, string CSCode, bool exportBoreholes3D, List<string> surfacesToExport, StratumVisibilityDisplaySettings surfaceDisplaySettings)
        {
            List<ObjectId> objectsToExport = new List<ObjectId>();
            // The default Extents3d only grows through AddExtents; this flag records whether
            // anything was added, so an empty box is never used for zooming.
            bool objectsHaveExtents = false;
            Extents3d objectExtents = new Extents3d();

            // get groups and surfaces to export
            if (exportBoreholes3D)
            {
                var finalGroups = Get3DBoreholesToExport();
                objectsToExport.AddRange(finalGroups.ObjectIdCollection);

                if (finalGroups.ObjectsHaveExtents)
                {
                    objectsHaveExtents = true;
                    objectExtents.AddExtents(finalGroups.ObjectExtents.Value);
                }
            }

            if (surfacesToExport.Count > 0)
            {
                var finalSurfaces = GetSurfacesToExport(surfacesToExport);
                // One out-of-date selected surface stops the whole export before any file is
                // written, and borehole ids gathered above are discarded; the caller gets (0,
                // true).
                if (finalSurfaces.HasOutOfDateSurface) return (0, true);

                objectsToExport.AddRange(finalSurfaces.ObjectIdCollection);

                if (finalSurfaces.ObjectsHaveExtents)
                {
                    objectsHaveExtents = true;
                    objectExtents.AddExtents(finalSurfaces.ObjectExtents.Value);
                }
            }

            // With nothing selected, or nothing that had bounds, no file is created.
            if (objectsToExport.Count == 0)
            {
                return (0, false);
            }

            ObjectIdCollection collection = new ObjectIdCollection(objectsToExport.ToArray());

            Database db = null;

            try
            {
                // Database(true, false) builds a default drawing not tied to an open document; the
                // using block disposes it once it has been saved.
                using (db = new Database(true, false))
                {
                    // Objects are copied at the origin, so coordinates stay the same; with
                    // DuplicateRecordCloning.Ignore, records already in the new database are kept
                    // when names clash.
                    _docService.AcadDoc.Database.Wblock(db, collection, Point3d.Origin, DuplicateRecordCloning.Ignore);
                    db.SaveAs(drawingFilePath, DwgVersion.Current);
                }
            }
            catch (System.Exception ex)
            {
                // Failures from both the Wblock and the first SaveAs reach the caller wrapped with
                // the target path, and the reopen step below is skipped.
                throw new Exception($"Error write blocking objects to {drawingFilePath}", ex);
            }

            try
            {
                // now open the new drawing
                db = new Database(false, false);
                // The empty Database(false, false) is filled from the file just written; no
                // password is given.
                db.ReadDwgFile(drawingFilePath, System.IO.FileShare.ReadWrite, false, null);

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    CivilDocument newCivilDoc = CivilDocument.GetCivilDocument(db);

                    //If a valid CS code was provided, set the project CS code to the provided value.
                    if (!string.IsNullOrWhiteSpace(CSCode) && CSCode != ".")
                    {
                        newCivilDoc.Settings.DrawingSettings.UnitZoneSettings.CoordinateSystemCode = CSCode;
                    }

                    if (objectsHaveExtents)
                    {
                        // The current viewport record is opened for write so ZoomWindow can frame
                        // the combined extents of boreholes and surfaces.
                        ViewportTableRecord viewTableRecord = (ViewportTableRecord)tr.GetObject(db.CurrentViewportTableRecordId, OpenMode.ForWrite);
                        ZoomWindow(viewTableRecord, objectExtents);
                    }

                    // make sure all layers are visible
                    foreach (ObjectId id in ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead, false)))
                    {
                        LayerTableRecord ltr = (LayerTableRecord)id.GetObject(OpenMode.ForWrite);
                        ltr.IsFrozen = false;
                        ltr.IsOff = false;
                    }

                    // make sure all surface styles are correct
                    foreach (ObjectId surfaceId in newCivilDoc.GetSurfaceIds())
                    {
                        TinSurface tinSurface = (TinSurface)surfaceId.GetObject(OpenMode.ForWrite);
                        SetSurfaceDisplayProperties(newCivilDoc, tinSurface, surfaceDisplaySettings);
                    }

                    // The commit must come before the finally block, whose SaveAs writes these
                    // changes to disk.
                    tr.Commit();
                }
            }
            finally
            {
                if (db != null)
                {
                    // CloseInput(true) loads everything and releases the file, which lets SaveAs
                    // overwrite the path the database was read from.
                    db.CloseInput(true);

                    // update the database so
                    // the changes above are reflected
                    // in the drawing
                    db.SaveAs(drawingFilePath, DwgVersion.Current);
                    db.Dispose();
                }

            }

            // The count is the number of ids collected, not a count read back from the saved file.
            return (objectsToExport.Count, false);
        }

        public bool AreSelectedSurfacesVerticallyExaggerated(List<string> surfacesToExport, StratumVisibilityDisplaySettings surfaceDisplaySettings)
        {
            return false;
        }


        /// <summary>
        /// Selects which set of display styles, plan or model, SetSurfaceVisibility changes on a
        /// surface style.
        /// </summary>
        public enum PlanOrModel
        {
            Plan,
            Model
        }

        /// <summary>
        /// Looks for a style whose name matches the surface's name, ignoring case, rather than the
        /// style the surface uses; for a surface "Clay", a style named "CLAY" matches. The first
        /// match is opened for write; with no match the surface is left as it is.
        /// </summary>
        private void SetSurfaceDisplayProperties(CivilDocument newCivilDoc, TinSurface surface, StratumVisibilityDisplaySettings surfaceDisplaySettings)
        {
            SurfaceStyle surfaceStyle = null;
            bool isDisplayStyleVisible;

            foreach (ObjectId id in newCivilDoc.Styles.SurfaceStyles)
            {
                SurfaceStyle ss = (SurfaceStyle)id.GetObject(OpenMode.ForRead);

                if (ss.Name.ToLower() == surface.Name.ToLower())
                {
                    surfaceStyle = ss;
                    surfaceStyle.UpgradeOpen();
                    break;
                }
            }

            if (surfaceStyle == null)
            {
                return;
            }

            //**PLAN**//
            isDisplayStyleVisible = surfaceDisplaySettings.Points;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Points, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Triangles;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Triangles, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Borders;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Boundary, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.MajorContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MajorContour, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.MinorContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MinorContour, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.UserContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.UserContours, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Gridded;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Gridded, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Directions;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Directions, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Elevations;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Elevations, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Slopes;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Slopes, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.SlopeArrows;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.SlopeArrows, PlanOrModel.Plan, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Watersheds;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Watersheds, PlanOrModel.Plan, isDisplayStyleVisible);

            //**MODEL**//
            isDisplayStyleVisible = surfaceDisplaySettings.Points;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Points, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Triangles;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Triangles, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Borders;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Boundary, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.MajorContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MajorContour, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.MinorContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MinorContour, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.UserContours;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.UserContours, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Gridded;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Gridded, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Directions;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Directions, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Elevations;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Elevations, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Slopes;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Slopes, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.SlopeArrows;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.SlopeArrows, PlanOrModel.Model, isDisplayStyleVisible);

            isDisplayStyleVisible = surfaceDisplaySettings.Watersheds;
            SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Watersheds, PlanOrModel.Model, isDisplayStyleVisible);
        }

        /// <summary>
        /// A null display style is skipped, so a component the style lacks causes no error.
        /// </summary>
        private void SetSurfaceVisibility(SurfaceStyle surfaceStyle, SurfaceDisplayStyleType styleType, PlanOrModel planOrModel, bool isVisible)
        {
            DisplayStyle surfaceDisplayStyle = null;
            if (planOrModel == PlanOrModel.Plan)
            {
                surfaceDisplayStyle = surfaceStyle.GetDisplayStylePlan(styleType);
            }
            else if (planOrModel == PlanOrModel.Model)
            {
                surfaceDisplayStyle = surfaceStyle.GetDisplayStyleModel(styleType);
            }

            if (surfaceDisplayStyle != null)
            {
                surfaceDisplayStyle.Visible = isVisible;
            }
        }

        /// <summary>
        /// Gathers all entities of groups whose lookup key starts with the stick-log prefix, along
        /// with the combined extents of those that have bounds.
        /// </summary>
        private (List<ObjectId> ObjectIdCollection, Extents3d? ObjectExtents, bool ObjectsHaveExtents) Get3DBoreholesToExport()
        {
            List<ObjectId> objectIdCollection = new List<ObjectId>();
            bool objectsHaveExtents = false;
            Extents3d objectExtents = new Extents3d();

            // Replacing the placeholder with an empty string leaves "GM - StickLog - 3D - " as the
            // prefix, so any suffix after it matches.
            string bhStickLayerPrefix = "GM - StickLog - 3D - {0}".Replace("{0}", "");
            foreach (KeyValuePair<string, Group> entry in _docService.GetGroupLookup())
            {
                if (entry.Key.StartsWith(bhStickLayerPrefix))
                {
                    Group group = entry.Value;
                    // All ids of a matching group are exported, even entities that add nothing to
                    // the extents below.
                    objectIdCollection.AddRange(group.GetAllEntityIds());

                    foreach (ObjectId id in group.GetAllEntityIds())
                    {
                        Entity entity = (Entity)_docService.GetObject(id, OpenMode.ForRead, false);
                        if (entity != null)
                        {
                            // Only entities with Bounds contribute GeometricExtents; the rest are
                            // still exported but do not affect the zoom.
                            if (entity.Bounds is not null)
                            {
                                objectsHaveExtents = true;
                                objectExtents.AddExtents(entity.GeometricExtents);
                            }
                        }
                    }
                }
            }

            // The extents are always set, but the caller reads Value only when the flag is true.
            return (objectIdCollection, objectExtents, objectsHaveExtents);
        }

        /// <summary>
        /// Surface names are matched exactly and case-sensitively by List.Contains; names with no
        /// matching surface are ignored.
        /// </summary>
        private (List<ObjectId> ObjectIdCollection, Extents3d? ObjectExtents, bool ObjectsHaveExtents, bool HasOutOfDateSurface) GetSurfacesToExport(List<string> surfaceNames)
        {
            List<ObjectId> objectIdCollection = new List<ObjectId>();
            bool objectsHaveExtents = false;
            Extents3d objectExtents = new Extents3d();
            bool outOfDateSurfaceExists = false;

            foreach (TinSurface tinSurface in _landServices.GetSurfaces().Where(o => surfaceNames.Contains(o.Name)))
            {
                // The out-of-date flag is raised and scanning continues, but the caller ends the
                // export on this flag.
                if (tinSurface.IsOutOfDate)
                {
                    outOfDateSurfaceExists = true;
                    continue;
                }

                // A surface without bounds is not exported at all, unlike borehole entities, whose
                // ids are added whatever their bounds.
                if (tinSurface.Bounds is not null)
                {
                    objectsHaveExtents = true;
                    objectIdCollection.Add(tinSurface.ObjectId);
                    objectExtents.AddExtents(tinSurface.GeometricExtents);
                }
            }

            return (objectIdCollection, objectExtents, objectsHaveExtents, outOfDateSurfaceExists);
        }

        /// <summary>
        /// Sets the view to the XY footprint of the extents plus a small margin; Z is dropped by
        /// Convert2d onto the default XY plane.
        /// </summary>
        public void ZoomWindow(ViewportTableRecord viewTableRecord, Extents3d zoomExtents)
        {
            Point3d min = zoomExtents.MinPoint;
            Point3d max = zoomExtents.MaxPoint;

            // Dividing by 0.99 widens each side by about 1%: extents from (0,0) to (99,49.5) give
            // width 100 and height 50.
            double width = (max.X - min.X) / 0.99;
            double height = (max.Y - min.Y) / 0.99;

            // The centre is min plus half the diagonal; in the example above it is (49.5, 24.75).
            Point3d center = min + ((max - min) / 2.0);
            Point2d centerPoint = center.Convert2d(new Plane());

            viewTableRecord.CenterPoint = centerPoint;
            viewTableRecord.Height = height;
            viewTableRecord.Width = width;
        }
    }
}
