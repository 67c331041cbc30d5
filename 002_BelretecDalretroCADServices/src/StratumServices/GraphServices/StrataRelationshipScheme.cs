using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices;

/// <summary>
/// This class represents one possible combination of matched pairs for two lists.  Values similar to the Assignment Problem.
/// </summary>
public class StrataRelationshipScheme
{
    private Dictionary<int, int> _matchPairs;

    public List<StratumDefinition> StratumList1 { get; set;}
    public List<StratumDefinition> StratumList2 { get; set; }
    public Dictionary<int, int> MatchPairs { get { return _matchPairs; } }
    public int StratumList1Position { get; set; }

    public StrataRelationshipScheme(List<StratumDefinition> stratumList1, List<StratumDefinition> stratumList2)
    {
        StratumList1 = stratumList1;
        StratumList2 = stratumList2;
        _matchPairs = new Dictionary<int, int>();
        StratumList1Position = 0;
    }

    /// <summary>
    /// Returns copy of object in current state.
    /// </summary>
    /// <returns></returns>
    public StrataRelationshipScheme GetCopy()
    {
        // The copy shares the stratum lists and does not carry StratumList1Position over; the
        // caller sets it.
        StrataRelationshipScheme newSRS = new StrataRelationshipScheme(StratumList1, StratumList2);
        foreach (var kvp in _matchPairs)
        {
            newSRS._matchPairs.Add(kvp.Key, kvp.Value);
        }
        return newSRS;
    }

    /// <summary>
    /// //Determines if Pair is Addable based on that pair and all preceeding pairs.  Order matters.
    /// </summary>
    /// <param name="leftIndex"></param>
    /// <param name="rightIndex"></param>
    /// <returns></returns>
    public bool MatchPairIsAddable(int leftIndex, int rightIndex)
    {
        // Pairs must rise strictly on both sides, so matched layers never cross. For example, with
        // (0,1) and (2,3) held, (3,2) is rejected.
        if (_matchPairs.Count > 0)
        {
            //If leftIndex or rightIndex are present in _matchPair, then return false
            if (_matchPairs.ContainsKey(leftIndex) == true)
                return false;
            if (_matchPairs.ContainsValue(rightIndex) == true)
                return false;

            //If pair has a left or right index that is not greater than all in _matchPairs, return false
            if (leftIndex <= _matchPairs.Keys.Max())
                return false;
            if (rightIndex <= _matchPairs.Values.Max())
                return false;
        }

        return true;
    }

    public void AddMatchPair(int leftIndex, int rightIndex)
    {
        _matchPairs.Add(leftIndex, rightIndex);
    }

    /// <summary>
    /// Calculates Best Fit Value where a lower value is a better fit.
    /// </summary>
    /// <returns></returns>
    public double CalculateMatchScore()
    {
        // Sums the absolute top-depth gaps of the matched pairs. For example, depths 2.0 to 2.5
        // and 6.0 to 5.0 score 1.5. An empty scheme scores 0.
        double bestFit = 0;
        foreach (var kvp in _matchPairs)
        {
            bestFit += Math.Abs(StratumList1[kvp.Key].TopDepth - StratumList2[kvp.Value].TopDepth);
        }
        return bestFit;
    }
}
