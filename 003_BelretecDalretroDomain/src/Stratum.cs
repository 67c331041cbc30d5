/*
 * One layer logged in a borehole, with its depths, several alternative code and name pairs for its
 * geology, and an assigned hatch style. Two strata are equal when they share BoringId and
 * TopDepth, whatever their other fields hold.
 */
using System;

namespace Belretec.Dalretro.Domain;

[Serializable]
public class Stratum
{
    public int Id { get; set; }

    public string ProjectId { get; set; }

    public string BoringId { get; set; }

    public double TopDepth { get; set; }

    public double BaseDepth { get; set; }

    public string LegendCode { get; set; }

    public string LegendName { get; set; }

    public string GeologyCode1 { get; set; }

    public string GeologyName1 { get; set; }

    public string GeologyCode2 { get; set; }

    public string GeologyName2 { get; set; }

    public string BGSCode { get; set; }

    public string BGSName { get; set; }

    public string Description { get; set; }

    public GeologyHatchStyle HatchStyle { get; set; }

    public override bool Equals(object obj)
    {
        // Stratum does not overload ==, so this checks reference identity before comparing fields.
        if (this == obj) { return true; }

        var that = obj as Stratum;
        if (that == null) { return false; }

        // TopDepth is compared exactly, so 2.0 and 2.0000001 count as different strata.
        if ((that.BoringId == this.BoringId) && (that.TopDepth == this.TopDepth))
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Combines the boring id and top depth hashes, so equal strata hash alike.
        return this.BoringId.GetHashCode() + this.TopDepth.GetHashCode();
    }

    public Stratum() { }
}
