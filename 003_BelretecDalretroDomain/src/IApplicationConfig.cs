/*
 * Defines six read/write string settings: four file or folder paths, a connection string and a log
 * file path, whose storage each implementer supplies.
 */
namespace Belretec.Dalretro.Domain;

public interface IApplicationConfig
{
    string StyleTemplateDrawingPathImperial { get; set; }
    string StyleTemplateDrawingPathMetric { get; set; }
    string GeologyHatchStyleConfigurationPath { get; set; }
    string LithologicPatternFilesPath { get; set; }
    string AGMConnectionString { get; set; }
    string DebugLogFilePath { get; set; }

}
