/*
 * Checks a borehole project's boreholes and strata, records errors and warnings keyed by boring
 * id, and removes from the project the records that cannot be imported. ValidateData first passes
 * boreholes, strata and samples to ReplaceInvalidBoringIds, then groups strata by boring id in
 * top-depth order and checks each borehole. Only borings that pass every mandatory check go into
 * the list used to judge their strata. Removals are collected in lists and applied at the end,
 * then empty entries are dropped to give the public Errors and Warnings. A borehole's TotalDepth
 * may be filled in from its last stratum during the check.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    /// <summary>
    /// ValidateData reads and changes the project held by the base class, and leaves its results in
    /// Errors, Warnings, BoringIdWarnings and StratumNameWarnings.
    /// </summary>
    public class GINTCSVDataValidator : ValidatorBase
    {
        public GINTCSVDataValidator(BoreholeProject projData) : base(projData) { }

        /// <summary>
        /// Every result collection is rebuilt at the start, so a second call starts clean, though
        /// it sees the project as already pruned by the first call.
        /// </summary>
        public void ValidateData()
        {
            _errors = new Dictionary<string, List<string>>();
            _warnings = new Dictionary<string, List<string>>();
            Errors = new Dictionary<string, List<string>>();
            Warnings = new Dictionary<string, List<string>>();
            BoringIdWarnings = new List<string>();
            StratumNameWarnings = new Dictionary<string, List<string>>();

            List<DbBorehole> removes = new List<DbBorehole>();
            List<DbStratum> stratumRemoves = new List<DbStratum>();
            List<string> processBoringIds = new List<string>();
            List<string> doneBoringIds = new List<string>();

            // replace invalid boring ids
            var result = ReplaceInvalidBoringIds(_projData.Boreholes, _projData.Strata, _projData.Samples);
            // Only a non-empty result replaces the empty BoringIdWarnings list set above.
            if (result.Count > 0)
            {
                BoringIdWarnings = result;
            }

            // Strata without a boring id are left out here and handled separately below. GroupBy
            // keeps the TopDepth order inside each group, so each list runs from shallowest to
            // deepest, with null top depths sorted first.
            var strataDic = _projData.Strata.Where(o => !string.IsNullOrWhiteSpace(o.BoringId)).OrderBy(o => o.TopDepth).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());
            var samplesDic = _projData.Samples.Where(o => !string.IsNullOrWhiteSpace(o.BoringId)).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());

            // Validating boring duplication, elevation, and boring bottom depth values
            foreach (var boring in _projData.Boreholes)
            {
                var boringId = boring.BoringId;
                var process = true;
                // Every boring gets an entry in both dictionaries even when there is nothing to
                // report, and the empty ones are filtered out at the end. A duplicate id reuses
                // the first boring's entry, so its messages land there.
                if (!_errors.ContainsKey(boringId)) { _errors.Add(boringId, new List<string>()); }
                if (!_warnings.ContainsKey(boringId)) { _warnings.Add(boringId, new List<string>()); }

                if (string.IsNullOrWhiteSpace(boringId))
                {
                    process = false;

                    if (!removes.Contains(boring))
                    {
                        removes.Add(boring);
                    }

                    _errors[boringId].Add($"Boring Id is not set, boring will not be imported.");
                }
                else if (doneBoringIds.Contains(boringId))
                {
                    // The first boring with a given id is kept, and each later one with the same
                    // id is removed.
                    process = false;

                    if (!removes.Contains(boring))
                    {
                        removes.Add(boring);
                    }

                    _errors[boringId].Add($"Boring exists more than once, first boring will be used.");
                }
                else
                {
                    // The id is recorded before the mandatory checks, so a later duplicate is
                    // rejected even when this first boring fails them.
                    doneBoringIds.Add(boringId);

                    // Validating boring elevation - Mandatory
                    if (boring.Elevation == null)
                    {
                        process = false;

                        if (!removes.Contains(boring))
                        {
                            removes.Add(boring);
                        }

                        _errors[boringId].Add($"Boring elevation is invalid, boring will not be imported.");
                    }

                    // Validating boring XY coordinates - Mandatory
                    if (boring.XCoord == null || boring.YCoord == null)
                    {
                        process = false;

                        if (!removes.Contains(boring))
                        {
                            removes.Add(boring);
                        }

                        _errors[boringId].Add($"Boring XY is invalid, boring will not be imported.");
                    }

                    // Validating boring start date - Optional
                    if (boring.StartDate == null)
                    {
                        _warnings[boringId].Add($"Start date is not set, boring can't be filtered by date.");
                    }

                    List<DbStratum>? validStrata = null;
                    DbStratum? lastStratum = null;
                    // The deepest stratum can supply the boring's depth only if its base depth is
                    // set and greater than its top. A null top depth makes the lifted comparison
                    // false, so such a stratum is kept.
                    if (strataDic.TryGetValue(boringId, out validStrata) && validStrata != null && validStrata.Count > 0)
                    {
                        lastStratum = validStrata.LastOrDefault();
                        if (lastStratum.BaseDepth == null || lastStratum.BaseDepth <= lastStratum.TopDepth)
                        {
                            lastStratum = null;
                        }
                    }
                    else
                    {
                        _warnings[boringId].Add($"No strata exists.");
                    }

                    // Validating boring bottom depth - Optional
                    if (boring.TotalDepth == null || boring.TotalDepth < 0)
                    {
                        // Example: a TotalDepth of null and a last stratum from 10.0 to 12.5 sets
                        // TotalDepth to 12.5 with a warning. With no usable last stratum, the
                        // boring is dropped instead.
                        if (lastStratum != null)
                        {
                            boring.TotalDepth = lastStratum.BaseDepth;
                            _warnings[boringId].Add($"Boring bottom depth is invalid, bottom depth will be calculated from last stratum's base depth.");
                        }
                        else
                        {
                            process = false;

                            if (!removes.Contains(boring))
                            {
                                removes.Add(boring);
                            }

                            _errors[boringId].Add($"Boring bottom depth is invalid and bottom depth can not be calculated from last stratum's base depth, boring will not be imported.");
                        }
                    }

                    // Only borings that passed the elevation, XY and depth checks are listed here,
                    // and only their strata are validated in the next loop.
                    if (process)
                    {
                        processBoringIds.Add(boringId);
                    }
                }
            }

            var result2 = ReplaceInvalidStratumNames(_projData.Strata);
            // Only a non-empty first item of the returned pair replaces StratumNameWarnings.
            if (result2.Item1.Count > 0)
            {
                StratumNameWarnings = result2.Item1;
            }

            // Validating strata has boring id mapping
            var stratumNoBoringId = _projData.Strata.Where(o => string.IsNullOrWhiteSpace(o.BoringId));
            // The query is deferred and re-evaluated by each Count() and by AddRange. These strata
            // never appear in strataDic because of the filter used to build it.
            if (stratumNoBoringId.Count() > 0)
            {
                stratumRemoves.AddRange(stratumNoBoringId);
                _errors.Add("No Boring Id", new List<string> { $"{stratumNoBoringId.Count()} strata are not assigned a boring id and will not be imported." });
            }

            foreach (var kvp in strataDic)
            {
                var boringId = kvp.Key;
                // This catches both strata whose boring was rejected above and strata whose id
                // matches no borehole. All of them are removed, and the key is created when the id
                // had no borehole entry.
                if (!processBoringIds.Contains(boringId))
                {
                    stratumRemoves.AddRange(kvp.Value);
                    if (!_errors.ContainsKey(boringId)) { _errors.Add(boringId, new List<string> { }); }
                    _errors[boringId].Add($"{kvp.Value.Count()} strata do not have a matching borehole and will not be imported.");
                    continue;
                }

                // Validating boring strata data
                var startDepths = new List<string>();
                string? pStartDepth = null;

                List<DbStratum>? validStrata = null;
                if (strataDic.TryGetValue(boringId, out validStrata) && validStrata != null)
                {
                    foreach (var stratum in validStrata)
                    {
                        if (stratum.TopDepth == null)
                        {
                            if (!stratumRemoves.Contains(stratum))
                            {
                                stratumRemoves.Add(stratum);
                            }

                            _errors[boringId].Add($"Stratum's top depth is invalid, stratum will not be imported.");
                        }
                        else
                        {
                            // Depths are compared as strings rounded to three decimals, so 5.0001
                            // and 5.0004 both give "5.000" and count as the same depth. Because
                            // the list is in top-depth order, the first stratum at a depth is kept
                            // and later ones are removed.
                            var startDepth = ((double)stratum.TopDepth).ToString("0.000");

                            // 1) Validating duplicated strata based on the top depth of the stratum
                            if (startDepths.Contains(startDepth))
                            {
                                if (!stratumRemoves.Contains(stratum))
                                {
                                    stratumRemoves.Add(stratum);
                                }

                                _errors[boringId].Add($"Stratum depth ({startDepth}) exists more than once, first stratum depth will be used.");
                            }
                            else
                            {
                                // 2) Validating negative top depth of strata
                                startDepths.Add(startDepth);
                                // Only depths below -0.001 count as negative. A negative stratum
                                // is removed but still sets pStartDepth for the next comparison.
                                if (stratum.TopDepth < -0.001)
                                {
                                    if (!stratumRemoves.Contains(stratum))
                                    {
                                        stratumRemoves.Add(stratum);
                                    }

                                    _errors[boringId].Add($"Stratum depth ({startDepth}) is negative, stratum will not be imported");
                                }

                                // 3) Validating strata gap and overlap - warning only
                                if (pStartDepth != null && startDepth != pStartDepth)
                                {
                                    // pStartDepth holds the previous stratum's base depth. For
                                    // example, a previous base of 3.000 followed by a top of 3.500
                                    // (a gap) or 2.800 (an overlap) gives this warning. The first
                                    // stratum has no previous base, so it is never compared.
                                    _warnings[boringId].Add($"Stratum top depth ({startDepth}) does not match the previous stratum base depth ({pStartDepth}).");
                                }

                                if (stratum.BaseDepth == null)
                                {
                                    // Clearing it skips the gap check for the next stratum, since
                                    // there is no base to compare with. A stratum with a null top
                                    // depth leaves pStartDepth unchanged.
                                    pStartDepth = null;
                                    _warnings[boringId].Add($"Stratum base depth is invalid, stratum base depth will be calculated.");
                                }
                                else
                                {
                                    pStartDepth = ((double)stratum.BaseDepth).ToString("0.000");
                                }
                            }
                        }
                    }
                }

                // 4) Validating base depth of the boring against the last stratum in the boring
                var boring = _projData.Boreholes.Where(o => o.BoringId == boringId).First();
                // This runs only when the last compared stratum set a base depth. For example, a
                // last base of 12.500 against a TotalDepth of 12.000 gives a warning.
                if (pStartDepth != null)
                {
                    if (boring.TotalDepth != null)
                    {
                        var totalDepth = ((double)boring.TotalDepth).ToString("0.000");
                        if (totalDepth != pStartDepth)
                        {
                            _warnings[boringId].Add($"Last stratum base depth ({pStartDepth}) does not match borehole depth ({totalDepth}).");
                        }
                    }
                }
            }

            // Removal waits until here because the borehole loop enumerates _projData.Boreholes,
            // and the First lookup above needs every processed borehole still present.
            foreach (var bore in removes)
            {
                _projData.Boreholes.Remove(bore);
            }

            foreach (var stratum in stratumRemoves)
            {
                _projData.Strata.Remove(stratum);
            }

            // Drops the empty lists created for borings with nothing to report.
            Errors = _errors.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
            Warnings = _warnings.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
        }
    }
}
