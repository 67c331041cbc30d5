/*
 * For each borehole node in a work-area graph, fetches that borehole's stratum definitions under
 * one geology field and caches them by boring id. The constructor does all of this fetching at
 * once, so later lookups read only the cache. The borehole dictionary is kept as given and exposed
 * unchanged. Strata not flagged in use can be gathered and grouped by name across all boreholes.
 */
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class StratumDefinitionCollection
    {
        private Dictionary<string, Borehole> _boreholeLookup;
        private Dictionary<string, List<StratumDefinition>> _stratumDefinitionLookup;

        public StratumDefinitionCollection(Dictionary<string, Borehole> boreholeLookup, SubsurfaceGraph workAreaGraph, string geologyField, bool isDynamicDifferential)
        {
            _boreholeLookup = boreholeLookup;
            _stratumDefinitionLookup = new Dictionary<string, List<StratumDefinition>>();

            foreach (SubsurfaceNode borNode in workAreaGraph.GetNodes())
            {
                // The indexer throws KeyNotFoundException if a graph node's BoringId has no entry
                // in boreholeLookup.
                List<StratumDefinition> strata = _boreholeLookup[borNode.BoringId].GetStrataByFieldName(geologyField, isDynamicDifferential);

                // Add throws ArgumentException if two graph nodes share a BoringId.
                _stratumDefinitionLookup.Add(borNode.BoringId, strata);
            }
        }

        public Dictionary<string, Borehole> BoreholeLookup { get { return _boreholeLookup; } }

        public List<StratumDefinition> GetStratums(string boringId)
        {
            List<StratumDefinition> stratums;
            // Returns null for a boring id that was not in the graph, because TryGetValue leaves
            // the out value at its default.
            _stratumDefinitionLookup.TryGetValue(boringId, out stratums);
            return stratums;
        }

        /// <summary>
        /// InUse is read when this is called, so flags set after construction count. For example,
        /// unused "Clay" strata from boreholes A and B end up in one "Clay" list of two.
        /// </summary>
        public Dictionary<string, List<StratumDefinition>> GetUnusedStratumDefinitions()
        {
            Dictionary<string, List<StratumDefinition>> unusedStrataLookup = new Dictionary<string, List<StratumDefinition>>();

            foreach (List<StratumDefinition> strata in _stratumDefinitionLookup.Values)
            {
                foreach (StratumDefinition stratum in strata)
                {
                    if (!stratum.InUse)
                    {
                        if (!unusedStrataLookup.ContainsKey(stratum.Name))
                        {
                            unusedStrataLookup.Add(stratum.Name, [stratum]);
                        }
                        else
                        {
                            unusedStrataLookup[stratum.Name].Add(stratum);
                        }
                    }
                }
            }

            return unusedStrataLookup;
        }
    }
}
