/*
 * Turns the records of a CSV table into borehole, stratum and hole orientation objects. A field
 * map configuration names the column that feeds each property. Each public method walks the
 * table's records in order and emits one object per record, stamped with the project id given at
 * construction. Every value goes through a string lookup, then optional number or date parsing,
 * and a missing mapping, a missing column or unparsable text yields null rather than stopping the
 * conversion.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using System.Globalization;

namespace Belretec.Dalretro.DomainPersistence.Converters;

public class CustomCSVDataConverter
{
  /// <summary>
  /// Set once by the constructor; every converted object takes its ProjectId from here.
  /// </summary>
  private Project _projectInfo;
  /// <summary>
  /// Supplies the column names per target type; read by all three conversion methods.
  /// </summary>
  private FieldMapConfiguration _fieldMapConfig;

  public CustomCSVDataConverter(Project project, FieldMapConfiguration fieldMapConfig)
  {
    _projectInfo = project;
    _fieldMapConfig = fieldMapConfig;
  }

  /// <summary>
  /// The output has one borehole per input record, in the same order, so a record without a boring
  /// id still produces a borehole whose BoringId is null.
  /// </summary>
  public (List<DbBorehole> boreholes, List<string> errMsgs) ConvertLocationDataToBoreholes(Table locationData)
  {
    var boreholes = new List<DbBorehole>();
    var errors = new List<string>();
    var locationFieldMaps = _fieldMapConfig.LocationFields;

    // Records whose coordinates or dates fail to parse are kept, with just those properties left
    // null.
    foreach (var r in locationData.Records)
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
  /// Top and base depths are copied as read and never compared, so a top deeper than its base
  /// passes through unchanged.
  /// </summary>
  public (List<DbStratum> strata, List<string> errMsgs) ConvertLithologyDataToStratum(Table lithologyData)
  {
    var data = new List<DbStratum>();
    var errors = new List<string>();
    var lithologyFieldMaps = _fieldMapConfig.LithologyFields;

    foreach (var r in lithologyData.Records)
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

  /// <summary>
  /// Several rows with the same boring id all come through here as separate entries.
  /// </summary>
  public (List<DbHoleOrientation> holeOrientations, List<string> errMsgs) ConvertOrientationDataToHoleOrientation(Table orientationData)
  {
    var data = new List<DbHoleOrientation>();
    var errors = new List<string>();
    var orientationFieldMaps = _fieldMapConfig.OrientationFields;

    foreach (var r in orientationData.Records)
    {
      var ho = new DbHoleOrientation
      {
        ProjectId = _projectInfo .ProjectId,
        BoringId = GetStringFromRecord(orientationFieldMaps.BoringId, r),
        Azimuth = GetDoubleFromRecord(orientationFieldMaps.Azimuth, r),
        Inclination = GetDoubleFromRecord(orientationFieldMaps.Inclination, r),
      };

      data.Add(ho);
    }

    return (data, errors);
  }

  /// <summary>
  /// A blank or whitespace field name marks the property as unmapped, so no lookup is tried; a
  /// column absent from the record also gives null, and a found value is returned without trimming.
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
  /// Numbers are read with a dot as the decimal separator on every machine. Text that fails to
  /// parse becomes null rather than zero.
  /// </summary>
  private double? GetDoubleFromRecord(string fieldName, Record record)
  {
    // Thousands separators and exponents are accepted, so "1,234.5" gives 1234.5 and "1.5e3" gives
    // 1500.
    var fieldAsString = GetStringFromRecord(fieldName, record);
    if (fieldAsString != null &&
        double.TryParse(fieldAsString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
    {
      return value;
    }

    return null;
  }

  /// <summary>
  /// Dates are read with the current culture, so "03/04/2020" may come out as March or April
  /// depending on the machine.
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
