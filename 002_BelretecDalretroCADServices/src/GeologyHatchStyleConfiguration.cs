/*
 * Loads geology hatch styles from a TOML file, holds them in a case-insensitive lookup plus a
 * separate default style, and writes them back. LoadFromFile parses the file, keeps the parsed
 * syntax tree in _document, records parser diagnostics in Errors and Warnings, and turns each
 * entry of the HatchStyles table into a GeologyHatchStyle. The save methods rewrite that same
 * tree, so LoadFromFile must run before any of them, and they do nothing while Errors is
 * non-empty. GenerateHatchStylesForGeologyNames adds new styles whose colours come from a fixed
 * colour-book list built by GenerateHatchStyleColors.
 */
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tomlyn;
using Tomlyn.Model;
using Tomlyn.Syntax;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices;

public class GeologyHatchStyleConfiguration
{
    public string ConfigFilePath { get; set; }

    public GeologyHatchStyle DefaultHatchStyle { get; set; }

    /// <summary>
    /// Keyed by geology code without regard to case; the entry named exactly Default is held in
    /// DefaultHatchStyle instead of here.
    /// </summary>
    public Dictionary<string, GeologyHatchStyle> HatchStyleLookup = new Dictionary<string, GeologyHatchStyle>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Filled by LoadFromFile from TOML parser errors; while it has entries, loading stops early
    /// and every save method returns without writing.
    /// </summary>
    public List<GeologyHatchStyleConfigurationError> Errors = new List<GeologyHatchStyleConfigurationError>();
    public List<GeologyHatchStyleConfigurationError> Warnings = new List<GeologyHatchStyleConfigurationError>();

    /// <summary>
    /// Set from the top-level key MatchGeologyInDescendingOrderAsShownBelow; when that key is
    /// absent or not parsable as a boolean, the value from any earlier load is kept.
    /// </summary>
    public bool MatchGeologyInDescendingOrderAsShownTomlFile { get; set; }

    private static string _hatchStyleTableName = "HatchStyles";

    private AcadDocumentService _docService;
    /// <summary>
    /// Parsed syntax tree from the last LoadFromFile; SaveToFile edits and writes this tree, so
    /// other content of the file, such as top-level keys, is written back with the hatch styles.
    /// </summary>
    private DocumentSyntax _document;

    public GeologyHatchStyleConfiguration(AcadDocumentService docService, string tomlFilePath)
    {
        _docService = docService;
        ConfigFilePath = tomlFilePath;
    }

    /// <summary>
    /// Returns an empty string when there are no errors; otherwise a header naming ConfigFilePath,
    /// then one line per error as Location, a padded bar, then Message. GetWarningMessage builds
    /// the same text from Warnings.
    /// </summary>
    public string GetErrorMessage()
    {
        string error = "";
        if (Errors.Count > 0)
        {
            error = $"The following errors were found in the configuration file found at the following location.\r\n{ConfigFilePath}\r\n\r\n";
            error += string.Join("\r\n", Errors.Select(o => o.Location + "    |    " + o.Message));
        }

        return error;
    }

    public string GetWarningMessage()
    {
        string warning = "";
        if (Warnings.Count > 0)
        {
            warning = $"The following warnings were found in the configuration file found at the following location.\r\n{ConfigFilePath}\r\n\r\n";
            warning += string.Join("\r\n", Warnings.Select(o => o.Location + "    |    " + o.Message));
            return warning;
        }
        return warning;
    }

    /// <summary>
    /// Resets all loaded state first, so calling it again replaces earlier results rather than
    /// merging with them.
    /// </summary>
    public void LoadFromFile(bool validateHatchPatternsAndBlockDefinitions)
    {
        Warnings.Clear();
        Errors.Clear();
        HatchStyleLookup.Clear();
        DefaultHatchStyle = null;

        // Content must be encoded as UTF8 as required by toml
        string configContent = File.ReadAllText(ConfigFilePath);

        _document = Toml.Parse(configContent);

        if (_document.HasErrors)
        {
            // The lists are replaced with new instances here, so references to Errors or Warnings
            // taken before the call do not see these results.
            Errors = _document.Diagnostics.Where(o => o.Kind == DiagnosticMessageKind.Error)
                                          .Select(o => new GeologyHatchStyleConfigurationError()
                                          {
                                              Location = o.Span.ToString(),
                                              Type = o.Kind.ToString(),
                                              Message = o.Message
                                          })
                                          .ToList();

            Warnings = _document.Diagnostics.Where(o => o.Kind == DiagnosticMessageKind.Warning)
                                          .Select(o => new GeologyHatchStyleConfigurationError()
                                          {
                                              Location = o.Span.ToString(),
                                              Type = o.Kind.ToString(),
                                              Message = o.Message
                                          })
                                          .ToList();
        }

        // On parse errors the method returns here, so HatchStyleLookup stays empty and
        // DefaultHatchStyle stays null rather than getting the SOLID fallback below.
        if (Errors.Count > 0)
            return;

        var model = Toml.ToModel(_document);

        // The value is converted to text first, so both a string and a TOML boolean literal are
        // accepted.
        if (model.ContainsKey("MatchGeologyInDescendingOrderAsShownBelow") && bool.TryParse(Convert.ToString(model["MatchGeologyInDescendingOrderAsShownBelow"]), out bool configValue))
        {
            MatchGeologyInDescendingOrderAsShownTomlFile = configValue;
        }

        if (model.ContainsKey(_hatchStyleTableName))
        {
            TomlTable hatchStyles = model[_hatchStyleTableName] as TomlTable;

            // If the key is shorter than another key, it will cause a coincidence with the larger hatch style key.
            // To make sure we get the exact constinence, order the hatch styles by key length, and match them starting with the largest.
            var keysOrderedByDescendingLength = hatchStyles.Keys.OrderByDescending(o => o.Length).ToList();

            foreach (var key in keysOrderedByDescendingLength)
            {
                // key = GeologyCode

                TomlArray values = (TomlArray)hatchStyles[key];

                var hatchStyle = new GeologyHatchStyle()
                {
                    GeologyCode = key.Trim()
                };

                // Parse tokens.
                int i = 0;

                // Trailing elements may be omitted and leave their properties unset; for example
                // ["ANSI31", "", "2.5"] gives pattern ANSI31, an empty block name, scale 2.5 and
                // no angle or colours.
                if (values.Count > i)
                {
                    hatchStyle.HatchPattern = ((string)values[i]).Trim();
                }
                i++;

                if (values.Count > i)
                {
                    hatchStyle.BlockName = ((string)values[i]).Trim();
                }
                i++;

                if (values.Count > i)
                {
                    // A value that does not parse as a number under the current culture, including
                    // an empty string, leaves HatchScale unset rather than failing the load.
                    if (double.TryParse((string)values[i], out double hatchScale))
                        hatchStyle.HatchScale = hatchScale;
                }
                i++;

                if (values.Count > i)
                {
                    if (double.TryParse((string)values[i], out double angle))
                        hatchStyle.Angle = angle;
                }
                i++;

                if (values.Count > i)
                {
                    string hatchColor = (string)values[i];
                    hatchStyle.HatchColor = GeologyHatchStyle.GetColorFromString(hatchColor);
                }
                i++;

                if (values.Count > i)
                {
                    string backgroundColor = (string)values[i];
                    hatchStyle.BackgroundColor = GeologyHatchStyle.GetColorFromString(backgroundColor);
                }

                // The comparison with Default is case-sensitive, so a key such as default is
                // stored in the lookup; Add throws if two keys differ only in case, because the
                // lookup ignores case.
                if (key == "Default")
                {
                    DefaultHatchStyle = hatchStyle;
                }
                else
                {
                    HatchStyleLookup.Add(key, hatchStyle);
                }
            }

            if (validateHatchPatternsAndBlockDefinitions)
            {
                // Validate that hatch patterns and block definitions are available.
                ValidatePatternsAndBlocks();
            }
        }

        // Used when the file has no Default entry or no HatchStyles table: solid fill, scale 1,
        // AutoCAD colour index 8.
        if (DefaultHatchStyle == null)
        {
            // Default not specified, create a default one.
            var defaultHatchStyle = new GeologyHatchStyle()
            {
                HatchPattern = "SOLID",
                HatchScale = 1,
                HatchColor = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 8)
            };

            DefaultHatchStyle = defaultHatchStyle;
        }
    }

    /// <summary>
    /// Copies each field into the existing instance instead of replacing it, so any object already
    /// holding that instance sees the new values, and the existing GeologyCode is kept. Unknown
    /// codes are added as given.
    /// </summary>
    public void AddHatchStyle(GeologyHatchStyle newHatchStyle)
    {
        var code = newHatchStyle.GeologyCode;

        if (HatchStyleLookup.TryGetValue(code, out GeologyHatchStyle exisitingHatchStyle))
        {
            exisitingHatchStyle.HatchPattern = newHatchStyle.HatchPattern;
            exisitingHatchStyle.BlockName = newHatchStyle.BlockName;
            exisitingHatchStyle.HatchScale = newHatchStyle.HatchScale;
            exisitingHatchStyle.Angle = newHatchStyle.Angle;
            exisitingHatchStyle.HatchColor = newHatchStyle.HatchColor;
            exisitingHatchStyle.BackgroundColor = newHatchStyle.BackgroundColor;
        }
        else
        {
            HatchStyleLookup.Add(code, newHatchStyle);
        }
    }

    public void Save()
    {
        // Writes the lookup's entries; DefaultHatchStyle is held outside the lookup and so is not
        // among them.
        SaveToFile(HatchStyleLookup.Values.ToList(), ConfigFilePath, createBackup: true);
    }

    public void SaveEditorChanges(List<GeologyHatchStyle> hatchStylesToSave)
    {
        // The given list replaces the whole HatchStyles table, so styles left out of it are
        // removed from the file.
        SaveToFile(hatchStylesToSave, ConfigFilePath, createBackup: true);
    }

    public void Export(List<GeologyHatchStyle> hatchStylesToSave, string exportfilePath)
    {
        SaveToFile(hatchStylesToSave, exportfilePath, createBackup: false);
    }

    /// <summary>
    /// Rewrites the parsed document with one HatchStyles entry per style and writes it to
    /// saveFilePath. On failure the target is deleted, restored from the backup when one was made,
    /// and the exception is rethrown.
    /// </summary>
    private void SaveToFile(List<GeologyHatchStyle> hatchStylesToSave, string saveFilePath, bool createBackup)
    {
        if (Errors.Count > 0)
            return;

        // When saving from editing, hatchStylesToSave != HatchStyleLookup.Records

        // If hatchStylesToSave contains a duplicate, last() will be the entry saved in the toml file.

        string backupFilePath = saveFilePath.Replace("GeologyHatchStyle.config", "GeologyHatchStyle - Backup.config");

        // The backup path is the save path with the file name GeologyHatchStyle.config swapped for
        // its Backup variant; any failure while copying it is ignored and the save still proceeds.
        if (createBackup)
        {
            // If the file is locked or deleted, not really a big deal.
            try
            {
                File.Delete(backupFilePath);
                File.Copy(saveFilePath, backupFilePath);
            }
            catch { }
        }

        // Clear existing HatchStyles
        try
        {
            // Only the first table is removed before a new HatchStyles table is appended, which
            // assumes the hatch styles are the document's first table; top-level keys are not
            // tables and are written back as parsed.
            if (_document.Tables.Count() > 0)
                _document.Tables.RemoveChildAt(0);

            // Order the geology codes and write back out to the toml file..
            var hatchStyles = hatchStylesToSave.OrderBy(o => o.GeologyCode);

            // This doesn't delete the table heading when the host table is empty.
            TableSyntax hatchStylesTable = new TableSyntax(_hatchStyleTableName);
            _document.Tables.Add(hatchStylesTable);

            foreach (var hatchStyle in hatchStyles)
            {
                string hatchPattern = hatchStyle.HatchPattern ?? "";
                string block = hatchStyle.BlockName ?? "";
                // Scale and angle are written with four decimals, for example 2.5 as 2.5000, and
                // an unset value as an empty string, which LoadFromFile reads back as unset.
                string hatchScale = hatchStyle.HatchScale == null ? "" : hatchStyle.HatchScale.Value.ToString("0.0000");
                string angle = hatchStyle.Angle == null ? "" : hatchStyle.Angle.Value.ToString("0.0000");
                string hatchColor = hatchStyle.GetHatchColorString();
                string backgroundColor = hatchStyle.GetBackgroundColorString();

                // Each style becomes a key with an array of six strings, in the same positional
                // order and string type that LoadFromFile expects.
                hatchStylesTable.Items.Add(hatchStyle.GeologyCode, new string[]
                {
                            hatchPattern,
                            block,
                            hatchScale,
                            angle,
                            hatchColor,
                            backgroundColor
                });
            }

            // Save
            using (var writer = new StreamWriter(saveFilePath))
            {
                _document.WriteTo(writer);
            }
        }
        catch (Exception)
        {
            // If the file is locked or other error delete what's there and restore from the backup.
            try
            {
                // Export makes no backup, so a failed export leaves no file at the target path.
                File.Delete(saveFilePath);

                if(createBackup)
                    File.Copy(backupFilePath, saveFilePath);
            }
            catch { }

            throw;
        }
    }

    /// <summary>
    /// Marks styles whose pattern or block name is found in the current drawing. The flags are only
    /// ever set to true here, never cleared, and RenderByHatchPattern skips styles whose pattern
    /// flag is not set.
    /// </summary>
    private void ValidatePatternsAndBlocks()
    {
        var availablePatterns = _docService.GetHatchPatterns();
        var availableBlocks = _docService.GetBlockDefinitions();

        foreach (var hatchStyle in HatchStyleLookup.Values.Append(DefaultHatchStyle).Where(o => o != null))
        {
            if (!string.IsNullOrWhiteSpace(hatchStyle.HatchPattern) && availablePatterns.Contains(hatchStyle.HatchPattern))
            {
                hatchStyle.HatchPatternExists = true;
            }

            if (!string.IsNullOrWhiteSpace(hatchStyle.BlockName) && availableBlocks.ContainsKey(hatchStyle.BlockName))
            {
                hatchStyle.BlockDefinitionExists = true;
            }
        }
    }

    public void LoadBlockDefinition(string blockName, string customBlockDefinitionsPath)
    {
        // Load block definition with custom blocks.
        string path = Path.Combine(customBlockDefinitionsPath, blockName + ".dwg");
        // Loads the block definition from a drawing named after the block in the given folder; for
        // block Sand the path is that folder joined with Sand.dwg.
        _docService.GetFileBasedBlockDefFromFilePathandName(path, OpenMode.ForRead);
    }

    public List<Autodesk.AutoCAD.Colors.Color> GenerateHatchStyleColors()
    {
        List<Autodesk.AutoCAD.Colors.Color> colors = new List<Autodesk.AutoCAD.Colors.Color>();

        // Steps from 2001 to 2631 in tens, giving 64 colour chips taken from the named colour
        // book.
        for (int i = 2001; i < 2638; i = i + 10)
        {
            var color = Autodesk.AutoCAD.Colors.Color.FromNames($"DIC {i}", "DIC COLOR GUIDE(R) PART II");
            colors.Add(color);
        }

        // Reversed so the list starts at chip 2631 and ends at 2001;
        // GenerateHatchStylesForGeologyNames hands out colours from the front.
        colors.Reverse();

        return colors;
    }

    /// <summary>
    /// Adds a style with only a code and a hatch colour for each name not yet in hatchStyleLookup,
    /// preferring colours not used by existing styles among the given names. Colours of lookup
    /// entries whose names are not in geologyNames are not counted as used.
    /// </summary>
    public void GenerateHatchStylesForGeologyNames(Dictionary<string, GeologyHatchStyle> hatchStyleLookup, List<Autodesk.AutoCAD.Colors.Color> standardHatchColors, IEnumerable<string> geologyNames)
    {
        // The existing styles among the given names. They are used to
        // skip those names and to collect colours already in use.
        var existingHatchStyles = new Dictionary<string, GeologyHatchStyle>(StringComparer.OrdinalIgnoreCase);

        // De-dupe geology names.
        foreach (var geologyName in geologyNames)
        {
            if (!existingHatchStyles.ContainsKey(geologyName) && hatchStyleLookup.TryGetValue(geologyName, out GeologyHatchStyle hatchStyle))
            {
                existingHatchStyles.Add(hatchStyle.GeologyCode, hatchStyle);
            }
        }

        List<string> existingColors = new List<string>();
        foreach (var item in existingHatchStyles)
        {
            var hatchStyle = item.Value;
            if (hatchStyle.HatchColor != null)
            {
                var color = hatchStyle.HatchColor;
                // Colours are compared as "R,G,B" text, so pure red is "255,0,0"; the candidate
                // text built from Red, Green and Blue below uses the same form.
                string fromString = color.ColorValue.R.ToString() + "," + color.ColorValue.G.ToString() + "," + color.ColorValue.B.ToString();
                existingColors.Add(fromString);
            }
        }

        // Get the next available indexes.
        int index1 = 0;
        // index1 marks where the search for an unused colour resumes; index2 walks the list again
        // from its start once no unused colour remains. Both restart at zero on each call.
        int index2 = 0;

        // Iterate over the geology linework.
        foreach (var geologyName in geologyNames)
        {
            // Also skips a name repeated in geologyNames, since its first occurrence has been
            // added to the lookup by then.
            if (existingHatchStyles.ContainsKey(geologyName) || hatchStyleLookup.ContainsKey(geologyName))
            {
                // Hatch style already exists for this geology name.
                continue;
            }

            GeologyHatchStyle hatchStyle = null;

            // Try to assign the next available standard color to the geology name.
            for (int i = index1; i < standardHatchColors.Count; i++)
            {
                var curColor = standardHatchColors[i];
                var fromString = $"{curColor.Red},{curColor.Green},{curColor.Blue}";
                var existingColor = existingColors.Contains(fromString);

                if (!existingColor)
                {
                    // The next name searches only after this position, so colours before it are
                    // not revisited.
                    index1 = i + 1;

                    existingColors.Add(fromString);

                    hatchStyle = new GeologyHatchStyle()
                    {
                        GeologyCode = geologyName,
                        HatchColor = curColor
                    };

                    // Stop searching for a standard color.
                    break;
                }
            }

            // A hatch style could not be generated with a unique right color from DIC part 2 color chips.
            if (hatchStyle == null)
            {
                // Get and increment the second standard color index and create a hatch style with the next color from the list.
                Autodesk.AutoCAD.Colors.Color color = standardHatchColors[index2];
                // With 64 colours, once all are used, the next names receive colours 0, 1, 2 and
                // so on, repeating colours already given out.
                hatchStyle = new GeologyHatchStyle()
                {
                    GeologyCode = geologyName,
                    HatchColor = color
                };

                index2++;

                // Standard color list exhausted.
                if (index2 == standardHatchColors.Count)
                {
                    index2 = 0;
                }
            }

            // The lookup is shared; names already in it are skipped above.
            if (hatchStyle != null)
                hatchStyleLookup.Add(hatchStyle.GeologyCode, hatchStyle);
        }
    }
}
