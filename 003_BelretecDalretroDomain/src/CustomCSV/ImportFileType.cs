/*
 * Lists the import file kinds with explicit values, and NotSet is 0, which is the default value.
 */
namespace Belretec.Dalretro.Domain.CustomCSV;

public enum ImportFileType
{
    NotSet = 0,
    AGS = 1,
    CustomCSV = 2,
    GintCSV = 3,
    GintGPV = 4
}
