/*
 * Describes how delimited source data maps onto location, lithology and orientation data. It holds
 * the source type, the delimiter and qualifier, and, for each kind of data, a table name or file
 * path plus the column headers to read. Instances come from the two factory methods or from
 * LoadFromFile, and SaveToFile writes one back as indented JSON. IsValid checks only the location
 * and lithology header maps.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belretec.Dalretro.Domain.CustomCSV;

public class FieldMapConfiguration
{
    /// <summary>
    /// Stored in JSON as the enum member's name rather than its number, so a saved file still loads
    /// if the enum's numeric values change.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ImportFileType DataSourceType { get; set; }
    /// <summary>
    /// If these are given to CSVSplitter.SplitText, only the first character of each counts, and a
    /// blank delimiter other than a tab yields null.
    /// </summary>
    public string FieldDelimiter { get; set; }
    public string TextFieldQualifier { get; set; }

    /// <summary>
    /// Each kind of data has a table name and a file path. CreateForGintCsv fills in only the names
    /// and CreateForGeotechnicalModelerCsv only the paths, leaving the others null.
    /// </summary>
    public string LocationTableName { get; set; }
    public LocationFieldMaps LocationFields { get; set; }
    /// <summary>
    /// Not serialized, so a saved file holds no paths and a loaded configuration has all three
    /// paths null until they are assigned again.
    /// </summary>
    [JsonIgnore]
    public string LocationCsvFilePath { get; set; }

    public string LithologyTableName { get; set; }
    public LithologyFieldMaps LithologyFields { get; set; }
    [JsonIgnore]
    public string LithologyCsvFilePath { get; set; }

    public string OrientationTableName { get; set; }
    public OrientationFieldMaps OrientationFields { get; set; }
    [JsonIgnore]
    public string OrientationCsvFilePath { get; set; }

    /// <summary>
    /// Each property holds the header text of a source column, not a data value.
    /// </summary>
    public class LocationFieldMaps
    {
        public string BoringId { get; set; }
        public string XCoordinate { get; set; }
        public string YCoordinate { get; set; }
        public string Elevation { get; set; }
        public string TotalDepth { get; set; }

        public string LocationType { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }

        /// <summary>
        /// Requires non-blank BoringId, XCoordinate, YCoordinate and Elevation headers. TotalDepth,
        /// LocationType and the two dates are not checked.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(BoringId))
                return false;
            if (string.IsNullOrWhiteSpace(XCoordinate) || string.IsNullOrWhiteSpace(YCoordinate))
                return false;
            if (string.IsNullOrWhiteSpace(Elevation))
                return false;

            return true;
        }

        /// <summary>
        /// These defaults pass IsValid because all four required headers are set.
        /// </summary>
        public static LocationFieldMaps CreateGeotechnicalModelerDefault()
        {
            return new LocationFieldMaps
            {
                BoringId = "Location ID",
                XCoordinate = "Easting",
                YCoordinate = "Northing",
                Elevation = "Ground Level",
                TotalDepth = "Final Depth",
                LocationType = "Location Type",
                StartDate = "",
                EndDate = ""
            };
        }

        /// <summary>
        /// Header names used by CreateForGintCsv. They also pass IsValid, since the four required
        /// headers are set.
        /// </summary>
        public static LocationFieldMaps CreateGintDefault()
        {
            return new LocationFieldMaps
            {
                BoringId = "PointID",
                XCoordinate = "East",
                YCoordinate = "North",
                Elevation = "Elevation",
                TotalDepth = "HoleDepth",
                LocationType = "",
                StartDate = "Start Date",
                EndDate = "End Date"
            };
        }
    }

    public class LithologyFieldMaps
    {
        public string BoringId { get; set; }
        public string DepthTop { get; set; }
        public string DepthBottom { get; set; }

        public string LegendCode { get; set; }
        public string GeologyCode1 { get; set; }
        public string GeologyCode2 { get; set; }
        public string BGSLexicon { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Only BoringId and DepthTop must be non-blank. DepthBottom and all the descriptive
        /// headers are optional here.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(BoringId) || string.IsNullOrWhiteSpace(DepthTop))
                return false;

            return true;
        }

        public static LithologyFieldMaps CreateGeotechnicalModelerDefault()
        {
            return new LithologyFieldMaps
            {
                BoringId = "Location ID",
                DepthTop = "Depth Top",
                DepthBottom = "Depth Base",
                LegendCode = "Legend Code",
                GeologyCode1 = "Geology Code",
                GeologyCode2 = "Geology Code 2",
                BGSLexicon = "BGS Lexicon",
                Description = "Description"
            };
        }

        public static LithologyFieldMaps CreateGintDefault()
        {
            return new LithologyFieldMaps
            {
                BoringId = "PointID",
                DepthTop = "Depth",
                DepthBottom = "Bottom",
                LegendCode = "USCS",
                GeologyCode1 = "Graphic",
                GeologyCode2 = "Stratum",
                BGSLexicon = "",
                Description = "Description"
            };
        }
    }

    /// <summary>
    /// Has no IsValid method, and FieldMapConfiguration.IsValid never looks at OrientationFields,
    /// so blank orientation headers pass validation.
    /// </summary>
    public class OrientationFieldMaps
    {
        public string BoringId { get; set; }
        public string Azimuth { get; set; }
        public string Inclination { get; set; }

        public static OrientationFieldMaps CreateGeotechnicalModelerDefault()
        {
            return new OrientationFieldMaps
            {
                BoringId = "Location ID",
                Azimuth = "Orientation",
                Inclination = "Inclination"
            };
        }
        public static OrientationFieldMaps CreateGintDefault()
        {
            return new OrientationFieldMaps
            {
                BoringId = "PointID",
                Azimuth = "Bearing",
                Inclination = "Plunge"
            };
        }
    }

    /// <summary>
    /// ToString returns Description, so converting an instance to text shows its description rather
    /// than the type name.
    /// </summary>
    public struct FieldQualifier
    {
        public string Value { get; set; }
        public string Description { get; set; }
        public override string ToString() => Description;
    }

    /// <summary>
    /// File.CreateText overwrites any existing file at filePath. The using block closes the writer
    /// even if serialization throws.
    /// </summary>
    public void SaveToFile(string filePath)
    {
        using (StreamWriter file = File.CreateText(filePath))
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            serializer.Serialize(file, this);
        }
    }

    /// <summary>
    /// This is the only constructor, so Newtonsoft.Json uses it when deserializing. It fills
    /// dataSourceType from the DataSourceType JSON property by a case-insensitive name match, then
    /// sets the remaining properties.
    /// </summary>
    public FieldMapConfiguration(ImportFileType dataSourceType)
    {
        DataSourceType = dataSourceType;
    }

    /// <summary>
    /// Reads JSON in the shape SaveToFile writes. Properties missing from the file stay null, and
    /// File.OpenText throws if the path does not exist.
    /// </summary>
    public static FieldMapConfiguration LoadFromFile(string filePath)
    {
        using (StreamReader file = File.OpenText(filePath))
        {
            JsonSerializer serializer = new JsonSerializer();
            return (FieldMapConfiguration)serializer.Deserialize(file, typeof(FieldMapConfiguration));
        }
    }

    /// <summary>
    /// Returns true only when both the location and lithology maps pass their own checks.
    /// LocationFields and LithologyFields must be non-null here, or a NullReferenceException is
    /// thrown.
    /// </summary>
    public bool IsValid()
    {
        if (!LocationFields.IsValid() || !LithologyFields.IsValid())
            return false;
        return true;
    }

    /// <summary>
    /// Builds a CustomCSV configuration with a double-quote qualifier, the given file paths and the
    /// default header names. All three table names stay null.
    /// </summary>
    public static FieldMapConfiguration CreateForGeotechnicalModelerCsv(string locationCSVFilePath, string lithologyCsvFilePath, string orientationCsvFilePath, string fieldDelimiter)
    {
        return new FieldMapConfiguration(ImportFileType.CustomCSV)
        {
            FieldDelimiter = fieldDelimiter,
            TextFieldQualifier = "\"",
            LocationCsvFilePath = locationCSVFilePath,
            LithologyCsvFilePath = lithologyCsvFilePath,
            OrientationCsvFilePath = orientationCsvFilePath,
            LocationFields = LocationFieldMaps.CreateGeotechnicalModelerDefault(),
            LithologyFields = LithologyFieldMaps.CreateGeotechnicalModelerDefault(),
            OrientationFields = OrientationFieldMaps.CreateGeotechnicalModelerDefault()
        };
    }

    /// <summary>
    /// Builds a GintCSV configuration addressed by table name. Location and orientation share the
    /// POINT table, so both header maps refer to columns of that one table. No file paths are set.
    /// </summary>
    public static FieldMapConfiguration CreateForGintCsv(string fieldDelimiter)
    {
        return new FieldMapConfiguration(ImportFileType.GintCSV)
        {
            FieldDelimiter = fieldDelimiter,
            TextFieldQualifier = "\"",
            LocationTableName = "POINT",
            LithologyTableName = "LITHOLOGY",
            OrientationTableName = "POINT",
            LocationFields = LocationFieldMaps.CreateGintDefault(),
            LithologyFields = LithologyFieldMaps.CreateGintDefault(),
            OrientationFields = OrientationFieldMaps.CreateGintDefault()
        };
    }
}
