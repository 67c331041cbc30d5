/*
 * Imports a borehole project from a folder of CSV exports. It reads the location, orientation and
 * geology files into row objects and turns them into database records through CSVDataConverter. It
 * then copies orientation angles onto the matching boreholes and passes the assembled
 * BoreholeProject to the repository for insertion. The public entry point makes sure the project
 * row exists, and when CSV boreholes already exist in the database it asks the user before going
 * on. The three private readers share one pattern: map header names to column positions, reject
 * bad headers, then parse each row, reading blank numbers as zero and parsing with the invariant
 * culture.
 */
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.CSV;
using Belretec.Dalretro.DomainPersistence.Converters;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    /// <summary>
    /// Holds no state besides the repository, so one instance can run several imports one after
    /// another.
    /// </summary>
    public class CSVDataImporter
    {
        /// <summary>
        /// Repository used to look up or create the project, to list boreholes already stored, and
        /// to run the final insert.
        /// </summary>
        private AGMBoringRepository _agmBoringRepos;

        /// <summary>
        /// The repository is stored as given and is dereferenced only when an import runs.
        /// </summary>
        public CSVDataImporter(AGMBoringRepository agmBoringRepository)
        {
            _agmBoringRepos = agmBoringRepository;
        }

        /// <summary>
        /// Returns error true with a message when a required file is missing, and error true with a
        /// null message when the user declines the update prompt. Otherwise it returns error false
        /// with the insert result. Parse failures in the readers are not caught here and reach the
        /// caller as exceptions.
        /// </summary>
        public (bool error, string errorMessage, InsertBoreholeProjectResult result) ImportBoreholesFromCSV(string projectId, string projectName, string projectLocation, string csvFilesPath, string csCode)
        {
            var locationDetailsFilePath = Path.Combine(csvFilesPath, "Location Details.csv");
            var orientationFilePath = Path.Combine(csvFilesPath, "Orientation and Inclination.csv");
            var geologyFilePath = Path.Combine(csvFilesPath, "Field Geological Descriptions.csv");

            // Only the location and geology files are required; a missing orientation file is
            // allowed and yields an empty list further down.
            if (!File.Exists(locationDetailsFilePath) ||
                !File.Exists(geologyFilePath)
            )
            {
                var message = $"One of the following required files does not exist.\r\n\t{locationDetailsFilePath}\r\n\t{geologyFilePath}";
                return (true, message, result: null);
            }

            // All three files are read before any conversion or database work, so a malformed file
            // throws before the project is inserted.
            var csvLocationDetails = RetrieveLocationDetailsFromCSV(locationDetailsFilePath);
            var csvOrientationAndInclinationDetails = RetrieveOrientationAndInclinationFromCSV(orientationFilePath);
            var csvFieldGeologicalDescriptions = RetrieveFieldGeologicalDescriptionsFromCSV(geologyFilePath);

            var dataConverter = new CSVDataConverter(projectId);

            // Orientations are converted before the boreholes so they can be merged into them just
            // below.
            var (dbHoleOrientations, dbHoleOrientationIssues) = dataConverter.ConvertCSVOrientationAndInclinationToHoleOrientation(csvOrientationAndInclinationDetails);

            var (dbBoreholes, dbBoreholeIssues) = dataConverter.ConvertCSVLocationDetailsToBoreholes(csvLocationDetails);

            // With no orientation rows the merge is skipped, and boreholes keep the angles the
            // converter gave them.
            if (dbHoleOrientations.Count > 0)
            {
                // When several orientation rows share a BoringId, the first of them is used.
                var dbHoleOrientationLkp = dbHoleOrientations
                    .Where(o => !string.IsNullOrWhiteSpace(o.BoringId))
                    .GroupBy(o => o.BoringId)
                    .ToDictionary(o => o.Key, o => o.First());
                foreach (var dbBorehole in dbBoreholes)
                {
                    // Boreholes with no matching orientation row are left unchanged; matching is
                    // by exact BoringId string.
                    if (dbHoleOrientationLkp.TryGetValue(dbBorehole.BoringId, out var theHoleOrientation))
                    {
                        dbBorehole.Azimuth = theHoleOrientation.Azimuth;
                        dbBorehole.Inclination = theHoleOrientation.Inclination;
                    }
                }
            }

            var (dbStrata, dbStrataIssues) = dataConverter.ConvertCSVFieldGeologicalDescriptionsToStratum(csvFieldGeologicalDescriptions);

            // The assembled project carries the coordinate system code and only the project id;
            // the name and location are used only when the project row is inserted.
            var csvProject = new BoreholeProject();
            csvProject.CSCode = csCode;
            csvProject.Project = new DbProject
            {
                ProjectId = projectId,
            };
            csvProject.Boreholes = dbBoreholes;
            csvProject.Strata = dbStrata;

            // A new project is inserted first so the borehole insert has a parent project, and no
            // overwrite prompt is needed because nothing can already exist under it.
            var project = _agmBoringRepos.GetProject(projectId);
            if (project == null)
            {
                _agmBoringRepos.InsertProject(projectId, projectName, projectLocation);
            }
            else
            {
                var existingBoreholes = _agmBoringRepos.GetBoreholeLocations(projectId);
                if (existingBoreholes.Count > 0)
                {
                    // Keyed by BoringId so each CSV id can be checked against the stored boreholes
                    // in constant time.
                    var existingBoreholesDict = existingBoreholes
                        .ToDictionary(o => o.BoringId);

                    // A repeated Location ID is grouped so each id appears once before validation
                    // drops the duplicates.
                    var existingBoreholesCsv = csvProject.Boreholes
                        .GroupBy(o => o.BoringId)
                        .ToDictionary(o => o.Key, o => o.First())
                        .Where(o => existingBoreholesDict.ContainsKey(o.Key))
                        .Select(o => o.Value)
                        ;

                    // existingBoreholesCsv is a lazy query, so each Count() re-runs the grouping
                    // and the lookup against the dictionary.
                    if (existingBoreholesCsv.Count() > 0)
                    {
                        // Counts distinct CSV ids. Example: CSV ids A, A, B, C, D with stored ids
                        // B and X give 4 to import, 1 to update (B) and 3 to add.
                        var boreholesToBeImported = csvProject.Boreholes.GroupBy(o => o.BoringId).Count();
                        var boreholesToUpdate = existingBoreholesCsv.Count();
                        var boreholesToAdd = boreholesToBeImported - boreholesToUpdate;
                        var message = $"{boreholesToBeImported.ToString("N0")} boreholes will be imported." +
                            $"\r\n{boreholesToUpdate.ToString("N0")} boreholes already exist in the database and will be updated.";

                        // The "will be added" line is left out when every distinct CSV id already
                        // exists.
                        if (boreholesToAdd > 0)
                        {
                            message += $"\r\n{boreholesToAdd.ToString("N0")} boreholes do not exist in the database and will be added.";
                        }

                        message += $"\r\n\r\nContinue?";
                        // A modal Yes/No dialog blocks the import; any answer other than Yes stops
                        // it before anything is written, since the project row already existed in
                        // this branch.
                        if (MessageBox.Show(message, "Update Existing Boreholes", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            return (error: true, errorMessage: null, result: null);
                        }
                    }
                }
            }

            // Calls the private overload, which validates and then inserts.
            var result = ImportBoreholesFromCSV(csvProject);
            return (error: false, errorMessage: null, result: result);
        }

        private InsertBoreholeProjectResult ImportBoreholesFromCSV(BoreholeProject agmProjectData)
        {
            // ValidateData must run before GenerateReport so the report reflects the checks on
            // this project data.
            var dataValidator = new CSVDataValidator(agmProjectData);
            dataValidator.ValidateData();
            var validationReport = dataValidator.GenerateReport();

            // The insert runs whatever the validation found; the report is only attached to the
            // result for the caller to show.
            var result = _agmBoringRepos.InsertBoringProject(agmProjectData);
            result.Report = validationReport;

            return result;
        }

        /// <summary>
        /// Retrieves the specified fields from the CSV file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private List<LocationDetail> RetrieveLocationDetailsFromCSV(string filePath)
        {
            var result = new List<LocationDetail>();

            // The parser is disposed by the using block, closing the file even when a row throws.
            using (TextFieldParser csvParser = new TextFieldParser(filePath, Encoding.Default))
            {
                csvParser.SetDelimiters(new string[] { "," });
                // Quotes are not treated as field enclosures here, so a comma inside quoted text
                // would split into extra fields; only the geology reader enables quote handling.
                csvParser.HasFieldsEnclosedInQuotes = false;

                // Each required header starts at -1, a sentinel meaning "not yet found in the
                // header row".
                Dictionary<string, int> fieldIndices = new List<string>
                {
                    "Location ID", "Location Type", "Easting", "Northing", "Ground Level", "Final Depth"
                }.ToDictionary(o => o, o => -1);

                string[] headerFields = csvParser.ReadFields();
                // A header that parses to one field usually means the file uses another delimiter,
                // so the whole file is rejected.
                if (headerFields.Count() <= 1)
                {
                    throw new Exception("Could not parse values from the the following file. Please verify that the fields are separated by commas.\r\n" + filePath);
                }

                int i = 0;

                // Header matching is exact and case-sensitive, including spaces; extra columns are
                // ignored, and if a name repeats, the last position wins.
                foreach (var headerField in headerFields)
                {
                    if (fieldIndices.ContainsKey(headerField))
                    {
                        fieldIndices[headerField] = i;
                    }
                    ++i;
                }

                // Any required header still at -1 is listed by name in the error so the user can
                // fix the file.
                var unmatchedIndices = fieldIndices.Where(o => o.Value < 0).Select(o => o.Key);
                if (unmatchedIndices.Count() > 0)
                {
                    throw new Exception(
                        "The following fields are not found: " + string.Join(", ", unmatchedIndices) +
                        "\r\nPlease verify that the fields exist in the following file and that the fields are separated by commas.\r\n" + filePath);
                }

                var lineNo = 1;
                try
                {
                    while (!csvParser.EndOfData)
                    {
                        ++lineNo;
                        // Read current line fields, pointer moves to the next line.
                        string[] fields = csvParser.ReadFields();

                        // Blank numeric cells become 0, so a missing depth cannot be told apart
                        // from a real zero. A value such as "12.5" parses the same under any
                        // system culture, while text like "n/a" throws FormatException and a short
                        // row throws IndexOutOfRangeException; both are wrapped below.
                        var locationDetail = new LocationDetail
                        {
                            LocationId = fields[fieldIndices["Location ID"]],
                            LocationType = fields[fieldIndices["Location Type"]],
                            Easting = string.IsNullOrWhiteSpace(fields[fieldIndices["Easting"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Easting"]], CultureInfo.InvariantCulture),
                            Northing = string.IsNullOrWhiteSpace(fields[fieldIndices["Northing"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Northing"]], CultureInfo.InvariantCulture),
                            GroundLevel = string.IsNullOrWhiteSpace(fields[fieldIndices["Ground Level"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Ground Level"]], CultureInfo.InvariantCulture),
                            FinalDepth = string.IsNullOrWhiteSpace(fields[fieldIndices["Final Depth"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Final Depth"]], CultureInfo.InvariantCulture)
                        };

                        result.Add(locationDetail);
                    }
                }
                catch (Exception e)
                {
                    // The original exception is kept as the inner exception, and the message adds
                    // the file path and the line number.
                    throw new Exception("An unknown error occurred on line " + lineNo.ToString("N0") + " while reading data from the following file.\r\n" + filePath, e);
                }
            }

            return result;
        }

        private List<OrientationAndInclination> RetrieveOrientationAndInclinationFromCSV(string filePath)
        {
            var result = new List<OrientationAndInclination>();

            // The orientation file is optional, so its absence gives an empty list rather than an
            // error, and the caller then skips the angle merge.
            if (!File.Exists(filePath))
            {
                return result;
            }

            using (TextFieldParser csvParser = new TextFieldParser(filePath, Encoding.Default))
            {
                csvParser.SetDelimiters(new string[] { "," });
                csvParser.HasFieldsEnclosedInQuotes = false;

                // Only these three columns are required; any other columns in the orientation file
                // are ignored.
                Dictionary<string, int> fieldIndices = new List<string>
                {
                    "Location ID", "Orientation", "Inclination"
                }.ToDictionary(o => o, o => -1);

                string[] headerFields = csvParser.ReadFields();
                if (headerFields.Count() <= 1)
                {
                    throw new Exception("Could not parse values from the the following file. Please verify that the fields are separated by commas.\r\n" + filePath);
                }

                int i = 0;

                foreach (var headerField in headerFields)
                {
                    if (fieldIndices.ContainsKey(headerField))
                    {
                        fieldIndices[headerField] = i;
                    }
                    ++i;
                }

                var unmatchedIndices = fieldIndices.Where(o => o.Value < 0).Select(o => o.Key);
                if (unmatchedIndices.Count() > 0)
                {
                    throw new Exception(
                        "The following fields are not found: " + string.Join(", ", unmatchedIndices) +
                        "\r\nPlease verify that the fields exist in the following file and that the fields are separated by commas.\r\n" + filePath);
                }

                var lineNo = 1;
                try
                {
                    while (!csvParser.EndOfData)
                    {
                        ++lineNo;
                        // Read current line fields, pointer moves to the next line.
                        string[] fields = csvParser.ReadFields();

                        // Orientation and Inclination follow the same blank-as-zero rule, so a
                        // hole with both cells empty reads as 0 and 0.
                        var orientationAndInclination = new OrientationAndInclination
                        {
                            LocationId = fields[fieldIndices["Location ID"]],
                            Orientation = string.IsNullOrWhiteSpace(fields[fieldIndices["Orientation"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Orientation"]], CultureInfo.InvariantCulture),
                            Inclination = string.IsNullOrWhiteSpace(fields[fieldIndices["Inclination"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Inclination"]], CultureInfo.InvariantCulture),
                        };

                        result.Add(orientationAndInclination);
                    }
                }
                catch (Exception e)
                {
                    // The wrapped message names the orientation file path so the user can find the
                    // failing row.
                    throw new Exception("An unknown error occurred on line " + lineNo.ToString("N0") + " while reading data from the following file.\r\n" + filePath, e);
                }
            }

            return result;
        }

        private List<FieldGeologicalDescription> RetrieveFieldGeologicalDescriptionsFromCSV(string filePath)
        {
            var result = new List<FieldGeologicalDescription>();

            using (TextFieldParser csvParser = new TextFieldParser(filePath, Encoding.Default))
            {
                csvParser.SetDelimiters(new string[] { "," });
                // Quote handling is on for this file, so a quoted Description such as "Sand, fine"
                // stays in one field instead of shifting the later columns.
                csvParser.HasFieldsEnclosedInQuotes = true;

                // Eight headers are required here; a missing BGS Lexicon or Geology Code 2 column
                // rejects the whole file even when those values would be blank.
                Dictionary<string, int> fieldIndices = new List<string>
                {
                    "Location ID", "Depth Top", "Depth Base", "Legend Code", "Geology Code", "Geology Code 2", "BGS Lexicon", "Description"
                }.ToDictionary(o => o, o => -1);

                string[] headerFields = csvParser.ReadFields();
                if (headerFields.Count() <= 1)
                {
                    throw new Exception("Could not parse values from the the following file. Please verify that the fields are separated by commas.\r\n" + filePath);
                }

                int i = 0;

                foreach (var headerField in headerFields)
                {
                    if (fieldIndices.ContainsKey(headerField))
                    {
                        fieldIndices[headerField] = i;
                    }
                    ++i;
                }

                var unmatchedIndices = fieldIndices.Where(o => o.Value < 0).Select(o => o.Key);
                if (unmatchedIndices.Count() > 0)
                {
                    throw new Exception(
                        "The following fields are not found: " + string.Join(", ", unmatchedIndices) +
                        "\r\nPlease verify that the fields exist in the following file and that the fields are separated by commas.\r\n" + filePath);
                }

                // Line numbers count records read by the parser; a quoted field spanning several
                // physical lines still counts as one.
                var lineNo = 1;
                try
                {
                    while (!csvParser.EndOfData)
                    {
                        ++lineNo;
                        // Read current line fields, pointer moves to the next line.
                        string[] fields = csvParser.ReadFields();

                        // Only the two depths are parsed as numbers; the code and description
                        // fields are kept as raw strings, empty ones included.
                        var fieldGeologicalDescription = new FieldGeologicalDescription
                        {
                            LocationId = fields[fieldIndices["Location ID"]],
                            DepthTop = string.IsNullOrWhiteSpace(fields[fieldIndices["Depth Top"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Depth Top"]], CultureInfo.InvariantCulture),
                            DepthBase = string.IsNullOrWhiteSpace(fields[fieldIndices["Depth Base"]]) ? 0 : Convert.ToDouble(fields[fieldIndices["Depth Base"]], CultureInfo.InvariantCulture),
                            LegendCode = fields[fieldIndices["Legend Code"]],
                            GeologyCode = fields[fieldIndices["Geology Code"]],
                            GeologyCode2 = fields[fieldIndices["Geology Code 2"]],
                            BGSLexicon = fields[fieldIndices["BGS Lexicon"]],
                            Description = fields[fieldIndices["Description"]]
                        };

                        result.Add(fieldGeologicalDescription);
                    }
                }
                catch (Exception e)
                {
                    // Wraps any row failure with the geology file path and the record number,
                    // keeping the cause as the inner exception.
                    throw new Exception("An unknown error occurred on line " + lineNo.ToString("N0") + " while reading data from the following file.\r\n" + filePath, e);
                }
            }

            return result;
        }
    }
}
