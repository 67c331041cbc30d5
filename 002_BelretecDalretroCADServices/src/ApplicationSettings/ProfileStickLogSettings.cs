/*
 * Holds the display options for stick logs drawn on profiles, along with the StratumType and
 * DiagramDirectionType enums those options use. The constructor sets every flag and size from the
 * drawing's unit flag. Metric sizes come from SettingsHelper.ToMM, and other drawings keep the
 * literal value. The class implements IStickLogSettings, and adds SampleTypeVisible,
 * MaterialLabelHeight and DiagramDirection beyond that interface.
 */
namespace Belretec.Dalretro.CADServices.ApplicationSettings
{
    public enum StratumType
    {
        Stratum = 0,
        Geosample = 1,
    }

    public enum DiagramDirectionType
    {
        LeftToRight = 0,
        RightToLeft = 1,
    }

    public class ProfileStickLogSettings : IStickLogSettings
    {
        public bool GridLinesVisible { get; set; }
        public bool WaterContentVisible { get; set; }
        public bool SampleTypeVisible { get; set; }
        public bool BlowCountVisible { get; set; }
        public bool NValueVisible { get; set; }
        public bool SampleCodesVisible { get; set; }

        public double? AxisTickLabelHeight { get; set; }

        public double? AxisTickLength { get; set; }

        public double? AxisSpacing { get; set; }

        public LeftRight AxisLocation { get; set; }

        public bool DisplayST { get; set; }
        public bool DisplayOther { get; set; }

        public double? StickLogWidth { get; set; }

        public double? StickLogLabelHeight { get; set; }

        public bool LocationLabelVisible { get; set; }
        public bool LocationLineVisible { get; set; }

        public double? LocationLineWidth { get; set; }

        public string LocationLineColor { get; set; }

        public string ProfileGeologyField { get; set; }
        public StratumType StratumType { get; set; }
        public bool SolidFilledStrata { get; set; }

        public bool MaterialSymbolVisible { get; set; }
        public bool MaterialColorVisible { get; set; }
        public bool WaterTableLevelVisible { get; set; }
        public bool MaterialNameVisible { get; set; }

        public double? MaterialLabelHeight { get; set; }

        public double? MaterialLabelSpace { get; set; }

        public bool MaterialDepthVisible { get; set; }

        public bool DisplayStratumProfiles { get; set; }
        public bool DisplayWaterTableProfile { get; set; }

        public double? VerticalExaggeration { get; set; }

        public DiagramDirectionType DiagramDirection { get; set; }

        public ProfileStickLogSettings(bool isMetric)
        {
            GridLinesVisible = false;
            WaterContentVisible = false;
            SampleTypeVisible = false;
            BlowCountVisible = false;
            NValueVisible = false;
            SampleCodesVisible = false;
            // Metric: 25.4 × 0.05 × 2 = 2.54 rounds to 3, then halved gives 1.5.
            AxisTickLabelHeight = isMetric ? SettingsHelper.ToMM(0.05) : 0.05;
            // The metric value comes from 0.005, not from the imperial 0.01: 0.254 rounds to 0,
            // which is below 0.5, so the one-decimal fallback rounds 0.127 to 0.1.
            AxisTickLength = isMetric ? SettingsHelper.ToMM(0.005) : 0.01;
            // Same metric path as the tick length, giving 0.1, while the imperial default is 0.02.
            AxisSpacing = isMetric ? SettingsHelper.ToMM(0.005) : 0.02;
            AxisLocation = LeftRight.Left;
            DisplayST = false;
            DisplayOther = false;
            // Metric: 25.4 × 0.4 × 2 = 20.32 rounds to 20, then halved gives 10.
            StickLogWidth = isMetric ? SettingsHelper.ToMM(0.4) : 0.4;
            StickLogLabelHeight = isMetric ? SettingsHelper.ToMM(0.1) : 0.1;
            LocationLabelVisible = true;
            LocationLineVisible = false;
            // Metric: 0.635 × 2 = 1.27 rounds to 1, giving 0.5, which is not below 0.5, so the
            // fallback does not apply.
            LocationLineWidth = isMetric ? SettingsHelper.ToMM(0.025) : 0.025;
            // Stored as comma-separated text rather than a color object.
            LocationLineColor = "0,0,255";
            ProfileGeologyField = "";
            // Defaults to Geosample, value 1, rather than the enum's zero value, Stratum.
            StratumType = StratumType.Geosample;
            SolidFilledStrata = false;
            MaterialSymbolVisible = true;
            MaterialColorVisible = true;
            WaterTableLevelVisible = false;
            MaterialNameVisible = true;
            MaterialLabelHeight = isMetric ? SettingsHelper.ToMM(0.1) : 0.1;
            // Metric: 1.27 × 2 = 2.54 rounds to 3, then halved gives 1.5; MaterialLabelHeight
            // above follows the same path as the 0.1 sizes and gives 2.5.
            MaterialLabelSpace = isMetric ? SettingsHelper.ToMM(0.05) : 0.05;
            MaterialDepthVisible = false;
            DisplayStratumProfiles = true;
            DisplayWaterTableProfile = false;
            // The only size left null, unlike Borehole3DVerticalExaggeration, which defaults to 1.
            VerticalExaggeration = null;
            DiagramDirection = DiagramDirectionType.LeftToRight;
        }
    }
}
