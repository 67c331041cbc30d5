using Autodesk.AutoCAD.Geometry;

namespace GeometryExtensions
{
    /// <summary>
    /// Coordinate systems
    /// </summary>
    public enum CoordSystem
	{
        /// <summary>
        /// World Coordinate System
        /// </summary>
        WCS,

        /// <summary>
        /// User Coordinate System
        /// </summary>
        UCS,

        /// <summary>
        /// Display Coordinate System
        /// </summary>
        DCS,

        /// <summary>
        /// Paperspace Display Coordinate System
        /// </summary>
        PSDCS
    }
}
