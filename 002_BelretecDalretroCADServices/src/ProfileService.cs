/*
 * Creates, rebuilds and deletes the Civil 3D profile view that holds a stick-log diagram for an
 * alignment. It also handles the surface profiles and their styles, and a 3D copy of the diagram
 * placed along the alignment. CreateStickLogProfile and its variant clear old profiles and
 * stick-log leftovers, make or reuse the named profile view, draw the top-surface and stratum
 * profiles, then set the view's elevation range and move the view back to its earlier insert
 * point. CreateStickLogDiagram3D copies chosen 2D objects into a named group, stands them upright
 * and turns them to follow the alignment, and Reverse3DProfileText later mirrors the text in that
 * same group. The 3D group name format is built separately in the create, erase and reverse
 * methods, so the three must stay in step.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.CADServices.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using ApplicationSettings = Belretec.Dalretro.CADServices.ApplicationSettings;

namespace Belretec.Dalretro.CADServices;

/// <summary>
/// Holds no state beyond its injected services; each public method is a separate operation on the
/// current drawing, found by alignment and profile view names.
/// </summary>
public class ProfileService
{
    #region Private Members

    /// <summary>
    /// Document-level access to objects, layers, groups and the block table; taken from the land
    /// service so both work on the same document.
    /// </summary>
    private AcadDocumentService _docService;
    private LandServices _landServices;
    /// <summary>
    /// Looks up stick-log diagrams by alignment and profile view name.
    /// </summary>
    private DiagramingService _diagrammingService;
    /// <summary>
    /// The create methods bracket their work with LogMethod calls and log each step with LogInfo.
    /// </summary>
    private DebugLogger _logger;

    #endregion

    #region Constructors

    /// <summary>
    /// The document service is read from landServices rather than passed in, so landServices must
    /// be non-null and already hold its DocService.
    /// </summary>
    public ProfileService(LandServices landServices, DiagramingService diagrammingService, DebugLogger logger)
    {
        _docService = landServices.DocService;
        _landServices = landServices;
        _diagrammingService = diagrammingService;
        _logger = logger;
    }

    #endregion

    #region Public Methods

    #region StickLog Stuff


    /// <summary>
    /// Removes the stick-log diagram for the view and lets the diagram decide whether to take the
    /// profile view with it. When no diagram exists, the view is erased directly only if
    /// deleteProfileView is true; a view that can't be found is ignored.
    /// </summary>
    public void DeleteStickLogProfile(string alignmentName, string profileViewName, bool deleteProfileView)
    {
        var sld = _diagrammingService.GetStickLogDiagram(alignmentName, profileViewName);
        if (sld != null)
        {
            sld.Delete(deleteProfileView);
            return;
        }

        // there wasn't a stickLogDiagram associated with the profileView, but we still want to delete the profileView
        if (deleteProfileView)
        {
            var profileView = _landServices.GetProfileView(alignmentName, profileViewName);
            if (profileView != null)
            {
                // The guard skips UpgradeOpen on an object already open for write; Erase needs
                // write access.
                if (!profileView.IsWriteEnabled) profileView.UpgradeOpen();
                profileView.Erase();
            }
        }

    }

    /// <summary>
    /// Clears unused stick-log block definitions and empty stick-log groups. Matching is by name
    /// prefix only, so the alignment and view names don't narrow it: unused stick-log blocks and
    /// empty stick-log groups of every alignment are removed.
    /// </summary>
    public void DeleteOrphanedStickLogObjects(string alignmentName, string profileViewName)
    {
        // the only objects that would be orphaned are block definitions and groups

        BlockTable blkTable = _docService.GetBlockTable(OpenMode.ForRead);
        // Keeps the text before the first '~' of the name template, giving "GM - Profile - 2D -
        // StickLog " with its trailing space as the prefix.
        var prefixToMatch = "GM - Profile - 2D - StickLog ~ {0} ~ {1} ~ {2}".Split('~').First();

        foreach (ObjectId blkTableRecordId in blkTable)
        {
            BlockTableRecord blkTableRecord = (BlockTableRecord)_docService.GetObject(blkTableRecordId, OpenMode.ForRead, false);

            // GetBlockReferenceIds(true, false) returns direct references only; a matching
            // definition with zero references is no longer placed anywhere and is erased.
            if (blkTableRecord.Name.StartsWith(prefixToMatch) && blkTableRecord.GetBlockReferenceIds(true, false).Count == 0)
            {
                if (!blkTableRecord.IsWriteEnabled) blkTableRecord.UpgradeOpen();
                blkTableRecord.Erase();
            }
        }

        // Groups match by dictionary key with the same prefix and count as orphaned when they hold
        // no entities; they are removed by id from the group dictionary rather than erased.
        var identifyingGroupIdsToDelete = _docService.GetGroupLookup().Where(o => o.Key.StartsWith(prefixToMatch) && o.Value.GetAllEntityIds().Count() == 0).Select(o => o.Value.ObjectId);
        if (identifyingGroupIdsToDelete.Count() > 0)
        {
            var dict = _docService.GetGroupDbDictionary();
            foreach (var id in identifyingGroupIdsToDelete)
            {
                dict.Remove(id);
            }
        }
    }

    /// <summary>
    /// Reads the view as a Curve and uses its start point as the insert point; the create methods
    /// compare against this point to decide whether the view must be moved back.
    /// </summary>
    public Point3d GetProfileViewInsertPoint(ProfileView profileView)
    {
        Curve curve = (Curve)_docService.GetObject(profileView.ObjectId, OpenMode.ForRead, false);
        return curve.StartPoint;
    }

    /// <summary>
    /// Returns null when the view isn't found; otherwise a two-point collection, with the minimum
    /// corner of the view's extents at index 0 and the maximum at index 1. Bounds is nullable, so
    /// .Value throws if the view reports no extents.
    /// </summary>
    public Point3dCollection GetProfileViewBounds(string alignmentName, string profileViewName)
    {
        Alignment al = _landServices.GetAlignment(alignmentName);
        ProfileView pView = _landServices.GetProfileView(al, profileViewName);
        if (pView == null)
        {
            return null;
        }
        var exs = pView.Bounds.Value;
        var retVal = new Point3dCollection()
            {
                exs.MinPoint,
                exs.MaxPoint
            };
        return retVal;
    }

    /// <summary>
    /// Rebuilds the 3D copy of a stick-log diagram from objectIdsToCopy. Returns without changes
    /// when the alignment, the profile view or its stick-log diagram is missing.
    /// </summary>
    public void CreateStickLogDiagram3D(string alignmentName, string profileViewName, ObjectIdCollection objectIdsToCopy, ApplicationSettings.DiagramDirectionType diagramDirection)
    {
        _ = _docService.AcadDoc;
        // Every copy is put on this layer, so freezing the layer hides the whole 3D diagram at
        // once.
        var geologyLayerId = _docService.GetLayerId("GM-PROF-STICKLOG-3D", true);

        Alignment al = _landServices.GetAlignment(alignmentName);

        if (al == null)
        {
            return;
        }

        ProfileView pView = _landServices.GetProfileView(alignmentName, profileViewName);

        if (pView == null || _diagrammingService.GetStickLogDiagram(alignmentName, profileViewName) == null)
        {
            return;
        }

        var gDict = _docService.GetGroupDbDictionary();
        ObjectId gId;
        // Example: alignment "A1" and view "PV1" give "GM - Profile - 3D - A1 - PV1".
        // EraseStickLogDiagram3D and Reverse3DProfileText build the same string.
        var newGroupName = string.Format("GM - Profile - 3D - {0} - {1}", alignmentName, profileViewName);
        // Running this again replaces the earlier copy: the old group's members are erased and its
        // dictionary entry removed before a new group is made under the same name.
        if (gDict.Contains(newGroupName))
        {
            gId = gDict.GetAt(newGroupName);
            var g = (Group)_docService.GetObject(gId, OpenMode.ForRead, false);
            foreach (ObjectId oId in g.GetAllEntityIds())
            {
                _docService.GetObject(oId, OpenMode.ForWrite, false).Erase();
            }
            gDict.Remove(gId);
        }
        // The new group has an empty description and can't be selected as a unit; it is stored in
        // the dictionary and registered as new before any entity ids are appended to it.
        var newGroup = new Group("", false);
        gDict.SetAt(newGroupName, newGroup);
        _docService.AddNewlyCreatedDBObject(newGroup, true);
        newGroup.SetLayer(geologyLayerId);

        var entitiesCreated = new List<Entity>();

        double datum = 0;
        datum = pView.ElevationMin;

        foreach (ObjectId objId in objectIdsToCopy)
        {
            // Dispatches on the runtime class name of each id. Raster images are skipped; block
            // references and the two custom classes named here are exploded and each piece is
            // added on its own; anything else is cloned. The new entities go on the 3D layer, are
            // appended to the drawing and join the group, while the originals stay unchanged.
            switch (objId.ObjectClass.Name)
            {
                case "AcDbRasterImage":
                    continue;

                case "AcDbBlockReference":
                case "BelretecDbVAlignment":
                case "BelretecDbGraphProfile":
                    var diCollection = new DBObjectCollection();
                    ((Entity)_docService.GetObject(objId, OpenMode.ForRead, false)).Explode(diCollection);
                    foreach (Entity dia in diCollection)
                    {
                        dia.LayerId = geologyLayerId;
                        _docService.AppendEntity(dia);
                        newGroup.Append(dia.ObjectId);
                        entitiesCreated.Add(dia);
                    }
                    break;

                default:
                    // Clone gives a copy that isn't in the database yet; AppendEntity must run
                    // before its ObjectId can be passed to Group.Append.
                    Entity newEnt = (Entity)((RXObject)(Entity)_docService.GetObject(objId, OpenMode.ForRead, false)).Clone();
                    newEnt.LayerId = geologyLayerId;
                    _docService.AppendEntity(newEnt);
                    newGroup.Append(newEnt.ObjectId);
                    entitiesCreated.Add(newEnt);
                    break;

            }
        }

        // The 3D layer is frozen whenever the current view isn't 3D, and thawed otherwise.
        bool is3DView = _docService.GetIs3DView();
        ((LayerTableRecord)_docService.GetObject(geologyLayerId, OpenMode.ForWrite, false)).IsFrozen = !is3DView;

        // first create a matrix to bring the stickLogDiagram back to the profileview insert point(datum, 0, 0)
        #region Rotate matrix
        var sp = GetProfileViewInsertPoint(pView);
        // sp is shifted along X by the gap between the alignment's starting station and the view's
        // first station. Example: the alignment starts at 0 and the view at 100, so sp moves by
        // -100 along X.
        if (pView.StationStart != al.StartingStation)
        {
            sp = sp.Add(Vector3d.XAxis * (al.StartingStation - pView.StationStart));
        }


        var alStartPoint = al.StartPoint;
        var alEndPoint = al.EndPoint;
        var alRoute = alStartPoint.GetVectorTo(alEndPoint);

        // LeftToRight maps to +X, and any other direction to -X.
        var desiredVector = (int)diagramDirection == (int)ApplicationSettings.DiagramDirectionType.LeftToRight ? Vector3d.XAxis : Vector3d.XAxis * -1;

        // The angle, in the world XY plane (a default Plane), of the straight chord from alignment
        // start to end, minus the desired direction's angle. Example: a chord pointing along +Y
        // (π/2) gives π/2 with LeftToRight (0), and -π/2 with the other direction (π).
        var angle = alRoute.AngleOnPlane(new Plane()) - desiredVector.AngleOnPlane(new Plane());

        // A quarter turn about X through sp maps the diagram's Y (elevation) onto Z so it stands
        // upright; the Z turn then swings the standing diagram to follow the chord. Both turns
        // pivot on sp, which stays fixed.
        var xRotateMatrix = Matrix3d.Rotation(System.Math.PI / 2, Vector3d.XAxis, sp);
        var zRotateMatrix = Matrix3d.Rotation(angle, Vector3d.ZAxis, sp);

        #endregion Rotate matrix

        #region Scale matrix

        // must use the vertical exaggeration from the profileView
        var scale = _landServices.GetProfileViewVerticalExaggeration(pView);
        // The target point is the alignment start in plan, at a height of datum times the view's
        // vertical exaggeration. Example: ElevationMin 50 and an exaggeration of 10 put it at Z =
        // 500.
        var ep = new Point3d(al.StartPoint.X, al.StartPoint.Y, datum * scale);
        #endregion Scale matrix

        // Moves the pivot sp onto ep; it must be applied after the rotations because they use sp
        // as their fixed point.
        var moveMatrix = Matrix3d.Displacement(sp.GetVectorTo(ep));

        // Applies the three transforms in order to each new entity. A failing entity is recorded
        // as false under its index and left in whatever state the failing transform left it, so
        // one bad copy doesn't stop the rest.
        var index = 0;
        var transformOpeations = new Dictionary<int, bool>(); // a dictionary of entities I was able to apply the transformation to for debugging purposes
        foreach (var ent in entitiesCreated)
        {
            try
            {
                ent.TransformBy(xRotateMatrix);
                ent.TransformBy(zRotateMatrix);
                ent.TransformBy(moveMatrix);
                transformOpeations.Add(index, true);
            }
            catch (System.Exception)
            {
                transformOpeations.Add(index, false);
            }
            index += 1;
        }




    }

    /// <summary>
    /// Erases the members of the group with this exact name and removes the group's dictionary
    /// entry; nothing happens when no group has the name.
    /// </summary>
    public void EraseStickLogDiagram3D(string alignmentName, string profileViewName)
    {
        var groupName = string.Format("GM - Profile - 3D - {0} - {1}", alignmentName, profileViewName);
        var groupDictionary = _docService.GetGroupDbDictionary();
        foreach (var kvp in _docService.GetGroupLookup())
        {
            var groupNameFound = kvp.Key;
            if (groupNameFound == groupName)
            {
                var groupToDelete = kvp.Value;
                foreach (var entId in groupToDelete.GetAllEntityIds())
                {
                    var ent = _docService.GetObject(entId, OpenMode.ForRead, false);
                    if (!ent.IsWriteEnabled) ent.UpgradeOpen();
                    ent.Erase();
                }
                if (!groupToDelete.IsWriteEnabled) groupToDelete.UpgradeOpen();
                groupDictionary.Remove(groupNameFound);
            }
        }
    }

    /// <summary>
    /// Sends every solid-filled hatch of the diagram's stick logs to the bottom of the draw order
    /// so other entities draw over them. A null diagram does nothing, stick logs without a group
    /// are skipped, and nothing moves when no solid hatch is found.
    /// </summary>
    public void SetDrawOrderForSolidFilledStickLogObjects(StickLogDiagram stickLogDiagram)
    {
        if (stickLogDiagram == null)
        {
            return;
        }
        var objsToMoveToBottom = new ObjectIdCollection();
        foreach (ProfileStickLog sl in stickLogDiagram.StickLogs)
        {
            var group = sl.GetAutoCADObjects();
            if (group == null)
            {
                continue;
            }
            foreach (ObjectId oid in group.GetAllEntityIds())
            {
                _ = (Entity)_docService.GetObject(oid, OpenMode.ForWrite, false);
                // The class name is checked first so only hatches are cast; the pattern name test
                // ignores case.
                if (oid.ObjectClass.Name == "AcDbHatch" && ((Hatch)_docService.GetObject(oid, OpenMode.ForRead, false)).PatternName.ToUpper() == "SOLID")
                {
                    objsToMoveToBottom.Add(oid);
                }
            }
        }

        if (objsToMoveToBottom.Count > 0)
        {
            _docService.MoveToBottom(objsToMoveToBottom);
        }


    }

    /// <summary>
    /// Mirrors the text of the 3D diagram group so it reads correctly from the other side. Returns
    /// when no group has the name. Class matching is exact, so subclasses of DBText or MText aren't
    /// touched.
    /// </summary>
    public void Reverse3DProfileText(string alignmentName, string profileViewName)
    {
        _landServices.GetAlignment(alignmentName);

        var groupDictionary = _docService.GetGroupDbDictionary();
        var groupName = string.Format("GM - Profile - 3D - {0} - {1}", alignmentName, profileViewName);

        if (!groupDictionary.Contains(groupName))
        {
            return;
        }

        var groupOid = groupDictionary.GetAt(groupName);

        var group = (Group)_docService.GetObject(groupOid, OpenMode.ForRead, false);

        var textRXClass = RXObject.GetClass(typeof(DBText));
        var mtextRXClass = RXObject.GetClass(typeof(MText));
        var blkRefClass = RXObject.GetClass(typeof(BlockReference));


        foreach (var oid in group.GetAllEntityIds())
        {

            if (oid.ObjectClass == textRXClass)
            {
                Reverse3DProfileTextEntity(oid);
            }
            else if (oid.ObjectClass == mtextRXClass)
            {
                Reverse3DProfileMTextEntity(oid);
            }
            else if (oid.ObjectClass == blkRefClass)
            {
                var br = (BlockReference)_docService.GetObject(oid, OpenMode.ForRead, false);
                // Text inside a block reference lives in its block definition, so the change
                // applies to every reference of that definition.
                Reverse3DProfileTextEntitiesInBlockReference(br, blkRefClass, textRXClass, mtextRXClass);
            }
        }
    }

    /// <summary>
    /// Walks a block definition recursively: text and multiline text are flipped, and nested block
    /// references are walked in turn. A result that isn't a BlockTableRecord is ignored.
    /// </summary>
    void Reverse3DProfileTextEntitiesInBlockReference(BlockReference blkRef, RXClass blkRefClass, RXClass textClass, RXClass mtextClass)
    {
        if (_docService.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead, false) is BlockTableRecord btr)
        {
            foreach (var oid in btr)
            {
                if (oid.ObjectClass == textClass)
                {
                    Reverse3DProfileTextEntity(oid);
                }
                else if (oid.ObjectClass == mtextClass)
                {
                    Reverse3DProfileMTextEntity(oid);
                }
                else if (oid.ObjectClass == blkRefClass)
                {
                    var br = (BlockReference)_docService.GetObject(oid, OpenMode.ForRead, false);
                    Reverse3DProfileTextEntitiesInBlockReference(br, blkRefClass, textClass, mtextClass);
                }
            }
        }
    }

    /// <summary>
    /// Toggles the X mirror flag and swaps left and right justification so the text sits on the
    /// other side of its anchor. Justifications not listed, such as centered ones, only get the
    /// mirror flag toggled.
    /// </summary>
    void Reverse3DProfileTextEntity(ObjectId oid)
    {
        var dbt = (DBText)_docService.GetObject(oid, OpenMode.ForWrite, false);
        dbt.IsMirroredInX = !dbt.IsMirroredInX;
        switch (dbt.Justify)
        {
            // Left-justified text anchors on Position and other justifications on AlignmentPoint.
            // Copying Position into AlignmentPoint keeps the anchor in place when switching to
            // right, and the opposite case copies it back.
            case AttachmentPoint.BaseLeft:
                dbt.Justify = AttachmentPoint.BaseRight;
                dbt.AlignmentPoint = dbt.Position;
                break;

            case AttachmentPoint.BaseRight:
                dbt.Justify = AttachmentPoint.BaseLeft;
                dbt.Position = dbt.AlignmentPoint;
                break;

            case AttachmentPoint.MiddleLeft:
                dbt.Justify = AttachmentPoint.MiddleRight;
                break;

            case AttachmentPoint.MiddleRight:
                dbt.Justify = AttachmentPoint.MiddleLeft;
                break;

            case AttachmentPoint.TopLeft:
                dbt.Justify = AttachmentPoint.TopRight;
                break;

            case AttachmentPoint.TopRight:
                dbt.Justify = AttachmentPoint.TopLeft;
                break;

            case AttachmentPoint.BottomLeft:
                dbt.Justify = AttachmentPoint.BottomRight;
                break;

            case AttachmentPoint.BottomRight:
                dbt.Justify = AttachmentPoint.BottomLeft;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Mirrors the MText across a line parallel to world Y through the centre of its extents, so it
    /// flips in place. Example: extents (0,0,0) to (10,4,0) give a centre of (5,2,0) and a line to
    /// (5,12,0); only the line's direction matters. The Line3d is handed to the service's disposer.
    /// </summary>
    void Reverse3DProfileMTextEntity(ObjectId oid)
    {
        var mt = (MText)_docService.GetObject(oid, OpenMode.ForWrite, false);
        var entExtents = mt.GeometricExtents;
        // Adds the max corner as a vector to the min point and halves the result, giving the
        // midpoint, because two Point3d values can't be added directly.
        var entCenter = (entExtents.MinPoint + entExtents.MaxPoint.GetAsVector()) / 2;
        var mirrorLine = new Line3d(entCenter, entCenter + (Vector3d.YAxis * 10));
        _docService.ObjectDisposer.Add(mirrorLine);
        var mirrorMatrix = Matrix3d.Mirroring(mirrorLine);
        if (!mt.IsWriteEnabled) mt.UpgradeOpen();
        mt.TransformBy(mirrorMatrix);
    }




    #endregion StickLog Stuff



    /// <summary>
    /// Rebuilds the stick-log profile view for an alignment. Returns the displacement used to move
    /// the view back to its insert point, or null when no move was needed. Old profiles and the old
    /// diagram are removed before styles and the view are set up, and the elevation range is set
    /// only after all profiles exist so their extremes are known.
    /// </summary>
    public Matrix3d? CreateStickLogProfile(Point3d insertPoint, Alignment alignment, string profileViewName, double stationStart, double stationEnd, string topSurfaceName, StickLogConfiguration config, GeologyHatchStyleConfiguration hatchStyleConfig)
    {
        Matrix3d? retVal = null;

        // Seeds the elevation range from config; each profile created below can only widen it.
        double minElev = config.MinElev;
        double maxElev = config.MaxElev;

        _logger.LogMethod(MethodBase.GetCurrentMethod(), true);

        // The layer lookup returns a nullable id, and .Value throws if it has no value.
        ObjectId georLayerOid = _docService.GetLayerId("0").Value;


        #region Get Alignment

        _logger.LogInfo("GetAlignment(" + alignment.Name + ")");

        if (alignment == null)
        {
            return null;
        }


        #endregion Get Alignment



        ProfileView pView;

        _logger.LogInfo("Delete existing profiles");
        // Erases every profile on the alignment, not only stick-log ones, so the rebuild starts
        // from an empty set.
        foreach (var profileId in alignment.GetProfileIds())
        {
            profileId.GetObject(OpenMode.ForWrite, false).Erase();
        }

        // get the insertPoint from the profile view if it exists and then delete the stickLog profile.
        pView = _landServices.GetProfileView(alignment.Name, profileViewName);
        if (pView != null)
        {
            insertPoint = GetProfileViewInsertPoint(pView);
        }

        _logger.LogInfo("DeleteStickLogProfile");
        // Passing false keeps the profile view; only the diagram is removed.
        DeleteStickLogProfile(alignment.Name, profileViewName, false);

        _logger.LogInfo("DeleteOrphanedStickLogObjects");
        DeleteOrphanedStickLogObjects(alignment.Name, profileViewName);

        #region ProfileView Style

        _logger.LogInfo("GetProfileViewStyle(GM - Standard)");
        ProfileViewStyle overallStyle = _landServices.GetProfileViewStyle("GM - Standard");

        if (!overallStyle.IsWriteEnabled) overallStyle.UpgradeOpen();

        _logger.LogInfo("set the vertical exaggeration");
        // Sets the exaggeration on the shared "GM - Standard" view style, so every view that uses
        // this style changes too.
        overallStyle.GraphStyle.VerticalExaggeration = config.VerticalExaggeration;

        #endregion

        #region ProfileView Band

        #region ProfileView Min Max Elevations

        // create the profile view if it doesn't already exist
        if (pView == null)
        {
            _logger.LogInfo("");
            _logger.LogInfo("GetProfileViewBandSetStyle(GM - Standard)");
            ProfileViewBandSetStyle pViewbandStyle = _landServices.GetProfileViewBandSetStyle("GM - Standard");
            _logger.LogInfo("ProfileView.Create");
            ObjectId pViewId = ProfileView.Create(alignment.ObjectId, insertPoint, profileViewName, pViewbandStyle.ObjectId, overallStyle.ObjectId);

            _logger.LogInfo("get the new profile view");
            pView = (ProfileView)pViewId.GetObject(OpenMode.ForWrite, false);

        }

        // Each station limit is written only when it differs by more than 0.001, and writing it
        // switches the view to a user-specified range.
        if (Math.Abs(stationStart - pView.StationStart) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            pView.StationRangeMode = StationRangeType.UserSpecified;
            pView.StationStart = stationStart;
        }
        if (Math.Abs(stationEnd - pView.StationEnd) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            pView.StationRangeMode = StationRangeType.UserSpecified;
            pView.StationEnd = stationEnd;
        }

        #endregion

        #endregion

        #region Contours Profiles

        _logger.LogInfo("get tin surfaces");
        var stratumsAndTopSurface = _landServices.GetStratumAndLensSurfaces();

        #region Top Profile


        _logger.LogInfo("GetProfileLabelSetStyle(GM - Standard)");
        var lableStlye = _landServices.GetProfileLabelSetStyle("GM - Standard");

        var name = "GM - Top Surface";
        _logger.LogInfo("GetProfileStyle(" + name + ")");
        ProfileStyle landtopstyle = _landServices.GetProfileStyle(name);

        if (landtopstyle == null)
        {
            throw new System.Exception(_landServices.CreateMissingStyleErrorMessage("Profile", name));
        }

        // make this style the same color as the corressponding surface
        _logger.LogInfo("SetProfileStyleProperties");
        Autodesk.AutoCAD.Colors.Color landtopSurfaceColor = ((SurfaceStyle)_docService.GetObject(stratumsAndTopSurface.TopSurface.StyleId, OpenMode.ForRead, false)).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Color;
        SetProfileStyleProperties(landtopstyle, landtopSurfaceColor);

        _logger.LogInfo("Profile.CreateFromSurface(" + topSurfaceName);

        // The profile is named after topSurfaceName but sampled from the TopSurface returned by
        // GetStratumAndLensSurfaces; the name isn't used to find the surface.
        var ptpOID = Autodesk.Civil.DatabaseServices.Profile.CreateFromSurface(name: topSurfaceName, alignId: alignment.ObjectId, surfaceId: stratumsAndTopSurface.TopSurface.ObjectId, layerId: georLayerOid, profileStyleId: landtopstyle.ObjectId, labelSetStyleId: lableStlye.ObjectId);

        _logger.LogInfo("get the new top surface profile");
        var profile = (Profile)ptpOID.GetObject(OpenMode.ForWrite, false);
        minElev = profile.ElevationMin < minElev ? profile.ElevationMin : minElev;
        maxElev = profile.ElevationMax > maxElev ? profile.ElevationMax : maxElev;

        #endregion Top Profile

        #region Strat Profiles

        _logger.LogInfo("GetOrCreateHiddenProfileStyle");
        _landServices.GetHiddenProfileStyle();
        ProfileStyle hiddenstyle = _landServices.GetProfileStyle("GM - Hidden");

        // Each surface becomes a profile named after the surface and drawn with a style of the
        // same name, copied from "GM - Stratum Surface" when missing. These matching names let
        // DeleteOrphanedSurfaceProfilesAndStyles keep a style while its profile exists.
        var notIncludedStratSurfaces = stratumsAndTopSurface.GetFullStratumAndLensSurfaces();

        if (config.StratumProfiles)
        {
            _logger.LogInfo("creating stratum profiles");
            foreach (var surface in notIncludedStratSurfaces)
            {
                var stratumName = surface.Name;

                var surfaceName = stratumName;

                _logger.LogInfo("GetProfileStyle(" + surfaceName + ")");
                ProfileStyle surstyle = _landServices.GetProfileStyle(surfaceName);
                if (surstyle == null)
                {
                    _logger.LogInfo($"CopyProfileStyle(GM - Stratum Surface, {surfaceName})");
                    surstyle = _landServices.CopyProfileStyle("GM - Stratum Surface", surfaceName, true);
                }

                // make this style the same color as the corressponding surface
                _logger.LogInfo("SetProfileStyleProperties");
                Autodesk.AutoCAD.Colors.Color surfaceColor = ((SurfaceStyle)_docService.GetObject(surface.StyleId, OpenMode.ForRead, false)).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Color;

                _logger.LogInfo("SetProfileStyleProperties");
                SetProfileStyleProperties(surstyle, surfaceColor);

                // make the bottom profile hidden
                if (stratumName.EndsWith(" - Bottom"))
                {
                    _logger.LogInfo("set bottom profile hidden");
                    surstyle = hiddenstyle;
                }

                _logger.LogInfo("Profile.CreateFromSurface(" + stratumName + ")");
                ObjectId surprofileId = Autodesk.Civil.DatabaseServices.Profile.CreateFromSurface(stratumName, alignment.ObjectId, surface.ObjectId, georLayerOid, surstyle.ObjectId, lableStlye.ObjectId);

                _logger.LogInfo("get new surface profile");
                Profile surfaceProfile = (Profile)surprofileId.GetObject(OpenMode.ForRead, false);

                // A profile shorter than 1 drawing unit is erased and doesn't affect the elevation
                // range. Its style is erased as well when the name starts with "GM - Stratum - "
                // and isn't the template.
                if (surfaceProfile.Length < 1)
                {
                    _logger.LogInfo("delete surface profile if length is 0");
                    if (!surfaceProfile.IsWriteEnabled) surfaceProfile.UpgradeOpen();
                    surfaceProfile.Erase();

                    _logger.LogInfo("delete surface profile style if profile length is 0");
                    if (surstyle.Name.StartsWith("GM - Stratum - ") && surstyle.Name != "GM - Stratum Surface")
                    {
                        if (!surstyle.IsWriteEnabled) surstyle.UpgradeOpen();
                        surstyle.Erase();
                        surstyle.Dispose();
                    }
                }
                else
                {
                    minElev = surfaceProfile.ElevationMin < minElev ? surfaceProfile.ElevationMin : minElev;
                    maxElev = surfaceProfile.ElevationMax > maxElev ? surfaceProfile.ElevationMax : maxElev;
                }
            }
        }
        #endregion Strat Profile Creation

        #region SetProfileViewMinMax
        _logger.LogInfo("check profile min/max elevations");

        var currentProfileMin = pView.ElevationMin;
        var currentProfileMax = pView.ElevationMax;
        // The range changes when a profile goes beyond it, or when either limit is within 1 of
        // zero, which is treated as not yet set. Example: profiles span 42.3 to 87.6 and the view
        // 50 to 80, so min becomes floor(42.3) - 1 = 41 and max becomes ceil(87.6) + 1 = 89.
        if (minElev < currentProfileMin || maxElev > currentProfileMax || Math.Abs(currentProfileMin) < 1 || Math.Abs(currentProfileMax) < 1)
        {
            if (!pView.IsWriteEnabled)
                pView.UpgradeOpen();
            _logger.LogInfo("profileView.ElevationRangeMode");
            pView.ElevationRangeMode = ElevationRangeType.UserSpecified;

            _logger.LogInfo("adjust profile min/max elevations");
            if (minElev < currentProfileMin || Math.Abs(currentProfileMin) < 1)
            {
                // If the whole view lies below the new minimum, max is raised first so min is
                // never set above max. Example: view max 10 and minElev 100 give max 101, then min
                // 99.
                if (currentProfileMax < minElev)
                {
                    pView.ElevationMax = minElev + 1;
                }
                pView.ElevationMin = Math.Floor(minElev) - 1;
            }
            if (maxElev > currentProfileMax || Math.Abs(currentProfileMax) < 1)
            {
                pView.ElevationMax = Math.Ceiling(maxElev) + 1;
            }
        }
        #endregion SetProfileViewMinMax

        #endregion Contours Profiles

        #region Move ProfileView to insertPoint

        // The view's start point can shift as profiles and limits change; if it is more than 0.001
        // away from insertPoint, the view is moved back and that matrix is returned.
        var currentInsertPoint = GetProfileViewInsertPoint(pView);
        //The intended insert point could have changed with the addition of new surfaces and profiles
        var insertPointAdjustmentVector = currentInsertPoint.GetVectorTo(insertPoint);
        if (Math.Abs(insertPointAdjustmentVector.Length) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            var matrix = Matrix3d.Displacement(currentInsertPoint.GetVectorTo(insertPoint));
            retVal = matrix;
            pView.TransformBy(matrix);
        }

        #endregion Move ProfileView to insertPoint

        _logger.LogInfo("DeleteOrphanedSurfaceProfilesAndStyles");
        // Runs across every alignment in the drawing, not only this one.
        DeleteOrphanedSurfaceProfilesAndStyles();

        _logger.LogMethod(MethodBase.GetCurrentMethod(), false);
        return retVal;
    }

    /// <summary>
    /// Variant of CreateStickLogProfile that differs in three ways. The elevation range comes
    /// straight from config, with no floor/ceil padding and no widening from profiles, and is set
    /// before any profile exists. Surfaces are found by name in GetSurfaces. Profile and style
    /// names include the alignment and view names.
    /// </summary>
    public Matrix3d? CreateStickLogProfileTestVersion(Point3d insertPoint, Alignment alignment, string profileViewName, double stationStart, double stationEnd, string topSurfaceName, StickLogConfiguration config, GeologyHatchStyleConfiguration hatchStyleConfig)
    {
        Matrix3d? retVal = null;

        _logger.LogMethod(MethodBase.GetCurrentMethod(), true);

        ObjectId geologyLayerId = _docService.GetLayerId("0").Value;


        #region Get Alignment

        _logger.LogInfo("GetAlignment(" + alignment.Name + ")");

        if (alignment == null)
        {
            return null;
        }


        #endregion Get Alignment



        ProfileView pView;

        _logger.LogInfo("Delete existing profiles");
        foreach (var profileId in alignment.GetProfileIds())
        {
            profileId.GetObject(OpenMode.ForWrite, false).Erase();
        }

        // get the insertPoint from the profile view if it exists and then delete the stickLog profile.
        pView = _landServices.GetProfileView(alignment.Name, profileViewName);
        if (pView != null)
        {
            insertPoint = GetProfileViewInsertPoint(pView);
        }

        _logger.LogInfo("DeleteStickLogProfile");
        DeleteStickLogProfile(alignment.Name, profileViewName, false);

        _logger.LogInfo("DeleteOrphanedStickLogObjects");
        DeleteOrphanedStickLogObjects(alignment.Name, profileViewName);

        #region ProfileView Style

        _logger.LogInfo("GetProfileViewStyle(GM - Standard)");
        ProfileViewStyle overallStyle = _landServices.GetProfileViewStyle("GM - Standard");

        if (!overallStyle.IsWriteEnabled) overallStyle.UpgradeOpen();

        _logger.LogInfo("set the vertical exaggeration");
        overallStyle.GraphStyle.VerticalExaggeration = config.VerticalExaggeration;

        #endregion

        #region ProfileView Band

        // create the profile view if it doesn't already exist
        if (pView == null)
        {
            _logger.LogInfo("");
            _logger.LogInfo("GetProfileViewBandSetStyle(GM - Standard)");
            ProfileViewBandSetStyle pViewbandStyle = _landServices.GetProfileViewBandSetStyle("GM - Standard");
            _logger.LogInfo("ProfileView.Create");
            ObjectId pViewId = ProfileView.Create(alignment.ObjectId, insertPoint, profileViewName, pViewbandStyle.ObjectId, overallStyle.ObjectId);

            _logger.LogInfo("get the new profile view");
            pView = (ProfileView)pViewId.GetObject(OpenMode.ForWrite, false);

        }

        if (Math.Abs(stationStart - pView.StationStart) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            pView.StationRangeMode = StationRangeType.UserSpecified;
            pView.StationStart = stationStart;
        }
        if (Math.Abs(stationEnd - pView.StationEnd) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            pView.StationRangeMode = StationRangeType.UserSpecified;
            pView.StationEnd = stationEnd;
        }

        #region ProfileView Min Max Elevations

        _logger.LogInfo("check profile min/max elevations");

        var currentProfileMin = pView.ElevationMin;
        var currentProfileMax = pView.ElevationMax;
        // Same rule as the main method, but with config values used exactly. Example: config 40 to
        // 90 over a view spanning 50 to 80 sets min 40 and max 90.
        if (config.MinElev < currentProfileMin || config.MaxElev > currentProfileMax || Math.Abs(currentProfileMin) < 1 || Math.Abs(currentProfileMax) < 1)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            _logger.LogInfo("profileView.ElevationRangeMode");
            pView.ElevationRangeMode = ElevationRangeType.UserSpecified;

            _logger.LogInfo("adjust profile min/max elevations");
            if (config.MinElev < currentProfileMin || Math.Abs(currentProfileMin) < 1)
            {
                if (currentProfileMax < config.MinElev)
                {
                    pView.ElevationMax = config.MinElev + 1;
                }
                pView.ElevationMin = config.MinElev;
            }
            if (config.MaxElev > currentProfileMax || Math.Abs(currentProfileMax) < 1)
            {
                pView.ElevationMax = config.MaxElev;
            }
        }

        #endregion

        #endregion

        #region Contours Profiles

        _logger.LogInfo("get tin surfaces");
        TinSurface landSurface = null;
        var stratumAndLensSurfaces = new List<TinSurface>();
        // The surface named topSurfaceName becomes the top surface, and names starting with "GM -
        // Stratum - " become strata; other surfaces are ignored. If no surface has the top name,
        // landSurface stays null and reading its StyleId below throws.
        foreach (var surface in _landServices.GetSurfaces())
        {
            if (surface.Name == topSurfaceName)
            {
                landSurface = surface;
            }
            else if (surface.Name.StartsWith("GM - Stratum - "))
            {
                stratumAndLensSurfaces.Add(surface);
            }
        }

        #region Top Profile


        _logger.LogInfo("GetProfileLabelSetStyle(GM - Standard)");
        var lableStlye = _landServices.GetProfileLabelSetStyle("GM - Standard");

        var name = "GM - Top Surface";
        _logger.LogInfo("GetProfileStyle(" + name + ")");
        ProfileStyle landtopstyle = _landServices.GetProfileStyle(name);

        if (landtopstyle == null)
        {
            throw new System.Exception(_landServices.CreateMissingStyleErrorMessage("Profile", name));
        }

        // make this style the same color as the corressponding surface
        _logger.LogInfo("SetProfileStyleProperties");
        Autodesk.AutoCAD.Colors.Color landtopSurfaceColor = ((SurfaceStyle)_docService.GetObject(landSurface.StyleId, OpenMode.ForRead, false)).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Color;
        SetProfileStyleProperties(landtopstyle, landtopSurfaceColor);

        _logger.LogInfo("Profile.CreateFromSurface(" + topSurfaceName);

        // The top profile name joins the alignment, view and surface names, e.g. "A1 - PV1 - EG".
        var ptpOID = Autodesk.Civil.DatabaseServices.Profile.CreateFromSurface(name: $"{alignment.Name} - {profileViewName} - {topSurfaceName}", alignId: alignment.ObjectId, surfaceId: landSurface.ObjectId, layerId: geologyLayerId, profileStyleId: landtopstyle.ObjectId, labelSetStyleId: lableStlye.ObjectId);

        _logger.LogInfo("get the new top surface profile");
        _ = (Profile)ptpOID.GetObject(OpenMode.ForWrite, false);

        #endregion Top Profile

        _logger.LogInfo("GetOrCreateHiddenProfileStyle");
        _landServices.GetHiddenProfileStyle();
        ProfileStyle hiddenstyle = _landServices.GetProfileStyle("GM - Hidden");

        var notIncludedStratSurfaces = stratumAndLensSurfaces;



        if (config.StratumProfiles)
        {
            _logger.LogInfo("creating stratum profiles");
            foreach (var surface in notIncludedStratSurfaces)
            {
                var surfaceName = surface.Name;

                // Example: "A1 ~ PV1 ~ GM - Stratum - Sand". The style gets the same name, so each
                // view has its own stratum styles.
                var stratumName = $"{alignment.Name} ~ {profileViewName} ~ {surfaceName}";

                _logger.LogInfo("GetProfileStyle(" + stratumName + ")");
                ProfileStyle surstyle = _landServices.GetProfileStyle(stratumName);
                if (surstyle == null)
                {
                    _logger.LogInfo($"CopyProfileStyle(GM - Stratum Surface, {stratumName})");
                    surstyle = _landServices.CopyProfileStyle("GM - Stratum Surface", stratumName, true);
                }

                // make this style the same color as the corressponding surface
                _logger.LogInfo("SetProfileStyleProperties");
                Autodesk.AutoCAD.Colors.Color surfaceColor = ((SurfaceStyle)_docService.GetObject(surface.StyleId, OpenMode.ForRead, false)).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Color;

                _logger.LogInfo("SetProfileStyleProperties");
                SetProfileStyleProperties(surstyle, surfaceColor);

                // make the bottom profile hidden
                if (surfaceName.EndsWith(" - Bottom"))
                {
                    _logger.LogInfo("set bottom profile hidden");
                    surstyle = hiddenstyle;
                }

                _logger.LogInfo("Profile.CreateFromSurface(" + stratumName + ")");
                ObjectId surprofileId = Autodesk.Civil.DatabaseServices.Profile.CreateFromSurface(stratumName, alignment.ObjectId, surface.ObjectId, geologyLayerId, surstyle.ObjectId, lableStlye.ObjectId);

                _logger.LogInfo("get new surface profile");
                Profile surfaceProfile = (Profile)surprofileId.GetObject(OpenMode.ForRead, false);

                if (surfaceProfile.Length < 1)
                {
                    _logger.LogInfo("delete surface profile if length is 0");
                    if (!surfaceProfile.IsWriteEnabled) surfaceProfile.UpgradeOpen();
                    surfaceProfile.Erase();

                    _logger.LogInfo("delete surface profile style if profile length is 0");
                    // Only a style named exactly like the profile is erased; for a bottom surface
                    // the hidden style is in use, so its named copy stays.
                    if (surstyle.Name == stratumName)
                    {
                        if (!surstyle.IsWriteEnabled) surstyle.UpgradeOpen();
                        surstyle.Erase();
                        surstyle.Dispose();
                    }
                }
            }
        }

        #region Move ProfileView to insertPoint

        var currentInsertPoint = GetProfileViewInsertPoint(pView);
        //The intended insert point could have changed with the addition of new surfaces and profiles
        var insertPointAdjustmentVector = currentInsertPoint.GetVectorTo(insertPoint);
        if (Math.Abs(insertPointAdjustmentVector.Length) > 0.001)
        {
            if (!pView.IsWriteEnabled) pView.UpgradeOpen();
            var matrix = Matrix3d.Displacement(currentInsertPoint.GetVectorTo(insertPoint));
            retVal = matrix;
            pView.TransformBy(matrix);
        }

        #endregion Move ProfileView to insertPoint

        #endregion Contours Profiles

        _logger.LogInfo("DeleteOrphanedSurfaceProfilesAndStyles");
        DeleteOrphanedSurfaceProfilesAndStyles();

        _logger.LogMethod(MethodBase.GetCurrentMethod(), false);
        return retVal;
    }

    /// <summary>
    /// Makes two passes over the whole drawing. The first erases every profile shorter than 1 on
    /// any alignment and collects the names of the rest. The second erases each profile style whose
    /// name starts with "GM - Stratum - " and matches none of those profile names. A style is kept
    /// by a name match with a profile, not by a profile actually using it. Style names containing
    /// "~" don't start with the prefix unless the alignment name does, so this pass leaves them
    /// alone.
    /// </summary>
    public void DeleteOrphanedSurfaceProfilesAndStyles()
    {
        var usedStyleNames = new List<string>();
        foreach (var alKvp in _landServices.GetAlignmentLookup())
        {
            foreach (var pId in alKvp.Value.GetProfileIds())
            {
                Profile pro = (Profile)pId.GetObject(OpenMode.ForRead, false);
                if (pro.Length < 1)
                {
                    if (!pro.IsWriteEnabled) pro.UpgradeOpen();
                    pro.Erase();
                }
                else if (!usedStyleNames.Contains(pro.Name))
                {
                    usedStyleNames.Add(pro.Name);
                }
            }
        }

        foreach (var style in _landServices.GetProfileStyles())
        {
            if (style.Name.StartsWith("GM - Stratum - ") && !usedStyleNames.Contains(style.Name))
            {
                if (!style.IsWriteEnabled) style.UpgradeOpen();
                style.Erase();
            }
        }
        
    }

    /// <summary>
    /// Shows the profile line and its extension in the given colour, and hides the 3D chain and the
    /// profile markers; the chain is still given the colour.
    /// </summary>
    void SetProfileStyleProperties(ProfileStyle profileStyle, Autodesk.AutoCAD.Colors.Color color)
    {
        if (!profileStyle.IsWriteEnabled) profileStyle.UpgradeOpen();

        DisplayStyle lineDisplayStyle = profileStyle.GetDisplayStyleProfile(ProfileDisplayStyleProfileType.Line);
        lineDisplayStyle.Visible = true;
        lineDisplayStyle.Color = color;

        DisplayStyle lineExtensionDisplayStyle = profileStyle.GetDisplayStyleProfile(ProfileDisplayStyleProfileType.LineExtension);
        lineExtensionDisplayStyle.Visible = true;
        lineExtensionDisplayStyle.Color = color;

        DisplayStyle chain3DDisplayStyle = profileStyle.GetChain3DDisplayStyleModel();
        chain3DDisplayStyle.Visible = false;
        chain3DDisplayStyle.Color = color;

        DisplayStyle markerDisplayStyle = profileStyle.GetProfileMarkerDisplayStyleSection();
        markerDisplayStyle.Visible = false;
    }

    #endregion Public Methods
}
