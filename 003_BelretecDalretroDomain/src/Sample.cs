/*
 * Records one sample interval in a borehole by top and bottom depth, with the sample type and blow
 * count kept as text.
 */
using System;

namespace Belretec.Dalretro.Domain;

[Serializable]
public class Sample
{
    public int Id { get; set; }

    public string ProjectId { get; set; }

    public string BoringId { get; set; }

    public string SampleType { get; set; }

    public double TopDepth { get; set; }

    public double BottomDepth { get; set; }

    public string BlowCount { get; set; }

    public double Thickness()
    {
        return BottomDepth - TopDepth;
    }

    public Sample() { }

    public string TryGetWaterContent() { return ""; }
    public string TryGetNValues() { return ""; }
}
