/*
 * Supplies the fixed names the program uses for layers, styles, point groups, surfaces, folders
 * and dictionary keys, so that every caller uses the same text. Several values are composite
 * format templates with numbered placeholders for string.Format. Others are built from earlier
 * constants, so changing a base prefix also changes the values built from it. Because these are
 * const fields, other assemblies compile the values in, and those assemblies must be rebuilt after
 * any change.
 */
using System;
using System.Reflection.Emit;

namespace Belretec.Dalretro.Domain;

public static class AppConstants
{
    public const string PRODUCT_YEAR = "2026";
    public const string APPLICATION_NAME = "AutodeskGeotechnicalModeler";

    public const string HiddenStyleName = "GM - Hidden";

    #region POINTS

    public const string Borehole2DPointLayer = "GM-BORE-2D";

    public const string BoreholePointStyleName = "GM - BH";

    public const string BoreholePointLabelStyleName = "GM - Borehole";

    public const string BoreholeLocationPointStyleName = "GM - Location";

    public const string BoreholeLocationPointLabelStyleName = "GM - BoreholeLocation";

    public const string AllBoreholesPointGroupName = "GM - All Boreholes";

    public const string FilteredBoreholesPointGroupName = "GM - Filtered Boreholes";

    #endregion

    #region SURFACES
    public const string RootSurfaceFolderName = "Geotech Modeler";

    public const string StratumSurfaceFolderName = "Full Stratums";

    public const string LensSurfaceFolderName = "Lenses";

    public const string TinSurfaceLayer = "GM-TINN";

    public const string StratumSurfaceStyleNameTemplate = "GM - Stratum";

    /// <summary>
    /// This is the same text as LensBoundaryPolylineLayer, but the two are separate constants, so
    /// editing one leaves the other unchanged.
    /// </summary>
    public const string StratumSurfaceFeatureLineStyleName = "GM - Lens Boundary";

    public const string TopSurfaceName = "GM - Top Surface";

    public const string MasterGraphSurfaceName = "GM - Master Graph";

    public const string StratumTrianglesPointGroupName = "GM - Subsurface Triangle Points";

    public const string SubsurfaceTrianglesGraphSurfaceName = "GM - Subsurface Triangles Graph";

    public const string StratumTriangleCentroidBreaklineLayer = "GM - Subsurface Triangle Breaklines";

    public const string StratumSurfaceNamePrefix = "GM - Stratum - ";

    /// <summary>
    /// An interpolated string built only from constant strings is itself a constant, so this equals
    /// StratumSurfaceNamePrefix exactly: "GM - Stratum - ".
    /// </summary>
    public const string StratumPointGroupNamePrefix = $"{StratumSurfaceNamePrefix}";
    /// <summary>
    /// Concatenation keeps {0} and {1} as literal placeholders, so formatting with "A" and "B"
    /// gives "GM - Stratum - A - Excluded - B".
    /// </summary>
    public const string StratumExcludedPointGroupName = $"{StratumPointGroupNamePrefix}" + "{0} - Excluded - {1}";

    public const string StratumBottomOfBoreholeSurfaceName = "Borehole Bottom";

    public const string VolumeSurfaceTriangleStyleName = "GM - Temp - Triangles Only";

    public const string LensSurfaceNamePrefix = "GM - Lens - ";

    public const string LensBoundaryPolylineLayer = "GM - Lens Boundary";

    /// <summary>
    /// The nested struct groups related templates, which are reached as
    /// AppConstants.SubstrataBoreholes.PointGroup and so on.
    /// </summary>
    public struct SubstrataBoreholes
    {
        /// <summary>
        /// Formatting with "Sand" gives "GM - Sand - Substrata Boreholes".
        /// </summary>
        public const string PointGroup = "GM - {0} - Substrata Boreholes";

        public const string PointStyleName = "GM - Selected Substrata Boreholes";

        /// <summary>
        /// Formatting with "X" and 3 gives "GM - X - Substrata - MC 3", which is the same text that
        /// MaterialCodeSurfaceName produces for the same arguments.
        /// </summary>
        public const string MaterialCodePointGroupName = "GM - {0} - Substrata - MC {1}";

        public const string MaterialCodePointGroupDesc = "GM - Substrata Points - MC {0}";

        public const string MaterialCodeSurfaceName = "GM - {0} - Substrata - MC {1}";
    }

    #endregion

    #region STICKLOGS
    public const string STICKLOG_CONFIGURATION_KEY = "GM - StickLogConfiguration";

    public const string STICKLOG_DIAGRAM_ID_KEY = "GM - StickLogDiagramId";

    public const string StickLogTextStyleName = "GM - Annotative";

    /// <summary>
    /// This is the same text as StickLogBoreholesPointStyleName below, and the two constants are
    /// edited separately.
    /// </summary>
    public const string StickLogBoreholesPointGroupName = "GM - Selected Subsurface Profile Points";

    public const string StickLogBoreholesPointStyleName = "GM - Selected Subsurface Profile Points";

    public const string StickLogBlockNamePrefix = "GM - StickLog - ";

    public const string StickLogGroupNamePrefix = "GM - 3D StickLog - ";

    public const string StickLogProfile2DLayerName = "GM-PROF-STICKLOG-2D";

    public const string StickLogProfile3DLayerName = "GM-PROF-STICKLOG-3D";

    /// <summary>
    /// The two placeholders must both be filled, so formatting with "P" and 2 gives "GM - Profile -
    /// 3D - P - 2".
    /// </summary>
    public const string StickLogProfile3DIdTemplate = "GM - Profile - 3D - {0} - {1}";

    public const string StickLog2DLayerName = "GM-STICKLOG-2D";

    public const string StickLog2DIdTemplate = "GM - StickLog - 2D - {0}";

    public const string StickLog3DLayerName = "GM-STICKLOG-3D";

    public const string StickLog3DIdTemplate = "GM - StickLog - 3D - {0}";

    public const string StickLogHiddenLayerName = "GM-STICKLOG-HIDDEN";

    public const string StickLogOutlineLayerName = "GM-STICKLOGS-OUTLINE";

    public const string StickLogDescriptionLayerName = "GM-STICKLOGS-DESCRIPTION";

    public const string StickLogLegendKeyName = "StickLogLegend";

    public const string StickLogParentKeyName = "StickLogDiagramId";

    public const string StickLogEntityKeyName = "StickLogId";

    /// <summary>
    /// The three placeholders are separated by " ~ ", so formatting with "a", "b" and "c" gives "GM
    /// - Profile - 2D - StickLog ~ a ~ b ~ c".
    /// </summary>
    public const string StickLogProfile2DNameTemplate = "GM - Profile - 2D - StickLog ~ {0} ~ {1} ~ {2}";

    public const string StickLogProfileViewStyle = "GM - Standard";

    public const string StickLogProfileLabelSetName = "GM - Standard";

    public const string StickLogProfileBandSetStyle = "GM - Standard";

    public const string StickLogTopSurfaceProfileStyleName = "GM - Top Surface";

    public const string StickLogStratumSurfaceProfileStyleName = "GM - Stratum Surface";
    #endregion

    public const string EmptyDatabaseValuePlaceHolder = "[undefined]";

    public const string DepthRangePointGroupName = "GM - Depth Range {0}";

    /// <summary>
    /// This template uses placeholders {0} through {5}, so string.Format throws FormatException
    /// when it is given fewer than six arguments.
    /// </summary>
    public const string DepthRangePointGroupDesc = "GM - Depth Range {0} : {1} {2} {3} {4} {5}";
}
