#pragma warning disable CA1416

using System;
using System.Collections.Generic;


namespace Belretec.Dalretro.CADServices
{
    //Current implementation utilities is a set of classes that work as a layer over AutoCAD .Net API with some simplifications and model adjustments. 
    //But the main idea is this:  Transaction delimits the database work and when the transaction is done  all the pending upgrades are executed.
    //where to worry about is the 'disposed' objects stored into variables that are 'in memory'.

 
    public class AcadDocumentService
    {
        // private info
        private Autodesk.AutoCAD.ApplicationServices.Document _acadDoc;
        private Autodesk.AutoCAD.DatabaseServices.BlockTableRecord _modelSpace;

        // The transaction manager
        private AcadTransactionManager _transactionManager { get; set; }

        // Starts a new transaction and creates a new Document Transaction Service instance
        public AcadTransactionManager StartTransaction(Autodesk.AutoCAD.ApplicationServices.Document document)
        {
            _acadDoc = document;
            // Only one transaction may be open per service. A second call aborts the running
            // transaction before throwing, so the caller loses that pending work and has to start
            // again.
            if (_transactionManager != null && _transactionManager.Transaction != null)
            {
                _transactionManager.AbortTransaction();
                throw new Exception(
                  "A transaction cannot be started because a transaction is already running." + Environment.NewLine +
                  "The current transaction will be aborted." + Environment.NewLine +
                  "Please try again.");
            }
            // The callback clears the cached model space record when the transaction ends, so the
            // next transaction does not reuse an object that belonged to a finished transaction.
            _transactionManager = new AcadTransactionManager(_acadDoc, () =>
            {
                _modelSpace = null;
            }
            );
            _transactionManager.StartTransaction();
            return _transactionManager;
        }

        public Autodesk.AutoCAD.DatabaseServices.Transaction Transaction
        {
            get { return _transactionManager.Transaction; }

        }



        public Autodesk.AutoCAD.ApplicationServices.Document AcadDoc
        {
            get
            {
                if (_acadDoc == null)
                {
                    throw new Exception(@"The AcadDoc property of AcadDocumentServices has not been set." + Environment.NewLine
                    + "This property needs to be set to the active AutoCAD document before AcadDocumentServices can be used.");
                }
                return _acadDoc;
            }
        }

        /// <summary>
        /// Use this method to dispose the objects after the transaction is commited.
        /// The dispose will be executed when 'TranactionService.Commit' method is called
        /// </summary>
        public DbObjectDisposer ObjectDisposer
        {
            get { return _transactionManager.ObjectDisposer; }
        }

        public Autodesk.AutoCAD.DatabaseServices.DBObject GetObject(Autodesk.AutoCAD.DatabaseServices.ObjectId objId, Autodesk.AutoCAD.DatabaseServices.OpenMode mode, bool openErased = false)
        {
            return _transactionManager.Transaction.GetObject(objId, mode, openErased);
        }


        public Autodesk.AutoCAD.DatabaseServices.DBObject GetObject(Autodesk.AutoCAD.DatabaseServices.Handle aHandle, Autodesk.AutoCAD.DatabaseServices.OpenMode mode, bool openErased)
        {
            try
            {
                var idb = AcadDoc.Database;
                // A handle that is not in the database makes GetObjectId or GetObject throw. That
                // exception is swallowed here, so an unknown handle returns null instead of
                // raising an error.
                var objId = idb.GetObjectId(false, aHandle, 0);
                return _transactionManager.Transaction.GetObject(objId, mode, openErased);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Use this method to notify the Transaction about a new db object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="add"></param>
        public void AddNewlyCreatedDBObject(Autodesk.AutoCAD.DatabaseServices.DBObject obj, bool add)
        {
            _transactionManager.Transaction.AddNewlyCreatedDBObject(obj, add);
        }

        /// <summary>
        /// Copy the entity to Model Space 
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.ObjectId AppendEntity(Autodesk.AutoCAD.DatabaseServices.Entity entity)
        {
            // The entity must be appended to model space before AddNewlyCreatedDBObject. This
            // makes the transaction own the new object, so it is committed or rolled back together
            // with the rest of the work.
            var id = GetModelSpace(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite).AppendEntity(entity);
            _transactionManager.Transaction.AddNewlyCreatedDBObject(entity, true);
            return id;
        }


        /// <summary>
        /// Get the block table record for the current Model Space
        /// </summary>
        /// <param name="mode">Open mode</param>
        /// <returns>the block table record</returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockTableRecord GetModelSpace(Autodesk.AutoCAD.DatabaseServices.OpenMode mode)
        {
            // Model space is cached for the life of the transaction. It is opened in the mode of
            // the first call, and a later ForWrite request upgrades it in place.
            if (_modelSpace == null)
            {
                var db = _acadDoc.Database;
                var blockTable = (Autodesk.AutoCAD.DatabaseServices.BlockTable)_transactionManager.Transaction.GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                try
                {
                    // If the lookup fails, the error is swallowed and null is returned, so callers
                    // such as AppendEntity then fail with a null reference.
                    _modelSpace = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)_transactionManager.Transaction.GetObject(blockTable[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.ModelSpace], mode);
                }
                catch
                {
                }
            }
            else
            {
                // UpgradeOpen is only called when the record is not already write-enabled, because
                // an object that is already open for write cannot be upgraded again.
                if (mode == Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite && !_modelSpace.IsWriteEnabled)
                {
                    _modelSpace.UpgradeOpen();
                }
            }
            return _modelSpace;
        }

        public List<string> GetHatchPatterns()
        {
            var patternNames = new List<string>();
            var patterns = Autodesk.AutoCAD.Windows.Data.HatchPatterns.Instance.AllPatterns;
            foreach (var pattern in patterns)
            {
                var patternName = pattern.ToString();
                patternNames.Add(patternName);
            }
            return patternNames;
        }


        public Autodesk.AutoCAD.DatabaseServices.MText CreateMTextLabel(string text, Autodesk.AutoCAD.Geometry.Point3d location,
            Autodesk.AutoCAD.DatabaseServices.AttachmentPoint? attachmentPoint = null, int? colorIndex = null,
            double? textHeight = null, string layer = null, double? angle = null)
        {
            var label = new Autodesk.AutoCAD.DatabaseServices.MText();
            label.Contents = text;
            label.Location = location;
            label.Attachment = attachmentPoint ?? Autodesk.AutoCAD.DatabaseServices.AttachmentPoint.MiddleCenter;
            // Color index 256 means ByLayer, so the text takes the color of its layer.
            label.ColorIndex = (colorIndex == null) ? 256 : colorIndex.Value;
            // The default text height is 4 drawing units.
            label.TextHeight = (textHeight == null) ? 4 : textHeight.Value;
            // A layer that does not exist yet is created with the default color and as plottable.
            if (layer != null) label.LayerId = GetLayerId(layer, true);
            // The angle is given in degrees and stored in radians; 90 becomes about 1.5708.
            label.Rotation = (angle == null) ? 0 : angle.Value * Math.PI / 180;
            return label;
        }


        public Autodesk.AutoCAD.DatabaseServices.ObjectId? GetLayerId(string layerName)
        {
            var layerTable = (Autodesk.AutoCAD.DatabaseServices.LayerTable)_transactionManager.Transaction.GetObject(_acadDoc.Database.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

            if (layerTable.Has(layerName))
            {
                return layerTable[layerName];
            }

            return null;
        }

        /// <summary>
        /// Gets the Object ID for the specified layer name. The layer is created if it does not exist and create is true.
        /// </summary>
        /// <param name="layerName">Name of the layer.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns>Autodesk.AutoCAD.DatabaseServices.ObjectId.</returns>
        /// <exception cref="System.Exception"></exception>
        public Autodesk.AutoCAD.DatabaseServices.ObjectId GetLayerId(string layerName, bool create)
        {
            // Layers created through this overload get ACI color 0 and are plottable.
            return GetLayerId(layerName, create, 0, true);
        }


        public Autodesk.AutoCAD.DatabaseServices.ObjectId GetLayerId(string layerName, bool create, short colorIndex, bool isPlottable)
        {
            var layerId = new Autodesk.AutoCAD.DatabaseServices.ObjectId();

            var layerTable = (Autodesk.AutoCAD.DatabaseServices.LayerTable)_transactionManager.Transaction.GetObject(_acadDoc.Database.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

            if (layerTable.Has(layerName))
            {
                layerId = layerTable[layerName];
            }
            else
            {
                if (create)
                {
                    var aLayer = new Autodesk.AutoCAD.DatabaseServices.LayerTableRecord();
                    aLayer.Name = layerName;
                    aLayer.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, colorIndex);
                    aLayer.IsPlottable = isPlottable;
                    // The layer table is opened for read and only upgraded to write when a record
                    // actually has to be added.
                    layerTable.UpgradeOpen();
                    layerId = layerTable.Add(aLayer);
                    _transactionManager.Transaction.AddNewlyCreatedDBObject(aLayer, true);
                }
                else
                {
                    throw new Exception($"Invalid layer name: {layerName}" + Environment.NewLine + "Layer doesn't exist.");
                }
            }
            return layerId;
        }


        /// <summary>
        /// Gets the Object ID for the specified layer name. The layer is created if it does not exist and create is true.
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <param name="create">true to create the layer if it doesn't exist</param>
        /// <param name="color">Layer color</param>
        /// <param name="isFrozen">true if the layer is frozen</param>
        /// <returns>Layer ObjectId</returns>
        /// <exception cref="System.Exception">Thrown if the layer doesn't exist</exception>
        public Autodesk.AutoCAD.DatabaseServices.ObjectId GetLayerId(string layerName, bool create, Autodesk.AutoCAD.Colors.Color color, bool isFrozen)
        {
            var layerId = new Autodesk.AutoCAD.DatabaseServices.ObjectId();

            var layerTable = (Autodesk.AutoCAD.DatabaseServices.LayerTable)_transactionManager.Transaction.GetObject(_acadDoc.Database.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

            if (layerTable.Has(layerName))
            {
                layerId = layerTable[layerName];
            }
            else
            {
                if (create)
                {
                    var aLayer = new Autodesk.AutoCAD.DatabaseServices.LayerTableRecord();
                    aLayer.Name = layerName;
                    aLayer.Color = color;
                    aLayer.IsFrozen = isFrozen;
                    // As in the other overload, the table is only upgraded to write when a new
                    // layer is added.
                    layerTable.UpgradeOpen();
                    layerId = layerTable.Add(aLayer);
                    _transactionManager.Transaction.AddNewlyCreatedDBObject(aLayer, true);
                }
                else
                {
                    throw new Exception($"Invalid layer name: {layerName}" + Environment.NewLine + "Layer doesn't exist.");
                }
            }
            return layerId;
        }

        /// <summary>
        /// Creates an arc length dimension.
        /// </summary>
        /// <param name="centerPt">an arc center</param>
        /// <param name="startPt">an arc start point</param>
        /// <param name="endPt">an arc end point</param>
        /// <param name="ptDimLocation">a dim location</param>
        /// <param name="dimStyleId">a dim style</param>
        /// <param name="layerId">a target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.ArcDimension CreateArcLengthDim(Autodesk.AutoCAD.Geometry.Point3d centerPt, Autodesk.AutoCAD.Geometry.Point3d startPt, Autodesk.AutoCAD.Geometry.Point3d endPt, Autodesk.AutoCAD.Geometry.Point3d ptDimLocation, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var dim = new Autodesk.AutoCAD.DatabaseServices.ArcDimension(centerPt, startPt, endPt, ptDimLocation, null, dimStyleId);
            dim.LayerId = layerId;
            return dim;
        }

        /// <summary>
        /// Creates a radial dimension.
        /// </summary>
        /// <param name="centerPt">a circle center</param>
        /// <param name="pointOnCurve">a point on a circle</param>
        /// <param name="leaderLength">a leader length</param>
        /// <param name="dimStyleId">a dim style</param>
        /// <param name="layerId">a target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.RadialDimension CreateRadialDim(Autodesk.AutoCAD.Geometry.Point3d centerPt, Autodesk.AutoCAD.Geometry.Point3d pointOnCurve, double leaderLength, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var dim = new Autodesk.AutoCAD.DatabaseServices.RadialDimension(centerPt, pointOnCurve, leaderLength, "", dimStyleId);
            dim.LayerId = layerId;
            return dim;
        }

        /// <summary>
        /// Creates an aligned dimension.
        /// </summary>
        /// <param name="pt1">the start point of a dim line</param>
        /// <param name="pt2">the end point of a dim line</param>
        /// <param name="ptDimLine">the dim line point</param>
        /// <param name="dimStyleId">the dim style</param>
        /// <param name="layerId">the target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.AlignedDimension CreateAlignedDim(Autodesk.AutoCAD.Geometry.Point3d pt1, Autodesk.AutoCAD.Geometry.Point3d pt2, Autodesk.AutoCAD.Geometry.Point3d ptDimLine, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var dim = new Autodesk.AutoCAD.DatabaseServices.AlignedDimension
            {
                XLine1Point = pt1,
                XLine2Point = pt2,
                DimLinePoint = ptDimLine,
                DimensionStyle = dimStyleId
            };
            dim.LayerId = layerId;
            return dim;
        }

        /// <summary>
        /// Creates a horizontal dimension.
        /// </summary>
        /// <param name="pt1">the start point of a dim line</param>
        /// <param name="pt2">the end point of a dim line</param>
        /// <param name="ptDimLine">the dim line point</param>
        /// <param name="dimStyleId">the dim style</param>
        /// <param name="layerId">the target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.RotatedDimension CreateHorizontalDim(Autodesk.AutoCAD.Geometry.Point3d pt1, Autodesk.AutoCAD.Geometry.Point3d pt2, Autodesk.AutoCAD.Geometry.Point3d ptDimLine, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var dim = new Autodesk.AutoCAD.DatabaseServices.RotatedDimension
            {
                XLine1Point = pt1,
                XLine2Point = pt2,
                DimLinePoint = ptDimLine,
                DimensionStyle = dimStyleId
            };
            dim.LayerId = layerId;
            // A rotation of 0 measures along the X axis, which makes this a horizontal dimension.
            dim.Rotation = 0;
            return dim;
        }

        /// <summary>
        /// Creates a vertical dimension.
        /// </summary>
        /// <param name="pt1">the start point of a dim line</param>
        /// <param name="pt2">the end point of a dim line</param>
        /// <param name="ptDimLine">the dim line point</param>
        /// <param name="dimStyleId">the dim style</param>
        /// <param name="layerId">the target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.RotatedDimension CreateVerticalDim(Autodesk.AutoCAD.Geometry.Point3d pt1, Autodesk.AutoCAD.Geometry.Point3d pt2, Autodesk.AutoCAD.Geometry.Point3d ptDimLine, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var dim = new Autodesk.AutoCAD.DatabaseServices.RotatedDimension
            {
                XLine1Point = pt1,
                XLine2Point = pt2,
                DimLinePoint = ptDimLine,
                DimensionStyle = dimStyleId
            };
            dim.LayerId = layerId;
            // A rotation of minus 90 degrees measures along the Y axis, which makes this a
            // vertical dimension.
            dim.Rotation = (-Math.PI / 2);
            return dim;
        }

        /// <summary>
        /// Gets the dim style table.
        /// </summary>
        /// <param name="mode">the table open mode</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.DimStyleTable GetDimStyleTable(Autodesk.AutoCAD.DatabaseServices.OpenMode mode)
        {
            return (Autodesk.AutoCAD.DatabaseServices.DimStyleTable)_transactionManager.Transaction.GetObject(_acadDoc.Database.DimStyleTableId, mode);
        }

        /// <summary>
        /// Gets the dim style id.
        /// </summary>
        /// <param name="style">The dim style name.</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.ObjectId GetDimStyleId(string style)
        {
            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in GetDimStyleTable(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
            {
                // GetObject on the ObjectId itself uses the top transaction of the database rather
                // than this service's transaction field.
                var rec = id.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false) as Autodesk.AutoCAD.DatabaseServices.DimStyleTableRecord;
                if (rec.Name == style)
                {
                    return rec.ObjectId;
                }
            }
            // ObjectId.Null is returned when no style matches. The name comparison here is
            // case-sensitive.
            return Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
        }

        /// <summary>
        /// Gets the text style by name, or null when the drawing has none of that name.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord GetTextStyle(string style)
        {
            var table = (Autodesk.AutoCAD.DatabaseServices.TextStyleTable)GetObject(AcadDoc.Database.TextStyleTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            return table.Has(style) ? (Autodesk.AutoCAD.DatabaseServices.TextStyleTableRecord)GetObject(table[style], Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) : null;
        }

        /// <summary>
        /// Creates a leader.
        /// </summary>
        /// <param name="arrowHeadPt">the arrow head point</param>
        /// <param name="otherPt">the other point</param>
        /// <param name="dimStyleId">the dim style</param>
        /// <param name="layerId">the target layer</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.Leader CreateLeader(Autodesk.AutoCAD.Geometry.Point3d arrowHeadPt, Autodesk.AutoCAD.Geometry.Point3d otherPt, Autodesk.AutoCAD.DatabaseServices.ObjectId dimStyleId, Autodesk.AutoCAD.DatabaseServices.ObjectId layerId)
        {
            var leader = new Autodesk.AutoCAD.DatabaseServices.Leader();
            leader.AppendVertex(arrowHeadPt);
            leader.AppendVertex(otherPt);
            leader.DimensionStyle = dimStyleId;
            leader.LayerId = layerId;
            return leader;
        }

        /// <summary>
        /// Gets the block table.
        /// </summary>
        /// <param name="mode">the table open mode</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockTable GetBlockTable(Autodesk.AutoCAD.DatabaseServices.OpenMode mode)
        {
            return (Autodesk.AutoCAD.DatabaseServices.BlockTable)GetObject(AcadDoc.Database.BlockTableId, mode, false);
        }

        /// <summary>
        /// Creates a new block definition.
        /// </summary>
        /// <param name="blockName">the block name</param>
        /// <param name="insertPt">an insertion point</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockTableRecord CreateBlockDefinition(string blockName, Autodesk.AutoCAD.Geometry.Point3d insertPt)
        {

            var btr = new Autodesk.AutoCAD.DatabaseServices.BlockTableRecord
            {
                Name = blockName,
                Origin = insertPt
            };
            GetBlockTable(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite).Add(btr);
            Transaction.AddNewlyCreatedDBObject(btr, true);
            return btr;
        }



        /// <summary>
        /// Gets the block definition by block name.
        /// </summary>
        /// <param name="blockDefName">the block definition name</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockTableRecord GetBlockDefinition(string blockDefName)
        {
            // Block names are matched case-insensitively, and the first match is returned.
            var lName = blockDefName.ToLower();
            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in GetBlockTable(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
            {
                var btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                if (btr.Name.ToLower() == lName) return btr;
            }
            return null;
        }

        /// <summary>
        /// Gets the block definitions.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Autodesk.AutoCAD.DatabaseServices.BlockTableRecord> GetBlockDefinitions()
        {
            // This dictionary is keyed without regard to case, so the Add call throws if two block
            // names differ only in case.
            var defs = new Dictionary<string, Autodesk.AutoCAD.DatabaseServices.BlockTableRecord>(StringComparer.OrdinalIgnoreCase);
            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in GetBlockTable(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
            {
                var btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                defs.Add(btr.Name, btr);
            }
            return defs;
        }

        /// <summary>
        /// Inserts a block
        /// </summary>
        /// <param name="btr">a block definition: if is null, then no block is created.</param>
        /// <param name="inspt">a target insertion point</param>
        /// <param name="rotation">a rotation</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockReference InsertBlock(Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr, Autodesk.AutoCAD.Geometry.Point3d inspt, double rotation)
        {
            // A null definition returns null, and nothing is added to the drawing.
            if (btr == null) return null;
            var bref = new Autodesk.AutoCAD.DatabaseServices.BlockReference(inspt, btr.ObjectId);
            bref.Rotation = rotation;
            AppendEntity(bref);
            return bref;
        }

        /// <summary>
        /// Gets the file based block def from file path and name.
        /// </summary>
        /// <param name="filePathandName">the full drawing file path and name; the block definition name will be the drawing name</param>
        /// <param name="open">the block definition open mode</param>
        /// <exception cref="System.Exception"></exception>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.BlockTableRecord GetFileBasedBlockDefFromFilePathandName(string filePathandName, Autodesk.AutoCAD.DatabaseServices.OpenMode open)
        {
            string fileName = "";
            string filePath = "";
            try
            {
                var file = new System.IO.FileInfo(filePathandName);
                filePath = file.DirectoryName;
                fileName = file.Name;
                // Replace removes every occurrence of the extension text in the name, not only the
                // trailing one.
                if (file.Extension != "")
                {
                    fileName = file.Name.Replace(file.Extension, "");

                }
            }
            catch
            {
                // If the path cannot be parsed, the whole input is used as the block name and
                // filePath stays empty.
                fileName = filePathandName;
            }


            //try to get from drafting dic
            var btr = GetBlockDefinition(fileName);
            // A block definition already in the drawing takes precedence over the file on disk.
            if (btr != null) return btr;

            //try to insert new one from a dwg file
            var blockId = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;

            // load block and insert
            string blockPathandName = filePath + @"\" + fileName + ".dwg";
            try
            {
                if (System.IO.File.Exists(blockPathandName))
                {
                    // open up drawing containing block
                    using var blockDwg = new Autodesk.AutoCAD.DatabaseServices.Database(false, true);
                    blockDwg.ReadDwgFile(blockPathandName, System.IO.FileShare.Read, true, "");

                    // insert it into our dwg
                    blockId = _acadDoc.Database.Insert(fileName, blockDwg, true);
                    if (blockId != Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
                    {
                        btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)GetObject(blockId, open, false); 
                        return btr;
                    }

                }
                else
                {
                    throw new Exception($"Cannot insert block." + Environment.NewLine + "Missing file: " + blockPathandName);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while reading or inserting, including the missing-file case, is
                // rethrown wrapped with the full block path.
                throw new Exception($"Block insert error: " + blockPathandName, ex);
            }

            return null;
        }



        /// <summary>
        /// Gets the group dictionary.
        /// </summary>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.DBDictionary GetGroupDbDictionary()
        {
            // The group dictionary is opened for write even by the lookup methods that only read
            // it.
            return (Autodesk.AutoCAD.DatabaseServices.DBDictionary)GetObject(AcadDoc.Database.GroupDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false);
        }

        /// <summary>
        /// Gets the group lookup.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Autodesk.AutoCAD.DatabaseServices.Group> GetGroupLookup()
        {
            // Unlike the block lookup, this dictionary is case-sensitive, and the Add call throws
            // on a duplicate group name.
            Dictionary<string, Autodesk.AutoCAD.DatabaseServices.Group> groups = new Dictionary<string, Autodesk.AutoCAD.DatabaseServices.Group>();

            foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry entry in GetGroupDbDictionary())
            {
                var g = (Autodesk.AutoCAD.DatabaseServices.Group)GetObject(entry.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                groups.Add(g.Name, g);
            }
            return groups;
        }

        /// <summary>
        /// Gets the group by group name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.Group GetGroup(string groupName)
        {
            var gName = groupName.ToLower();
            foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry entry in GetGroupDbDictionary())
            {
                var g = (Autodesk.AutoCAD.DatabaseServices.Group)GetObject(entry.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                if (g.Name.ToLower() == gName) return g;
            }
            return null;
        }



        /// <summary>
        /// Zoom Extents.
        /// </summary>
        public void ZoomExtents()
        {
            var ldb = _acadDoc.Database;
            // Extents are recomputed first, because the stored Extmin/Extmax values can be out of
            // date after entities are added or erased.
            ldb.UpdateExt(false);
            // When CVPORT is 1 the paper space layout is active, so the paper space extents are
            // used; any other value uses the model space extents.
            if ((short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("cvport") == 1)
                ZoomWindow(ldb.Pextmin, ldb.Pextmax);
            else ZoomWindow(ldb.Extmin, ldb.Extmax);
        }

        /// <summary>
        /// Zoom Window.
        /// </summary>
        /// <param name="minPt"></param>
        /// <param name="maxPt"></param>
        public void ZoomWindow(Autodesk.AutoCAD.Geometry.Point3d minPt, Autodesk.AutoCAD.Geometry.Point3d maxPt)
        {
            // Dividing by 0.99 widens the window by about 1% so geometry on the extents edge is
            // not clipped; a 99-unit span becomes a 100-unit view width.
            double width = (maxPt.X - minPt.X) / 0.99;
            double height = (maxPt.Y - minPt.Y) / 0.99;
            // The center is the midpoint of the two corners projected onto the default XY plane,
            // so Z is dropped; corners (0,0) and (10,4) give center (5,2).
            var center = (minPt + ((maxPt - minPt) / 2)).Convert2d(new Autodesk.AutoCAD.Geometry.Plane());

            var view = new Autodesk.AutoCAD.DatabaseServices.ViewTableRecord();
            view.CenterPoint = center;
            view.Height = height;
            view.Width = width;
            _acadDoc.Editor.SetCurrentView(view);
            // The view record is only a carrier for the view values, so it is disposed right after
            // SetCurrentView and never added to the database.
            view.Dispose();

        }

        /// <summary>
        /// Checks if an application is registered
        /// </summary>
        /// <param name="name">an application name</param>
        /// <returns></returns>
        public bool IsApplicationRegistered(string name)
        {
            return GetObject(AcadDoc.Database.RegAppTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false) is Autodesk.AutoCAD.DatabaseServices.RegAppTable regAppTable && regAppTable.Has(name);
        }
        /// <summary>
        /// Registers the application.
        /// </summary>
        /// <param name="name">an application name</param>
        public void RegisterApplication(string name)
        {
            var regAppTable = GetObject(AcadDoc.Database.RegAppTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false) as Autodesk.AutoCAD.DatabaseServices.RegAppTable;
            var regAppTableRec = new Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord();
            regAppTableRec.Name = name;
            // No Has check is made here. Callers are expected to check IsApplicationRegistered
            // first, since adding an existing name to the table throws.
            regAppTable.Add(regAppTableRec);
            AddNewlyCreatedDBObject(regAppTableRec, true);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is metric.
        /// </summary>
        /// <returns></returns>
        public bool GetIsMetric()
        {
            return AcadDoc.Database.Measurement == Autodesk.AutoCAD.DatabaseServices.MeasurementValue.Metric;
        }



        /// <summary>
        /// Gets a value indicating whether [is3 d view].
        /// </summary>
        /// <returns></returns>
        public bool GetIs3DView()
        {
            var viewDirection = _acadDoc.Editor.GetCurrentView().ViewDirection;
            // Any X or Y component larger than 1e-6 means the view does not look straight down the
            // Z axis, so it is treated as 3D.
            if (Math.Abs(viewDirection.X) > 1.0E-06 || Math.Abs(viewDirection.Y) > 1.0E-06)
                return true;
            return false;
        }


        public void MoveToTop(Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection objIds)
        {
            // An empty collection returns early, so the draw order table is never opened for
            // nothing.
            if (objIds.Count == 0) return;
            DrawOrderTable.MoveToTop(objIds);
        }
        public void MoveToTop(Autodesk.AutoCAD.DatabaseServices.ObjectId objId)
        {
            Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection ids = new Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection();
            ids.Add(objId);
            MoveToTop(ids);
        }

        public void MoveToBottom(Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection objIds)
        {
            if (objIds.Count == 0) return;
            DrawOrderTable.MoveToBottom(objIds);
        }
        public void MoveToBottom(Autodesk.AutoCAD.DatabaseServices.ObjectId objId)
        {
            Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection ids = new Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection();
            ids.Add(objId);
            MoveToBottom(ids);
        }

        public Autodesk.AutoCAD.DatabaseServices.DrawOrderTable DrawOrderTable
        {
            get
            {
                // The draw order table is opened for write on every access, because both reorder
                // calls change it.
                return (Autodesk.AutoCAD.DatabaseServices.DrawOrderTable)Transaction.GetObject(GetModelSpace(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead).DrawOrderTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
            }
        }


        /// <summary>
        /// Selects a polyline.
        /// </summary>
        /// <param name="prompt">the promt text</param>
        /// <param name="mode">open mode</param>
        /// <param name="closed">if true, the prompt refers to a closed polyline, otherwise refers to an open polyline</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.Polyline SelectPolyline(string prompt, Autodesk.AutoCAD.DatabaseServices.OpenMode mode, bool closed)
        {
            var ed = _acadDoc.Editor;

            // An empty prompt gets a default wording that depends on whether a closed or an open
            // polyline is wanted.
            if (prompt == "")
            {
                prompt = closed ? "a closed" : "an open";

                prompt = string.Format("\nSelect {0} polyline", prompt);
            }

            var opt = new Autodesk.AutoCAD.EditorInput.PromptEntityOptions(prompt);

            opt.SetRejectMessage("\nInvalid object selected. (Should be POLYLINE)");

            // Passing true for the allowed class also admits classes derived from Polyline.
            opt.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);

            Autodesk.AutoCAD.DatabaseServices.Polyline pline = null;

            bool loop = false;

            // The loop repeats until an acceptable polyline is picked or the user cancels. Any
            // other prompt status, or an exception, repeats the prompt.
            while (!loop)
            {
                Autodesk.AutoCAD.EditorInput.PromptEntityResult res = null;

                try
                {
                    res = ed.GetEntity(opt);

                    if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                    {
                        // Erased objects can be opened here, because openErased is true.
                        pline = (Autodesk.AutoCAD.DatabaseServices.Polyline)GetObject(res.ObjectId, mode, true);

                        if (closed)
                        {
                            if (pline.Closed)
                            {
                                loop = true;
                            }
                            else if (pline.StartPoint.DistanceTo(pline.EndPoint) < 0.01)
                            {
                                loop = true;
                                if (!pline.IsWriteEnabled) pline.UpgradeOpen();
                                pline.Closed = true;
                            }
                            else
                            {
                                ed.WriteMessage("Invalid polyline. Polyline must be closed.");
                            }
                        }
                        else if (!pline.Closed)
                        {
                            loop = true;
                        }
                        else
                        {
                            ed.WriteMessage("Invalid polyline. Polyline must be open).");
                        }
                    }
                    else if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
                    {
                        return null;
                    }
                }
                catch
                {
                }
            }
            return pline;
        }


        /// <summary>
        /// Selects a polyline.
        /// </summary>
        /// <param name="mode">the open mode</param>
        /// <param name="closed">if true, the prompt refers to a closed polyline, otherwise refers to a open polyline</param>
        /// <returns></returns>
        public Autodesk.AutoCAD.DatabaseServices.Polyline SelectPolyline(Autodesk.AutoCAD.DatabaseServices.OpenMode mode, bool closed)
        {
            return SelectPolyline("", mode, closed);
        }

    }
}
