/*
 * Imports borehole data from user-supplied delimited text files into the borehole repository for
 * one project. ImportBoreholesFromCustomCsvData reads the location and lithology files, and an
 * orientation file when one is given, into named tables of a single ProjectData through
 * RetrieveDataFromFile. It then passes each table to a converter built from the project and field
 * map. Orientation rows overwrite azimuth and inclination on boreholes with the same BoringId.
 * Before writing, it creates a missing project or asks the user to confirm updating boreholes that
 * are already stored; InsertBoreholeData then validates, inserts and attaches the report.
 * RetrieveDataPreviewFromFile stands apart: it fills a preview table with raw lines and guesses
 * the delimiter.
 */
using Belretec.Dalretro.DomainPersistence.Converters;
using System;
using System.Collections.Generic;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.CustomCSV;
using System.Linq;
using System.Windows.Forms;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public class CustomCSVDataImporter
    {
        /// <summary>
        /// Repository used for the project lookup and creation, the query for existing locations,
        /// and the final insert.
        /// </summary>
        AGMBoringRepository _agmBoringRepos;

        public CustomCSVDataImporter(AGMBoringRepository agmBoringRepository)
        {
            _agmBoringRepos = agmBoringRepository;
        }

        /// <summary>
        /// On success this returns hasError false with the insert result. If the user declines the
        /// update prompt, it returns hasError true with a null error and a null result.
        /// </summary>
        public (bool hasError, string error, InsertBoreholeProjectResult result) ImportBoreholesFromCustomCsvData(Project projectInfo, FieldMapConfiguration fieldMapConfig)
        {
            string error;
            // One ProjectData gathers every table read below, and each table is found again by the
            // text of its enum member.
            ProjectData projectData = new ProjectData();

            // Create data converter
            CustomCSVDataConverter dataConverter = new CustomCSVDataConverter(projectInfo, fieldMapConfig);

            // Retrieve data from input files
            RetrieveDataFromFile(fieldMapConfig.LocationCsvFilePath, fieldMapConfig.FieldDelimiter, fieldMapConfig.TextFieldQualifier, ref projectData, CustomCsvTableType.Location, out error);
            // RetrieveDataFromFile adds its table before reading any line, so a file with no lines
            // gives an empty table here rather than null.
            Table locationTable = projectData.Tables.Where(o => { return o.Name == CustomCsvTableType.Location.ToString(); }).FirstOrDefault();
            // Item1 holds the borehole objects that later go into inputProject, so the orientation
            // overwrite below changes those same objects.
            var conversionResult = dataConverter.ConvertLocationDataToBoreholes(locationTable);
            RetrieveDataFromFile(fieldMapConfig.LithologyCsvFilePath, fieldMapConfig.FieldDelimiter, fieldMapConfig.TextFieldQualifier, ref projectData, CustomCsvTableType.Lithology, out error);
            Table lithologyTable = projectData.Tables.Where(o => { return o.Name == CustomCsvTableType.Lithology.ToString(); }).FirstOrDefault();
            var conversionResult2 = dataConverter.ConvertLithologyDataToStratum(lithologyTable);
            // The orientation file is optional. When the path is blank or the file is missing, the
            // boreholes keep the azimuth and inclination the converter gave them.
            if (!string.IsNullOrWhiteSpace(fieldMapConfig.OrientationCsvFilePath) && System.IO.File.Exists(fieldMapConfig.OrientationCsvFilePath))
            {
                RetrieveDataFromFile(fieldMapConfig.OrientationCsvFilePath, fieldMapConfig.FieldDelimiter, fieldMapConfig.TextFieldQualifier, ref projectData, CustomCsvTableType.Orientation, out error);
                Table holeOrientationTable = projectData.Tables.Where(o => { return o.Name == CustomCsvTableType.Orientation.ToString(); }).FirstOrDefault();
                var conversionResult3 = dataConverter.ConvertOrientationDataToHoleOrientation(holeOrientationTable);

                // The lookup drops rows with a blank BoringId and keeps the first row for each id.
                // For example, if B1 has rows with azimuth 90 and then 120, B1 gets 90.
                if (conversionResult3.Item1.Count > 0)
                {
                    // Overwrite orientation data of boreholes
                    Dictionary<string, DbHoleOrientation> orientationLookup =
                        conversionResult3.Item1
                        .Where(o => { return !String.IsNullOrWhiteSpace(o.BoringId); })
                        .GroupBy(o => { return o.BoringId; })
                        .ToDictionary(o => { return o.Key; }, o => { return o.First(); });
                    // Boreholes with no matching orientation row keep their current values.
                    foreach (var borehole in conversionResult.Item1)
                    {
                        DbHoleOrientation orientation;
                        if (orientationLookup.TryGetValue(borehole.BoringId, out orientation))
                        {
                            borehole.Azimuth = orientation.Azimuth;
                            borehole.Inclination = orientation.Inclination;
                        }
                    }
                }
            }

            // Only the project id and CS code go into inputProject; the project name and location
            // are used only when the project is created below.
            BoreholeProject inputProject = new BoreholeProject { Project = new DbProject { ProjectId = projectInfo.ProjectId }, CSCode = projectInfo.CSCode, 
                Boreholes = conversionResult.Item1, Strata = conversionResult2.Item1};

            // A project that was just created has no stored boreholes, so the overlap check is
            // done only in the else branch.
            if (_agmBoringRepos.GetProject(projectInfo.ProjectId) == null)
            {
                // Project does not exist. Insert into database
                _agmBoringRepos.InsertProject(projectInfo.ProjectId, projectInfo.ProjectName, projectInfo.ProjectLocation, projectInfo.CSCode);
            }
            else
            {
                // Check if boreholes already exist
                var existingBoreholeLocations = _agmBoringRepos.GetBoreholeLocations(projectInfo.ProjectId);
                if (existingBoreholeLocations.Count > 0)
                {
                    var existingBhIds = existingBoreholeLocations.GroupBy(o => { return o.BoringId; }).Select(o => { return o.Key; }).ToList();
                    // ToDictionary throws ArgumentException if two stored locations share a
                    // BoringId.
                    var existingBoreholesDict = existingBoreholeLocations.ToDictionary(o => { return o.BoringId; });
                    // Repeated BoringIds among the imported boreholes are grouped so each id appears
                    // once before validation drops the duplicates.
                    var importingBoreholesDict = inputProject.Boreholes.GroupBy(o => { return o.BoringId; }).ToDictionary(o => { return o.Key; }, o => { return o.First(); });

                    IEnumerable<DbBorehole> matchingBoreholesInDataToImport = importingBoreholesDict
                        .Where(o => existingBoreholesDict.ContainsKey(o.Key)).Select(o => o.Value);

                    if (matchingBoreholesInDataToImport.Count() > 0)
                    {
                        // Counts are taken over distinct ids. For example, 10 imported ids with 4
                        // already stored gives "10 will be imported", "4 ... updated" and "6 ...
                        // added". N0 adds group separators that follow the current culture.
                        int boreholesInDataToImportCount = importingBoreholesDict.Count();
                        int matchedCount = matchingBoreholesInDataToImport.Count();
                        int notMatchedCount = boreholesInDataToImportCount - matchedCount;
                        string message = boreholesInDataToImportCount.ToString("N0") +
                            $" boreholes will be imported.\r\n{matchedCount.ToString("N0")} boreholes already exist in the database and will be updated.";
                        // The line about added boreholes appears only when some imported ids are
                        // new.
                        if (notMatchedCount > 0)
                        {
                            message += $"\r\n{notMatchedCount.ToString("N0")} boreholes do not exist in the database and will be added.";
                        }
                        message += "\r\n\r\nContinue?";

                        // There are boreholes to be updated.
                        DialogResult dResult = MessageBox.Show(message, "Update Existing Boreholes", MessageBoxButtons.YesNo);
                        // Declining returns hasError as true with no error text, so the caller
                        // stops without a message.
                        if (dResult != DialogResult.Yes)
                        {
                            // User does not choose to continue
                            return (true, null, null);
                        }
                    }
                }
            }

            // Reached when the project was new, had no stored locations, shared no ids with the
            // import, or the user answered Yes.
            InsertBoreholeProjectResult result = InsertBoreholeData(inputProject);

            return (false, null, result);
        }

        /// <summary>
        /// The validator runs before the insert, but its findings do not stop the insert here; they
        /// reach the caller only as report text on the result.
        /// </summary>
        private InsertBoreholeProjectResult InsertBoreholeData(BoreholeProject agmProjectData)
        {
            CustomCSVDataValidator validator = new CustomCSVDataValidator(agmProjectData);

            validator.ValidateData();

            string validationReport = validator.GenerateReport();

            InsertBoreholeProjectResult result = _agmBoringRepos.InsertBoringProject(agmProjectData);
            result.Report = validationReport;

            return result;
        }

        /// <summary>
        /// Reuses an existing table with the same name and clears its lines, or creates and adds a
        /// new one, so repeated previews of one file type do not pile up tables.
        /// </summary>
        public void RetrieveDataPreviewFromFile(string customCsvFilePath, ref ProjectData previewData, CustomCsvTableType tableType, bool retrieveAllData)
        {
            string tableName = tableType.ToString();

            Table previewTable = previewData.Tables.Where(o => { return o.Name == tableName; }).FirstOrDefault();
            if (previewTable == null)
            {
                previewTable = new Table(tableType.ToString());
                previewData.Tables.Add(previewTable);
            }
            else
            {
                previewTable.DataPreview.TextLines.Clear();
            }

            // Try to detect delimiter
            int readLineCount = 0;
            int commaOccurCount = 0, semicolonOccurCount = 0, colonOccurCount = 0, verticalBarOccurCount = 0, tabOccurCount = 0;
            var encoding = ValueObjects.GetFileEncoding(customCsvFilePath);
            // Blank and whitespace-only lines are skipped entirely: they are neither counted nor
            // previewed.
            foreach (var lineToRead in System.IO.File.ReadLines(customCsvFilePath, encoding))
            {
                if (!String.IsNullOrWhiteSpace(lineToRead))
                {
                    commaOccurCount += ValueObjects.CountCharactersInText(lineToRead, ',');
                    semicolonOccurCount += ValueObjects.CountCharactersInText(lineToRead, ';');
                    colonOccurCount += ValueObjects.CountCharactersInText(lineToRead, ':');
                    verticalBarOccurCount += ValueObjects.CountCharactersInText(lineToRead, '|');
                    tabOccurCount += ValueObjects.CountCharactersInText(lineToRead, '\t');

                    readLineCount++;

                    // When retrieveAllData is false, the fourth non-blank line is counted toward
                    // the tallies before the break. So the guess uses four lines while the preview
                    // keeps three.
                    if (!retrieveAllData)
                    {
                        if (readLineCount > 3) break;
                    }

                    // Collect lines to read
                    previewTable.DataPreview.TextLines.Add(lineToRead);
                }
            }

            // The delimiter with the highest total wins. Because each comparison is strict, a tie
            // keeps the earlier candidate in the order comma, semicolon, colon, bar, tab. For
            // example, 12 commas and 12 tabs give a comma, and a file with none of these
            // characters also gives a comma.
            string detectedDelimiter = ",";
            int maxCharCount = commaOccurCount;
            if (semicolonOccurCount > maxCharCount)
            {
                detectedDelimiter = ";";
                maxCharCount = semicolonOccurCount;
            }
            if (colonOccurCount > maxCharCount)
            {
                detectedDelimiter = ":";
                maxCharCount = colonOccurCount;
            }
            if (verticalBarOccurCount > maxCharCount)
            {
                detectedDelimiter = "|";
                maxCharCount = verticalBarOccurCount;
            }
            if (tabOccurCount > maxCharCount)
            {
                detectedDelimiter = "\t";
                maxCharCount = tabOccurCount;
            }

            previewTable.DataPreview.AutoDetectedDelimiter = detectedDelimiter;
        }

        /// <summary>
        /// Each call adds a new table even if one with that name already exists. Calling it twice
        /// for the same type on one ProjectData leaves two tables, and name lookups with
        /// FirstOrDefault find the earlier one.
        /// </summary>
        public void RetrieveDataFromFile(string customCsvFilePath, string fieldDelimiter, string textFieldQualifier, ref ProjectData projectData, CustomCsvTableType tableType, out string error)
        {
            error = null;

            Table table = new Table(tableType.ToString());
            projectData.Tables.Add(table);

            // The first line that the splitter turns into a non-null field list becomes the
            // header. Lines that give null are skipped, whether they come before or after the
            // header.
            bool isFirstLineRead = true;  // This indicates the first line being header
            int readLineCount = 0;  // Line count starts from 1 in an open file
            var encoding = ValueObjects.GetFileEncoding(customCsvFilePath);
            foreach (var lineToRead in System.IO.File.ReadLines(customCsvFilePath, encoding))
            {
                readLineCount++;

                // Get fields by spliting the line
                var fieldList = CSVSplitter.SplitText(lineToRead, fieldDelimiter, textFieldQualifier, true, true);
                if (fieldList != null)
                {
                    if (isFirstLineRead)
                    {
                        // Header has been read in. Field list - header field names
                        isFirstLineRead = false;

                        table.FieldNames = fieldList;
                    }
                    else
                    {
                        // Record.CreateFromFields pairs the header names with the line's fields. A
                        // null record is dropped without any error being set.
                        var record = Record.CreateFromFields(table.FieldNames, fieldList);
                        if (record != null)
                        {
                            // collect records
                            table.Records.Add(record);
                        }
                    }
                }
            }
        }
    }
}
