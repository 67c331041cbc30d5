/*
 * Copies layers and Civil 3D styles whose names start with a fixed prefix from a template drawing
 * into the active drawing. The constructor picks the metric or imperial template once, based on
 * the current document's units. ImportStylesFromTemplate opens the template as a side database and
 * calls collectors for each group that was asked for. Layers and stick-log text styles are copied
 * straight away. The style collectors only append ObjectIds to one shared list, which is exported
 * in a single call at the end. The replace flag decides, in both paths, whether template items
 * overwrite same-named items already in the drawing.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.Domain;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Belretec.Dalretro.CADServices.StyleImporter
{
    public partial class StyleImporter
    {
        #region Public properties

        /// <summary>
        /// Set only in the constructor. If the document's units change later, this path does not
        /// follow.
        /// </summary>
        public string StyleTemplatePath { get; }

        public AcadDocumentService DocService
        { get { return _docService; } }

        #endregion Public properties

        #region Private Members

        private IApplicationConfig _appConfig;
        private AcadDocumentService _docService;
        private LandServices _landServices;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// landServices must already hold a document service. Its units are read here to choose the
        /// template path.
        /// </summary>
        public StyleImporter(IApplicationConfig appConfig, LandServices landServices)
        {
            _appConfig = appConfig;

            _docService = landServices.DocService;
            _landServices = landServices;

            // Check doc type:
            if (_docService.GetIsMetric())
            {
                StyleTemplatePath = appConfig.StyleTemplateDrawingPathMetric;
            }
            else
            {
                StyleTemplatePath = appConfig.StyleTemplateDrawingPathImperial;
            }
        }

        #endregion

        /// <summary>
        /// All runs every import branch. Each other value runs only its own group.
        /// </summary>
        public enum StyleType
        {
            All,
            PointStyles,
            SurfaceStyles,
            StickLogProfileStyles,
            Layers
        }

        #region Methods

        /// <summary>
        /// <para>Import custom styles from our template file into the current drawing</para>
        /// <para>The code is looking for styles that start with 'GM - '.</para>
        /// </summary>
        /// <param name="styleTypeToImport">The type of style to import from our template file</param>
        /// <param name="replaceExistingStyles">Whether to overwrite any duplicate styles during the import.</param>
        public void ImportStylesFromTemplate(
            StyleType styleTypeToImport,
            bool replaceExistingStyles)
        {
            // Declared outside the try so that finally can release it even if ReadDwgFile throws.
            Database externalDb = null;
            try
            {
                // Open the style template drawing:
                externalDb = new Database(false, true);

                // Read the template into this external DB:
                externalDb.ReadDwgFile(StyleTemplatePath, FileOpenMode.OpenTryForReadShare, false, null);

                // Use Using block to make sure that dispose is called.
                using (Transaction externalTrans = externalDb.TransactionManager.StartTransaction())
                {
                    // Open as Civil Doc
                    CivilDocument externalCivilDoc = CivilDocument.GetCivilDocument(externalDb);

                    // Shared by the Civil style collectors below, which only add ids. Nothing
                    // reaches the active drawing until the ExportTo call.
                    List<ObjectId> styleOidsToImport = new List<ObjectId>();

                    // Check Style Template for Layers:
                    if (styleTypeToImport == StyleType.All || styleTypeToImport == StyleType.Layers)
                    {
                        // Layers are cloned inside ImportLayers itself rather than going through
                        // the shared list, and the replace flag is applied there.
                        ImportLayers(externalDb, externalTrans, replaceExistingStyles);
                    }

                    // Check Style Template for Points:
                    if (styleTypeToImport == StyleType.All || styleTypeToImport == StyleType.PointStyles)
                    {
                        // Both point collectors only gather ids here. Choosing PointStyles brings
                        // in label styles as well as point styles.
                        ImportPointLabelStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                        ImportPointStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                    }

                    // Check Style Template for Surfaces:
                    if (styleTypeToImport == StyleType.All || styleTypeToImport == StyleType.SurfaceStyles)
                    {
                        // Choosing SurfaceStyles also brings in feature line styles.
                        ImportSurfaceStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                        ImportFeatureLineStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                    }

                    // Check Style Template for Profiles:
                    if (styleTypeToImport == StyleType.All || styleTypeToImport == StyleType.StickLogProfileStyles)
                    {
                        // Text styles are copied into the drawing immediately, so they are already
                        // there before the profile styles gathered next are exported.
                        ImportStickLogTextStyles(externalDb, externalTrans, replaceExistingStyles);
                        ImportProfileStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                        ImportProfileLabelSets(externalCivilDoc, externalTrans, ref styleOidsToImport);
                        ImportProfileBandSetStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                        ImportProfileViewStyles(externalCivilDoc, externalTrans, ref styleOidsToImport);
                    }

                    // Copy styles to our doc if any new ones exist
                    if (styleOidsToImport.Count > 0)
                    {
                        // With replace on, UseImport overwrites destination styles of the same
                        // name. With it off, UseDestination keeps the drawing's existing styles.
                        StyleConflictResolverType decloneType = replaceExistingStyles ? StyleConflictResolverType.UseImport : StyleConflictResolverType.UseDestination;

                        // One export of every collected id into the active document's database. It
                        // is skipped when no style matched.
                        Autodesk.Civil.DatabaseServices.Styles.StyleBase.ExportTo(new ObjectIdCollection(styleOidsToImport.ToArray()), _docService.AcadDoc.Database, decloneType);
                    }
                }
            }
            catch (Exception ex)
            {
                // The new exception has an empty message, so callers must read InnerException to
                // see what actually failed.
                throw new Exception("", ex);
            }
            finally
            {
                // externalDb is null here only if constructing the Database itself threw.
                if (externalDb != null)
                {
                    // CloseInput(true) loads any data still unread and releases the template file
                    // before the database is disposed.
                    externalDb.CloseInput(true);
                    externalDb.Dispose();
                }
            }
        }

        #region Methods (Private)

        /// <summary>
        /// Unlike the styles, layers match the prefix "gm-" with no spaces, compared in lower case.
        /// "GM-Borings" matches, but "GM - Borings" does not, because its third character is a
        /// space. Matches are collected in a local list, not in the caller's shared list.
        /// </summary>
        private void ImportLayers(Database externalDb, Transaction externalTrans, bool replaceExistingStyles)
        {
            List<ObjectId> styleOidsToImport = new List<ObjectId>();

            LayerTable externalLayers = (LayerTable)externalTrans.GetObject(externalDb.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);

            foreach (ObjectId styleOid in externalLayers)
            {
                var layer = (LayerTableRecord)styleOid.GetObject(OpenMode.ForRead, false);

                if (layer.Name.ToLower().StartsWith("gm-"))
                {
                    styleOidsToImport.Add(styleOid);
                }
            }

            // Copy styles to our doc if any new ones exist
            if (styleOidsToImport.Count > 0)
            {
                // If we need to replace existing styles use the clone type overwrite, else ignore duplicates
                DuplicateRecordCloning decloneType = replaceExistingStyles ? DuplicateRecordCloning.Replace : DuplicateRecordCloning.Ignore;
                // Model space is passed only as the owner id for WblockCloneObjects.
                BlockTableRecord modelSpace = _docService.GetModelSpace(OpenMode.ForRead);
                IdMapping map = new IdMapping();
                // Clones from the template database into the active one. The IdMapping receives
                // the source-to-clone id pairs but is not used afterwards.
                _docService.AcadDoc.Database.WblockCloneObjects(new ObjectIdCollection(styleOidsToImport.ToArray()), modelSpace.ObjectId, map, decloneType, false);
            }
        }

        /// <summary>
        /// Collects point styles whose lowercased name starts with "gm - ". "GM - Boring" becomes
        /// "gm - boring" and matches; "GM-Boring" does not. Because names are lowercased before the
        /// Contains check, any entry added to the specific-name list must be lowercase. While that
        /// list is empty, only the prefix decides.
        /// </summary>
        private void ImportPointStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> {};
            
            foreach (ObjectId styleOid in externalCivilDoc.Styles.PointStyles)
            {
                PointStyle style = (PointStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    // This is the same id as styleOid, and it is appended to the caller's shared
                    // list.
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix and name-list rule as ImportPointStyles, applied to the point label
        /// styles in the template.
        /// </summary>
        private void ImportPointLabelStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };
            
            foreach (ObjectId styleOid in externalCivilDoc.Styles.LabelStyles.PointLabelStyles.LabelStyles)
            {
                var style = (LabelStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for the template's surface styles.
        /// </summary>
        private void ImportSurfaceStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };
            
            foreach (ObjectId styleOid in externalCivilDoc.Styles.SurfaceStyles)
            {
                SurfaceStyle style = (SurfaceStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for feature line styles, which run under the SurfaceStyles
        /// selection.
        /// </summary>
        private void ImportFeatureLineStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };
            
            foreach (ObjectId styleOid in externalCivilDoc.Styles.FeatureLineStyles)
            {
                FeatureLineStyle style = (FeatureLineStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for profile label set styles, which are taken from
        /// LabelSetStyles rather than from the profile styles collection.
        /// </summary>
        private void ImportProfileLabelSets(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };

            foreach (ObjectId styleOid in externalCivilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles)
            {
                ProfileLabelSetStyle style = (ProfileLabelSetStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for profile styles.
        /// </summary>
        private void ImportProfileStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };

            foreach (ObjectId styleOid in externalCivilDoc.Styles.ProfileStyles)
            {
                ProfileStyle style = (ProfileStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for profile view styles, the last collector in the profile
        /// group.
        /// </summary>
        private void ImportProfileViewStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };

            foreach (ObjectId styleOid in externalCivilDoc.Styles.ProfileViewStyles)
            {
                ProfileViewStyle style = (ProfileViewStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        /// <summary>
        /// Uses the same prefix rule for profile view band set styles.
        /// </summary>
        private void ImportProfileBandSetStyles(
            CivilDocument externalCivilDoc,
            Transaction externalTrans,
            ref List<ObjectId> oidsToImport)
        {
            List<string> specificStyleNamesToImport = new List<string> { };
            
            foreach (ObjectId styleOid in externalCivilDoc.Styles.ProfileViewBandSetStyles)
            {
                ProfileViewBandSetStyle style = (ProfileViewBandSetStyle)externalTrans.GetObject(styleOid, OpenMode.ForRead);
                string styleName = style.Name.ToLower();

                if (styleName.StartsWith("gm - ") || specificStyleNamesToImport.Contains(styleName))
                {
                    oidsToImport.Add(style.ObjectId);
                }
            }
        }

        #endregion Methods (Private)

        #endregion Methods
    }
}
