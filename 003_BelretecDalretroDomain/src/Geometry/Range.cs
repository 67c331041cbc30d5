/*
 * A closed numeric interval that rejects a Min above Max. Contains includes both ends and
 * IsBetween excludes them, so for the range 1 to 5 the value 5 passes only Contains.
 */
using System;
namespace Belretec.Dalretro.Domain.Geometry;

public class Range
{
    public Range(double min, double max)
    {
        if (min > max)
        {
            throw new ArgumentException("Min cannot be greater than Max.");
        }

        Min = min;
        Max = max;
    }

    public double Min { get; private set; }

    public double Max { get; private set; }

    public bool Contains(double number)
    {
        return number >= Min && number <= Max;
    }

    public bool IsBetween(double number)
    {
        return number > Min && number < Max;
    }

    public double Length => Max - Min;
}
