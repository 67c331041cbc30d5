/*
 * Stores the plug-in's settings in the drawing as text Xrecords, kept in a dictionary named
 * GM_ApplicationSettings inside an MDESK dictionary in the named objects dictionary.
 * GetApplicationSettings starts from a default settings object and creates both dictionaries when
 * they are missing. For each section it reads a boolean "saved" flag, and only when that flag is
 * true does it read the section's keys through getters that parse the stored text.
 * SaveApplicationSettings writes one section per call: that section's flag and its values. It
 * writes nothing unless the dictionaries already exist, so settings must be read from a document
 * before they can be saved to it. EraseApplicationSettings erases the MDESK dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.CADServices.ApplicationSettings;
using System.Linq;
using Belretec.Dalretro.CADServices.Lensing;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Holds no settings of its own; every call goes to the drawing database, so each read builds a
    /// fresh settings object from what is stored at that moment.
    /// </summary>
    public class ApplicationSettingsRepository
    {
        /// <summary>
        /// Supplies the metric flag, the document whose database GetApplicationSettings and
        /// EraseApplicationSettings work on, the registration of new dictionaries, and the
        /// transaction that new Xrecords join on save.
        /// </summary>
        private AcadDocumentService _docService;

        public ApplicationSettingsRepository(AcadDocumentService docService) 
        {
            _docService = docService;
        }

        /// <summary>
        /// Returns defaults overlaid with stored values. A section is loaded only when its "saved"
        /// flag parses as true, so sections never saved keep their constructor values. As a side
        /// effect, a first read in a drawing adds the empty MDESK and GM_ApplicationSettings
        /// dictionaries.
        /// </summary>
        public IApplicationSettings GetApplicationSettings()
        {
            // Reused for every getter result. For the bool, double and DateTime getters, null
            // means the key is missing or its text did not parse, and the property then keeps its
            // current value.
            object? outObj;

            // Every property not overwritten below keeps the value this constructor gives it, and
            // the constructor receives the drawing's metric flag.
            var applicationSettings = new ApplicationSettings.ApplicationSettings(_docService.GetIsMetric());
            // The lock is taken on the active document, while the database read below belongs to
            // _docService.AcadDoc, so the two are expected to be the same document.
            using (var docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Opened for write because MDESK may have to be added to it below.
                DBDictionary manDict = (DBDictionary)_docService.AcadDoc.Database.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);
                DBDictionary? mDeskDict = null;

                if (manDict.Contains("MDESK"))
                    mDeskDict = (DBDictionary)manDict.GetAt("MDESK").GetObject(OpenMode.ForWrite);
                else
                {
                    // A new dictionary is first attached to its owner with SetAt and then
                    // registered through _docService. This is how even a read leaves MDESK in the
                    // drawing, which SaveApplicationSettings requires.
                    mDeskDict = new DBDictionary();
                    manDict.SetAt("MDESK", mDeskDict);
                    _docService.AddNewlyCreatedDBObject(mDeskDict, true);
                }

                DBDictionary? geotechSettingsDict = null;

                // Every key of every section lives flat in this one dictionary, so key texts must
                // be unique across sections.
                if (mDeskDict.Contains("GM_ApplicationSettings"))
                    geotechSettingsDict = (DBDictionary)mDeskDict.GetAt("GM_ApplicationSettings").GetObject(OpenMode.ForWrite);
                else
                {
                    geotechSettingsDict = new DBDictionary();
                    mDeskDict.SetAt("GM_ApplicationSettings", geotechSettingsDict);
                    _docService.AddNewlyCreatedDBObject(geotechSettingsDict, true);
                }

                // A missing flag or text that does not parse as a bool gives null, so the flag
                // keeps its default and the whole section is skipped.
                outObj = GetBool(geotechSettingsDict, "IsManageDataSettingsSaved");
                if (outObj != null) applicationSettings.IsManageDataSettingsSaved = (bool)outObj;
                if (applicationSettings.IsManageDataSettingsSaved)
                {
                    // GetString returns an empty string, never null, for a missing key, so this
                    // null test always passes. A ProjectId that was never saved is read back as an
                    // empty string.
                    outObj = GetString(geotechSettingsDict, "ProjectId");
                    if (outObj != null) applicationSettings.ProjectId = (string)outObj;

                    // Assigned without a check: a missing key yields an empty list, which replaces
                    // the constructor's list.
                    applicationSettings.SelectedLocationTypes = GetList(geotechSettingsDict, "SelectedLocationTypes");

                    outObj = GetBool(geotechSettingsDict, "BeginDateChecked");
                    if (outObj != null) applicationSettings.BeginDateChecked = (bool)outObj;

                    // SaveValue stored DateTime.ToString() text in the current culture's default
                    // format, which has no fractional seconds. A saved date therefore comes back
                    // accurate only to the second.
                    outObj = GetDateTime(geotechSettingsDict, "BeginDate");
                    if (outObj != null) applicationSettings.BeginDate = (DateTime)outObj;

                    outObj = GetBool(geotechSettingsDict, "EndDateChecked");
                    if (outObj != null) applicationSettings.EndDateChecked = (bool)outObj;

                    outObj = GetDateTime(geotechSettingsDict, "EndDate");
                    if (outObj != null) applicationSettings.EndDate = (DateTime)outObj;

                    outObj = GetBool(geotechSettingsDict, "MinimumDepthChecked");
                    if (outObj != null) applicationSettings.MinimumDepthChecked = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "MinimumDepth");
                    if (outObj != null) applicationSettings.MinimumDepth = (double)outObj;

                    // SaveValue writes an empty string for a null handle, and this maps it back.
                    // Saving null gives "", which is read as null. Saving a handle text gives the
                    // same text back. A missing key also gives "", and so null.
                    outObj = GetString(geotechSettingsDict, "PolylineBoundaryHandle");
                    if (outObj.ToString() == "") applicationSettings.PolylineBoundaryHandle = null;
                    else applicationSettings.PolylineBoundaryHandle = (string)outObj;

                    outObj = GetBool(geotechSettingsDict, "UsePolylineBoundary");
                    if (outObj != null) applicationSettings.UsePolylineBoundary = (bool)outObj;
                }

                // Read regardless of the manage-data flag; each section is gated only by its own
                // flag.
                outObj = GetBool(geotechSettingsDict, "IsBuildSurfacesSettingsSaved");
                if (outObj != null) applicationSettings.IsBuildSurfacesSettingsSaved = (bool)outObj;
                
                if (applicationSettings.IsBuildSurfacesSettingsSaved)
                {
                    // The key text is singular while the property name is plural.
                    // SaveApplicationSettings writes the same singular key, so both sides must be
                    // changed together.
                    outObj = GetString(geotechSettingsDict, "StratumSurfaceGeologyField");
                    if (outObj != null) applicationSettings.StratumSurfacesGeologyField = (string)outObj;

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesDynamicDifferential");
                    if (outObj != null) applicationSettings.StratumSurfacesDynamicDifferential = (bool)outObj;

                    // The existing-ground name is saved under the StratumSurfacesTopSurfaceName
                    // key. Only when that key is empty or missing is the
                    // StratumSurfacesExistingGroundSurfaceName key tried, a key that
                    // SaveApplicationSettings does not write.
                    outObj = GetString(geotechSettingsDict, "StratumSurfacesTopSurfaceName");
                    if (!string.IsNullOrEmpty((string)outObj)) applicationSettings.StratumSurfacesExistingGroundSurfaceName = (string)outObj;
                    else
                    {
                        outObj = GetString(geotechSettingsDict, "StratumSurfacesExistingGroundSurfaceName");
                        if (outObj != null) applicationSettings.StratumSurfacesExistingGroundSurfaceName = (string)outObj;
                    }

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesTrimEdgeTriangles");
                    if (outObj != null) applicationSettings.StratumSurfacesTrimEdgeTriangles = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesEdgeTrianglesUseTrimmedMean");
                    if (outObj != null) applicationSettings.StratumSurfacesEdgeTrianglesUseTrimmedMean = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StratumSurfacesEdgeTrianglesTrimmedMeanPercent");
                    if (outObj != null) applicationSettings.StratumSurfacesEdgeTrianglesTrimmedMeanPercent = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StratumSurfacesEdgeTrianglesMaximumLength");
                    if (outObj != null) applicationSettings.StratumSurfacesEdgeTrianglesMaximumLength = (double)outObj;

                    // Enums are saved as their member names. Stored "Depth" parses back to
                    // MatchStrataMethod.Depth. A missing key, empty text or an unknown name such
                    // as "Foo" falls to Depth. Enum.TryParse also accepts numeric text such as
                    // "1".
                    outObj = GetString(geotechSettingsDict, "StratumSurfacesMatchStrataBy");
                    if (outObj != null && Enum.TryParse((string)outObj, out MatchStrataMethod matchStrataMethod))
                        applicationSettings.StratumSurfacesMatchStrataBy = matchStrataMethod;
                    else
                        applicationSettings.StratumSurfacesMatchStrataBy = MatchStrataMethod.Depth;

                    outObj = GetDouble(geotechSettingsDict, "StratumSurfacesLensExtensionPercent");
                    if (outObj != null) applicationSettings.StratumSurfacesLensExtensionPercent = (double)outObj;

                    // The insert and extension calculations share one enum type but fall back to
                    // different members: CopyStratumDepth here, CopyStratumElevation for the
                    // extension setting below.
                    outObj = GetString(geotechSettingsDict, "StratumSurfacesInsertNodeElevationCalculation");
                    if (outObj != null && Enum.TryParse((string)outObj, out NodeElevationCalculationMethod insertNodeElevationCalculation))
                        applicationSettings.StratumSurfacesInsertNodeElevationCalculation = insertNodeElevationCalculation;
                    else
                        applicationSettings.StratumSurfacesInsertNodeElevationCalculation = NodeElevationCalculationMethod.CopyStratumDepth;

                    outObj = GetString(geotechSettingsDict, "StratumSurfacesExtensionNodeElevationCalculation");
                    if (outObj != null && Enum.TryParse((string)outObj, out NodeElevationCalculationMethod extensionNodeElevationCalculation))
                        applicationSettings.StratumSurfacesExtensionNodeElevationCalculation = extensionNodeElevationCalculation;
                    else
                        applicationSettings.StratumSurfacesExtensionNodeElevationCalculation = NodeElevationCalculationMethod.CopyStratumElevation;

                    outObj = GetString(geotechSettingsDict, "StratumSurfacesExtensionPointDistanceMethod");
                    // Unparsable or missing text selects Relative.
                    if (outObj != null && Enum.TryParse((string)outObj, out ExtensionPointDistanceType extensionPointDistanceMethod))
                        applicationSettings.StratumSurfacesExtensionPointDistanceMethod = extensionPointDistanceMethod;
                    else
                        applicationSettings.StratumSurfacesExtensionPointDistanceMethod = ExtensionPointDistanceType.Relative;

                    outObj = GetDouble(geotechSettingsDict, "StratumSurfacesExtensionPointDistance");
                    if (outObj != null) applicationSettings.StratumSurfacesExtensionPointDistance = (double)outObj;

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesShowLensPolylines");
                    if (outObj != null) applicationSettings.StratumSurfacesShowLensPolylines = (bool)outObj;

                    outObj = GetString(geotechSettingsDict, "StratumSurfacesLensBoundaryPolylineType");
                    // Unparsable or missing text selects Polyline2d.
                    if (outObj != null && Enum.TryParse((string)outObj, out LensBoundaryPolylineType lensBoundaryPolylineType))
                        applicationSettings.StratumSurfacesLensBoundaryPolylineType = lensBoundaryPolylineType;
                    else
                        applicationSettings.StratumSurfacesLensBoundaryPolylineType = LensBoundaryPolylineType.Polyline2d;

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesBuildTopSurface");
                    if (outObj != null) applicationSettings.StratumSurfacesBuildTopSurface = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "StratumSurfacesBuildStratumSurfaces");
                    if (outObj != null) applicationSettings.StratumSurfacesBuildStratumSurfaces = (bool)outObj;
                }

                // This section has no values of its own; only the flag is stored and read.
                outObj = GetBool(geotechSettingsDict, "IsStratumSurfaceDisplaySettingsSaved");
                if (outObj != null) applicationSettings.IsStratumSurfaceDisplaySettingsSaved = (bool)outObj;

                outObj = GetBool(geotechSettingsDict, "IsSubsurfaceProfilesSettingsSaved");
                if (outObj != null) applicationSettings.IsSubsurfaceProfilesSettingsSaved = (bool)outObj;
                
                // The values in this block go mostly into the nested ProfileStickLogSettings
                // object, under keys without a section prefix.
                if (applicationSettings.IsSubsurfaceProfilesSettingsSaved)
                {
                    outObj = GetString(geotechSettingsDict, "AlignmentName");
                    if (outObj != null) applicationSettings.AlignmentName = (string)outObj;

                    outObj = GetString(geotechSettingsDict, "ProfileViewName");
                    if (outObj != null) applicationSettings.ProfileViewName = (string)outObj;

                    outObj = GetString(geotechSettingsDict, "TopSurfaceName");
                    if (outObj != null) applicationSettings.TopSurfaceName = (string)outObj;

                    outObj = GetBool(geotechSettingsDict, "GridLinesVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.GridLinesVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "WaterContentVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.WaterContentVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "SampleTypeVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.SampleTypeVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "BlowCountVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.BlowCountVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "NValueVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.NValueVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "SampleCodesVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.SampleCodesVisible = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "AxisTickLabelHeight");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.AxisTickLabelHeight = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "AxisTickLength");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.AxisTickLength = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "AxisSpacing");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.AxisSpacing = (double)outObj;

                    // Always assigned, even when the key is missing. Empty text or "Left" gives
                    // Left, and any other text, including "Right", gives Right.
                    applicationSettings.ProfileStickLogSettings.AxisLocation = GetLeftRight(geotechSettingsDict, "AxisLocation");

                    outObj = GetBool(geotechSettingsDict, "DisplayOther");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.DisplayOther = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "DisplayST");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.DisplayST = (bool)outObj;

                    outObj = GetString(geotechSettingsDict, "ProfileGeologyField");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.ProfileGeologyField = (string)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLogWidth");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.StickLogWidth = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLogLabelHeight");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.StickLogLabelHeight = (double)outObj;

                    outObj = GetBool(geotechSettingsDict, "LocationLabelVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.LocationLabelVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "LocationLineVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.LocationLineVisible = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "LocationLineWidth");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.LocationLineWidth = (double)outObj;

                    outObj = GetString(geotechSettingsDict, "LocationLineColor");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.LocationLineColor = (string)outObj;

                    // Always assigned. Missing text maps to Stratum through GetStratumType.
                    applicationSettings.ProfileStickLogSettings.StratumType = GetStratumType(geotechSettingsDict, "StratumType");

                    outObj = GetBool(geotechSettingsDict, "SolidFilledStrata");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.SolidFilledStrata = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "MaterialSymbolVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialSymbolVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "MaterialColorVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialColorVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "WaterTableLevelVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.WaterTableLevelVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "MaterialNameVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialNameVisible = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "MaterialLabelHeight");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialLabelHeight = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "MaterialLabelSpace");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialLabelSpace = (double)outObj;
                    
                    outObj = GetBool(geotechSettingsDict, "MaterialDepthVisible");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.MaterialDepthVisible = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "DisplayStratumProfiles");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.DisplayStratumProfiles = (bool)outObj;

                    outObj = GetBool(geotechSettingsDict, "DisplayWaterTableProfile");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.DisplayWaterTableProfile = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "VerticalExaggeration");
                    if (outObj != null) applicationSettings.ProfileStickLogSettings.VerticalExaggeration = (double)outObj;

                    // Always assigned. Only the exact text "RightToLeft" selects RightToLeft, and
                    // anything else, missing included, gives LeftToRight.
                    applicationSettings.ProfileStickLogSettings.DiagramDirection = GetDiagramDirection(geotechSettingsDict, "DiagramDirection");
                }

                outObj = GetBool(geotechSettingsDict, "IsBorehole3DSettingsSaved");
                if (outObj != null) applicationSettings.IsBorehole3DSettingsSaved = (bool)outObj;

                if (applicationSettings.IsBorehole3DSettingsSaved)
                {
                    outObj = GetString(geotechSettingsDict, "Borehole3DGeologyField");
                    if (outObj != null) applicationSettings.Borehole3DGeologyField = (string)outObj;

                    outObj = GetDouble(geotechSettingsDict, "Borehole3DLabelHeight");
                    if (outObj != null) applicationSettings.Borehole3DLabelHeight = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "Borehole3DDiameter");
                    if (outObj != null) applicationSettings.Borehole3DDiameter = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "Borehole3DVerticalExaggeration");
                    if (outObj != null) applicationSettings.Borehole3DVerticalExaggeration = (double)outObj;
                }

                // Keys here carry a "StickLog2D_" prefix because the same dictionary also holds
                // the profile section's unprefixed keys, such as VerticalExaggeration.
                outObj = GetBool(geotechSettingsDict, "IsStickLog2DSettingsSaved");
                if (outObj != null) applicationSettings.IsStickLog2DSettingsSaved = (bool)outObj;

                if (applicationSettings.IsStickLog2DSettingsSaved)
                {
                    outObj = GetString(geotechSettingsDict, "StickLog2D_GeologyField");
                    if (outObj != null) applicationSettings.StickLog2DSettings.GeologyField = (string)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLog2D_Width");
                    if (outObj != null) applicationSettings.StickLog2DSettings.Width = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLog2D_VerticalExaggeration");
                    if (outObj != null) applicationSettings.StickLog2DSettings.VerticalExaggeration = (double)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLog2D_Rotation");
                    if (outObj != null) applicationSettings.StickLog2DSettings.Rotation = (double)outObj;

                    outObj = GetBool(geotechSettingsDict, "StickLog2D_DepthLabelVisible");
                    if (outObj != null) applicationSettings.StickLog2DSettings.DepthLabelVisible = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLog2D_DepthLabelHeight");
                    if (outObj != null) applicationSettings.StickLog2DSettings.DepthLabelHeight = (double)outObj;

                    outObj = GetBool(geotechSettingsDict, "StickLog2D_GeologyLabelVisible");
                    if (outObj != null) applicationSettings.StickLog2DSettings.GeologyLabelVisible = (bool)outObj;

                    outObj = GetDouble(geotechSettingsDict, "StickLog2D_GeologyLabelHeight");
                    if (outObj != null) applicationSettings.StickLog2DSettings.GeologyLabelHeight = (double)outObj;
                }
            }

            // Returned after the lock is released. The object holds only copies of the parsed
            // values, not database objects.
            return applicationSettings;
        }

        /// <summary>
        /// Writes only the section chosen by settingsToSave, marking it saved so that the next read
        /// loads it. Other sections' Xrecords are left as they are. Assumes MDESK and its
        /// GM_ApplicationSettings dictionary already exist in the target drawing.
        /// </summary>
        public void SaveApplicationSettings(IApplicationSettings appSettings, Autodesk.AutoCAD.ApplicationServices.Document documentToSaveTo, SettingsType settingsToSave)
        {
            // A missing document or database makes the call a silent no-op.
            if (documentToSaveTo == null || documentToSaveTo.Database == null) { return; }

            // The document is locked only when it is not already locked. Otherwise the using
            // variable is null, nothing is disposed at the end, and the caller's lock stays in
            // force.
            using var saveLock = documentToSaveTo.LockMode() == Autodesk.AutoCAD.ApplicationServices.DocumentLockMode.NotLocked ? documentToSaveTo.LockDocument() : null;

            ObjectId nameObjDictId = documentToSaveTo.Database.NamedObjectsDictionaryId;
            _docService.GetObject(nameObjDictId, OpenMode.ForRead, false); //this is needed to get around the AutoCAD static lifetime flaw
            // Read mode is enough here because the dictionary is only searched, never changed.
            using (DBDictionary manDict = (DBDictionary)documentToSaveTo.Database.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead))
            {
                // Without MDESK nothing is written, not even the section flag, so a later read
                // still ignores this section.
                if (!manDict.Contains("MDESK")) { return; }
                ObjectId mDeskDictId = manDict.GetAt("MDESK");
                // MDESK is only searched, while the settings dictionary is opened for write
                // because GetSetXRecord may add new Xrecord entries to it.
                using (DBDictionary mDeskDict = (DBDictionary)mDeskDictId.GetObject(OpenMode.ForRead))
                using (DBDictionary geoSettingsDict = (DBDictionary)mDeskDict.GetAt("GM_ApplicationSettings").GetObject(OpenMode.ForWrite))
                {
                    // Any Xrecord created below is registered with _docService's transaction, even
                    // when documentToSaveTo is another document.
                    Transaction trans = _docService.Transaction; 

                    // Each case writes its flag first and then the values the matching block of
                    // GetApplicationSettings reads. The key texts must match that block exactly.
                    switch (settingsToSave)
                    {
                        case SettingsType.ManageData:
                            // Writing the flag as true is what makes GetApplicationSettings load
                            // this block later; values without the flag would be ignored.
                            SaveValue(trans, geoSettingsDict, "IsManageDataSettingsSaved", true);
                            SaveValue(trans, geoSettingsDict, "ProjectId", appSettings.ProjectId);
                            // Replaces the whole stored list, so items removed from the list do
                            // not linger.
                            SaveList(trans, geoSettingsDict, "SelectedLocationTypes", appSettings.SelectedLocationTypes);
                            SaveValue(trans, geoSettingsDict, "BeginDateChecked", appSettings.BeginDateChecked);
                            SaveValue(trans, geoSettingsDict, "BeginDate", appSettings.BeginDate);
                            SaveValue(trans, geoSettingsDict, "EndDateChecked", appSettings.EndDateChecked);
                            SaveValue(trans, geoSettingsDict, "EndDate", appSettings.EndDate);
                            SaveValue(trans, geoSettingsDict, "MinimumDepthChecked", appSettings.MinimumDepthChecked);
                            SaveValue(trans, geoSettingsDict, "MinimumDepth", appSettings.MinimumDepth);
                            // A null handle is stored as an empty string, which the reader turns
                            // back into null.
                            SaveValue(trans, geoSettingsDict, "PolylineBoundaryHandle", appSettings.PolylineBoundaryHandle);
                            SaveValue(trans, geoSettingsDict, "UsePolylineBoundary", appSettings.UsePolylineBoundary);
                            break;
                        case SettingsType.BuildSurfaces:
                            SaveValue(trans, geoSettingsDict, "IsBuildSurfacesSettingsSaved", true);
                            SaveValue(trans, geoSettingsDict, "StratumSurfaceGeologyField", appSettings.StratumSurfacesGeologyField);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesDynamicDifferential", appSettings.StratumSurfacesDynamicDifferential);
                            // The existing-ground surface name goes under the
                            // StratumSurfacesTopSurfaceName key, the key the reader tries first.
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesTopSurfaceName", appSettings.StratumSurfacesExistingGroundSurfaceName);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesTrimEdgeTriangles", appSettings.StratumSurfacesTrimEdgeTriangles);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesEdgeTrianglesUseTrimmedMean", appSettings.StratumSurfacesEdgeTrianglesUseTrimmedMean);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesEdgeTrianglesTrimmedMeanPercent", appSettings.StratumSurfacesEdgeTrianglesTrimmedMeanPercent);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesEdgeTrianglesMaximumLength", appSettings.StratumSurfacesEdgeTrianglesMaximumLength);
                            // Enum values pass through value.ToString(), so the member name is
                            // stored. Renaming an enum member makes old drawings fall back to the
                            // reader's default.
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesMatchStrataBy", appSettings.StratumSurfacesMatchStrataBy);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesLensExtensionPercent", appSettings.StratumSurfacesLensExtensionPercent);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesInsertNodeElevationCalculation", appSettings.StratumSurfacesInsertNodeElevationCalculation);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesExtensionNodeElevationCalculation", appSettings.StratumSurfacesExtensionNodeElevationCalculation);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesExtensionPointDistanceMethod", appSettings.StratumSurfacesExtensionPointDistanceMethod);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesExtensionPointDistance", appSettings.StratumSurfacesExtensionPointDistance);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesShowLensPolylines", appSettings.StratumSurfacesShowLensPolylines);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesLensBoundaryPolylineType", appSettings.StratumSurfacesLensBoundaryPolylineType);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesBuildTopSurface", appSettings.StratumSurfacesBuildTopSurface);
                            SaveValue(trans, geoSettingsDict, "StratumSurfacesBuildStratumSurfaces", appSettings.StratumSurfacesBuildStratumSurfaces);
                            break;
                        case SettingsType.StratumSurfaceDisplay:
                            // Only the flag is saved for this section.
                            SaveValue(trans, geoSettingsDict, "IsStratumSurfaceDisplaySettingsSaved", true);
                            break;
                        case SettingsType.SubsurfaceProfiles:
                            SaveValue(trans, geoSettingsDict, "IsSubsurfaceProfilesSettingsSaved", true);
                            SaveValue(trans, geoSettingsDict, "AlignmentName", appSettings.AlignmentName);
                            SaveValue(trans, geoSettingsDict, "ProfileViewName", appSettings.ProfileViewName);
                            SaveValue(trans, geoSettingsDict, "TopSurfaceName", appSettings.TopSurfaceName);
                            SaveValue(trans, geoSettingsDict, "GridLinesVisible", appSettings.ProfileStickLogSettings.GridLinesVisible);
                            SaveValue(trans, geoSettingsDict, "WaterContentVisible", appSettings.ProfileStickLogSettings.WaterContentVisible);
                            SaveValue(trans, geoSettingsDict, "SampleTypeVisible", appSettings.ProfileStickLogSettings.SampleTypeVisible);
                            SaveValue(trans, geoSettingsDict, "BlowCountVisible", appSettings.ProfileStickLogSettings.BlowCountVisible);
                            SaveValue(trans, geoSettingsDict, "NValueVisible", appSettings.ProfileStickLogSettings.NValueVisible);
                            SaveValue(trans, geoSettingsDict, "SampleCodesVisible", appSettings.ProfileStickLogSettings.SampleCodesVisible);
                            SaveValue(trans, geoSettingsDict, "AxisTickLabelHeight", appSettings.ProfileStickLogSettings.AxisTickLabelHeight);
                            SaveValue(trans, geoSettingsDict, "AxisTickLength", appSettings.ProfileStickLogSettings.AxisTickLength);
                            SaveValue(trans, geoSettingsDict, "AxisSpacing", appSettings.ProfileStickLogSettings.AxisSpacing);
                            // Stored through ToString(). The reader treats only "" or "Left" as
                            // Left.
                            SaveValue(trans, geoSettingsDict, "AxisLocation", appSettings.ProfileStickLogSettings.AxisLocation);
                            SaveValue(trans, geoSettingsDict, "DisplayST", appSettings.ProfileStickLogSettings.DisplayST);
                            SaveValue(trans, geoSettingsDict, "DisplayOther", appSettings.ProfileStickLogSettings.DisplayOther);
                            SaveValue(trans, geoSettingsDict, "ProfileGeologyField", appSettings.ProfileStickLogSettings.ProfileGeologyField);
                            SaveValue(trans, geoSettingsDict, "StickLogWidth", appSettings.ProfileStickLogSettings.StickLogWidth);
                            SaveValue(trans, geoSettingsDict, "StickLogLabelHeight", appSettings.ProfileStickLogSettings.StickLogLabelHeight);
                            SaveValue(trans, geoSettingsDict, "LocationLabelVisible", appSettings.ProfileStickLogSettings.LocationLabelVisible);
                            SaveValue(trans, geoSettingsDict, "LocationLineVisible", appSettings.ProfileStickLogSettings.LocationLineVisible);
                            SaveValue(trans, geoSettingsDict, "LocationLineWidth", appSettings.ProfileStickLogSettings.LocationLineWidth);
                            SaveValue(trans, geoSettingsDict, "LocationLineColor", appSettings.ProfileStickLogSettings.LocationLineColor);
                            SaveValue(trans, geoSettingsDict, "ProfileGeologyField", appSettings.ProfileStickLogSettings.ProfileGeologyField);
                            // Stored as the member name. The reader maps "Stratum", "MaterialType"
                            // or empty text to Stratum and anything else to Geosample.
                            SaveValue(trans, geoSettingsDict, "StratumType", appSettings.ProfileStickLogSettings.StratumType);
                            SaveValue(trans, geoSettingsDict, "SolidFilledStrata", appSettings.ProfileStickLogSettings.SolidFilledStrata);
                            SaveValue(trans, geoSettingsDict, "MaterialSymbolVisible", appSettings.ProfileStickLogSettings.MaterialSymbolVisible);
                            SaveValue(trans, geoSettingsDict, "MaterialColorVisible", appSettings.ProfileStickLogSettings.MaterialColorVisible);
                            SaveValue(trans, geoSettingsDict, "WaterTableLevelVisible", appSettings.ProfileStickLogSettings.WaterTableLevelVisible);
                            SaveValue(trans, geoSettingsDict, "MaterialNameVisible", appSettings.ProfileStickLogSettings.MaterialNameVisible);
                            SaveValue(trans, geoSettingsDict, "MaterialLabelHeight", appSettings.ProfileStickLogSettings.MaterialLabelHeight);
                            SaveValue(trans, geoSettingsDict, "MaterialLabelSpace", appSettings.ProfileStickLogSettings.MaterialLabelSpace);
                            SaveValue(trans, geoSettingsDict, "MaterialDepthVisible", appSettings.ProfileStickLogSettings.MaterialDepthVisible);
                            SaveValue(trans, geoSettingsDict, "DisplayStratumProfiles", appSettings.ProfileStickLogSettings.DisplayStratumProfiles);
                            SaveValue(trans, geoSettingsDict, "DisplayWaterTableProfile", appSettings.ProfileStickLogSettings.DisplayWaterTableProfile);
                            SaveValue(trans, geoSettingsDict, "VerticalExaggeration", appSettings.ProfileStickLogSettings.VerticalExaggeration);
                            // Stored as the member name. The reader matches only the text
                            // "RightToLeft".
                            SaveValue(trans, geoSettingsDict, "DiagramDirection", appSettings.ProfileStickLogSettings.DiagramDirection);
                            break;
                        case SettingsType.Boreholes3D:
                            SaveValue(trans, geoSettingsDict, "IsBorehole3DSettingsSaved", true);
                            SaveValue(trans, geoSettingsDict, "Borehole3DGeologyField", appSettings.Borehole3DGeologyField);
                            SaveValue(trans, geoSettingsDict, "Borehole3DLabelHeight", appSettings.Borehole3DLabelHeight);
                            SaveValue(trans, geoSettingsDict, "Borehole3DDiameter", appSettings.Borehole3DDiameter);
                            SaveValue(trans, geoSettingsDict, "Borehole3DVerticalExaggeration", appSettings.Borehole3DVerticalExaggeration);
                            break;
                        case SettingsType.StickLogs2D:
                            SaveValue(trans, geoSettingsDict, "IsStickLog2DSettingsSaved", true);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_GeologyField", appSettings.StickLog2DSettings.GeologyField);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_Width", appSettings.StickLog2DSettings.Width);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_VerticalExaggeration", appSettings.StickLog2DSettings.VerticalExaggeration);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_Rotation", appSettings.StickLog2DSettings.Rotation);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_DepthLabelVisible", appSettings.StickLog2DSettings.DepthLabelVisible);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_DepthLabelHeight", appSettings.StickLog2DSettings.DepthLabelHeight);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_GeologyLabelVisible", appSettings.StickLog2DSettings.GeologyLabelVisible);
                            SaveValue(trans, geoSettingsDict, "StickLog2D_GeologyLabelHeight", appSettings.StickLog2DSettings.GeologyLabelHeight);
                            break;
                        // An unlisted SettingsType writes nothing, not even a flag.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Erases the MDESK dictionary itself rather than individual Xrecords.
        /// </summary>
        public void EraseApplicationSettings()
        {
            using (var docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Opened for write under the lock on the active document, while the database is
                // _docService.AcadDoc's.
                DBDictionary manDict = (DBDictionary)_docService.AcadDoc.Database.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);

                if (manDict.Contains("MDESK"))
                    ((DBDictionary)manDict.GetAt("MDESK").GetObject(OpenMode.ForWrite)).Erase();
            }
        }

        #region USER_SETTINGS_HELPER_METHODS

        //private Xrecord Getter
        private Xrecord? GetXRecord(DBDictionary bhvDict, string key)
        {
            // Null when the key is absent. Otherwise the entry is opened read-only, so the result
            // is only for reading.
            Xrecord? retVal = null;

            if (bhvDict.Contains(key))
                retVal = (Xrecord)bhvDict.GetAt(key).GetObject(OpenMode.ForRead);

            return retVal;
        }

        /// <summary>
        /// Opens an existing Xrecord for write, or creates one. Creating it needs bhvDict open for
        /// write and a live transaction to register the new object.
        /// </summary>
        private Xrecord GetSetXRecord(Transaction trans, DBDictionary bhvDict, string key)
        {
            Xrecord retVal;

            if (bhvDict.Contains(key))
                retVal = (Xrecord)bhvDict.GetAt(key).GetObject(OpenMode.ForWrite);
            else
            {
                retVal = new Xrecord();
                bhvDict.SetAt(key, retVal);
                // Without registration in the transaction, the new Xrecord would not be committed
                // with the dictionary entry.
                trans.AddNewlyCreatedDBObject(retVal, true);
            }

            return retVal;
        }

        /// <summary>
        /// Each string becomes one Text value, in list order. An empty list stores an empty buffer,
        /// which GetList reads back as an empty list.
        /// </summary>
        private void SaveList(Transaction trans, DBDictionary bhvDict, string key, List<string> values)
        {
            Xrecord xRec = GetSetXRecord(trans, bhvDict, key);
            using(ResultBuffer rb = new ResultBuffer())
            {
                foreach (string item in values)
                {
                    rb.Add(new TypedValue((int)DxfCode.Text, item));
                }

                // Assigning Data replaces everything the Xrecord held before.
                xRec.Data = rb;
            }
        }

        /// <summary>
        /// Returns every stored value in order. A missing key or an Xrecord without data gives an
        /// empty list, never null.
        /// </summary>
        private List<string> GetList(DBDictionary bhvDict, string key)
        {
            List<string> outVals = new List<string>();
            Xrecord? xRec = GetXRecord(bhvDict, key);
            if (xRec is not null && xRec.Data is not null)
            {
                var enumerator = xRec.Data.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    TypedValue item = enumerator.Current;
                    // The cast relies on every value being text, which holds for data written by
                    // SaveList.
                    outVals.Add((string)item.Value);
                }
            }

            return outVals;
        }

        /// <summary>
        /// Every setting is stored as one Text value holding value.ToString(). For example, true
        /// becomes "True", 2.5 becomes "2.5" in a culture using a dot, an enum becomes its member
        /// name, and null becomes "".
        /// </summary>
        private void SaveValue(Transaction trans, DBDictionary bhvDict, string key, object value)
        {
            if (value == null) value = "";
            Xrecord xRec = GetSetXRecord(trans, bhvDict, key);
            // Because the Xrecord's Data is replaced with a single value, GetString reading the
            // last value reads this one.
            using (ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.Text, value.ToString())))
            {
                xRec.Data = rb;
            }
        }

        /// <summary>
        /// Returns "" when the key is missing or the Xrecord holds no value. The typed getters turn
        /// that "" into null or a default.
        /// </summary>
        private string GetString(DBDictionary bhvDict, string key)
        {
            string outVal = "";
            Xrecord? xRec = GetXRecord(bhvDict, key);
            if (xRec is not null)
            {
                // Takes the last value of the Xrecord. On an empty Xrecord, LastOrDefault gives a
                // default TypedValue whose Value is null, which leaves outVal as "".
                var outObj = xRec.LastOrDefault().Value;
                if (outObj != null) outVal = (string)outObj;
            }

            return outVal;
        }

        /// <summary>
        /// Missing and empty both give Left, so Left acts as the default.
        /// </summary>
        private LeftRight GetLeftRight(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            if (outStr == "" || outStr == "Left") return LeftRight.Left;
            else return LeftRight.Right;
        }

        /// <summary>
        /// An empty or missing value, the text "MaterialType", or the Stratum member name gives
        /// StratumType.Stratum. Any other text gives Geosample.
        /// </summary>
        private StratumType GetStratumType(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            if (outStr == "" || outStr == "MaterialType" || outStr == StratumType.Stratum.ToString()) return StratumType.Stratum;
            else return StratumType.Geosample;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the member name; "righttoleft" gives LeftToRight.
        /// </summary>
        private DiagramDirectionType GetDiagramDirection(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            if (outStr == DiagramDirectionType.RightToLeft.ToString()) return DiagramDirectionType.RightToLeft;
            else return DiagramDirectionType.LeftToRight;
        }

        /// <summary>
        /// Null for missing or unparsable text. Parsing uses the current culture, the same culture
        /// ToString used when the value was saved.
        /// </summary>
        private DateTime? GetDateTime(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            DateTime temp;
            if (DateTime.TryParse(outStr, out temp))
                return temp;
            else
                return null;
        }

        /// <summary>
        /// Null when the text is missing or is not an integer within int range, for example "" or
        /// "3.5".
        /// </summary>
        private int? GetInt(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            int temp;
            if (int.TryParse(outStr, out temp))
                return temp;
            else
                return null;
        }

        /// <summary>
        /// Like GetInt but with long range; "" or non-numeric text gives null.
        /// </summary>
        private long? GetLong(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            long temp;
            if (long.TryParse(outStr, out temp))
                return temp;
            else
                return null;
        }

        /// <summary>
        /// bool.TryParse ignores case, so the "True" and "False" written by SaveValue parse. Empty
        /// text gives null, which keeps the caller's default.
        /// </summary>
        private bool? GetBool(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            bool temp;
            if (bool.TryParse(outStr, out temp))
                return temp;
            else
                return null;
        }

        /// <summary>
        /// Uses the current culture, as does ToString in SaveValue. "" or text such as "abc" gives
        /// null.
        /// </summary>
        private double? GetDouble(DBDictionary bhvDict, string key)
        {
            string outStr = GetString(bhvDict, key);
            double temp;
            if (double.TryParse(outStr, out temp))
                return temp;
            else
                return null;
        }

        /// <summary>
        /// Starts from components 0, 0, 255 and returns that start value when the text is empty or
        /// is not exactly three comma-separated parts. For example, "10,20,30" gives R 10, G 20, B
        /// 30, and "10,20" gives the start value.
        /// </summary>
        private Color GetColor(DBDictionary bhvDict, string key)
        {
            Color outVal = new Color(0, 0, 255);
            string outStr = GetString(bhvDict, key);
            if (outStr == "") return outVal;

            string[] rgb = outStr.Split(',');
            if (rgb.Length != 3) return outVal;

            // Components are set one at a time, so a failure keeps those already set. With
            // "10,x,30", R becomes 10 and the error is swallowed, leaving G at 0 and B at 255.
            try
            {
                outVal.R = Convert.ToInt32(rgb[0]);
                outVal.G = Convert.ToInt32(rgb[1]);
                outVal.B = Convert.ToInt32(rgb[2]);
            }
            catch (Exception)
            {
                //eat error and return default value
            }

            return outVal;
        }
        #endregion //USER_SETTINGS_HELPER_METHODS
        /// <summary>
        /// Selects which section SaveApplicationSettings writes. Each member has its own case there
        /// and its own "saved" flag read by GetApplicationSettings.
        /// </summary>
        public enum SettingsType
        {
            ManageData,
            BuildSurfaces,
            StratumSurfaceDisplay,
            SubsurfaceProfiles,
            Boreholes3D,
            StickLogs2D
        }
    }
}
