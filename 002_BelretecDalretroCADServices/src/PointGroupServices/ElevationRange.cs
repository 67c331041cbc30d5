/*
 * Holds elevation ranges, each a begin and an end value with an operator string, and a list type
 * that sorts them by begin value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Belretec.Dalretro.CADServices.PointGroupServices;

public class ElevationRangeCollection : List<ElevationRange>
{
    public void Sort()
    {
        // Sorts ascending by beginValue; List.Sort is not stable, so ranges with equal beginValue
        // may come out in any order.
        base.Sort((x,y) => x.beginValue.CompareTo(y.beginValue));
    }
}

public class ElevationRange
{
    public double beginValue { get; set; }
    public string beginOperator { get; set; }
    public double endValue { get; set; }
    public string endOperator { get; set; }
}
