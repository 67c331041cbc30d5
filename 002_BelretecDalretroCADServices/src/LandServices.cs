/*
 * Wraps the Civil 3D model of the active drawing. It finds, creates and erases alignments, profile
 * views, surfaces, sites, feature lines and surface folders, and it finds, copies or adds their
 * styles. Most lookups walk an ObjectId collection, open each object with ObjectId.GetObject and
 * compare names case-insensitively, returning the first match or null. Because of this, calls need
 * a transaction started by the caller, and the objects they return are usable only while that
 * transaction lives. The style copy and create methods first return any style that already has the
 * target name. The copy methods throw text from CreateMissingStyleErrorMessage when a template
 * source style is missing. SelectBoreholePoints, IntersectPolylines and GetStratumAndLensSurfaces
 * hold the larger logic: picking boreholes on screen or by offset from an alignment, intersecting
 * closed polylines through regions, and sorting surfaces by folder and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using GeometryExtensions;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Holds only the document service, the logger and a point group manager; the Civil document is
    /// fetched from the application on each access rather than stored.
    /// </summary>
    public class LandServices
    {
        /// <summary>
        /// Carries the keyword typed at a selection prompt out of the editor call.
        /// OnGetSelectionKeywordInput throws it from inside Editor.GetSelection, and
        /// SelectBoreholePoints catches it to switch from picking to offset selection.
        /// </summary>
        public class GetSelectionKeywordException : Exception
        {
            public GetSelectionKeywordException(string keyword)
            {
                this.Keyword = keyword;
            }
            
            /// <summary>
            /// Raw text from SelectionTextInputEventArgs.Input. The catch in SelectBoreholePoints
            /// branches on the exception type, so any keyword entered leads to the offset prompt.
            /// </summary>
            public string Keyword { get; set; }
        }

        /// <summary>
        /// Side of a closed polyline for OffsetPolyline. It is combined with the polyline's winding
        /// to choose the sign passed to GetOffsetCurves.
        /// </summary>
        public enum OffsetSide
        {
            Inside = 0,
            Outside = 1
        }
        
        /// <summary>
        /// Supplies the editor for prompts, the database for point classifications and folders, the
        /// ObjectDisposer for temporary geometry, and AppendEntity for feature line creation.
        /// </summary>
        AcadDocumentService _docService;
        DebugLogger _logger;
        /// <summary>
        /// Built in the constructor with this instance and the same logger; SelectBoreholePoints
        /// reads point groups and their points through it.
        /// </summary>
        protected PointGroupManager _pointGroupManager;

        public LandServices(AcadDocumentService docService, DebugLogger logger)
        {
            this._docService = docService;
            this._logger = logger;
            // The manager gets a reference to this instance, so it exists for as long as the
            // services object does.
            this._pointGroupManager = new PointGroupManager(this, logger);
        }

        public AcadDocumentService DocService
        {
            get => this._docService;
        }

        /// <summary>
        /// Re-read from CivilApplication.ActiveDocument on every access, so all lookups here follow
        /// whichever document is active when they run.
        /// </summary>
        public Autodesk.Civil.ApplicationServices.CivilDocument CivilDoc
        {
            get => CivilApplication.ActiveDocument;
        }

        public PointGroupManager PointGroupManager
        {
            get => _pointGroupManager;
        }

        /// <summary>
        /// Builds the message thrown when a style expected from the template drawing is missing.
        /// The template path depends on the drawing units: GetIsMetric picks the Metric or Imperial
        /// file name. %PROGRAMDATA% is expanded, so the message shows a full path on the local
        /// machine.
        /// </summary>
        public string CreateMissingStyleErrorMessage(string styleType, string styleName)
        {
            string templateCategory = this._docService.GetIsMetric() ? "Metric" : "Imperial";
            System.String styleTemplateDrawing = Environment.ExpandEnvironmentVariables(@$"%PROGRAMDATA%\Autodesk\C3D-GeoTechModeler-2026\StyleTemplateDrawing\GM_Styles ({templateCategory}).dwt");
            return $"The {styleType} style named '{styleName}' has not been copied from the style template drawing.\r\n" +
                $"Please verify that this {styleType} style exists in the style template drawing located at...\r\n" +
                styleTemplateDrawing;
        }

        /// <summary>
        /// Read straight from the drawing's unit zone settings on each call; nothing is cached.
        /// </summary>
        public double GetDrawingScale()
        {
            return this.CivilDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
        }

        #region Alignment

        /// <summary>
        /// Does nothing when no alignment matches the name. GetAlignment opens the match for read,
        /// so it is upgraded to write before Erase, which needs write access.
        /// </summary>
        public void EraseAlignment(string alignmentName)
        {
            Alignment alignment = this.GetAlignment(alignmentName);

            if (alignment != null)
            {
                if (alignment.IsWriteEnabled == false)
                {
                    alignment.UpgradeOpen();
                }

                alignment.Erase();
            }
        }

        /// <summary>
        /// Builds a new alignment from a polyline. If an alignment with the same name exists,
        /// deleteExisting decides between erasing it first and throwing. The name check is the
        /// case-insensitive one in GetAlignment, so a name differing only in case counts as
        /// existing.
        /// </summary>
        public Alignment CreateAlignmentFromPolyline(string alignmentName, string alignmentDesc,
            Autodesk.AutoCAD.DatabaseServices.Polyline pline, bool deleteExisting)
        {
            Alignment existingAlignment = this.GetAlignment(alignmentName);
            if (existingAlignment != null)
            {
                if (deleteExisting == true)
                {
                    // The alignment from GetAlignment is opened for read, so it is upgraded
                    // before the Erase, as in EraseAlignment.
                    if (existingAlignment.IsWriteEnabled == false)
                    {
                        existingAlignment.UpgradeOpen();
                    }
                    existingAlignment.Erase();
                }
                else
                {
                    throw new Exception("An alignment named '" + alignmentName + "' already exists.");
                }
            }

            // EraseExistingEntities makes Civil 3D erase the source polyline once the alignment is
            // built. AddCurvesBetweenTangents is off, so the alignment follows the polyline's own
            // segments without fillets.
            var plineOptions = new PolylineOptions()
            {
                AddCurvesBetweenTangents = false,
                EraseExistingEntities = true,
                PlineId = pline.ObjectId
            };

            // Passes an empty site name, layer "0", and the alignment style and label set named
            // "Proposed" and "All Labels". If those styles are missing from the drawing, Create
            // fails.
            ObjectId alignmentId = Alignment.Create(CivilDoc, plineOptions,
                alignmentName,"", "0","Proposed", "All Labels");

            Alignment alignment = (Alignment)alignmentId.GetObject(OpenMode.ForWrite);
            
            // The alignment is opened for write so that its description can be set.
            alignment.Description = alignmentDesc;

            return alignment;
        }

        /// <summary>
        /// Linear scan comparing lowercased names, returning the first match opened for read, or
        /// null. A null alignmentName throws only when the drawing has at least one alignment,
        /// because the comparison is inside the loop.
        /// </summary>
        public Alignment GetAlignment(string alignmentName)
        {
            foreach (ObjectId id in this.CivilDoc.GetAlignmentIds())
            {
                Alignment alignment = (Alignment)id.GetObject(OpenMode.ForRead);
                if (alignment.Name.ToLower() == alignmentName.ToLower())
                {
                    return alignment;
                }
            }

            return null;
        } 
        
        /// <summary>
        /// Maps each alignment's exact name to the alignment opened for read. Keys are
        /// case-sensitive, unlike GetAlignment. Dictionary.Add throws if two alignments share
        /// exactly the same name.
        /// </summary>
        public Dictionary<string, Alignment> GetAlignmentLookup()
        {
            Dictionary<string, Alignment> lookup = new Dictionary<string, Alignment>();

            foreach (ObjectId id in this.CivilDoc.GetAlignmentIds())
            {
                Alignment alignment = (Alignment)id.GetObject(OpenMode.ForRead);
                lookup.Add(alignment.Name, alignment);
            }

            return lookup;
        }

        public AlignmentLabelSetStyle GetAlignmentLabelSetStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.LabelSetStyles.AlignmentLabelSetStyles)
            {
                AlignmentLabelSetStyle style = (AlignmentLabelSetStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: alignments "B" with views "B2", "B1" and "A" with none give {"A": [], "B":
        /// ["B1", "B2"]}. Keys are sorted by the SortedDictionary and each list by List.Sort.
        /// </summary>
        public SortedDictionary<string, List<string>> GetAllProfileViewNames()
        {
            SortedDictionary<string, List<string>> dict = new SortedDictionary<string, List<string>>();
            foreach (Alignment alignment in this.GetAlignmentLookup().Values)
            {
                List<string> profileViewList = new List<string>();

                foreach (ObjectId id in alignment.GetProfileViewIds())
                {
                    ProfileView profileView = (ProfileView)id.GetObject(OpenMode.ForRead);
                    profileViewList.Add(profileView.Name);
                }

                profileViewList.Sort();

                dict.Add(alignment.Name, profileViewList);
            }

            return dict;
        }

        /// <summary>
        /// A null alignment gives an empty list rather than an exception. This lets the string
        /// overload pass through an unknown alignment name.
        /// </summary>
        public List<string> GetProfileViewNames(Alignment alignment)
        {
            if (alignment == null)
            {
                return new List<string>();
            }
            
            List<ProfileView> profileViewObjs = new List<ProfileView>();
            foreach (ObjectId id in alignment.GetProfileViewIds())
            {
                ProfileView profileView = (ProfileView)id.GetObject(OpenMode.ForRead);
                profileViewObjs.Add(profileView);
            }
            
            // Names only are returned, sorted with the default string ordering; the opened views
            // are not kept.
            return profileViewObjs.Select(o => o.Name).OrderBy(o => o).ToList();
        }

        /// <summary>
        /// An unknown alignment name yields an empty list, because GetAlignment returns null and
        /// the overload above handles null.
        /// </summary>
        public List<string> GetProfileViewNames(string alignmentName)
        {
            Alignment alignment = this.GetAlignment(alignmentName);
            return this.GetProfileViewNames(alignment);
        }

        /// <summary>
        /// Returns the view whose name equals the alignment's name, ignoring case. Without such a
        /// view it returns the last view enumerated, and null only when the alignment has no views.
        /// Example: alignment "CL" with views "CL-1" and "CL-2" returns "CL-2".
        /// </summary>
        public ProfileView GetProfileViews(Alignment alignment)
        {
            ProfileView profileView = null;
            foreach (ObjectId profileViewId in alignment.GetProfileViewIds())
            {
                profileView = (ProfileView)profileViewId.GetObject(OpenMode.ForRead);
                if (profileView.Name.ToLower() == alignment.Name.ToLower())
                {
                    return profileView;
                }
            }

            return profileView;
        }

        /// <summary>
        /// The alignment must not be null; the name is matched ignoring case and null is returned
        /// when nothing matches.
        /// </summary>
        public ProfileView GetProfileView(Alignment alignment, string profileViewName)
        {
            foreach (ObjectId profileViewId in alignment.GetProfileViewIds())
            {
                ProfileView profileView = (ProfileView)profileViewId.GetObject(OpenMode.ForRead);
                if (profileView.Name.ToLower() == profileViewName.ToLower())
                {
                    return profileView;
                }
            }

            return null;
        }

        /// <summary>
        /// Repeats the search of the overload above after resolving the alignment by name. An
        /// unknown alignment returns null instead of throwing.
        /// </summary>
        public ProfileView GetProfileView(string alignmentName, string profileViewName)
        {
            Alignment alignment = this.GetAlignment(alignmentName);
            if (alignment == null)
            {
                return null;
            }
            
            foreach (ObjectId profileViewId in alignment.GetProfileViewIds())
            {
                ProfileView profileView = (ProfileView)profileViewId.GetObject(OpenMode.ForRead);
                if (profileView.Name.ToLower() == profileViewName.ToLower())
                {
                    return profileView;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Reads the exaggeration from the graph settings of the view's style, so all views sharing
        /// that style report the same value. Example: 10 means elevations are drawn ten times the
        /// horizontal scale.
        /// </summary>
        public double GetProfileViewVerticalExaggeration(ProfileView profileView)
        {
            ProfileViewStyle profileViewStyle = (ProfileViewStyle)profileView.StyleId.GetObject(OpenMode.ForRead);
            return profileViewStyle.GraphStyle.VerticalExaggeration;
        }

        /// <summary>
        /// The hidden profile style must come from the template drawing; its absence throws the
        /// template message instead of returning null.
        /// </summary>
        public ProfileStyle GetHiddenProfileStyle()
        {
            ProfileStyle style = this.GetProfileStyle("GM - Hidden");
            if (style == null)
            {
                throw new Exception(CreateMissingStyleErrorMessage("Profile", "GM - Hidden"));
            }

            return style;
        }
        
        /// <summary>
        /// Opens every profile label set style for read, in collection order.
        /// </summary>
        public List<ProfileLabelSetStyle> GetProfileLabelSetStyles()
        {
            List<ProfileLabelSetStyle> styles = new List<ProfileLabelSetStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles)
            {
                ProfileLabelSetStyle style = (ProfileLabelSetStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }

        /// <summary>
        /// Same case-insensitive first-match search as the other style getters; null when none
        /// matches.
        /// </summary>
        public ProfileLabelSetStyle GetProfileLabelSetStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles)
            {
                ProfileLabelSetStyle style = (ProfileLabelSetStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens every profile view style for read, in collection order.
        /// </summary>
        public List<ProfileViewStyle> GetProfileViewStyles()
        {
            List<ProfileViewStyle> styles = new List<ProfileViewStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.ProfileViewStyles)
            {
                ProfileViewStyle style = (ProfileViewStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }

        public ProfileViewStyle GetProfileViewStyle(string stylename)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.ProfileViewStyles)
            {
                ProfileViewStyle style = (ProfileViewStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == stylename.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches band set styles by name ignoring case; null when none matches.
        /// </summary>
        public ProfileViewBandSetStyle GetProfileViewBandSetStyle(string stylename)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.ProfileViewBandSetStyles)
            {
                ProfileViewBandSetStyle style = (ProfileViewBandSetStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == stylename.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Throws from inside the editor's selection loop. Raising an exception from the
        /// KeywordInput handler is what ends Editor.GetSelection when the user types the keyword;
        /// the exception propagates out of GetSelection to the caller.
        /// </summary>
        void OnGetSelectionKeywordInput(object sender, SelectionTextInputEventArgs e)
        {
            throw new GetSelectionKeywordException(e.Input);
        }

        /// <summary>
        /// Returns borehole points either picked on screen or chosen by their perpendicular
        /// distance from the named alignment. Cancel, an empty pick or a declined distance prompt
        /// all give an empty list.
        /// </summary>
        public List<CogoPoint> SelectBoreholePoints(string alignmentName)
        {
            // The filter matches the DXF entity type name, so only entities of that custom COGO
            // point type can be picked.
            SelectionFilter filter = new SelectionFilter( 
                new List<TypedValue>(){
                new TypedValue((int)DxfCode.Start, "BELRETEC_COGO_POINT")
                }.ToArray());
            
            PromptSelectionOptions opts = new PromptSelectionOptions();
            opts.MessageForAdding = "\nSelect boreholes locations or [select by offset Distance]: ";
            // The handler is attached before GetSelection runs. The keyword text below is what the
            // user types to leave picking and switch to the distance prompt.
            opts.KeywordInput += new SelectionTextInputEventHandler(OnGetSelectionKeywordInput);
            opts.Keywords.Add("select by offset Distance");

            try
            {
                PromptSelectionResult psr =
                this._docService.AcadDoc.Editor.GetSelection(opts, filter);
                // A cancelled prompt or a selection set with no objects returns an empty list
                // rather than null.
                if (psr.Status != PromptStatus.OK || psr.Value.Count == 0)
                {
                    return new List<CogoPoint>();
                }
                
                // Log waypoint: User selected boreholes by picking.
                WaypointHelper.LogSelectProfileViewBoreholes(byOffsetDistance:false);

                // Each selected id is opened for read and cast to CogoPoint, which relies on the
                // type filter above having admitted only such points.
                return psr.Value.GetObjectIds().Select(oid =>
                    (CogoPoint)oid.GetObject(OpenMode.ForRead)).ToList();
            }
            catch (GetSelectionKeywordException gske)
            {
                string keyword = gske.Keyword;
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nOffset distance: ");
                // AllowNone lets the user press Enter without a value; the status is then not OK
                // and the method returns an empty list.
                pdo.AllowNone = true;
                PromptDoubleResult res = this._docService.AcadDoc.Editor.GetDouble(pdo);
                if (res.Status != PromptStatus.OK)
                {
                    return new List<CogoPoint>();
                }
                
                // Log waypoint: User selected boreholes by offset distance.
                WaypointHelper.LogSelectProfileViewBoreholes(byOffsetDistance:true);

                double selectDistance = res.Value;
                // The alignment is resolved by name only now, so the picking branch never needs
                // it.
                Alignment alignment = this.GetAlignment(alignmentName);
                
                // Get the filtered boreholes point group
                PointGroup filteredBHPointGroup = this._pointGroupManager.GetPointGroup("GM - Filtered Boreholes");
                    
                // Get lookup dictionary of points from point group
                Dictionary<uint, CogoPoint> lookup = 
                    this._pointGroupManager.GetCogoPointByPointNumberLookup(filteredBHPointGroup);

                Dictionary<CogoPoint, double> stations = new Dictionary<CogoPoint, double>();
                Dictionary<CogoPoint, double> borings = new Dictionary<CogoPoint, double>();
                // Every point in the filtered borehole group is projected onto the alignment.
                // Example with distance 10: offsets -7.5 and 10 are kept, 12 is dropped. Left and
                // right sides count alike because the absolute offset is compared.
                foreach (CogoPoint cogoPt in lookup.Values)
                {
                    // Both values are overwritten by StationOffset; a point that throws is skipped
                    // before they are used.
                    double station = -9999, offset = -9999;
                    try
                    {
                        // StationOffset throws PointNotOnEntityException for points beyond the
                        // alignment's start or end, and the catch below drops those points from
                        // the result.
                        alignment.StationOffset(cogoPt.Easting, cogoPt.Northing, 0.1, ref station, ref offset);
                        stations.Add(cogoPt,  offset);
                        if (Math.Abs(offset) <= selectDistance)
                        {
                            borings.Add(cogoPt, offset);
                        }
                    }
                    catch (Autodesk.Civil.PointNotOnEntityException)
                    {
                        // skip
                    } 
                }
                
                // Only the points within the distance are returned; their offsets are not.
                return borings.Keys.ToList();
            }
        }

        #endregion

        #region Profile
        
        /// <summary>
        /// Opens every profile style for read, in collection order.
        /// </summary>
        public List<ProfileStyle> GetProfileStyles()
        {
            List<ProfileStyle> styles = new List<ProfileStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.ProfileStyles)
            {
                ProfileStyle style = (ProfileStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }
        
        /// <summary>
        /// Case-insensitive first match among profile styles; null when none matches.
        /// GetHiddenProfileStyle and CopyProfileStyle rely on the null.
        /// </summary>
        public ProfileStyle GetProfileStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.ProfileStyles)
            {
                ProfileStyle style = (ProfileStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Matches any profile of the alignment by name ignoring case, whatever kind of profile it
        /// is; null when none matches.
        /// </summary>
        public Profile GetSurfaceProfileForAlignment(Alignment alignment, string profileName)
        {
            foreach (ObjectId id in alignment.GetProfileIds())
            {
                Profile profile = (Profile)id.GetObject(OpenMode.ForRead);
                if (profile.Name.ToLower() == profileName.ToLower())
                {
                    return profile;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the target style unchanged if it already exists, so repeated calls do not make
        /// duplicates. A missing source throws either the template message or a plain one,
        /// depending on isTemplateStyle.
        /// </summary>
        public ProfileStyle CopyProfileStyle(string existingProfileStyleName, string newProfileStyleName,
            bool isTemplateStyle)
        {
            ProfileStyle newStyle = this.GetProfileStyle(newProfileStyleName);
            if (newStyle != null)
            {
                return newStyle;
            }

            ProfileStyle existingStyle = this.GetProfileStyle(existingProfileStyleName);
            if (existingStyle == null)
            {
                if (isTemplateStyle == true)
                {
                    throw new Exception(this.CreateMissingStyleErrorMessage("Profile", existingProfileStyleName));
                }
                else
                {
                    throw new Exception("The Profile style named '" + existingProfileStyleName + "' does not exist.");
                }
            }

            // When CopyAsSibling yields no id, the source style itself is returned, so callers may
            // get a style with a different name from the one asked for.
            ObjectId objectId = existingStyle.CopyAsSibling(newProfileStyleName);
            if (objectId == ObjectId.Null)
            {
                return existingStyle;
            }
            newStyle = (ProfileStyle)objectId.GetObject(OpenMode.ForRead);
            
            return newStyle;
        }

        #endregion

        #region PointStyles
        
        /// <summary>
        /// Same existence checks as CopyProfileStyle. Here the copy's id is opened directly, with
        /// no check for an empty id.
        /// </summary>
        public PointStyle CopyPointStyle(string existingPointStyleName, string newPointStyleName,
            bool isTemplateStyle)
        {
            PointStyle newStyle = this.GetPointStyle(newPointStyleName);
            if (newStyle != null)
            {
                return newStyle;
            }

            PointStyle existingStyle = this.GetPointStyle(existingPointStyleName);
            if (existingStyle == null)
            {
                if (isTemplateStyle == true)
                {
                    throw new Exception(this.CreateMissingStyleErrorMessage("Point", existingPointStyleName));
                }
                else
                {
                    throw new Exception("The Point style named '" + existingPointStyleName + "' does not exist.");
                }
            }

            var existingPointStyles = this.GetPointStyles().Select(o => o.Name).ToList();

            // The copy is opened for write so callers can change it at once; an existing target
            // returned above is still opened for read.
            newStyle = (PointStyle) existingStyle
                .CopyAsSibling(newPointStyleName)
                .GetObject(OpenMode.ForWrite);

            return newStyle;
        }
        
        public List<PointStyle> GetPointStyles()
        {
            List<PointStyle> styles = new List<PointStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.PointStyles)
            {
                PointStyle style = (PointStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }
        
        public PointStyle GetPointStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.PointStyles)
            {
                PointStyle style = (PointStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Follows the same order as the other copy methods: existing target, then missing source,
        /// then copy opened for write.
        /// </summary>
        public LabelStyle CopyPointLabelStyle(string existingLabelStyleName, string newLabelStyleName,
            bool isTemplateStyle)
        {
            LabelStyle newStyle = this.GetPointLabelStyle(newLabelStyleName);
            if (newStyle != null)
            {
                return newStyle;
            }

            LabelStyle existingStyle = this.GetPointLabelStyle(existingLabelStyleName);
            if (existingStyle == null)
            {
                if (isTemplateStyle == true)
                {
                    throw new Exception(this.CreateMissingStyleErrorMessage("Point Label", existingLabelStyleName));
                }
                else
                {
                    throw new Exception("The Point Label style named '" + existingLabelStyleName + "' does not exist.");
                }
            }

            newStyle = (LabelStyle) existingStyle
                .CopyAsSibling(newLabelStyleName)
                .GetObject(OpenMode.ForWrite);

            return newStyle;
        }
        
        /// <summary>
        /// Opens every point label style for read; GetPointLabelStyle and GetPointLabelStyleNames
        /// both build on this list.
        /// </summary>
        public List<LabelStyle> GetPointLabelStyles()
        {
            List<LabelStyle> styles = new List<LabelStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.LabelStyles.PointLabelStyles.LabelStyles)
            {
                LabelStyle style = (LabelStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }

        public List<string> GetPointLabelStyleNames()
        {
            List<string> styleNames = new List<string>();
            foreach (LabelStyle style in this.GetPointLabelStyles())
            {
                styleNames.Add(style.Name);
            }

            return styleNames;
        }
        
        /// <summary>
        /// Opens all point label styles through GetPointLabelStyles before comparing names, then
        /// returns the first case-insensitive match or null.
        /// </summary>
        public LabelStyle GetPointLabelStyle(string styleName)
        {
            foreach (LabelStyle style in this.GetPointLabelStyles())
            {
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the three text components of a point label style found by name, as number,
        /// elevation and description. Any component not found stays null in the tuple.
        /// </summary>
        public (LabelStyleTextComponent, LabelStyleTextComponent, LabelStyleTextComponent)
            GetPointLabelStyleTextComponents(LabelStyle pointLabelStyle, OpenMode mode = OpenMode.ForRead)
        {
            LabelStyleTextComponent pointNumberTextComp = null;
            LabelStyleTextComponent pointElevationTextComp = null;
            LabelStyleTextComponent pointDescriptionTextComp = null;
            
            // Only text components are enumerated; each is opened for read whatever mode is passed
            // in.
            foreach (ObjectId id in pointLabelStyle.GetComponents(LabelStyleComponentType.Text))
            {
                var textComponent = (LabelStyleTextComponent) id.GetObject(OpenMode.ForRead);
                string textName = textComponent.Name.ToLower();
                // Names are lowercased before comparing, so "Point Number" matches. If two
                // components share a name, the later one wins.
                if (textName == "point number")
                {
                    pointNumberTextComp = textComponent;
                }
                else if (textName == "point elevation")
                {
                    pointElevationTextComp = textComponent;
                }
                else if (textName == "point description")
                {
                    pointDescriptionTextComp = textComponent;
                }
            }
            
            
            return (pointNumberTextComp, pointElevationTextComp, pointDescriptionTextComp);
        }

        /// <summary>
        /// Searches the surface spot elevation label styles by name ignoring case; null when none
        /// matches.
        /// </summary>
        public LabelStyle GetSpotElevationLabelStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.LabelStyles.SurfaceLabelStyles.SpotElevationLabelStyles)
            {
                LabelStyle style = (LabelStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the surface contour label styles by name ignoring case; null when none matches.
        /// </summary>
        public LabelStyle GetContourLabelStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.LabelStyles.SurfaceLabelStyles.ContourLabelStyles)
            {
                LabelStyle style = (LabelStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }
        
        #endregion

        #region User Defined Properties

        /// <summary>
        /// Makes sure the drawing has the point classification with its eleven user-defined
        /// properties. The classification is found by name ignoring case, or added. It is rebuilt
        /// from scratch unless it already holds exactly eleven properties.
        /// </summary>
        public void CreateUDPClassifications()
        {
            var className = "CAD Db Boring";
            var db = this._docService.AcadDoc.Database;
            UDPClassification classification = null;
            UDPClassificationCollection classifications = 
                UDPClassificationCollection.GetPointUDPClassifications(db);

            // The first classification whose name matches ignoring case is used.
            foreach (UDPClassification c in classifications)
            {
                if (c.Name.ToLower() == className.ToLower())
                {
                    classification = c;
                    break;
                }
            }
            
            // create the classification if it doesn't exist
            if (classification == null)
            {
                classification = classifications.Add(className);
            }
            
            // if it already has 11 UDPs, assume that it's already set up so move on
            if (classification.UDPs.Count == 11)
            {
                return;
            }

            // if the classification has fewer or more than 11 UDPs, remove them and start over
            List<UDP> udps = new List<UDP>();
            // The properties are copied to a list first, because removing them while enumerating
            // classification.UDPs would alter the collection being walked.
            foreach (UDP udp in classification.UDPs)
            {
                udps.Add(udp);
            }

            foreach (UDP udp in udps)
            {
                // Removing the properties drops any values already stored in them on points of
                // this classification.
                classification.RemoveUDP(udp);
            }

            // Eleven properties are created, matching the count checked above. Numeric ones
            // default to 0 and text ones to an empty string, and UseDefaultValue is set on each.
            AttributeTypeInfoDouble cadDBTotalDepth = new AttributeTypeInfoDouble("CAD Db Total Depth");
            cadDBTotalDepth.DefaultValue = 0d;
            cadDBTotalDepth.UseDefaultValue = true;
            classification.CreateUDP(cadDBTotalDepth);
            
            AttributeTypeInfoString cadDBWaterLevel = new AttributeTypeInfoString("CAD Db Water Level");
            cadDBWaterLevel.DefaultValue = "";
            cadDBWaterLevel.UseDefaultValue = true;
            classification.CreateUDP(cadDBWaterLevel);
            
            AttributeTypeInfoString cadDbTimeRelativeToSurcharge = new AttributeTypeInfoString("CAD Db Time Relative to Surcharge");
            cadDbTimeRelativeToSurcharge.DefaultValue = "";
            cadDbTimeRelativeToSurcharge.UseDefaultValue = true;
            classification.CreateUDP(cadDbTimeRelativeToSurcharge);
            
            AttributeTypeInfoDouble cadDbTopOfGround = new AttributeTypeInfoDouble("CAD Db Top of Ground");
            cadDbTopOfGround.DefaultValue = 0d;
            cadDbTopOfGround.UseDefaultValue = true;
            classification.CreateUDP(cadDbTopOfGround);
            
            AttributeTypeInfoString cadDbSLDrawReferenceNumber = new AttributeTypeInfoString("CAD Db SLDraw Reference Number");
            cadDbSLDrawReferenceNumber.DefaultValue = "";
            cadDbSLDrawReferenceNumber.UseDefaultValue = true;
            classification.CreateUDP(cadDbSLDrawReferenceNumber);
            
            AttributeTypeInfoDouble cadDbMiscFillDepth = new AttributeTypeInfoDouble("CAD Db Misc Fill Depth");
            cadDbMiscFillDepth.DefaultValue = 0d;
            cadDbMiscFillDepth.UseDefaultValue = true;
            classification.CreateUDP(cadDbMiscFillDepth);
            
            AttributeTypeInfoString cadDbBoringNumber = new AttributeTypeInfoString("CAD Db Boring Number");
            cadDbBoringNumber.DefaultValue = "";
            cadDbBoringNumber.UseDefaultValue = true;
            classification.CreateUDP(cadDbBoringNumber);
            
            AttributeTypeInfoDouble cadDbFillDepth = new AttributeTypeInfoDouble("CAD Db Fill Depth");
            cadDbFillDepth.DefaultValue = 0d;
            cadDbFillDepth.UseDefaultValue = true;
            classification.CreateUDP(cadDbFillDepth);
            
            AttributeTypeInfoDouble cadDbTopOfRock = new AttributeTypeInfoDouble("CAD Db Top of Rock");
            cadDbTopOfRock.DefaultValue = 0d;
            cadDbTopOfRock.UseDefaultValue = true;
            classification.CreateUDP(cadDbTopOfRock);
            
            AttributeTypeInfoDouble cadDbOrganicThickness = new AttributeTypeInfoDouble("CAD Db Organic Thickness");
            cadDbOrganicThickness.DefaultValue = 0d;
            cadDbOrganicThickness.UseDefaultValue = true;
            classification.CreateUDP(cadDbOrganicThickness);
            
            AttributeTypeInfoDouble cadDbBottomOfOrganics = new AttributeTypeInfoDouble("CAD Db Bottom of Organics");
            cadDbBottomOfOrganics.DefaultValue = 0d;
            cadDbBottomOfOrganics.UseDefaultValue = true;
            classification.CreateUDP(cadDbBottomOfOrganics);
        }
        #endregion
        
        #region Surfaces

        /// <summary>
        /// Builds a TIN volume surface with surface1 as the base and surface2 as the comparison
        /// surface. A blank name becomes "&lt;name1&gt; - &lt;name2&gt; Isopach", for example "Top
        /// - Rock Isopach".
        /// </summary>
        public TinVolumeSurface CreateIsopach(TinSurface surface1, TinSurface surface2, string optionalIsopachSurfaceName)
        {
            if (string.IsNullOrWhiteSpace(optionalIsopachSurfaceName))
            {
                optionalIsopachSurfaceName = $"{surface1.Name} - {surface2.Name} Isopach";
            }

            var tinVolSurfId = TinVolumeSurface.Create(optionalIsopachSurfaceName, surface1.ObjectId, surface2.ObjectId);
            return (TinVolumeSurface) tinVolSurfId.GetObject(OpenMode.ForRead);
        }

        /// <summary>
        /// Returns the first TIN surface whose name matches ignoring case. Grid and other surface
        /// kinds are passed over. A blank name returns null without searching.
        /// </summary>
        public TinSurface GetSurface(string surfaceName)
        {
            if (string.IsNullOrWhiteSpace(surfaceName))
            {
                return null;
            }
            
            foreach (ObjectId id in this.CivilDoc.GetSurfaceIds())
            {
                // Any surface that fails to open is skipped, so one bad entry does not stop the
                // search.
                try
                {
                    Surface surf = (Surface)id.GetObject(OpenMode.ForRead);
                    if (surf is TinSurface && surf.Name.ToLower() == surfaceName.ToLower())
                    {
                        return (TinSurface)surf;
                    }
                }
                catch (Exception e)
                {
                    // skip this one and move on
                }
            }

            return null;
        }

        /// <summary>
        /// Opens each surface for read and keeps only TIN surfaces, in the document's order.
        /// </summary>
        public List<TinSurface> GetSurfaces()
        {
            List<TinSurface> surfaces = new List<TinSurface>();

            foreach (ObjectId id in this.CivilDoc.GetSurfaceIds())
            {
                DBObject dbobj = id.GetObject(OpenMode.ForRead);

                // Only TIN surfaces are wanted, not grid surfaces
                if (dbobj is TinSurface)
                {
                    surfaces.Add((TinSurface)dbobj);
                }
            }

            return surfaces;
        }
        
        /// <summary>
        /// Sorts the drawing's TIN surfaces into full strata, lenses, the top surface and the
        /// triangles graph. Folders are only looked up here, never created.
        /// </summary>
        public SubsurfaceCollection GetStratumAndLensSurfaces()
        {
            // Full Stratums folder
            List<ObjectId> fullStratumFolder = new List<ObjectId>();
            // Full stratum surfaces are those whose folder is the "Full Stratums" folder itself.
            Folder stratumParent = this.GetOrCreateGeotechModelerFullStratumSurfaceFolder(false);
            if (stratumParent != null) { fullStratumFolder.Add( stratumParent.Id ); }

            // Lens folder
            List<ObjectId> lenses = new List<ObjectId>();
            Folder lensParent = this.GetOrCreateGeotechModelerLensSurfaceFolder(false);
            if (lensParent != null)
            {
                // Lens surfaces sit one level deeper, in the subfolders of "Lenses"; surfaces
                // directly in "Lenses" are not counted as lenses.
                foreach (ObjectId lens in lensParent.GetSubFolders())
                {
                    lenses.Add(lens);
                }
            }

            // Judge surfaces
            var classifiedSurfaces = new List<(TinSurface surface, GmSurfaceType type)>();
            // Tests run in order, folder first and then name, so a surface in a stratum folder is
            // never taken as the top surface. Name tests are exact and case-sensitive, and
            // surfaces that match nothing are dropped.
            foreach (TinSurface surface in this.GetSurfaces())
            {
                if (fullStratumFolder.Contains(surface.FolderId))
                {
                    classifiedSurfaces.Add((surface, GmSurfaceType.FullStratum));
                }
                else if (lenses.Contains(surface.FolderId))
                {
                    classifiedSurfaces.Add((surface, GmSurfaceType.Lens));
                }
                else if (surface.Name == "GM - Top Surface")
                {
                    classifiedSurfaces.Add((surface, GmSurfaceType.Top));
                }
                else if (surface.Name == "GM - Subsurface Triangles Graph")
                {
                    classifiedSurfaces.Add((surface, GmSurfaceType.TrianglesGraph));
                }
            }

            // TopSurface and SubsurfaceTrianglesGraph are null when absent. If several surfaces
            // share either name, the first in document order wins.
            return new SubsurfaceCollection()
            {
                FullStratumSurfaces = classifiedSurfaces.Where(o => o.type == GmSurfaceType.FullStratum)
                    .Select(o => o.surface).ToList(),
                LensSurfaces = classifiedSurfaces.Where(o => o.type == GmSurfaceType.Lens)
                    .Select(o => o.surface).ToList(),
                TopSurface = classifiedSurfaces.Where(o => o.type == GmSurfaceType.Top)
                    .Select(o => o.surface).FirstOrDefault(),
                SubsurfaceTrianglesGraph = classifiedSurfaces.Where(o => o.type == GmSurfaceType.TrianglesGraph)
                    .Select(o => o.surface).FirstOrDefault()
           };
        }
       
        /// <summary>
        /// Replaces any TIN surface of the same name: the old one is erased before a new one is
        /// created with the hidden style on layer "0".
        /// </summary>
        public TinSurface CreateSurface(string surfaceName, PointGroup pointGroup = null)
        {
            TinSurface surface = this.GetSurface(surfaceName);
            if (surface != null)
            {
                // If the surface already exists, erase it and create it anew
                if (surface.IsWriteEnabled == false)
                {
                    surface.UpgradeOpen();
                }
                surface.Erase();
            }

            // Throws the template message before anything is created if the hidden surface style
            // is missing, though an existing surface has already been erased by then.
            var surfaceStyle = this.GetHiddenSurfaceStyle();
            var surfaceId = TinSurface.Create(surfaceName, surfaceStyle.ObjectId);
            surface = (TinSurface)surfaceId.GetObject(OpenMode.ForWrite);
            surface.Layer = "0";

            if (pointGroup != null)
            {
                // The point group is added to the definition so that Rebuild triangulates its
                // points; without a group the surface is rebuilt empty.
                surface.PointGroupsDefinition.AddPointGroup(pointGroup.ObjectId);
            }
            
            surface.Rebuild();
            return surface;
        }

        /// <summary>
        /// Copies a surface style and colours the border and triangle components in plan and model
        /// views. A target that already exists is returned without recolouring.
        /// </summary>
        public SurfaceStyle CopyStratumSurfaceStyle(string existingSurfaceStyleName, string newSurfaceStyleName, 
            Autodesk.AutoCAD.Colors.Color color, bool isTemplateStyle)
        {
            SurfaceStyle newStyle = this.GetSurfaceStyle(newSurfaceStyleName);
            if (newStyle != null)
            {
                return newStyle;
            }

            SurfaceStyle existingStyle = this.GetSurfaceStyle(existingSurfaceStyleName);
            if (existingStyle == null)
            {
                if (isTemplateStyle == true)
                {
                    throw new Exception(this.CreateMissingStyleErrorMessage("Surface", existingSurfaceStyleName));
                }
                else
                {
                    throw new Exception("The Surface style named '" + existingSurfaceStyleName + "' does not exist.");
                }
            }

            ObjectId objectId = existingStyle.CopyAsSibling(newSurfaceStyleName);
            newStyle = (SurfaceStyle)objectId.GetObject(OpenMode.ForWrite);

            // A null colour leaves the copy with the source style's colours.
            if (color != null)
            {
                newStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Border).Color = color;
                newStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Color = color;
                newStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Border).Color = color;
                newStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Triangles).Color = color;
            }

            return newStyle;
        }
        
        /// <summary>
        /// Adds a new surface style with the exterior boundary off and the four border and triangle
        /// components coloured but hidden. An existing style of that name is returned untouched.
        /// </summary>
        public SurfaceStyle CreateStratumSurfaceStyle(string styleName, Autodesk.AutoCAD.Colors.Color color)
        {
            SurfaceStyle surfaceStyle = this.GetSurfaceStyle(styleName);
            if (surfaceStyle != null)
            {
                return surfaceStyle;
            }

            surfaceStyle = (SurfaceStyle)this.CivilDoc.Styles.SurfaceStyles.Add(styleName).GetObject(OpenMode.ForWrite);
            surfaceStyle.BoundaryStyle.DisplayExteriorBoundaries = false;

            var planTrianglesStyle = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles);
            planTrianglesStyle.Color = color;
            planTrianglesStyle.Visible = false;

            var planBorderStyle = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Border);
            planBorderStyle.Color = color;
            planBorderStyle.Visible = false;

            var modelTrianglesStyle = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Triangles);
            modelTrianglesStyle.Color = color;
            modelTrianglesStyle.Visible = false;

            var modelBorderStyle = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Border);
            modelBorderStyle.Color = color;
            modelBorderStyle.Visible = false;

            return surfaceStyle;
        }

        /// <summary>
        /// The hidden style is required from the template drawing; its absence throws rather than
        /// returning null.
        /// </summary>
        public SurfaceStyle GetHiddenSurfaceStyle()
        {
            SurfaceStyle style = this.GetSurfaceStyle("GM - Hidden");
            if (style == null)
            {
                throw new Exception(this.CreateMissingStyleErrorMessage("Surface", "GM - Hidden"));
            }

            return style;
        }
       
        /// <summary>
        /// Opens every surface style for read, in collection order.
        /// </summary>
        public List<SurfaceStyle> GetSurfaceStyles()
        {
            List<SurfaceStyle> styles = new List<SurfaceStyle>();
            foreach (ObjectId id in this.CivilDoc.Styles.SurfaceStyles)
            {
                SurfaceStyle style = (SurfaceStyle)id.GetObject(OpenMode.ForRead);
                styles.Add(style);
            }

            return styles;
        }

        /// <summary>
        /// Case-insensitive first match among surface styles; null when none matches. Several
        /// methods here treat null as "not present".
        /// </summary>
        public SurfaceStyle GetSurfaceStyle(string surfaceStyleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.SurfaceStyles)
            {
                SurfaceStyle style = (SurfaceStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == surfaceStyleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        #endregion

        #region Shape Styles

        /// <summary>
        /// Case-insensitive first match among shape styles; null when none matches.
        /// </summary>
        public ShapeStyle GetShapeStyle(string styleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.ShapeStyles)
            {
                ShapeStyle style = (ShapeStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == styleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Adds a shape style whose main profile lines use an AutoCAD Color Index. Example:
        /// colorNumber 1 sets ACI colour 1. An existing style of that name is returned without
        /// changing its colour.
        /// </summary>
        public ShapeStyle AddShapeStyle(string newStyleName, int colorNumber)
        {
            ShapeStyle shapeStyle = this.GetShapeStyle(newStyleName);
            if (shapeStyle != null)
            {
                return shapeStyle;
            }
                
            // The new style is opened for read and then upgraded, since setting a display style
            // colour needs write access.
            shapeStyle = (ShapeStyle)this.CivilDoc.Styles.ShapeStyles.Add(newStyleName).GetObject(OpenMode.ForRead);
            if (shapeStyle.IsWriteEnabled == false)
            {
                shapeStyle.UpgradeOpen();
            }
            
            shapeStyle.GetDisplayStyleProfile(ShapeDisplayStyleType.ShapesLinesMain)
                .Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)colorNumber);

            return shapeStyle;
        }

        /// <summary>
        /// Same as the overload above but takes a full Color, so true colours and colour book
        /// colours can be used.
        /// </summary>
        public ShapeStyle AddShapeStyle(string newStyleName, Autodesk.AutoCAD.Colors.Color color)
        {
            ShapeStyle shapeStyle = this.GetShapeStyle(newStyleName);
            if (shapeStyle != null)
            {
                return shapeStyle;
            }
                
            shapeStyle = (ShapeStyle)this.CivilDoc.Styles.ShapeStyles.Add(newStyleName).GetObject(OpenMode.ForRead);
            if (shapeStyle.IsWriteEnabled == false)
            {
                shapeStyle.UpgradeOpen();
            }

            shapeStyle.GetDisplayStyleProfile(ShapeDisplayStyleType.ShapesLinesMain).Color = color;
            return shapeStyle;
        }

        #endregion
        
        #region Polylines

        /// <summary>
        /// Offsets the polyline by the given distance to the chosen side and returns the resulting polylines.
        /// </summary>
        /// <param name="plineToOffset"></param>
        /// <param name="offsetDistance"></param>
        /// <param name="sideToOffset"></param>
        public List<Polyline> OffsetPolyline(Autodesk.AutoCAD.DatabaseServices.Polyline plineToOffset,
            double offsetDistance, OffsetSide sideToOffset)
        {
            // Only the magnitude of the distance is used; the side is decided by sideToOffset
            // together with the winding.
            double offset = System.Math.Abs(offsetDistance);
            // Relies on GetOffsetCurves treating a positive distance as outward for a
            // counterclockwise polyline and inward for a clockwise one. Example: counterclockwise,
            // Inside, distance 5 gives -5; clockwise, Inside gives +5.
            if ((plineToOffset.IsCounterClockwise() && sideToOffset == OffsetSide.Inside) ||
                (!plineToOffset.IsCounterClockwise() && sideToOffset == OffsetSide.Outside))
            {
                // Have to inverse the offset polyline if chosen orientation does not match the original polyline
                offset *= -1;
            }

            // The result can hold several curves, for instance when an inward offset splits a
            // narrow shape.
            DBObjectCollection offsetCurves = plineToOffset.GetOffsetCurves(offset);
            
            List<Autodesk.AutoCAD.DatabaseServices.Polyline> polys = new List<Autodesk.AutoCAD.DatabaseServices.Polyline>();
            // Each offset curve is cast to Polyline. The new polylines are not added to the
            // database, so the caller owns them.
            foreach (Autodesk.AutoCAD.DatabaseServices.Polyline pl in offsetCurves)
            {
                polys.Add(pl);
            }

            return polys;
        }
        
        /// <summary>
        /// Returns a new boundary polyline that represents the boundary shape at the
        /// intersection of the original boundary polyline and the provided boundary polyline (which can be the original
        /// polyline or a different polyline)
        /// </summary>
        /// <param name="polyline1"></param>
        /// <param name="polyline2"></param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.Polyline IntersectPolylines(
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline1,
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline2)
        {
            // Either argument null gives null, as do a failed region or an overlap under one
            // square unit below.
            if (polyline1 == null || polyline2 == null)
            {
                return null;
            }

            // The inputs are cloned so they are never changed, and the clones are flattened to
            // elevation 0 so both lie in one plane for the region boolean. The clones are handed
            // to the document service's ObjectDisposer.
            Autodesk.AutoCAD.DatabaseServices.Polyline internalPoly = (Autodesk.AutoCAD.DatabaseServices.Polyline) polyline1.Clone();
            this._docService.ObjectDisposer.Add(internalPoly);
            internalPoly.Elevation = 0;
            
            Autodesk.AutoCAD.DatabaseServices.Polyline externalPoly = (Autodesk.AutoCAD.DatabaseServices.Polyline) polyline2.Clone();
            this._docService.ObjectDisposer.Add(externalPoly);
            externalPoly.Elevation = 0;
            
            // Create region
            Autodesk.AutoCAD.DatabaseServices.Region intRegion = null;
            // Region.CreateFromCurves is given one closed polyline at a time, and the first region
            // built is taken.
            var plines = new Autodesk.AutoCAD.DatabaseServices.DBObjectCollection();
            plines.Add(internalPoly);
            Autodesk.AutoCAD.DatabaseServices.DBObjectCollection regions = 
                Autodesk.AutoCAD.DatabaseServices.Region.CreateFromCurves(plines);
            if (regions.Count > 0)
            {
                intRegion = (Autodesk.AutoCAD.DatabaseServices.Region)regions[0];
            }

            Autodesk.AutoCAD.DatabaseServices.Region extRegion = null;
            plines.Clear();
            plines.Add(externalPoly);
            regions = 
                Autodesk.AutoCAD.DatabaseServices.Region.CreateFromCurves(plines);
            if (regions.Count > 0)
            {
                extRegion = (Autodesk.AutoCAD.DatabaseServices.Region)regions[0];
            }

            if (intRegion == null || extRegion == null)
            {
                return null;
            }
            
            // The intersection is written into intRegion; extRegion is only the operand.
            intRegion.BooleanOperation(BooleanOperationType.BoolIntersect, extRegion);
            
            // An area under 1 square drawing unit counts as no overlap. Example: two squares
            // overlapping by 0.5 by 1 give 0.5 and return null.
            if (intRegion.Area < 1)
            {
                return null;
            }
            
            // Explode
            Autodesk.AutoCAD.DatabaseServices.DBObjectCollection solids = new Autodesk.AutoCAD.DatabaseServices.DBObjectCollection();
            // Exploding a one-loop region gives its boundary curves; a region with several
            // separate loops gives sub-regions instead, handled below. The pieces go to the
            // ObjectDisposer.
            intRegion.Explode(solids);
            this._docService.ObjectDisposer.AddCollection(solids);

            // Exploding can return regions instead of curves; in that case the largest region is exploded again
            if (solids[0] is Autodesk.AutoCAD.DatabaseServices.Region)
            {
                Autodesk.AutoCAD.DatabaseServices.Region outerRegion = null;
                double maxArea = 0;

                // Only the sub-region with the largest area is kept and exploded into curves;
                // smaller separate overlaps are dropped from the result.
                foreach (Autodesk.AutoCAD.DatabaseServices.Region r in solids)
                {
                    if (outerRegion == null || r.Area > maxArea)
                    {
                        outerRegion = r;
                        maxArea = r.Area;
                    }
                }
                
                solids.Clear();
                outerRegion.Explode(solids);
                this._docService.ObjectDisposer.AddCollection(solids);
            }
            
            PolylineSegmentCollection segmentCollection = new PolylineSegmentCollection();

            // Every exploded piece is assumed to be a Line or an Arc; arcs carry their bulge
            // over. Any other curve throws an invalid cast here.
            foreach (Curve curve in solids)
            {
                if (curve is Arc arc)
                {
                    // Bulge is the tangent of a quarter of the included angle. Example: a half
                    // circle, angle pi, gives tan(pi/4) = 1.
                    double bulge = Math.Tan(arc.TotalAngle / 4.0);
                    // An arc whose normal points down runs clockwise when seen from above, so its
                    // bulge is made negative.
                    if (arc.Normal.Z < 0)
                    {
                        bulge = -bulge;
                    }
                    segmentCollection.Add(new PolylineSegment(arc.StartPoint.Convert2d(), arc.EndPoint.Convert2d(), bulge));
                    continue;
                }
                Line line = (Line)curve;
                segmentCollection.Add(new PolylineSegment(new Autodesk.AutoCAD.Geometry.LineSegment2d
                    (line.StartPoint.Convert2d(), line.EndPoint.Convert2d())));
            }

            double tol = 0.0001;
            // Join chains segments whose ends meet within 0.0001 into ordered runs, since exploded
            // pieces come back in no set order or direction.
            List<PolylineSegmentCollection> joined = segmentCollection.Join(new Autodesk.AutoCAD.Geometry.Tolerance(tol, tol));

            // Create polyline
            Autodesk.AutoCAD.DatabaseServices.Polyline newIntersectionPolyline = new();
            // The vertex index runs across all joined runs, so several runs end up in one polyline
            // one after another.
            int vertex = 0;

            foreach (PolylineSegmentCollection joinedCollection in joined)
            {
                foreach (PolylineSegment segment in joinedCollection)
                {
                    // Each segment adds its start point and bulge, with zero widths. The next
                    // segment's start supplies the end, and Closed below supplies the last one.
                    newIntersectionPolyline.AddVertexAt(vertex++, segment.StartPoint, segment.Bulge, 0d, 0d);
                }
            }
            
            // Closing joins the last vertex back to the first; the polyline is returned without
            // being added to the database.
            newIntersectionPolyline.Closed = true;
            
            return newIntersectionPolyline;
        }
        
        #endregion

        #region Site

        /// <summary>
        /// Case-insensitive first match among sites, opened for read; null when none matches.
        /// </summary>
        public Site GetSite(string name)
        {
            foreach (ObjectId id in this.CivilDoc.GetSiteIds())
            {
                Site site = (Site)id.GetObject(OpenMode.ForRead);
                if (site.Name.ToLower() == name.ToLower())
                {
                    return site;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens every site for read, in document order.
        /// </summary>
        public List<Site> GetSites()
        {
            List<Site> sites = new List<Site>();
            foreach (ObjectId id in this.CivilDoc.GetSiteIds())
            {
                sites.Add((Site)id.GetObject(OpenMode.ForRead));
            }
            
            return sites;
        }

        /// <summary>
        /// Returns an existing site opened for read, but a new one opened for write, so callers
        /// that edit the site must check IsWriteEnabled.
        /// </summary>
        public Site CreateSite(string name)
        {
            Site site = this.GetSite(name);
            if (site != null)
            {
                return site;
            }

            site = (Site) Site.Create(this.CivilDoc, name).GetObject(OpenMode.ForWrite);
            return site;
        }

        #endregion

        #region FeatureLine

        /// <summary>
        /// The site must not be null; each feature line is opened for read.
        /// </summary>
        public List<FeatureLine> GetFeatureLines(Site site)
        {
            List<FeatureLine> featureLines = new List<FeatureLine>();
            foreach (ObjectId id in site.GetFeatureLineIds())
            {
                featureLines.Add((FeatureLine)id.GetObject(OpenMode.ForRead));
            }
            
            return featureLines;
        }
        
        /// <summary>
        /// Creates a feature line through a temporary closed 3D polyline through the points in list
        /// order. The polyline is appended to the database first, because FeatureLine.Create takes
        /// the id of a database entity.
        /// </summary>
        public FeatureLine CreateFeatureLine(string name, List<Point3d> points, Site site = null)
        {
            var pointCollection = new Point3dCollection(points.ToArray());
            var polyline = new Polyline3d(Poly3dType.SimplePoly, pointCollection, true);
            this._docService.AppendEntity(polyline);
            
            ObjectId id;
            // Without a site the feature line is created siteless; with one it is placed in that
            // site.
            if (site == null)
            {
                id = FeatureLine.Create(name, polyline.ObjectId);
            }
            else
            {
                id = FeatureLine.Create(name, polyline.ObjectId, site.ObjectId);
            }

            FeatureLine fl = (FeatureLine)id.GetObject(OpenMode.ForWrite);
            // The temporary polyline is erased once the feature line exists, leaving only the
            // feature line in the drawing.
            polyline.Erase(); 
            
            return fl;
        }

        /// <summary>
        /// Case-insensitive first match among feature line styles; null when none matches.
        /// </summary>
        public FeatureLineStyle GetFeatureLineStyle(string featureLineStyleName)
        {
            foreach (ObjectId id in this.CivilDoc.Styles.FeatureLineStyles)
            {
                FeatureLineStyle style = (FeatureLineStyle)id.GetObject(OpenMode.ForRead);
                if (style.Name.ToLower() == featureLineStyleName.ToLower())
                {
                    return style;
                }
            }

            return null;
        }

        #endregion
        
        #region Surface Folder

        /// <summary>
        /// Finds a direct subfolder of parentFolder by name ignoring case, and creates it only when
        /// create is true. A missing folder with create false gives null.
        /// </summary>
        public Folder GetOrCreateSurfaceFolder(string name, bool create, Folder parentFolder = null)
        {
            if (parentFolder == null)
            {
                // Without a parent, the search starts at the root folder for surfaces in the
                // prospector tree.
                var id = FolderUtil.GetNonAlignmentRootFolder(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Surface)), this._docService.AcadDoc.Database);
                parentFolder = (Folder)id.GetObject(OpenMode.ForWrite);
            }
            
            foreach (ObjectId id in parentFolder.GetSubFolders())
            {
                Folder folder = (Folder)id.GetObject(OpenMode.ForRead);
                if (folder.Name.ToLower() == name.ToLower())
                {
                    return folder;
                }
            }

            // Nothing is written when create is false, so GetStratumAndLensSurfaces can call this
            // without changing the drawing.
            if (create == false)
            {
                return null;
            }
            
            // The parent may have come in opened for read, so it is upgraded before CreateFolder.
            if (parentFolder.IsWriteEnabled == false)
            {
                parentFolder.UpgradeOpen();
            }
            var folderId = parentFolder.CreateFolder(name);
            return (Folder) this._docService.GetObject(folderId, OpenMode.ForRead);
        }
        
        /// <summary>
        /// The "Geotech Modeler" folder sits directly under the surface root and parents the "Full
        /// Stratums" and "Lenses" folders below.
        /// </summary>
        public Folder GetOrCreateGeotechModelerRootSurfaceFolder(bool create)
        {
            return this.GetOrCreateSurfaceFolder("Geotech Modeler", create);
        }
        
        /// <summary>
        /// Returns null when the root folder is absent and create is false; the stratum folder is
        /// never made without its parent.
        /// </summary>
        public Folder GetOrCreateGeotechModelerFullStratumSurfaceFolder(bool create)
        {
            var geotechFolder = this.GetOrCreateGeotechModelerRootSurfaceFolder(create);
            if (geotechFolder == null)
            {
                return null;
            }
            
            return this.GetOrCreateSurfaceFolder("Full Stratums", create, geotechFolder);
        }
        
        /// <summary>
        /// Lens surfaces sit in subfolders of this folder, as GetStratumAndLensSurfaces expects; it
        /// is null when the root is absent and create is false.
        /// </summary>
        public Folder GetOrCreateGeotechModelerLensSurfaceFolder(bool create)
        {
            var geotechFolder = this.GetOrCreateGeotechModelerRootSurfaceFolder(create);
            if (geotechFolder == null)
            {
                return null;
            }
            
            return this.GetOrCreateSurfaceFolder("Lenses", create, geotechFolder);
        }
        #endregion
    }

}
