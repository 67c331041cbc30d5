using Belretec.Dalretro.Domain;
using System.Diagnostics.CodeAnalysis;

namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices;

/// <summary>
/// This class is used to build schemes.  Should be inherited and have an interchangable Match criteria
/// for the purposes of interchangablility.
/// </summary>
public class StrataSchemeBuilder
{
    private List<StratumDefinition> _stratumList1;
    private List<StratumDefinition> _stratumList2;
    
    /// <summary>
    /// List of strata states
    /// </summary>
    public List<StrataRelationshipScheme> StrataSchemes { get; private set; }

    public StrataSchemeBuilder(List<StratumDefinition> stratumList1, List<StratumDefinition> stratumList2)
    {
        _stratumList1 = stratumList1;
        _stratumList2 = stratumList2;
        StrataSchemes = new List<StrataRelationshipScheme>();
    }

    public void BuildSchemes()
    {
        StrataRelationshipScheme initialSRS = new StrataRelationshipScheme(_stratumList1, _stratumList2);
        GenerateSchemes(initialSRS);
    }

    /// <summary>
    /// Depth-first enumeration of every non-crossing set of same-name pairs. Each partial scheme is
    /// stored before it is extended, so the count can grow exponentially with repeated names.
    /// </summary>
    private void GenerateSchemes(StrataRelationshipScheme srs)
    {
        for (int g1 = srs.StratumList1Position; g1 < srs.StratumList1.Count; g1++)
        {
            for (int g2 = 0; g2 < srs.StratumList2.Count; g2++)
            {
                //Identifies match, checks match-pair if addable (applies logic contingent upon existing match pairs)
                if (srs.StratumList1[g1].Name == srs.StratumList2[g2].Name && srs.MatchPairIsAddable(g1, g2))
                {
                    //Make copy of StrataRelationshipScheme
                    //Update State Position.
                    //Store away StrataRelationshipScheme
                    //Add Match
                    //Recursive call

                    //New StrataRelationshipScheme
                    StrataRelationshipScheme newStrataRelationshipScheme = srs.GetCopy();
                    // Later pairs begin at the next list-1 index, so each subset is built only
                    // once.
                    newStrataRelationshipScheme.StratumList1Position = g1 + 1;
                    StrataSchemes.Add(newStrataRelationshipScheme);
                    newStrataRelationshipScheme.AddMatchPair(g1, g2);
                    GenerateSchemes(newStrataRelationshipScheme);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first scheme with the most pairs, in generation order. It returns null when no
    /// names match.
    /// </summary>
    public StrataRelationshipScheme GetBestMatch()
    {
        if (StrataSchemes.Count == 0)
            return null;

        //First matched on greatest number of possible intersections.
        int max = StrataSchemes.Select(x => x.MatchPairs.Count).Max();
        if (max == 0)
        {
            return null;
        }
        foreach (StrataRelationshipScheme strataScheme in StrataSchemes)
        {
            if (strataScheme.MatchPairs.Count == max)
                return strataScheme;
        }

        return null;
    }


}
