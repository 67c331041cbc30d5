/*
 * Reads an AGS text file line by line into typed group rows, converts them to a borehole project
 * and writes that project to the repository. RetrieveAGSDataFromFile walks the GROUP, HEADING,
 * UNIT, TYPE and DATA lines of each group through the nested Record reader. It maps each data row
 * of the recognised groups onto a group object by matching property names to headings through
 * reflection, and SetPropertyFromStringValue parses each field. ImportBoreholesFromAGS runs
 * AGSDataConverter on the result and creates the project if the repository lacks it. It asks the
 * user before updating boreholes that already exist, then validates and inserts through
 * InsertBoreholeData.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.AGS;
using ProjectData = Belretec.Dalretro.Domain.AGS.ProjectData;
using Belretec.Dalretro.Domain.CustomCSV;
using Belretec.Dalretro.DomainPersistence.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    /// <summary>
    /// Its only state is the repository, and the file parsing methods never touch it, so parsing
    /// works on any instance while importing needs the repository-backed one.
    /// </summary>
    public class AGSDataImporter
    {
        /// <summary>
        /// AGMBoringRepository.
        /// </summary>
        private AGMBoringRepository _agmBoringRepos;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AGSDataImporter()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AGSDataImporter(AGMBoringRepository agmBoringRepository)
        {
            // ImportBoreholesFromAGS and InsertBoreholeData dereference this field, so importing
            // requires an instance made with this constructor. The parameterless one suits
            // RetrieveAGSDataFromFile only.
            _agmBoringRepos = agmBoringRepository;
        }

        /// <summary>
        /// Imports the boreholes from an AGS file.
        /// </summary>
        public (bool error, string errorMsg, InsertBoreholeProjectResult importResult) ImportBoreholesFromAGS(Project projectInfo, string agsFilePath)
        {
            //Get AGS data from the file
            var agsData = RetrieveAGSDataFromFile(agsFilePath, out var error);
            // A non-blank error means parsing stopped and agsData is null, so the method has to
            // return before the converter dereferences it. The tuple carries the parser's message
            // unchanged.
            if (!string.IsNullOrWhiteSpace(error))
            {
                return (true, error, null);
            }

            //Convert the AGS data to the AGM data.
            var agsDataConverter = new AGSDataConverter();
            // The conversion reads only its arguments, so the parameterless converter is enough.
            // Every row it produces carries projectInfo.ProjectId.
            var agmBoringsData = agsDataConverter.ConvertAGSDataToAGMData(projectInfo.ProjectId, agsData);
            // The conversion does not set CSCode, so the caller's value is stamped on here before
            // anything is written.
            agmBoringsData.CSCode = projectInfo.CSCode;

            //Create the project if doesn't exist.
            if (_agmBoringRepos.GetProject(projectInfo.ProjectId) == null)
            {
                // The overlap check and the prompt apply only to projects the repository already
                // returns. A newly inserted project goes straight to the borehole insert.
                _agmBoringRepos.InsertProject(
                    projectInfo.ProjectId,
                    projectInfo.ProjectName,
                    projectInfo.ProjectLocation,
                    projectInfo.CSCode);
            }
            else
            {
                //Get the existing boreholes for the project.
                var existingBoreholes = _agmBoringRepos.GetBoreholeLocations(projectInfo.ProjectId);

                //Check for existing boreholes
                if (existingBoreholes.Count > 0)
                {
                    //Get a list of distinct borehole IDs from the existing boreholes
                    var temp = existingBoreholes
                        .GroupBy(o => o.BoringId)
                        .Select(o => o.Key)
                        .ToList();

                    //Create a dictionary using borehole id.
                    var existingBoreholesDict = existingBoreholes.ToDictionary(o => o.BoringId);

                    //Get the boreholes from the AGS file that already exist.
                    //Create a dictionary using borehole id.
                    var boreholesToAddDict = agmBoringsData.Boreholes.GroupBy(o => o.BoringId).ToDictionary(g => g.Key, g => g.First());
                    // Duplicate BoringIds in the file collapse to their first borehole above.
                    // Existing locations must have unique BoringIds, or ToDictionary throws
                    // ArgumentException. boreholesFound is a lazy query, so each Count() call
                    // below re-runs the match.
                    var boreholesFound = boreholesToAddDict.Where(o => existingBoreholesDict.ContainsKey(o.Key)).Select(o => o.Value);

                    // With no shared IDs there is no prompt, and every borehole in the file is
                    // treated as new.
                    if (boreholesFound.Count() > 0)
                    {
                        //Prompt user to see if they want to update the boreholes.
                        //Alert the user.
                        var totalCount = boreholesToAddDict.Count();
                        var updateCount = boreholesFound.Count();
                        // Example: the file holds 12 distinct IDs and 5 of them are stored. The
                        // message reports 12 imported and 5 updated, and because addCount is 7 it
                        // adds the line about 7 new ones.
                        var addCount = totalCount - updateCount;

                        // N0 uses the current culture's group separator and no decimals, so 1234
                        // shows as 1,234 under an English culture.
                        var msg = $"{totalCount.ToString("N0")} boreholes will be imported.\r\n{updateCount.ToString("N0")} boreholes already exist in the database and will be updated.";
                        if (addCount > 0)
                        {
                            msg += $"\r\n{addCount.ToString("N0")} boreholes do not exist in the database and will be added.";
                        }
                        msg += "\r\n\r\nContinue?";
                        // This is a modal Windows Forms dialog, so the method blocks until the
                        // user answers and must run where a message box can be shown.
                        var result = System.Windows.Forms.MessageBox.Show(msg, "Update Existing Boreholes", System.Windows.Forms.MessageBoxButtons.YesNo);
                        // Declining returns the failure flag with a null message and no result,
                        // which lets callers tell a cancel from a parse error. For an existing
                        // project nothing has been written at this point.
                        if (result != System.Windows.Forms.DialogResult.Yes)
                        {
                            //No
                            return (true, null, null);
                        }
                    }
                }
            }

            //Insert the AGM data into the database.
            var result2 = InsertBoreholeData(agmBoringsData);

            // Reached for new projects, for existing projects without overlap, and after a
            // confirmed update.
            return (false, null, result2);
        }

        /// <summary>
        /// Inserts the borehole markup into the database.
        /// </summary>
        private InsertBoreholeProjectResult InsertBoreholeData(BoreholeProject agmProjectData)
        {
            // Validation runs on the converted project rather than the raw AGS rows. It runs
            // before the insert, so the report describes the data about to be written.
            var agsDataValidator = new AGSDataValidator(agmProjectData);
            agsDataValidator.ValidateData();

            var report = agsDataValidator.GenerateReport();

            // Nothing here inspects the report, so the insert proceeds whatever it contains. The
            // report is then attached to the repository's result so the caller receives both
            // together.
            var result = _agmBoringRepos.InsertBoringProject(agmProjectData);
            result.Report = report;
            return result;
        }

        /// <summary>
        /// Retrieves AGSData from a CSV file.
        /// </summary>
        public ProjectData RetrieveAGSDataFromFile(string agsFilePath, out string error)
        {
            // Stays null unless the whole file is read without error and at least one PROJ data
            // row was mapped.
            ProjectData returnVal = null;
            error = null;

            var recordCount = 0;

            var groupCount = 0;

            //AGS file-level group records.
            PROJ pROJData = null;
            // PROJ and TRAN hold one object each because later rows of those groups replace
            // earlier ones. Every other recognised group accumulates rows in file order.
            List<ABBR> aBBRData = new List<ABBR>();
            List<DICT> dICTData = new List<DICT>();
            TRAN tRANData = null;
            List<TYPE> tYPEData = new List<TYPE>();
            List<UNIT> uNITData = new List<UNIT>();
            //AGS DATA-level records
            List<GEOL> gEOLData = new List<GEOL>();
            List<HDPH> hDPHData = new List<HDPH>();
            List<HORN> hORNData = new List<HORN>();
            List<LOCA> lOCAData = new List<LOCA>();
            List<SAMP> sAMPData = new List<SAMP>();
            List<WSTG> wSTGData = new List<WSTG>();

            // The reader is disposed on every exit from the loops, including the error breaks,
            // before the checks below run.
            using (TextReader reader = new StreamReader(agsFilePath))
            {
                Record rec = null;
                var isFirstLine = true;
                // Rule of the loop: rec holds the line about to be examined, or null at end of
                // file. A continue inside this do-while jumps to the while test, so the next pass
                // re-examines the same rec instead of reading a new line. Branches that must move
                // on therefore read before continuing.
                do
                {
                    // The opening line is checked on its own: the file must start with a GROUP
                    // line naming PROJ, otherwise reading stops.
                    if (isFirstLine)
                    {
                        rec = Record.CreateFromTextReader(reader);

                        // An empty file stops here with no error set. The missing PROJ row then
                        // produces the unknown-format message further down.
                        if (rec == null)
                        {
                            break;
                        }
                        // Values is null when the line has fewer than two fields or a first field
                        // that is no record type. Reading stops, and the missing PROJ row is
                        // reported as an unknown format.
                        if (rec.Values == null)
                        {
                            break;
                        }
                        else if (rec.Values.Count == 0)
                        {
                            continue;
                        }
                        else
                        {
                            isFirstLine = false;
                            // Values[0] is the group name because the record-type field was
                            // already removed. On a match rec stays on this GROUP line, so the
                            // code below handles it as the first group.
                            if (rec.DataType == Record.RecordType.Group && rec.Values[0].Equals("PROJ"))
                            {
                                //This is a correctly formatted AGS file.
                            }
                            else if (rec.Values[0].Equals("**PROJ"))
                            {
                                // A first value of **PROJ selects this older-format message.
                                // Reading stops, and the method returns null with it.
                                error = "AGS file format is and older format (not 4.0 or 4.1) and cannot be imported.";
                                break;
                            }
                            else
                            {
                                // Any other opening line gets this message. It ends with a
                                // sample-file path expanded from the PROGRAMDATA environment
                                // variable, and the same text is used when no PROJ row is found.
                                error = "AGS file is an unknown format and cannot be imported." + "\r\n" + "Please refer to the following sample file (included with the application) for an example of the correct AGS format (4.0 or 4.1)." + "\r\n\r\n" + System.Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Autodesk\C3D-GeoTechModeler-2026\SampleData\GM-Sample Project.ags");
                                break;
                            }
                        }
                    }

                    // Blank or unrecognised lines between groups are skipped by reading the next
                    // line. So are DATA lines left over from a group whose header was rejected.
                    if (rec.DataType != Record.RecordType.Group)
                    {
                        rec = Record.CreateFromTextReader(reader);
                        continue;
                    }

                    //Record is a Group definition line.
                    groupCount++;
                    // The group name is captured before rec is overwritten by the HEADING read.
                    string groupId = rec.Values[0];
                    rec = Record.CreateFromTextReader(reader);
                    if (rec == null)
                    {
                        break;
                    }

                    // A group needs HEADING, UNIT and TYPE lines in exactly that order. An
                    // out-of-place line stays in rec, so the outer loop skips it and every line up
                    // to the next GROUP. For example, a group whose HEADING is followed directly
                    // by TYPE loses all its DATA rows.
                    if (rec.DataType != Record.RecordType.Heading)
                    {
                        continue;
                    }

                    recordCount++;
                    List<string> fieldNames = rec.Values;
                    rec = Record.CreateFromTextReader(reader);
                    if (rec == null)
                    {
                        break;
                    }

                    // The UNIT line follows the same rule: without it the group's data rows are
                    // skipped.
                    if (rec.DataType != Record.RecordType.Unit)
                    {
                        continue;
                    }

                    recordCount++;
                    List<string> unitNames = rec.Values;
                    rec = Record.CreateFromTextReader(reader);
                    if (rec == null)
                    {
                        break;
                    }

                    // The same holds for TYPE; DATA lines are collected only after it.
                    if (rec.DataType != Record.RecordType.Type)
                    {
                        continue;
                    }

                    recordCount++;
                    List<string> typeNames = rec.Values;
                    List<List<string>> valueSets = new List<List<string>>();
                    // Gathers consecutive DATA lines. Each row's values stay aligned by position
                    // with fieldNames, and that alignment is what the ConvertTo methods index by.
                    do
                    {
                        rec = Record.CreateFromTextReader(reader);
                        // The first non-DATA line ends the group and is left in rec, so a
                        // following GROUP line is handled on the next outer pass without another
                        // read. A null rec marks end of file, which also ends the outer loop.
                        if (rec == null || rec.DataType != Record.RecordType.Data)
                        {
                            break;
                        }

                        recordCount++;
                        valueSets.Add(rec.Values);
                    }
                    while (rec != null);

                    // A GROUP line with a blank name still has its header and data lines consumed
                    // above, but none of its rows are mapped.
                    if (string.IsNullOrWhiteSpace(groupId))
                    {
                        continue;
                    }
                    foreach (List<string> valueSet in valueSets)
                    {
                        // Group names match exactly and case-sensitively. For PROJ each row
                        // overwrites pROJData, so a group with rows P1 then P2 leaves P2.
                        if (groupId == "PROJ")
                        {
                            pROJData = ConvertToPROJ(fieldNames, valueSet);
                            continue;
                        }
                        if (groupId == "ABBR")
                        {
                            aBBRData.Add(ConvertToABBR(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "DICT")
                        {
                            dICTData.Add(ConvertToDICT(fieldNames, valueSet));
                            continue;
                        }
                        // Like PROJ, the last TRAN row wins.
                        if (groupId == "TRAN")
                        {
                            tRANData = ConvertToTRAN(fieldNames, valueSet);
                            continue;
                        }
                        if (groupId == "TYPE")
                        {
                            tYPEData.Add(ConvertToTYPE(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "UNIT")
                        {
                            uNITData.Add(ConvertToUNIT(fieldNames, valueSet));
                            continue;
                        }
                        // Groups not named in this chain, such as CORE or ISPT, have their lines
                        // read but no rows mapped to objects.
                        if (groupId == "GEOL")
                        {
                            gEOLData.Add(ConvertToGEOL(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "HDPH")
                        {
                            hDPHData.Add(ConvertToHDPH(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "HORN")
                        {
                            hORNData.Add(ConvertToHORN(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "LOCA")
                        {
                            lOCAData.Add(ConvertToLOCA(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "SAMP")
                        {
                            sAMPData.Add(ConvertToSAMP(fieldNames, valueSet));
                            continue;
                        }
                        if (groupId == "WSTG")
                        {
                            wSTGData.Add(ConvertToWSTG(fieldNames, valueSet));
                            continue;
                        }
                    }
                }
                while (rec != null);
            }

            //Check for error
            if (!string.IsNullOrWhiteSpace(error))
            {
                // After an early stop the partly filled lists are dropped, and only the error text
                // reaches the caller.
                return null;
            }

            // Without a PROJ data row the file counts as unknown, even when its opening GROUP line
            // was PROJ. That covers a PROJ group with no DATA rows or with its header lines out of
            // order.
            if (pROJData == null)
            {
                error = "AGS file is an unknown format and cannot be imported." + "\r\n" + "Please refer to the following sample file (included with the application) for an example of the correct AGS format (4.0 or 4.1)." + "\r\n\r\n" + System.Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Autodesk\C3D-GeoTechModeler-2026\SampleData\GM-Sample Project.ags");
                return null;
            }

            returnVal = new ProjectData()
            {
                PROJ_data = pROJData,
                ABBR_data = aBBRData,
                TRAN_data = tRANData,
                LOCA_data = lOCAData,
                HORN_data = hORNData,
                GEOL_data = gEOLData,
                SAMP_data = sAMPData,
                WSTG_data = wSTGData
            };

            return returnVal;
        }

        /// <summary>
        /// Converts one text field into the property's type. Numbers are parsed with the invariant
        /// culture and dates with the current culture. An empty or unparseable value leaves the property at its default, e.g.
        /// null for double? and 0 for double. Every other property type receives the raw string.
        /// </summary>
        private void SetPropertyFromStringValue(object propParent, PropertyInfo prop, string val)
        {
            // AllowThousands with the invariant culture accepts commas as group separators, so
            // "1,250.5" parses as 1250.5. Float accepts signs, surrounding spaces and exponents,
            // so "2.5E1" gives 25.
            if (prop.PropertyType == typeof(double))
            {
                if (double.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double d))
                {
                    prop.SetValue(propParent, d);
                }
            }
            else if (prop.PropertyType == typeof(double?))
            {
                if (double.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double dn))
                {
                    prop.SetValue(propParent, dn);
                }
            }
            else if (prop.PropertyType == typeof(DateTime))
            {
                // DateTime.TryParse uses the current culture, so the same text can parse
                // differently or fail under other regional settings.
                if (DateTime.TryParse(val, out DateTime datetime))
                {
                    prop.SetValue(propParent, datetime);
                }
            }
            else if (prop.PropertyType == typeof(DateTime?))
            {
                if (DateTime.TryParse(val, out DateTime datetimen))
                {
                    prop.SetValue(propParent, datetimen);
                }
            }
            else
            {
                // Any type not matched above, int included, receives the text unchanged through
                // reflection. Such a property must be a string for SetValue to accept it.
                prop.SetValue(propParent, val);
            }
        }

        #region Convert CSV types
        /// <summary>
        /// Builds a PROJ from one data row by reflection: each public property named among the
        /// headings gets the value at that heading's position, converted by
        /// SetPropertyFromStringValue. The methods below follow the same scheme, with differences
        /// noted on each. values needs at least as many entries as fieldNames, or indexing throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private PROJ ConvertToPROJ(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new PROJ();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                // Properties ending in _Data are never filled from a heading, even if a heading
                // carries that name.
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                // Headings with no matching property are ignored, and properties with no heading
                // keep their default. Matching is case-sensitive.
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                // IndexOf returns the first occurrence, so with headings A, B, A the value at
                // position 0 fills property A.
                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// ABBR_HDNG, ABBR_CODE and ABBR_DESC are the fields the converter groups and keys on. A
        /// row whose file lacks one of those headings leaves that property unset.
        /// </summary>
        private ABBR ConvertToABBR(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new ABBR();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Each call builds an independent object, which the caller appends in file order.
        /// </summary>
        private DICT ConvertToDICT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new DICT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);


            }

            return dataRecord;
        }

        /// <summary>
        /// Called for every TRAN data row, but the caller keeps only the object from the last one.
        /// </summary>
        private TRAN ConvertToTRAN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new TRAN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);


            }

            return dataRecord;
        }

        /// <summary>
        /// A TYPE row is filled the same way. Columns the TYPE class has no property for are
        /// ignored.
        /// </summary>
        private TYPE ConvertToTYPE(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new TYPE();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// A UNIT row is filled the same way, aligned by position with its group's headings.
        /// </summary>
        private UNIT ConvertToUNIT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new UNIT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a CORE row under the shared scheme, including the _Data exclusion.
        /// </summary>
        private CORE ConvertToCORE(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new CORE();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a DETL row; string properties receive the field text unchanged.
        /// </summary>
        private DETL ConvertToDETL(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new DETL();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a DPRG row; a numeric property given non-numeric text keeps its default.
        /// </summary>
        private DPRG ConvertToDPRG(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new DPRG();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }
        /// <summary>
        /// Fills a DREM row; each property reads only its own column, so the order properties are
        /// visited in does not change the result.
        /// </summary>
        private DREM ConvertToDREM(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new DREM();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a FRAC row; a nullable number stays null when its cell is blank.
        /// </summary>
        private FRAC ConvertToFRAC(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new FRAC();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a GCHM row under the shared scheme.
        /// </summary>
        private GCHM ConvertToGCHM(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new GCHM();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// String columns keep their raw text here. Any use of the ABBR lookup happens later in the
        /// DbStratum constructor, which receives it alongside each GEOL row.
        /// </summary>
        private GEOL ConvertToGEOL(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new GEOL();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Unlike its neighbours this method has no _Data exclusion, so any property whose name
        /// matches a heading is filled, whatever its suffix.
        /// </summary>
        private GRAG ConvertToGRAG(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new GRAG();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        private GRAT ConvertToGRAT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new GRAT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Each call builds a new HDPH that the caller appends to its list.
        /// </summary>
        private HDPH ConvertToHDPH(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new HDPH();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Unlike the others, this method reads values only at the positions of matched headings.
        /// It then fills in a default inclination afterwards.
        /// </summary>
        private HORN ConvertToHORN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new HORN();

            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);


            }

            // A missing heading, blank cell or unparseable text leaves HORN_INCL null, and it
            // becomes 90. The converter stores it with HORN_ORNT per location, so a row giving
            // only an orientation still yields an inclination of 90.
            if (dataRecord.HORN_INCL == null)
            {
                dataRecord.HORN_INCL = 90;
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an ISPT row under the shared scheme.
        /// </summary>
        private ISPT ConvertToISPT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new ISPT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LDEN row; a non-nullable double keeps 0 when its text does not parse.
        /// </summary>
        private LDEN ConvertToLDEN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LDEN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LLIN row under the shared scheme.
        /// </summary>
        private LLIN ConvertToLLIN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LLIN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LLPL row; thousands separators in numeric text are accepted.
        /// </summary>
        private LLPL ConvertToLLPL(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LLPL();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LNMC row under the shared scheme.
        /// </summary>
        private LNMC ConvertToLNMC(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LNMC();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// LOCA_NATE, LOCA_NATN, LOCA_LOCX and LOCA_LOCY are read as nullable numbers, so a blank
        /// cell stays null. The converter counts those nulls to decide whether local coordinates
        /// replace national ones.
        /// </summary>
        private LOCA ConvertToLOCA(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LOCA();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LPDN row under the shared scheme.
        /// </summary>
        private LPDN ConvertToLPDN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LPDN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LPEN row; date properties parse with the current culture.
        /// </summary>
        private LPEN ConvertToLPEN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LPEN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LSLT row under the shared scheme.
        /// </summary>
        private LSLT ConvertToLSLT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LSLT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an LVAN row under the shared scheme.
        /// </summary>
        private LVAN ConvertToLVAN(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new LVAN();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a MOND row; a heading repeated in the file resolves to its first column.
        /// </summary>
        private MOND ConvertToMOND(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new MOND();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a MONG row under the shared scheme.
        /// </summary>
        private MONG ConvertToMONG(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new MONG();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a PTIM row under the shared scheme.
        /// </summary>
        private PTIM ConvertToPTIM(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new PTIM();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// The converter builds each sample straight from this object without any lookup, so what
        /// is filled here is what reaches DbSample.
        /// </summary>
        private SAMP ConvertToSAMP(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new SAMP();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an SCPG row under the shared scheme.
        /// </summary>
        private SCPG ConvertToSCPG(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new SCPG();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills an SCPT row under the shared scheme.
        /// </summary>
        private SCPT ConvertToSCPT(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new SCPT();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// Fills a WSTD row under the shared scheme.
        /// </summary>
        private WSTD ConvertToWSTD(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new WSTD();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }
            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }

        /// <summary>
        /// A blank or unparseable WSTG_DPTH stays null. The converter then ignores that row when
        /// picking the shallowest strike for each location.
        /// </summary>
        private WSTG ConvertToWSTG(List<string> fieldNames, List<string> values)
        {
            var dataRecord = new WSTG();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                var name = fieldNames[i];
                var val = values[i];
            }

            //Get all properties of the CSV type object.
            var fileObjProps = dataRecord.GetType().GetProperties();
            foreach (var prop in fileObjProps)
            {
                if (prop.Name.EndsWith("_Data"))
                {
                    continue;
                }
                if (!fieldNames.Contains(prop.Name))
                {
                    continue;
                }

                var val = values[fieldNames.IndexOf(prop.Name)];
                SetPropertyFromStringValue(dataRecord, prop, val);
            }

            return dataRecord;
        }
        #endregion

        /// <summary>
        /// A single line of an AGS file.
        /// </summary>
        private class Record
        {
            /// <summary>
            /// The kind of line (first value of the line).
            /// </summary>
            public RecordType DataType { get; set; }

            /// <summary>
            /// The values of the line without the leading line kind.
            /// </summary>
            public List<string> Values { get; set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            private Record()
            {
            }

            /// <summary>
            /// Reads the next line from the reader and creates a record from it.
            /// </summary>
            public static Record CreateFromTextReader(TextReader reader)
            {
                // Returns null only at end of input. Any other line, even a blank one, yields a
                // record, which is why callers use null to stop.
                var line = reader.ReadLine();
                if (line == null)
                {
                    return null;
                }

                // Starts as Unknown with null Values. It keeps that state for lines with fewer
                // than two fields or an unrecognised first field.
                var record = new Record() { DataType = RecordType.Unknown };
                // Fields are split on commas, with the double quote passed as the quote character.
                var parts = CSVSplitter.SplitText(line, ",", "\"", true, true);
                if (parts == null || parts.Count < 2)
                {
                    return record;
                }

                // The ignoreCase flag makes GROUP, Group and group parse alike. Enum.TryParse also
                // accepts numeric text, so a first field of 5 is read as Data.
                if (Enum.TryParse(parts[0], true, out RecordType recordType))
                {
                    record.DataType = recordType;
                    // Dropping the type field makes Values[0] the first real field, for example
                    // the group name on a GROUP line.
                    parts.Remove(parts.First());
                    record.Values = parts;
                }

                return record;
            }

            /// <summary>
            /// The names are matched against the first field of each line. Unknown is the starting
            /// value and stays on lines that could not be classified.
            /// </summary>
            public enum RecordType
            {
                Unknown = 0,
                Group = 1,
                Heading = 2,
                Unit = 3,
                Type = 4,
                Data = 5
            }
        }

    }
}
