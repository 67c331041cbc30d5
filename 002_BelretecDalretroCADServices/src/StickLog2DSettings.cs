/*
 * Holds the settings for a 2D stick log diagram, filled with defaults chosen by unit system. When
 * isMetric is true, the width and both label heights are SettingsHelper.ToMM of 0.2 and 0.05;
 * otherwise those raw values are used. Exaggeration starts at 1 and rotation at 0, both labels
 * start visible, and GeologyField starts null.
 */
using Belretec.Dalretro.CADServices.ApplicationSettings;

namespace Belretec.Dalretro.CADServices;

public class StickLog2DSettings
{
    public string GeologyField { get; set; }
    public double? Width { get; set; }
    public double? VerticalExaggeration { get; set; }
    public double? Rotation { get; set; }
    public bool DepthLabelVisible { get; set; }
    public double? DepthLabelHeight { get; set; }
    public bool GeologyLabelVisible { get; set; }
    public double? GeologyLabelHeight { get; set; }

    public StickLog2DSettings(bool isMetric)
    {
        Width = isMetric ? SettingsHelper.ToMM(0.2d) : 0.2d;
        VerticalExaggeration = 1.0d;
        Rotation = 0.0d;
        DepthLabelVisible = true;
        DepthLabelHeight = isMetric ? SettingsHelper.ToMM(0.05d) : 0.05d;
        GeologyLabelVisible = true;
        GeologyLabelHeight = isMetric ? SettingsHelper.ToMM(0.05d) : 0.05d;
    }
}
