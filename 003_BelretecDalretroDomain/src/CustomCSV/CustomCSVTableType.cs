/*
 * Names three table kinds with implicit values 0, 1 and 2, in the order declared.
 */
namespace Belretec.Dalretro.Domain.CustomCSV;

public enum CustomCsvTableType
{
    Location,
    Lithology,
    Orientation
}
