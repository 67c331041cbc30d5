/*
 * Declares the display options shared by stick log settings; ProfileStickLogSettings implements it
 * and sets a default for every member. Sizes are nullable doubles, so an implementation may leave
 * one unset, as ProfileStickLogSettings does with VerticalExaggeration.
 */
using Belretec.Dalretro.CADServices.ApplicationSettings;

namespace Belretec.Dalretro.CADServices
{
    public interface IStickLogSettings
    {
        /// <summary>
        /// Uses LeftRight from the settings namespace, not the separate AxisSide enum that has the
        /// same two values.
        /// </summary>
        LeftRight AxisLocation { get; set; }

        bool GridLinesVisible { get; set; }

        bool WaterContentVisible { get; set; }

        bool BlowCountVisible { get; set; }

        bool NValueVisible { get; set; }

        bool SampleCodesVisible { get; set; }

        bool LocationLabelVisible { get; set; }

        bool LocationLineVisible { get; set; }

        bool MaterialSymbolVisible { get; set; }

        bool MaterialColorVisible { get; set; }

        bool MaterialDepthVisible { get; set; }

        bool MaterialNameVisible { get; set; }

        bool WaterTableLevelVisible { get; set; }

        double? StickLogLabelHeight { get; set; }

        double? MaterialLabelSpace { get; set; }

        /// <summary>
        /// Text rather than a color type; ProfileStickLogSettings stores it as a comma-separated
        /// triple.
        /// </summary>
        string LocationLineColor { get; set; }

        double? LocationLineWidth { get; set; }

        double? StickLogWidth { get; set; }

        string ProfileGeologyField { get; set; }

        StratumType StratumType { get; set; }

        bool SolidFilledStrata { get; set; }

        bool DisplayOther { get; set; }

        bool DisplayST { get; set; }

        double? AxisTickLabelHeight { get; set; }

        double? AxisTickLength { get; set; }

        double? AxisSpacing { get; set; }

        bool DisplayStratumProfiles { get; set; }

        bool DisplayWaterTableProfile { get; set; }

        double? VerticalExaggeration { get; set; }
    }
}
