/*
 * Reads a gINT-style text export into tables of records. In that export, a line whose first field
 * starts with "**" opens a table, the next line gives its field names, and the following lines are
 * its rows. ImportBoreholesFromGintData drives the import: RetrieveDataFromFile parses the file,
 * GINTDataConverter builds the domain project, the user confirms before stored boreholes are
 * overwritten, and InsertBoreholeData validates and writes through the repository.
 * RetrieveDataPreviewFromFile is a lighter pass that keeps a few lines per table and guesses the
 * delimiter.
 */
using Belretec.Dalretro.DomainPersistence;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using Belretec.Dalretro.DomainPersistence.Converters;
using System.Windows.Forms;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public class GINTCSVDataImporter
    {
        private AGMBoringRepository _agmBoringRepos;
        public GINTCSVDataImporter(AGMBoringRepository agmBoringRepository)
        {
            _agmBoringRepos = agmBoringRepository;
        }

        /// <summary>
        /// A non-empty parse error returns its text. A return with hasError true but a null error
        /// means the user declined the update prompt.
        /// </summary>
        public (bool hasError, string error, InsertBoreholeProjectResult insertResults) ImportBoreholesFromGintData(Project projectInfo, string gintCsvFilePath, FieldMapConfiguration fieldMapConfig)
        {
            string error;
            ProjectData gintData = RetrieveDataFromFile(gintCsvFilePath, fieldMapConfig.FieldDelimiter, fieldMapConfig.TextFieldQualifier, out error);
            if (!string.IsNullOrEmpty(error))
                return (hasError: true, error, insertResults: null);

            var converter = new GINTDataConverter(projectInfo, gintData, fieldMapConfig);
            var agmProjectData = converter.ConvertGintDataToAGMData();
            // CSCode is copied from the project info after conversion, onto the converted data.
            agmProjectData.CSCode = projectInfo.CSCode;

            InsertBoreholeProjectResult insertResults = null;
            // A project not yet stored is inserted without any prompt. For an existing project,
            // the new boring ids are compared with the stored ones.
            if (_agmBoringRepos.GetProject(projectInfo.ProjectId) == null)
            {
                _agmBoringRepos.InsertProject(projectInfo.ProjectId, projectInfo.ProjectName, projectInfo.ProjectLocation, projectInfo.CSCode);
            }
            else
            {
                var existingBoreholes = _agmBoringRepos.GetBoreholeLocations(projectInfo.ProjectId);

                if (existingBoreholes.Count > 0)
                {
                    var existingBoringIds = existingBoreholes.GroupBy(o => o.BoringId).Select(o => o.Key).ToList();
                    // Repeated BoringIds are grouped so each id appears once, both for stored
                    // locations and for new boreholes before validation.
                    var existingBoreholesDict = existingBoreholes.GroupBy(o => o.BoringId).ToDictionary(g => g.Key, g => g.First());
                    var newBoreholesDict = agmProjectData.Boreholes.GroupBy(o => o.BoringId).ToDictionary(g => g.Key, g => g.First());
                    // New boreholes are keyed by distinct id before validation, so the counts
                    // below are per id and include records that validation may later drop.
                    var boringsToBeUpdated = newBoreholesDict.Where(o => existingBoreholesDict.ContainsKey(o.Key)).Select(o => o.Value);

                    if (boringsToBeUpdated.Count() > 0)
                    {
                        // Example: 10 distinct new ids, 4 of them already stored, produce "10 …
                        // imported", "4 … updated" and "6 … added".
                        var boringCount = newBoreholesDict.Count();
                        var updateCount = boringsToBeUpdated.Count();
                        var newCount = boringCount - updateCount;

                        var dialogMessage = boringCount.ToString("N0") + " boreholes will be imported.\r\n" + updateCount.ToString("N0") + " boreholes already exist in the database and will be updated.";
                        if (newCount > 0)
                            dialogMessage += "\r\n" + newCount.ToString("N0") + " boreholes do not exist in the database and will be added.";

                        dialogMessage += "\r\n\r\nContinue?";

                        if (DialogResult.Yes != MessageBox.Show(dialogMessage, "Update Existing Boreholes", MessageBoxButtons.YesNo))
                            return (hasError: true, error: null, insertResults: null);
                    }
                }
            }

            insertResults = InsertBoreholeData(agmProjectData);
            return (hasError: false, error: null, insertResults);
        }

        private InsertBoreholeProjectResult InsertBoreholeData(BoreholeProject agmProjectData)
        {
            // ValidateData removes invalid records from agmProjectData, so only the records that
            // survive reach InsertBoringProject. The validation report is then attached to the
            // repository's result.
            var validator = new GINTCSVDataValidator(agmProjectData);
            validator.ValidateData();
            var validationReport = validator.GenerateReport();

            var updateBoreholeProjectResults = _agmBoringRepos.InsertBoringProject(agmProjectData);

            updateBoreholeProjectResults.Report = validationReport;
            return updateBoreholeProjectResults;
        }

        public ProjectData RetrieveDataPreviewFromFile(string gintCsvFilePath, bool retrieveAllData)
        {
            List<Table> tables = new List<Table>();
            Table current_table = null;

            // This counts lines since the last "**" header. Only the first three lines after each
            // header are kept, unless retrieveAllData is set.
            int linesBeforeTableRecord = 0;

            int commaCount = 0;
            int semicolonCount = 0;
            int colonCount = 0;
            int barCount = 0;
            int tabCount = 0;

            var fileEncoding = ValueObjects.GetFileEncoding(gintCsvFilePath);
            foreach (string line in File.ReadLines(gintCsvFilePath, fileEncoding))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                // Candidate delimiter counts add up over every non-blank line, header lines
                // included.
                commaCount += ValueObjects.CountCharactersInText(line, ',');
                semicolonCount += ValueObjects.CountCharactersInText(line, ';');
                colonCount += ValueObjects.CountCharactersInText(line, ':');
                barCount += ValueObjects.CountCharactersInText(line, '|');
                tabCount += ValueObjects.CountCharactersInText(line, '\t');

                if (line.StartsWith("**"))
                {
                    // Trim('*') strips asterisks from both ends to form the table name. Lines
                    // before the first header are counted for delimiters but kept in no table.
                    current_table = new Table(line.Trim('*'));
                    tables.Add(current_table);
                    linesBeforeTableRecord = 0;
                }
                else
                {
                    linesBeforeTableRecord++;
                    if ((current_table != null) &&
                        (((linesBeforeTableRecord < 4) || retrieveAllData)))
                    {
                        current_table.DataPreview.TextLines.Add(line);
                    }
                }
            }

            // Tables with no kept lines are left out of the preview.
            var previewTables = new ProjectData() { Tables = tables.Where(o => o.DataPreview.TextLines.Count > 0).ToList() };

            // Comma is the default. A later candidate wins only with a strictly higher count, so
            // ties go to the earlier one, in the order comma, semicolon, colon, bar, tab.
            string delimiter = ",";
            int maxCount = commaCount;

            if (semicolonCount > maxCount)
            {
                delimiter = ";";
                maxCount = semicolonCount;
            }

            if (colonCount > maxCount)
            {
                delimiter = ":";
                maxCount = colonCount;
            }

            if (barCount > maxCount)
            {
                delimiter = "|";
                maxCount = barCount;
            }

            if (tabCount > maxCount)
            {
                delimiter = "\t";
                maxCount = tabCount;
            }

            foreach (var table in previewTables.Tables)
            {
                // The same detected delimiter is applied to every table.
                table.DataPreview.AutoDetectedDelimiter = delimiter;
            }

            return previewTables;
        }

        /// <summary>
        /// The parse is a small state machine. While current_fields is null it waits for the first
        /// "**" line; the next line supplies field names; the lines after that become records until
        /// another "**" line appears.
        /// </summary>
        public ProjectData RetrieveDataFromFile(string gintCsvFilePath, string fieldDelimiter, string textFieldQualifier, out string error)
        {
            error = null;
            int lineCounter = 0;
            int tableCounter = 0;

            List<Table> tables = new List<Table>();
            Table current_table = null;

            List<string> current_fields = null;
            var fileEncoding = ValueObjects.GetFileEncoding(gintCsvFilePath);
            foreach (string line in File.ReadLines(gintCsvFilePath, fileEncoding))
            {
                lineCounter++;

                var splittedFields = CSVSplitter.SplitText(line, fieldDelimiter, textFieldQualifier, true, true);
                // A null split is skipped and leaves the parser's state unchanged.
                if (splittedFields == null) continue;

                if (current_fields == null)
                {
                    if ((splittedFields.Count > 0) && (splittedFields[0].StartsWith("**")))
                    {
                        current_fields = splittedFields;
                    }
                    continue;
                }

                if (current_table == null)
                {
                    // The table name comes from the header row's first field, which is still held
                    // in current_fields.
                    string tableName = current_fields[0].Trim('*');
                    tableCounter++;
                    current_table = new Table(tableName);
                    tables.Add(current_table);
                    current_table.FieldNames = splittedFields.ToList();

                    current_fields = splittedFields;
                    continue;
                }

                // Empty rows are skipped, but they still replace current_fields.
                current_fields = splittedFields;
                if (splittedFields.Count == 0) continue;

                // A new header clears current_table and stays in current_fields. The next line is
                // then read as field names for a table named from this header.
                if (splittedFields[0].StartsWith("**"))
                {
                    current_table = null;
                    continue;
                }

                // Rows for which CreateFromFields returns null are not added.
                var record = Record.CreateFromFields(current_table.FieldNames, splittedFields);
                if (record != null)
                {
                    current_table.Records.Add(record);
                }
            }

            // Tables that ended up with no records are dropped from the result.
            var tablesWithRecords = new ProjectData() { Tables = tables.Where(o => o.Records.Count > 0).ToList() };
            return tablesWithRecords;
        }
    }
}
