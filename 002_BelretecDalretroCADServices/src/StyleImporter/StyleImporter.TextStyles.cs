/*
 * Copies the text styles that carry the "gm - " prefix from an external drawing database into the
 * active drawing. It reads the source table under the caller's transaction and clones all matches
 * in a single WblockCloneObjects call.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Belretec.Dalretro.CADServices.StyleImporter
{
    public partial class StyleImporter
    {
        /// <summary>
        /// Clones every text style whose name starts with "gm - ", in any letter case, straight into the
        /// open drawing, as ImportLayers does for layers.
        /// </summary>
        private void ImportStickLogTextStyles(Database externalDb, Transaction externalTrans, bool replaceExistingStyles)
        {
            List<ObjectId> styleOidsToImport = new List<ObjectId>();

            TextStyleTable externalTextStyles = (TextStyleTable)externalTrans.GetObject(externalDb.TextStyleTableId, OpenMode.ForRead, false);

            foreach (ObjectId styleOid in externalTextStyles)
            {
                var textStyle = (TextStyleTableRecord)styleOid.GetObject(OpenMode.ForRead, false);

                if (textStyle.Name.ToLower().StartsWith("gm - "))
                {
                    styleOidsToImport.Add(styleOid);
                }
            }

            if (styleOidsToImport.Count > 0)
            {
                // Replace overwrites a style of the same name that is already in the drawing;
                // Ignore keeps the drawing's style and skips that one.
                DuplicateRecordCloning decloneType = replaceExistingStyles ? DuplicateRecordCloning.Replace : DuplicateRecordCloning.Ignore;
                BlockTableRecord modelSpace = _docService.GetModelSpace(OpenMode.ForRead);
                // A fresh IdMapping is passed and then dropped, so the ids of the new records are
                // not handed back to the caller.
                _docService.AcadDoc.Database.WblockCloneObjects(new ObjectIdCollection(styleOidsToImport.ToArray()), modelSpace.ObjectId, new IdMapping(), decloneType, false);
            }
        }
    }
}
