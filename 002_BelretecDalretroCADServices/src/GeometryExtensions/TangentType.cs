/*
 * Flags enum; Inner and Outer can combine into value 3.
 */
namespace GeometryExtensions
{
	[System.Flags]
	public enum TangentType
	{
		Inner = 1,

        Outer = 2
    }
}
