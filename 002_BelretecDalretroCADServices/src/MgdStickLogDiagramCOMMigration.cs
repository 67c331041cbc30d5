/*
 * Prompts the user to pick an entity in the active AutoCAD drawing and walks the Xrecords stored
 * under two named entries of its extension dictionary. The two properties resolve the active Civil
 * 3D and AutoCAD documents each time they are read. OpenTransaction starts a transaction on the
 * active document, and StickLogXDataTest wraps all of its object reads in that transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Gis.Map.DatabaseServices;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using System;

namespace Belretec.Dalretro.CADServices {
    public class MgdStickLogDiagramCOMMigration {
        /// <summary>
        /// Read fresh on each access, so it follows whichever Civil document is active at that
        /// moment.
        /// </summary>
        public Autodesk.Civil.ApplicationServices.CivilDocument CivilDocument {
            get { return Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument; }
        }

        public Autodesk.AutoCAD.ApplicationServices.Document AcadDocument {
            get { return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; }
        }

        /// <summary>
        /// The caller owns the returned transaction and must dispose it; ObjectId.GetObject calls
        /// made while it is open run inside it.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Transaction OpenTransaction() {
            return AcadDocument.TransactionManager.StartTransaction();
        }

        /// <summary>
        /// Every object is opened inside the enclosing transaction, and because it is disposed
        /// without Commit, the walk saves no changes to the drawing.
        /// </summary>
        public void StickLogXDataTest() {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = OpenTransaction()) {
                PromptEntityOptions peo = new PromptEntityOptions("Select sticklog with XData: ");
                PromptEntityResult per = AcadDocument.Editor.GetEntity(peo);
                // Cancel or a failed pick returns early, and the using block still disposes the
                // transaction.
                if (per.Status != PromptStatus.OK) {
                    return;
                }

                Entity entity = (Entity)per.ObjectId.GetObject(OpenMode.ForWrite, false);
                // Entities without an extension dictionary are skipped entirely.
                if (entity.ExtensionDictionary != ObjectId.Null) {
                    DBDictionary extDict = (DBDictionary)entity.ExtensionDictionary.GetObject(OpenMode.ForRead, false);
                    if (extDict.Contains("StickLogConfiguration")) {
                        Xrecord xRecord = (Xrecord)((ObjectId)extDict["StickLogConfiguration"]).GetObject(OpenMode.ForRead, false);
                        // The Xrecord under StickLogConfiguration must carry its own extension
                        // dictionary, whose entries are then read key by key.
                        DBDictionary xRecordExtDict = (DBDictionary)xRecord.ExtensionDictionary.GetObject(OpenMode.ForRead, false);
                        foreach (DBDictionaryEntry dictionaryEntry in xRecordExtDict) {
                            String key = dictionaryEntry.Key;
                            Xrecord rec = (Xrecord)dictionaryEntry.Value.GetObject(OpenMode.ForRead, false);
                        }
                    }
                    // Checked independently of the configuration entry, so an entity may have
                    // either entry, both or neither.
                    if (extDict.Contains("StickLogDiagramId")) {
                        Xrecord sticklog1 = (Xrecord)((ObjectId)extDict["StickLogDiagramId"]).GetObject(OpenMode.ForRead, false);
                        DBDictionary dataDict = (DBDictionary)sticklog1.ExtensionDictionary.GetObject(OpenMode.ForRead, false);
                        foreach (DBDictionaryEntry xdataKVP in dataDict) {
                            String xDataName = xdataKVP.Key;
                            Xrecord rec = (Xrecord)xdataKVP.Value.GetObject(OpenMode.ForRead, false);
                        }
                    }
                }
            }
        }
    }
}
