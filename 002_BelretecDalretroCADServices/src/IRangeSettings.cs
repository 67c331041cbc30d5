/*
 * Contract of four nullable values: elevation limits and two counts.
 */
namespace Belretec.Dalretro.CADServices
{
	public interface IRangeSettings
	{
		double? MaxElev { get; set; }
		double? MinElev { get; set; }
		int? NumberOfRanges { get; set; }
		int? SelectedBoreholes { get; set; }
	}
}
