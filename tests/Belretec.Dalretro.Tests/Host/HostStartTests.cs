/*
 * Starts the host from the repository's build script and pipes it a command script that turns
 * debug logging on and then off. It then checks the database and log file created under a
 * temporary PROGRAMDATA, and the lines the host printed about them.
 */
using System.Diagnostics;
using Xunit;

namespace Belretec.Dalretro.Tests.Host;

public class HostStartTests : IDisposable
{
    /// <summary>
    /// Five levels above the test binaries is taken as the repository root, where build.sh is run.
    /// </summary>
    private static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
    private readonly string _programData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose() => Directory.Delete(_programData, true);

    // The README's start command with a command script on standard input: logging on, then off.
    [Fact]
    public void Start_DebugLoggingOnThenOff_PrintsTheLogFileItCreated()
    {
        var start = new ProcessStartInfo("bash", "build.sh start")
        {
            WorkingDirectory = RepoRoot,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        // Redirecting PROGRAMDATA makes the host create its data folder inside the temporary
        // folder that Dispose deletes.
        start.EnvironmentVariables["PROGRAMDATA"] = _programData;
        string output;
        using (var host = Process.Start(start))
        {
            host.StandardInput.Write("GM_DebugLogging_On\nGM_DebugLogging_Off\nQUIT\n");
            host.StandardInput.Close();
            // Output is read asynchronously before waiting, so a full pipe cannot stall the host
            // before it exits.
            var read = host.StandardOutput.ReadToEndAsync();
            Assert.True(host.WaitForExit(120000), "the host did not end");
            output = read.Result;
            Assert.True(host.ExitCode == 0, output);
        }

        var data = Path.Combine(_programData, "Autodesk", "C3D-GeoTechModeler-2026");
        Assert.True(File.Exists(Path.Combine(data, "Database", "GeotechnicalModeler.db")));
        var lines = output.Split('\n').Select(l => l.Trim()).ToList();
        var on = lines.IndexOf("Geotechnical Modeler Debug Logging is ON.");
        var off = lines.IndexOf("Geotechnical Modeler Debug Logging is OFF.");
        Assert.True(on >= 0 && off > on, output);
        Assert.Equal("Logging file location...", lines[on + 1]);
        var log = Assert.Single(Directory.GetFiles(data, "DebugLog_*.txt"));
        // Backslashes in the printed path are turned into slashes so it compares equal to the path
        // found on disk.
        Assert.Equal(log, lines[on + 2].Replace('\\', '/'));
        Assert.Contains("Logging started", File.ReadAllText(log));
        Assert.Equal("Logging file location...", lines[off + 1]);
    }
}
