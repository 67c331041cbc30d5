/*
 * Base class for database tests. Each instance builds GeotechnicalModeler.db in its own temporary
 * folder by running the schema script from the output Data folder, then gives the derived tests
 * the connection string and a repository over that file. Dispose deletes the folder.
 */
using System.Data.SQLite;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Dapper;

namespace Belretec.Dalretro.Tests.Persistence;

/// <summary>
/// A fresh GeotechnicalModeler.db, created from the shipped schema in a temporary folder, and a
/// repository pointed at it.
/// </summary>
public abstract class TestDatabase : IDisposable
{
    /// <summary>
    /// Only AGMConnectionString is set, because the repository is the only thing built from this
    /// configuration.
    /// </summary>
    protected sealed class Config : IApplicationConfig
    {
        public string StyleTemplateDrawingPathImperial { get; set; }
        public string StyleTemplateDrawingPathMetric { get; set; }
        public string GeologyHatchStyleConfigurationPath { get; set; }
        public string LithologicPatternFilesPath { get; set; }
        public string AGMConnectionString { get; set; }
        public string DebugLogFilePath { get; set; }
    }

    protected static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "dalretro-" + Guid.NewGuid().ToString("N"));
    protected readonly string ConnectionString;
    protected readonly AGMBoringRepository Repository;

    protected TestDatabase()
    {
        Directory.CreateDirectory(_dir);
        // The file does not exist yet; SQLite creates it when Dapper opens the connection to run
        // the schema script.
        ConnectionString = $"Data Source={Path.Combine(_dir, "GeotechnicalModeler.db")};Version=3;";
        using (var c = new SQLiteConnection(ConnectionString))
        {
            c.Execute(File.ReadAllText(Path.Combine(DataDir, "GeotechnicalModeler.sql")));
        }
        Repository = new AGMBoringRepository(new Config { AGMConnectionString = ConnectionString });
    }

    public void Dispose() => Directory.Delete(_dir, true);
}
