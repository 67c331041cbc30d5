/*
 * Tests the hatch style configuration: loading a TOML-like file into a case-insensitive lookup
 * plus a separate default style, saving it with a backup copy, refusing to save after a parse
 * error, and giving new geology names the next unused generated colours. Each test works in its
 * own temporary folder, which is created by a field initializer and deleted with its contents in
 * Dispose.
 */
using Autodesk.AutoCAD.Colors;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;
using Xunit;
using Color = Autodesk.AutoCAD.Colors.Color;

namespace Belretec.Dalretro.Tests.CadServices;

public class GeologyHatchStyleConfigurationTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so a random folder name keeps tests from sharing a
    /// config file.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    private string ConfigPath => Path.Combine(_dir, "GeologyHatchStyle.config");

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void LoadFromFile_ReadsStyles_SaveKeepsTopLevelKeysAndBacksUp()
    {
        // The MADE GROUND entry is quoted, names a pattern that does not exist, and has a short
        // list with an unreadable scale "x". The test expects it to load without an error, with
        // scale 1.0, angle 0.0 and an empty colour string.
        const string original = "MatchGeologyInDescendingOrderAsShownBelow = \"true\"\n\n[HatchStyles]\n"
            + "Default = [\"SOLID\", \"\", \"1.0000\", \"0.0000\", \"8\", \"\"]\n"
            + "clay = [\"ANSI31\", \"\", \"0.5\", \"45\", \"255,0,0\", \"7\"]\n\"MADE GROUND\" = [\"NOPE\", \"\", \"x\"]\n";
        File.WriteAllText(ConfigPath, original);
        var (_, service, _) = DocumentServiceTests.Open();
        var config = new GeologyHatchStyleConfiguration(service, ConfigPath);
        config.LoadFromFile(true);

        Assert.Empty(config.Errors);
        Assert.True(config.MatchGeologyInDescendingOrderAsShownTomlFile);
        Assert.Equal(("SOLID", (short)8), (config.DefaultHatchStyle.HatchPattern, config.DefaultHatchStyle.HatchColor.ColorIndex));
        // The Default entry is held in DefaultHatchStyle rather than in the lookup, so only clay
        // and MADE GROUND are counted.
        Assert.Equal(2, config.HatchStyleLookup.Count);
        // The lookup ignores case: "CLAY" finds the entry written as clay, and "made ground" finds
        // MADE GROUND.
        var clay = config.HatchStyleLookup["CLAY"];
        Assert.Equal(("ANSI31", 0.5, 45.0, "255,0,0", "7", true), (clay.HatchPattern, clay.HatchScale, clay.Angle, clay.GetHatchColorString(), clay.GetBackgroundColorString(), clay.HatchPatternExists));
        var madeGround = config.HatchStyleLookup["made ground"];
        Assert.Equal((false, (double?)1.0, (double?)0.0, ""), (madeGround.HatchPatternExists, madeGround.HatchScale, madeGround.Angle, madeGround.GetHatchColorString()));

        config.AddHatchStyle(new GeologyHatchStyle { GeologyCode = "SAND", HatchColor = Color.FromColorIndex(ColorMethod.ByAci, 40) });
        config.Save();

        // Save copies the existing file to the "- Backup" name before writing, so the backup holds
        // exactly the text written at the start.
        Assert.Equal(original, File.ReadAllText(Path.Combine(_dir, "GeologyHatchStyle - Backup.config")));
        var reread = new GeologyHatchStyleConfiguration(service, ConfigPath);
        reread.LoadFromFile(false);
        Assert.True(reread.MatchGeologyInDescendingOrderAsShownTomlFile);
        // Keys keep the case they were written in. An ordinal sort puts upper-case before
        // lower-case, so clay comes last.
        Assert.Equal(new[] { "MADE GROUND", "SAND", "clay" }, reread.HatchStyleLookup.Keys.OrderBy(k => k, StringComparer.Ordinal));
        clay = reread.HatchStyleLookup["clay"];
        Assert.Equal((0.5, 45.0, "255,0,0", "7"), (clay.HatchScale, clay.Angle, clay.GetHatchColorString(), clay.GetBackgroundColorString()));
        // SAND was added without a pattern and comes back as SOLID, with its ACI colour 40 written
        // as "40".
        Assert.Equal(("SOLID", "40"), (reread.HatchStyleLookup["SAND"].HatchPattern, reread.HatchStyleLookup["SAND"].GetHatchColorString()));
    }

    [Fact]
    public void LoadFromFile_ParseErrorIsReportedAndBlocksSave_MissingDefaultIsSolidColour8()
    {
        // The list is never closed, so the file cannot be parsed.
        File.WriteAllText(ConfigPath, "[HatchStyles]\nCLAY = [\"SOLID\"\n");
        var config = new GeologyHatchStyleConfiguration(null, ConfigPath);
        config.LoadFromFile(false);
        Assert.NotEmpty(config.Errors);
        Assert.Contains(ConfigPath, config.GetErrorMessage());
        config.Save();
        // Save after a load error leaves the file exactly as it was.
        Assert.Equal("[HatchStyles]\nCLAY = [\"SOLID\"\n", File.ReadAllText(ConfigPath));

        File.WriteAllText(ConfigPath, "[HatchStyles]\nCLAY = [\"ANSI31\"]\n");
        config.LoadFromFile(false);
        Assert.Empty(config.Errors);
        // Reloading on the same instance clears the earlier errors. With no Default entry, the
        // default style is SOLID at scale 1.0 with colour index 8.
        Assert.Equal(("SOLID", 1.0, (short)8), (config.DefaultHatchStyle.HatchPattern, config.DefaultHatchStyle.HatchScale, config.DefaultHatchStyle.HatchColor.ColorIndex));
    }

    [Fact]
    public void GenerateHatchStylesForGeologyNames_GivesNewNamesTheNextUnusedColours()
    {
        var config = new GeologyHatchStyleConfiguration(null, ConfigPath);
        var colors = config.GenerateHatchStyleColors();
        var clay = new GeologyHatchStyle { GeologyCode = "CLAY", HatchColor = colors[0] };
        var lookup = new Dictionary<string, GeologyHatchStyle>(StringComparer.OrdinalIgnoreCase) { ["CLAY"] = clay };

        // "clay" matches the existing CLAY entry, so that style is kept. SILT and PEAT take
        // colours[1] and colours[2], the first ones not used by clay.
        config.GenerateHatchStylesForGeologyNames(lookup, colors, new[] { "clay", "SILT", "PEAT" });

        // Generating styles draws colours from the list without changing its size of 64.
        Assert.Equal(64, colors.Count);
        Assert.Same(clay, lookup["clay"]);
        Assert.Same(colors[1], lookup["SILT"].HatchColor);
        Assert.Same(colors[2], lookup["PEAT"].HatchColor);
    }
}
