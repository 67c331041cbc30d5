/*
 * Carries a borehole's location record: coordinates, surface and bottom elevations, depths, dates
 * and orientation, with an optional depth to bedrock. Both constructors set Inclination to 90. The
 * second also stores a bedrock depth, where null leaves BedrockExists false and DepthToBedrock
 * reading NaN.
 */
using System;

namespace Belretec.Dalretro.Domain;

[Serializable]
public class BoreholeLocation
{
    public BoreholeLocation()
    {
        Inclination = 90d;
    }

    public BoreholeLocation(double? depthToBedrock)
    {
        Inclination = 90d;
        _depthToBedrock = depthToBedrock;
    }

    /// <summary>
    /// Protected, so derived classes can change the bedrock depth directly, including clearing it
    /// back to null, which the public setter cannot do.
    /// </summary>
    protected double? _depthToBedrock;

    public virtual int Id { get; set; }

    public virtual string BoringId { get; set; }

    public virtual string ProjectId { get; set; }

    public virtual double XCoord { get; set; }

    public virtual double YCoord { get; set; }

    public virtual double SurfElev { get; set; }

    public virtual double TotalDepth { get; set; }

    public virtual double BottomElev { get; set; }

    public virtual DateTime? StartDate { get; set; }

    public virtual DateTime? EndDate { get; set; }

    public virtual double TopOfRock { get; set; }

    public virtual double DepthToWater { get; set; }

    public virtual string LocationType { get; set; }

    public virtual double Azimuth { get; set; }

    public virtual double Inclination { get; set; }

    public bool BedrockExists => _depthToBedrock.HasValue;

    public double DepthToBedrock
    {
        get => _depthToBedrock ?? double.NaN;
        set => _depthToBedrock = value;
    }
}
