/*
 * Holds the tables of one custom CSV import. The list starts empty rather than null.
 */
namespace Belretec.Dalretro.Domain.CustomCSV;

public class ProjectData
{
    public List<Table> Tables { get; set; } = new();
}
