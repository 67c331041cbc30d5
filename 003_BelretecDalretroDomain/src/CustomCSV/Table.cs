/*
 * Models imported delimited text. A Table keeps its raw preview lines, field names and records,
 * and a Record maps field names to values for one row. ParsePreviewData splits the preview lines
 * with CSVSplitter, and Record.CreateFromFields turns one split row into a dictionary.
 */
namespace Belretec.Dalretro.Domain.CustomCSV;

public class PreviewData
{
    public List<string> TextLines { get; set; } = new();
    public string AutoDetectedDelimiter { get; set; }
}

public class Table
{
    public string Name { get; set; }
    public PreviewData DataPreview { get; set; } = new();
    public List<string> FieldNames { get; set; } = new();
    public List<Record> Records { get; set; } = new();

    public Table(string name) => Name = name;

    /// <summary>
    /// The first preview line supplies the field names and each later line one record. With
    /// ignoreEmpty passed as true, a blank line comes back as a null entry, and a blank header line
    /// makes fieldNames null. The Table's own FieldNames and Records are left unchanged.
    /// </summary>
    public (List<string>, List<List<string>>) ParsePreviewData(string delimiter, string textFieldQualifier)
    {
        var fieldNames = DataPreview.TextLines.Count > 0 ? CSVSplitter.SplitText(DataPreview.TextLines[0], delimiter, textFieldQualifier, true, true) : new();

        List<List<string>> records = new();
        for (int i = 1; i < DataPreview.TextLines.Count; i++)
        {
            records.Add(CSVSplitter.SplitText(DataPreview.TextLines[i], delimiter, textFieldQualifier, true, true));
        }
        return (fieldNames, records);
    }
}

public class Record : Dictionary<string, string>
{
    /// <summary>
    /// Pairs names and values by position. Values beyond the last name are dropped, and names past
    /// the end of a short row get no key. A repeated field name throws from Dictionary.Add,
    /// recordFields must be non-null, and a row with no non-blank value returns null.
    /// </summary>
    public static Record CreateFromFields(List<string> fieldNames, List<string> recordFields)
    {
        var record = new Record();
        int nonEmptyCount = 0;

        for (int i = 0; i < fieldNames.Count; i++)
        {
            if (i < recordFields.Count())
            {
                string value = recordFields[i];
                record.Add(fieldNames[i], value);
                if (!string.IsNullOrWhiteSpace(value))
                    nonEmptyCount++;
            }
        }

        if (nonEmptyCount == 0)
            return null;

        return record;
    }
}
