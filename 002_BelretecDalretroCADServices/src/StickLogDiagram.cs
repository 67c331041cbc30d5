/*
 * Represents the set of stick logs drawn on one profile view along one alignment, and stores their
 * shared drawing configuration and an identifier in the drawing. Set VerticalExaggeration and
 * StickLogConfiguration before adding stick logs, because both are copied into each log when it is
 * added. Render draws every log, then writes the configuration and the id into a dictionary chain
 * attached to the profile view. ReadConfiguration and ReadId read the same chain back without
 * creating anything. GetProjectedPoint maps plan coordinates and an elevation onto profile view
 * coordinates.
 */
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    public class StickLogDiagram
    {
        /// <summary>
        /// Identifier written by StoreId, built from the alignment and profile view names; for
        /// example, "A1" and "PV1" give "A1 ~ PV1".
        /// </summary>
        string _id;

        AcadDocumentService _docService;

        LandServices _landServices;

        DebugLogger _logger;

        public StickLogDiagram(LandServices landServices, string alignmentName, string profileViewName, DebugLogger logger)
        {
            StickLogs = new List<ProfileStickLog>();
            _docService = landServices.DocService;
            _landServices = landServices;
            _logger = logger;
            _id = $"{alignmentName} ~ {profileViewName}";
            // Both scale values start at 1.0 until a caller sets them. VerticalExaggeration only
            // reaches stick logs added after it is set.
            VerticalExaggeration = 1.0;
            LegendScaleFactor = 1.0;
        }

        public List<ProfileStickLog> StickLogs { get; set; }

        public StickLogLabels Labels { get; set; }

        public Alignment Alignment { get; set; }

        public double LegendScaleFactor { get; set; }

        public ProfileView ProfileView { get; set; }

        public StickLogConfiguration StickLogConfiguration { get; set; }

        public double VerticalExaggeration { get; set; }

        /// <summary>
        /// Applies the current VerticalExaggeration and StickLogConfiguration to the log before
        /// storing it, so reassigning either property later is not applied to logs already in the
        /// list.
        /// </summary>
        public void AddStickLog(ProfileStickLog stickLog)
        {
            stickLog.VerticalScaleFactor = VerticalExaggeration;
            stickLog.SetConfiguration(StickLogConfiguration);
            StickLogs.Add(stickLog);
        }

        /// <summary>
        /// Converts a plan point to a station and offset on the alignment, then to profile view
        /// coordinates at the given elevation. The offset is carried into the result.
        /// </summary>
        public Point2dProjection GetProjectedPoint(double x, double y, double elevation, out bool isInBounds)
        {
            isInBounds = true;
            double station = 0.0;
            double offset = 0.0;
            try
            {
                // StationOffset, with a 0.1 tolerance, throws when the point cannot be placed on
                // the alignment. That case returns an empty projection flagged as out of bounds.
                Alignment.StationOffset(x, y, 0.1, ref station, ref offset);
            }
            catch (Exception)
            {
                isInBounds = false;
                return new Point2dProjection();
            }

            // check if the point is within the bounds of the alignment curves
            double checkX = 0.0;
            double checkY = 0.0;
            Alignment.PointLocation(station, offset, ref checkX, ref checkY);
            // The station and offset are converted back to plan coordinates. A miss of more than
            // 0.1 on either axis marks the point out of bounds; for example, x 100.0 coming back
            // as 100.3 differs by 0.3. The projection is still computed and returned in that case.
            if (Math.Abs(x - checkX) > 0.1 || Math.Abs(y - checkY) > 0.1)
            {
                isInBounds = false;
            }

            double xCoordinate = 0.0;
            double yCoordinate = 0.0;
            ProfileView.FindXYAtStationAndElevation(station, elevation, ref xCoordinate, ref yCoordinate);
            return new Point2dProjection(xCoordinate, yCoordinate, offset);
        }

        /// <summary>
        /// Renders each stick log and counts the results: a log whose Render returns true counts
        /// toward the first value, any other toward the second. The configuration and the id are
        /// stored afterwards, so StickLogConfiguration must be set before calling. An empty list
        /// still writes both.
        /// </summary>
        public (int diagramCount, int boreholeCountWithNoStrata) Render()
        {
            _logger.LogMethod(MethodBase.GetCurrentMethod(), true);
            int successes = 0;
            int failures = 0;
            foreach (var stickLog in StickLogs)
            {
                if (stickLog.Render())
                {
                    successes++;
                }
                else
                {
                    failures++;
                }
            }

            _logger.LogInfo("StoreConfiguration(StickLogStyle)");
            StoreConfiguration(StickLogConfiguration);

            _logger.LogInfo("StoreId");
            StoreId();

            _logger.LogMethod(MethodBase.GetCurrentMethod(), false);
            return (successes, failures);
        }

        /// <summary>
        /// Rebuilds a configuration from the stored records. It starts from the constructor
        /// defaults, so properties without a record keep their default values. Returns null when
        /// the dictionary chain does not exist. Each entry key is a property name, and its record
        /// holds the type name followed by the value or values.
        /// </summary>
        public StickLogConfiguration ReadConfiguration()
        {
            DBDictionary dic = GetCreateConfigurationDictionary(false);
            if (dic == null)
            {
                return null;
            }
            else
            {
                StickLogConfiguration configuration = new StickLogConfiguration();
                foreach (DBDictionaryEntry entry in dic)
                {
                    Xrecord xRecord = (Xrecord)_docService.GetObject(entry.Value, OpenMode.ForRead, false);
                    string propertyName = entry.Key;
                    var record = xRecord.Select(o => o.Value).ToList();
                    var typeName = (string)record[0];

                    // A record with only one value carries no property value and is skipped. The
                    // id record, which is kept in the same dictionary, is one such record.
                    if (record.Count > 1)
                    {
                        if (typeName == typeof(Color).Name)
                        {
                            // Colors are stored by StoreConfiguration as three integers in red,
                            // green, blue order.
                            int r = (int)(record[1]);
                            int g = (int)record[2];
                            int b = (int)record[3];

                            Color newColor = new Color(r, g, b);
                            configuration.SetPropertyValue(propertyName, newColor);
                        }
                        else if (typeName == typeof(AxisSide).Name)
                        {
                            // Enums are stored as integers. Enum.Parse accepts the numeric text,
                            // so a stored 1 becomes the member whose value is 1.
                            string posName = Convert.ToString(record[1]);
                            AxisSide type = (AxisSide)Enum.Parse(typeof(AxisSide), posName);
                            configuration.SetPropertyValue(propertyName, type);
                        }
                        else if (typeName == typeof(bool).Name)
                        {
                            // Booleans are stored as integers, so any nonzero value reads back as
                            // true.
                            configuration.SetPropertyValue(propertyName, Convert.ToBoolean(record[1]));
                        }
                        else if (typeName == typeof(ApplicationSettings.StratumType).Name)
                        {
                            string posName = Convert.ToString(record[1]);
                            ApplicationSettings.StratumType type =
                                (ApplicationSettings.StratumType)Enum.Parse(typeof(ApplicationSettings.StratumType), posName);
                            configuration.SetPropertyValue(propertyName, type);
                        }
                        else if (typeName == typeof(ApplicationSettings.DiagramDirectionType).Name)
                        {
                            string posName = Convert.ToString(record[1]);
                            ApplicationSettings.DiagramDirectionType type =
                                (ApplicationSettings.DiagramDirectionType)Enum.Parse(
                                    typeof(ApplicationSettings.DiagramDirectionType), posName);
                            configuration.SetPropertyValue(propertyName, type);
                        }
                        else
                        {
                            // Other types are assigned as read. SetPropertyValue returns false
                            // instead of throwing when the name is unknown or the value does not
                            // fit the property, and such properties keep their defaults.
                            var value = record[1];
                            configuration.SetPropertyValue(propertyName, value);
                        }
                    }
                }

                return configuration;
            }
        }

        /// <summary>
        /// Writes every public property of the configuration as its own Xrecord keyed by the
        /// property name, creating the dictionary chain if needed. Each record starts with the
        /// property type name as a string, which ReadConfiguration uses to decide how to decode the
        /// values that follow.
        /// </summary>
        public void StoreConfiguration(StickLogConfiguration configuration)
        {
            DBDictionary dic = GetCreateConfigurationDictionary(true);
            if (!dic.IsWriteEnabled)
            {
                dic.UpgradeOpen();
            }

            IDictionary<string, object> propertyValues = configuration.GetPropertyValues();
            short stringTypeCode = XDataRepository.GetXDataTypeCode(typeof(string));
            foreach (var propertyName in propertyValues.Keys)
            {
                Type propertyType = configuration.GetPropertyType(propertyName);
                Xrecord xRecord = new Xrecord();
                // SetAt replaces any existing entry with the same key, so storing again overwrites
                // the previous record for each property.
                dic.SetAt(propertyName, xRecord);
                _docService.AddNewlyCreatedDBObject(xRecord, true);
                // The value type code comes from the property type. The branches below override it
                // with the integer code for types that are stored as integers.
                short tc = XDataRepository.GetXDataTypeCode(propertyType);

                if (propertyType == typeof(Color))
                {
                    // A color is split into three integer values: R, G and B.
                    tc = XDataRepository.GetXDataTypeCode(typeof(int));
                    Color color = (Color)propertyValues[propertyName];
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(
                               new TypedValue(stringTypeCode, propertyType.Name),
                               new TypedValue(tc, color.R),
                               new TypedValue(tc, color.G),
                               new TypedValue(tc, color.B)))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
                else if (propertyType == typeof(AxisSide))
                {
                    // Enum and bool values are written as their integer value with the integer
                    // type code. The same pattern repeats below for bool and the two setting
                    // enums.
                    tc = XDataRepository.GetXDataTypeCode(typeof(int));
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(
                               new TypedValue(stringTypeCode, propertyType.Name),
                               new TypedValue(tc, Convert.ToInt32(propertyValues[propertyName]))))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
                else if (propertyType == typeof(bool))
                {
                    tc = XDataRepository.GetXDataTypeCode(typeof(int));
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(
                               new TypedValue(stringTypeCode, propertyType.Name),
                               new TypedValue(tc, Convert.ToInt32(propertyValues[propertyName]))))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
                else if (propertyType == typeof(ApplicationSettings.StratumType))
                {
                    tc = XDataRepository.GetXDataTypeCode(typeof(int));
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(
                               new TypedValue(stringTypeCode, propertyType.Name),
                               new TypedValue(tc, Convert.ToInt32(propertyValues[propertyName]))))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
                else if (propertyType == typeof(ApplicationSettings.DiagramDirectionType))
                {
                    tc = XDataRepository.GetXDataTypeCode(typeof(int));
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(
                               new TypedValue(stringTypeCode, propertyType.Name),
                               new TypedValue(tc, Convert.ToInt32(propertyValues[propertyName]))))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
                else
                {
                    // Remaining property types, such as the doubles and the string field, are
                    // written with the type code looked up for their own type.
                    using (ResultBuffer resultBuffer =
                           new ResultBuffer(new TypedValue(stringTypeCode, propertyType.Name), new TypedValue(tc, propertyValues[propertyName])))
                    {
                        xRecord.Data = resultBuffer;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each stick log in the list. When asked, it also erases the profile view,
        /// upgrading it to write first.
        /// </summary>
        public void Delete(bool deleteProfileView)
        {
            if (StickLogs != null && StickLogs.Count > 0)
            {
                foreach (ProfileStickLog stickLog in StickLogs)
                {
                    stickLog.Delete();
                }
            }

            if (deleteProfileView)
            {
                // also delete the corresponding profile view
                if (!ProfileView.IsWriteEnabled)
                {
                    ProfileView.UpgradeOpen();
                }

                ProfileView.Erase();
            }
        }

        void DeleteLegend()
        {
        }

        /// <summary>
        /// Walks, and optionally builds, a three-level chain: the profile view's extension
        /// dictionary, then the "GM - StickLogConfiguration" Xrecord inside it, then that record's
        /// own extension dictionary. That last dictionary is returned and holds the configuration
        /// and id records. With createIfNotExist false, the method returns null at the first
        /// missing level. With true, each missing level is created, and objects are upgraded to
        /// write only when something is added.
        /// </summary>
        DBDictionary GetCreateConfigurationDictionary(bool createIfNotExist)
        {
            if (ProfileView.ExtensionDictionary == ObjectId.Null)
            {
                // no extension dictionary
                if (createIfNotExist == false)
                {
                    return null;
                }

                // create extension dictionary
                if (!ProfileView.IsWriteEnabled)
                {
                    ProfileView.UpgradeOpen();
                }

                ProfileView.CreateExtensionDictionary();
            }

            DBDictionary profileViewDic = (DBDictionary)_docService.GetObject(ProfileView.ExtensionDictionary, OpenMode.ForRead, false);
            Xrecord extendedStyleRecord = null;
            if (!profileViewDic.Contains("GM - StickLogConfiguration"))
            {
                if (createIfNotExist == false)
                {
                    return null;
                }

                extendedStyleRecord = new Xrecord();
                if (!profileViewDic.IsWriteEnabled)
                {
                    profileViewDic.UpgradeOpen();
                }

                profileViewDic.SetAt("GM - StickLogConfiguration", extendedStyleRecord);
                _docService.AddNewlyCreatedDBObject(extendedStyleRecord, true);
            }

            // The record is fetched again by key, so the existing case and the newly added case
            // both continue from the same object.
            extendedStyleRecord = (Xrecord)_docService.GetObject(profileViewDic.GetAt("GM - StickLogConfiguration"), OpenMode.ForRead, false);
            if (extendedStyleRecord.ExtensionDictionary == ObjectId.Null)
            {
                if (createIfNotExist == false)
                {
                    return null;
                }

                //create extension dictionary
                if (!extendedStyleRecord.IsWriteEnabled)
                {
                    extendedStyleRecord.UpgradeOpen();
                }
                extendedStyleRecord.CreateExtensionDictionary();
            }

            return (DBDictionary)_docService.GetObject(extendedStyleRecord.ExtensionDictionary, OpenMode.ForRead, false);
        }

        /// <summary>
        /// Returns null when no configuration dictionary or no id record exists.
        /// </summary>
        public string ReadId()
        {
            DBDictionary dic = GetCreateConfigurationDictionary(false);
            if (dic == null)
            {
                return null;
            }
            else
            {
                Xrecord xRecord = XDataRepository.GetXRecord(_docService, dic, "GM - StickLogDiagramId");
                if (xRecord == null)
                {
                    return null;
                }

                // The id is the first value of the record, as written by StoreId.
                string id = (string)xRecord.FirstOrDefault().Value;
                return id;
            }
        }

        /// <summary>
        /// Writes _id into the "GM - StickLogDiagramId" record, creating the chain when it is
        /// missing. An existing record is reused and its data replaced.
        /// </summary>
        void StoreId()
        {
            DBDictionary dic = GetCreateConfigurationDictionary(true);
            Xrecord xRecord = XDataRepository.GetXRecord(_docService, dic, "GM - StickLogDiagramId");
            if (xRecord == null)
            {
                xRecord = new Xrecord();
                dic.SetAt("GM - StickLogDiagramId", xRecord);
                _docService.AddNewlyCreatedDBObject(xRecord, true);
            }

            if (!xRecord.IsWriteEnabled)
            {
                xRecord.UpgradeOpen();
            }

            short stringTypeCode = XDataRepository.GetXDataTypeCode(typeof(string));
            using (ResultBuffer resultBuffer =
                   new ResultBuffer(new TypedValue(stringTypeCode, _id)))
            {
                xRecord.Data = resultBuffer;
            }
        }
    }
}
