using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using System.Globalization;

namespace Belretec.Dalretro.DomainPersistence.Converters;

/// <summary>
/// Converts a ground-investigation database export held in memory into project records, picking the
/// location, lithology and orientation tables by the names in the field map.
/// </summary>
public class GINTDataConverter
{
  private Project _projectInfo;
  private ProjectData _gintData;
  private FieldMapConfiguration _fieldMapConfig;

  public GINTDataConverter(Project project, ProjectData gintData, FieldMapConfiguration fieldMapConfig)
  {
    _projectInfo = project;
    _gintData = gintData;
    _fieldMapConfig = fieldMapConfig;
  }

  /// <summary>
  /// Orientation must be read before the boreholes are returned, because it overwrites the azimuth
  /// and inclination on the borehole objects in place.
  /// </summary>
  public BoreholeProject ConvertGintDataToAGMData()
  {
    var boreholeResults = ConvertLocationDetailsToBoreholes();
    var strataResults = ConvertLithologyToStratum();
    var holeOrientationResults = ConvertOrientationAndInclinationToHoleOrientation();

    // update the boreholes azimuth and inclination details from the orientation table details
    if (holeOrientationResults.holeOrientations.Count > 0)
    {
      // When several orientation rows share a boring id, the first of them is used. Rows with
      // a blank id are dropped first so they can never collide.
      var dictOrientation = holeOrientationResults.holeOrientations
        .Where(o => !string.IsNullOrWhiteSpace(o.BoringId))
        .GroupBy(o => o.BoringId!)
        .ToDictionary(g => g.Key, g => g.First());

      foreach (var bh in boreholeResults.boreholes)
      {
        // This throws if a borehole has a null boring id, since dictionary lookups reject a null
        // key. A borehole with no matching orientation row keeps its azimuth and inclination
        // unchanged.
        if (dictOrientation.TryGetValue(bh.BoringId!, out var orientation))
        {
          // A null parsed value here still overwrites the borehole's value.
          bh.Azimuth = orientation.Azimuth;
          bh.Inclination = orientation.Inclination;
        }
      }
    }

    // for now will just return the boreholes and strata - up to the client to decide how to consume the 
    // result, whether it needs to handle the orientation table within the strata table code, or saving 
    // the orientation table results.
    return new BoreholeProject
    {
      CSCode = _projectInfo.CSCode,
      Project = new DbProject { ProjectId = _projectInfo.ProjectId, },
      Boreholes = boreholeResults.boreholes,
      Strata = strataResults.strata,
    };
  }

  /// <summary>
  /// Table names are matched exactly and case-sensitively. If no table has the configured name, the
  /// loop below throws a NullReferenceException instead of returning an empty list.
  /// </summary>
  private (List<DbBorehole> boreholes, List<string> errMsgs) ConvertLocationDetailsToBoreholes()
  {
    var boreholes = new List<DbBorehole>();
    var errors = new List<string>();

    var locationTable = _gintData.Tables.Where(o => o.Name == _fieldMapConfig.LocationTableName).FirstOrDefault();
    var locationFieldMaps = _fieldMapConfig.LocationFields;

    // Every record yields a borehole, even one whose fields are all missing or unparseable; the
    // error list stays empty.
    foreach (var r in locationTable!.Records)
    {
      var bh = new DbBorehole
      {
        ProjectId = _projectInfo.ProjectId,
        BoringId = GetStringFromRecord(locationFieldMaps.BoringId, r),
        XCoord = GetDoubleFromRecord(locationFieldMaps.XCoordinate, r),
        YCoord = GetDoubleFromRecord(locationFieldMaps.YCoordinate, r),
        Elevation = GetDoubleFromRecord(locationFieldMaps.Elevation, r),
        TotalDepth = GetDoubleFromRecord(locationFieldMaps.TotalDepth, r),
        LocationType = GetStringFromRecord(locationFieldMaps.LocationType, r),
        StartDate = GetDateFromRecord(locationFieldMaps.StartDate, r),
        EndDate = GetDateFromRecord(locationFieldMaps.EndDate, r),
      };

      boreholes.Add(bh);
    }

    return (boreholes, errors);
  }

  /// <summary>
  /// If the lithology table is missing, this throws in the same way as the location table does.
  /// </summary>
  private (List<DbStratum> strata, List<string> errMsgs) ConvertLithologyToStratum()
  {
    var data = new List<DbStratum>();
    var errors = new List<string>();

    var lithologyTable = _gintData.Tables.Where(o => o.Name == _fieldMapConfig.LithologyTableName).FirstOrDefault();
    var lithologyFieldMaps = _fieldMapConfig.LithologyFields;

    foreach (var r in lithologyTable!.Records)
    {
      var stratum = new DbStratum
      {
        ProjectId = _projectInfo.ProjectId,
        BoringId = GetStringFromRecord(lithologyFieldMaps.BoringId, r),
        TopDepth = GetDoubleFromRecord(lithologyFieldMaps.DepthTop, r),
        BaseDepth = GetDoubleFromRecord(lithologyFieldMaps.DepthBottom, r),
        LegendCode = GetStringFromRecord(lithologyFieldMaps.LegendCode, r),
        GeologyCode1 = GetStringFromRecord(lithologyFieldMaps.GeologyCode1, r),
        GeologyCode2 = GetStringFromRecord(lithologyFieldMaps.GeologyCode2, r),
        BGSCode = GetStringFromRecord(lithologyFieldMaps.BGSLexicon, r),
        Description = GetStringFromRecord(lithologyFieldMaps.Description, r),
      };

      data.Add(stratum);
    }

    return (data, errors);
  }

  private (List<DbHoleOrientation> holeOrientations, List<string> errMsgs) ConvertOrientationAndInclinationToHoleOrientation()
  {
    var data = new List<DbHoleOrientation>();
    var errors = new List<string>();

    // GINT orientation table is optional, ensure there is a name before processing the table
    if (string.IsNullOrWhiteSpace(_fieldMapConfig.OrientationTableName))
    {
      return (data, errors);
    }

    // A name is configured but no table matches it, so the table is skipped.
    var orientationTable = _gintData.Tables.Where(o => o.Name == _fieldMapConfig.OrientationTableName).FirstOrDefault();
    if (orientationTable == null)
    {
      return (data, errors);
    }
    var orientationFieldMaps = _fieldMapConfig.OrientationFields;

    foreach (var r in orientationTable!.Records)
    {
      var ho = new DbHoleOrientation
      {
        ProjectId = _projectInfo.ProjectId,
        BoringId = GetStringFromRecord(orientationFieldMaps.BoringId, r),
        Azimuth = GetDoubleFromRecord(orientationFieldMaps.Azimuth, r),
        Inclination = GetDoubleFromRecord(orientationFieldMaps.Inclination, r),
      };

      data.Add(ho);
    }

    return (data, errors);
  }

  /// <summary>
  /// A blank field name in the map means the column is not mapped, so the value is null.
  /// </summary>
  private string? GetStringFromRecord(string fieldName, Record record)
  {
    if (!string.IsNullOrWhiteSpace(fieldName) &&
        record.TryGetValue(fieldName, out string? recordValue))
    {
      return recordValue;
    }

    return null;
  }

  /// <summary>
  /// Numbers are read with a dot as the decimal separator on every machine; text that fails to
  /// parse becomes null, not zero.
  /// </summary>
  private double? GetDoubleFromRecord(string fieldName, Record record)
  {
    var fieldAsString = GetStringFromRecord(fieldName, record);
    if (fieldAsString != null &&
        double.TryParse(fieldAsString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
    {
      return value;
    }

    return null;
  }

  /// <summary>
  /// Dates are read with the current culture, so the day and month order depends on the
  /// machine.
  /// </summary>
  private DateTime? GetDateFromRecord(string fieldName, Record record)
  {
    var fieldAsString = GetStringFromRecord(fieldName, record);
    if (fieldAsString != null &&
        DateTime.TryParse(fieldAsString, out DateTime value))
    {
      return value;
    }

    return null;
  }
}
