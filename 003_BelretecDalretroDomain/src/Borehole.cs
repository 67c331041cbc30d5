/*
 * Holds one borehole's header data, strata and samples, and turns the ordered strata into merged
 * StratumDefinition intervals keyed on a chosen geology field. AssignHatchStylesToStrata writes a
 * GeologyHatchStyle onto each stratum. GetStrataByFieldName copies each stratum's current
 * HatchStyle into the definitions it builds, so running the assignment first makes the definitions
 * carry those styles. Depth to bedrock is optional: a missing value means no bedrock and reads as
 * NaN.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Belretec.Dalretro.Domain;

[Serializable]
public class Borehole
{
    /// <summary>
    /// Inclination defaults to 90 and both collections start as empty lists, so the strata loops
    /// can run on a fresh borehole without a null check.
    /// </summary>
    public Borehole()
    {
        Inclination = 90d;
        Samples = new List<Sample>();
        Strata = new List<Stratum>();
    }

    /// <summary>
    /// A null depthToBedrock leaves BedrockExists false and DepthToBedrock reading NaN.
    /// </summary>
    public Borehole(double? depthToBedrock) : this()
    {
        _depthToBedrock = depthToBedrock;
    }

    private dynamic _strata;

    private dynamic _samples;

    private double? _depthToBedrock;

    public virtual int Id { get; set; }

    public virtual string ProjectId { get; set; }

    public virtual string BoringId { get; set; }

    public virtual double Elevation { get; set; }

    public virtual double TotalDepth { get; set; }

    public virtual double TopOfRock { get; set; }

    public virtual double DepthToWater { get; set; }

    public virtual string LocationType { get; set; }

    public virtual double Azimuth { get; set; }

    public virtual double Inclination { get; set; }

    /// <summary>
    /// True only while _depthToBedrock holds a value; assigning DepthToBedrock any double, even
    /// NaN, makes it true from then on.
    /// </summary>
    public virtual bool BedrockExists => _depthToBedrock.HasValue;

    public virtual double DepthToBedrock
    {
        // Gives NaN when no bedrock depth is stored, so callers should test BedrockExists rather
        // than compare the depth itself.
        get => _depthToBedrock ?? double.NaN;
        set => _depthToBedrock = value;
    }

    public virtual Location Location { get; set; }

    /// <summary>
    /// XmlSerializer skips Strata and Samples, so after an XML load both lists come from the
    /// constructor as empty and must be filled separately.
    /// </summary>
    [XmlIgnore]
    public virtual List<Stratum> Strata
    {
        get => _strata;
        set => _strata = value;
    }

    [XmlIgnore]
    public virtual List<Sample> Samples
    {
        get => _samples;
        set => _samples = value;
    }

    public virtual DateTime? StartDate { get; set; }

    public virtual DateTime? EndDate { get; set; }

    /// <summary>
    /// Walks Strata in list order and merges consecutive strata with the same value in the chosen
    /// field into one StratumDefinition. Strata with a blank value are skipped without breaking a
    /// run, and an unknown geologyField name makes every value blank. Each new definition's top
    /// depth closes the previous one's bottom. Example with LegendCode: A 0-2, A 2-4, B 4-6 gives A
    /// 0-4 and B 4-6.
    /// </summary>
    public virtual List<StratumDefinition> GetStrataByFieldName(string geologyField, bool isDynamicDifferential = false)
    {
        var strataDefinitions = new List<StratumDefinition>();
        Stratum lastStratumForBorehole = null;
        StratumDefinition activeStratumDefinition = null;

        foreach (var stratum in Strata)
        {
            var geologyValue = "";
            switch (geologyField)
            {
                case "LegendCode":
                    geologyValue = stratum.LegendCode;
                    break;
                case "LegendName":
                    geologyValue = stratum.LegendName;
                    break;
                case "GeologyCode1":
                    geologyValue = stratum.GeologyCode1;
                    break;
                case "GeologyName1":
                    geologyValue = stratum.GeologyName1;
                    break;
                case "GeologyCode2":
                    geologyValue = stratum.GeologyCode2;
                    break;
                case "GeologyName2":
                    geologyValue = stratum.GeologyName2;
                    break;
                case "BGSCode":
                    geologyValue = stratum.BGSCode;
                    break;
                case "BGSName":
                    geologyValue = stratum.BGSName;
                    break;
            }

            if (!string.IsNullOrWhiteSpace(geologyValue))
            {
                var abbrev = geologyValue;

                // Bottom depth -1 is a placeholder that the next name change or the final step
                // below overwrites; the ground elevation comes from Location, so Location must be
                // set before this is called.
                var stratumDefinition = new StratumDefinition(abbrev, BoringId, Location.Elevation, 
                    stratum.TopDepth, -1, stratum.HatchStyle, isDynamicDifferential);

                if (activeStratumDefinition == null)
                {
                    strataDefinitions.Add(stratumDefinition);
                    activeStratumDefinition = stratumDefinition;
                }
                else if (stratumDefinition.Name != activeStratumDefinition.Name)
                {
                    // A new name closes the running definition at the new stratum's top depth; a
                    // repeat of the same name adds nothing, so the running interval simply
                    // extends.
                    activeStratumDefinition.BottomDepth = stratumDefinition.TopDepth;

                    strataDefinitions.Add(stratumDefinition);
                    activeStratumDefinition = stratumDefinition;
                }

                // Only strata with a value count as last, so trailing blank strata do not affect
                // the final bottom depth.
                lastStratumForBorehole = stratum;
            }
        }

        // check for thickness of last stratum and set bottom depth of activeStratumDefinition
        if (activeStratumDefinition != null && lastStratumForBorehole != null)
        {
            // last stratum has a thickness so get base depth from it
            if (lastStratumForBorehole.BaseDepth - lastStratumForBorehole.TopDepth > 0.001d)
            {
                activeStratumDefinition.BottomDepth = lastStratumForBorehole.BaseDepth;
            }
            // last stratum is also the first stratum but it has no thickness
            // so just set the base depth to match total depth of borehole
            else if (TotalDepth - lastStratumForBorehole.TopDepth > 0.001d)
            {
                activeStratumDefinition.BottomDepth = TotalDepth;
            }
            // last stratum also first stratum and has no thickness 
            // so remove it because calculating base depth yields negative thickness
            else
            {
                strataDefinitions.Remove(activeStratumDefinition);
            }
        }

        // The list is empty when Strata is empty or no stratum has a value in the chosen field.
        return strataDefinitions;
    }

    // return the number of strata that had a hatch style assigned
    public int AssignHatchStylesToStrata(string geologyField, Dictionary<string, GeologyHatchStyle> hatchStyleLookup, GeologyHatchStyle defaultStyle)
    {
        // Only lookup hits are counted. A non-blank value missing from the lookup gets
        // defaultStyle without being counted, and a blank value leaves the stratum's HatchStyle as
        // it was. Example: values A, Z and blank, with only A in the lookup, return 1, give Z the
        // default and leave the third stratum unchanged.
        var numAssigned = 0;
        
        foreach (var stratum in Strata)
        {
            var geologyValue = "";
            switch (geologyField)
            {
                case "LegendCode":
                    geologyValue = stratum.LegendCode;
                    break;
                case "LegendName":
                    geologyValue = stratum.LegendName;
                    break;
                case "GeologyCode1":
                    geologyValue = stratum.GeologyCode1;
                    break;
                case "GeologyName1":
                    geologyValue = stratum.GeologyName1;
                    break;
                case "GeologyCode2":
                    geologyValue = stratum.GeologyCode2;
                    break;
                case "GeologyName2":
                    geologyValue = stratum.GeologyName2;
                    break;
                case "BGSCode":
                    geologyValue = stratum.BGSCode;
                    break;
                case "BGSName":
                    geologyValue = stratum.BGSName;
                    break;
            }

            if (!string.IsNullOrWhiteSpace(geologyValue))
            {
                if (hatchStyleLookup.ContainsKey(geologyValue))
                {
                    numAssigned++;
                    stratum.HatchStyle = hatchStyleLookup[geologyValue];
                }
                else
                {
                    stratum.HatchStyle = defaultStyle;
                }
            }
        }

        return numAssigned;
    }

    /// <summary>
    /// Returns the smallest TopDepth strictly greater than the given stratum's, or totalDepth when
    /// nothing is deeper; the stratum need not be in strata, and tops equal to its own are passed
    /// over. Example: tops 0, 3 and 7 give 7 for the stratum at 3 and totalDepth for the one at 7.
    /// </summary>
    public static double GetStratumBottomDepth(Stratum stratum, IEnumerable<Stratum> strata, double totalDepth)
    {
        var result = strata.OrderBy(s => s.TopDepth).Where(s => s.TopDepth > stratum.TopDepth);

        if (!result.Any())
        {
            return totalDepth;
        }

        return result.First().TopDepth;
    }
}
