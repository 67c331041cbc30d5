/*
 * Stores and reads small tagged values in AutoCAD extended data (xdata) attached to drawing
 * objects. Each write makes sure the application name is registered and the object is open for
 * write, then assigns a ResultBuffer whose first entry (group code 1001) names the application.
 * TIN surface properties travel as a JSON string that follows a fixed tag string, and reading
 * scans for that tag. Two older classes keep a separate "BoreholeVisualizer" application name and
 * store key/value strings either joined into one entry or as adjacent entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Belretec.Dalretro.CADServices.ValueObjects;
using Newtonsoft.Json;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Belretec.Dalretro.CADServices
{
    public static class XDataRepository
    {
        /// <summary>
        /// Every xdata buffer written by this class starts with this name, and reads filter by it.
        /// </summary>
        public const string APPLICATION_NAME = "AutodeskGeotechnicalModeler";

        private static string _tinSurfaceTagName = "Autodesk_Geotechnical_Modeler_TinSurfaceProperties";

        public static Xrecord GetXRecord(AcadDocumentService docService, DBDictionary dictionary, string recordName)
        {
            // Returns null when the dictionary has no entry with this name.
            if (dictionary.Contains(recordName))
            {
                var id = dictionary.GetAt(recordName);
                var xrecord = (Xrecord)docService.GetObject(id, OpenMode.ForRead, false);
                return xrecord;
            }
            return null;
        }

        public static string GetObjectTag(AcadDocumentService docService, DBObject dbobj, string tagName)
        {
            using (var resultBuffer = dbobj.GetXDataForApplication(APPLICATION_NAME))
            {
                if (resultBuffer != null)
                {
                    // Casts every value to string, so the buffer must hold only string entries;
                    // index 0 is the application name, 1 the tag and 2 the value.
                    var dataList = resultBuffer.Cast<TypedValue>()
                        .Select(o => (string)o.Value).ToList();
                    if (dataList[1] == tagName)
                    {
                        return dataList[2];
                    }
                }
            }
            return null;
        }

        public static void SetObjectTag(AcadDocumentService docService, DBObject dbobj, string tagName, string value)
        {
            // The name must be in the registered-application table before xdata can reference it.
            if (!docService.IsApplicationRegistered(APPLICATION_NAME))
                docService.RegisterApplication(APPLICATION_NAME);

            short typeCode = GetXDataTypeCode(typeof(string));

            if (!dbobj.IsWriteEnabled)
                dbobj.UpgradeOpen();
            
            // Writes only when the object has no xdata at all; an object that already carries
            // xdata keeps it unchanged.
            if (dbobj.XData == null)
            {
                using (var resultBuffer = new ResultBuffer
                    (
                        new TypedValue(1001, APPLICATION_NAME),
                        new TypedValue(typeCode, tagName),
                        new TypedValue(typeCode, value)
                    ))
                {
                    dbobj.XData = resultBuffer;
                }
            }
        }

        /// <summary>
        /// Returns -1 for any type without a listed code.
        /// </summary>
        public static short GetXDataTypeCode(Type type)
        {
            if (type == typeof(string))
                return 1000;
            if (type == typeof(short))
                return 1001;
            if (type == typeof(double))
                return 1040;
            if (type == typeof(short))
                return 1070;
            if (type == typeof(int))
                return 1071;
            return -1;
        }

        public static GmSurfaceProperties RetrieveTinSurfaceProperties(TinSurface surface)
        {
            using (var resultBuffer = surface.GetXDataForApplication(APPLICATION_NAME))
            {
                if (resultBuffer != null)
                {
                    var dataList = resultBuffer.Cast<TypedValue>()
                        .Select(o => (string)o.Value).ToList();
                    // Takes the string that directly follows the tag as JSON; if it fails to
                    // parse, the exception is swallowed and the scan goes on, and null comes back
                    // when no tag yields a valid object.
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        if (dataList[i] == _tinSurfaceTagName)
                        {
                            if (i + 1 < dataList.Count)
                            {
                                try
                                {
                                    return JsonConvert.DeserializeObject<GmSurfaceProperties>(dataList[i + 1]);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static void SaveTinSurfaceProperties(AcadDocumentService docService, TinSurface surface, GmSurfaceProperties properties)
        {
            if (!docService.IsApplicationRegistered(APPLICATION_NAME))
                docService.RegisterApplication(APPLICATION_NAME);

            if (!surface.IsWriteEnabled)
                surface.UpgradeOpen();

            short typeCode = GetXDataTypeCode(typeof(string));
            var json = JsonConvert.SerializeObject(properties);
            // Writes three entries each time: application name, tag, then the JSON of the
            // properties.
            using (var resultBuffer = new ResultBuffer
                (
                    new TypedValue(1001, APPLICATION_NAME),
                    new TypedValue(typeCode, _tinSurfaceTagName),
                    new TypedValue(typeCode, json)
                ))
            {
                surface.XData = resultBuffer;
            }
        }
    }




    /// <summary>
    /// Keeps an entity and the document that is active at construction; each key and value pair is
    /// stored as one concatenated string.
    /// </summary>
    public class XDataRepositoryOld1
    {
        private const string APP_NAME = "BoreholeVisualizer";

        Entity _ent;
        Database _db;
        Document _doc;

        public XDataRepositoryOld1(Entity ent)
        {
            _ent = ent;

            _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            _db = _doc.Database;
        }

        public void AddXData(string key, string value)
        {
            // Uses its own transaction to register the application, then commits after the xdata
            // is set.
            using (Transaction tr = _db.TransactionManager.StartTransaction())
            {
                using (RegAppTable rATable = tr.GetObject(_doc.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable)
                {
                    if (!rATable.Has(APP_NAME))
                    {
                        using (RegAppTableRecord rat = new RegAppTableRecord())
                        {
                            rat.Name = APP_NAME;

                            if (!rATable.IsWriteEnabled)
                                rATable.UpgradeOpen();

                            rATable.Add(rat);

                            tr.AddNewlyCreatedDBObject(rat, true);
                        }
                    }

                    if (_ent.XData == null)
                    {
                        // key + value is stored as one string, so reads find it by prefix: with
                        // key "Depth" and value "12" the entry is "Depth12".
                        using (ResultBuffer resBuf = new ResultBuffer(new TypedValue(1001, APP_NAME), new TypedValue(1000, key + value)))
                        {
                            _ent.XData = resBuf;
                        }
                    }
                    else
                    {
                        // Appends to existing xdata, so repeated calls with the same key add
                        // entries instead of replacing them.
                        List<TypedValue> xData = new List<TypedValue>(_ent.XData.AsArray());
                        xData.Add(new TypedValue(1000, key + value));

                        using (ResultBuffer resBuf = new ResultBuffer(xData.ToArray()))
                        {
                            _ent.XData = resBuf;
                        }
                    }

                    tr.Commit();
                }
            }
        }

        public string GetXData(string key)
        {
            ResultBuffer resBuf = _ent.GetXDataForApplication(APP_NAME);
            if (resBuf == null)
                return null;

            using (resBuf)
            {
                // Returns the first string that starts with the key, with the key removed; key "D"
                // would also match "Depth12" and return "epth12".
                return (from t in resBuf.Cast<TypedValue>() where t.TypeCode == 1000 && (t.Value as string).StartsWith(key) select (t.Value as string).Remove(0, key.Length)).FirstOrDefault();
            }
        }

        public bool HasXData(string key)
        {
            ResultBuffer resBuf = _ent.GetXDataForApplication(APP_NAME);
            var ret = resBuf != null && resBuf.Cast<TypedValue>().Any(t => t.TypeCode == 1000 && (t.Value as string).StartsWith(key));

            if (resBuf != null)
                resBuf.Dispose();

            return ret;
        }
    }

    public static class XDataRepositoryOld2
    {
        private const string APP_NAME = "BoreholeVisualizer";

        public static void SetXDataOnObject(AcadDocumentService docService, DBObject dbObject, string key, string value)
        {
            // Registers the application through the shared document service, so the caller must
            // already have a transaction open.
            using (RegAppTable rATable = docService.GetObject(docService.AcadDoc.Database.RegAppTableId, OpenMode.ForRead, false) as RegAppTable)
            {
                if (!rATable.Has(APP_NAME))
                {
                    using (RegAppTableRecord rat = new RegAppTableRecord())
                    {
                        rat.Name = APP_NAME;

                        if (!rATable.IsWriteEnabled)
                            rATable.UpgradeOpen();

                        rATable.Add(rat);

                        docService.AddNewlyCreatedDBObject(rat, true);
                    }
                }

                // With no xdata, writes application name, key and value as three separate entries.
                if (dbObject.XData == null)
                {
                    using (ResultBuffer resBuf = new ResultBuffer(new TypedValue(1001, APP_NAME), new TypedValue(1000, key), new TypedValue(1000, value)))
                    {
                        dbObject.XData = resBuf;
                    }
                    return;
                }

                // Otherwise it overwrites positions 1 and 2, so the object holds a single
                // key/value pair and the new key replaces whatever key was there.
                List<TypedValue> xData = new List<TypedValue>(dbObject.XData.AsArray());
                xData[1] = new TypedValue(1000, key);
                xData[2] = new TypedValue(1000, value);

                using (ResultBuffer resBuf = new ResultBuffer(xData.ToArray()))
                {
                    dbObject.XData = resBuf;
                }
            }
        }

        public static string GetXData(AcadDocumentService docService, DBObject dbObject, string key)
        {
            string result = null;
            using (ResultBuffer resBuf = dbObject.GetXDataForApplication(APP_NAME))
            {
                if (resBuf != null)
                {
                    // Returns the entry after an exact key match; otherwise reads by prefix,
                    // matching any value that starts with the key.
                    TypedValue[] values = resBuf.AsArray();
                    int keyIndex = Array.FindIndex(values, t => t.TypeCode == 1000 && (t.Value as string) == key);
                    if (keyIndex >= 0 && keyIndex + 1 < values.Length && values[keyIndex + 1].TypeCode == 1000)
                        result = values[keyIndex + 1].Value as string;
                    else
                        result = (from t in resBuf.Cast<TypedValue>() where t.TypeCode == 1000 && (t.Value as string).StartsWith(key) select (t.Value as string).Remove(0, key.Length)).FirstOrDefault();
                }
            }

            return result;
        }

        public static bool HasXData(AcadDocumentService docService, DBObject dbObject, string key)
        {
            bool result = false;
            using (ResultBuffer resBuf = dbObject.GetXDataForApplication(APP_NAME))
            {
                // Uses a prefix match, so it finds both separate-key entries and the older
                // concatenated entries.
                result = resBuf != null && resBuf.Cast<TypedValue>().Any(t => t.TypeCode == 1000 && (t.Value as string).StartsWith(key));
            }

            return result;
        }
    }
}
