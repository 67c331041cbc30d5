namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Side of the stick log that an axis is drawn on.
    /// </summary>
    public enum AxisSide
    {
        Left = 0,
        Right = 1
    }
}
