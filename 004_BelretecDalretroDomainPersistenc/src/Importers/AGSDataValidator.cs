/*
 * Checks an imported borehole project for errors and warnings and deletes the records that can't
 * be imported. ValidateData works in a fixed order. Boring ids and stratum names first go through
 * the base class's replacement helpers, then boreholes are checked, then strata and samples are
 * checked against the boreholes that passed. Only at the end are the rejected boreholes, strata
 * and samples removed from the project. Messages are collected per boring id, and strata and
 * samples with no boring id are grouped under the key "No Boring Id".
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public class AGSDataValidator : ValidatorBase
    {
        public AGSDataValidator(BoreholeProject projData) : base(projData)
        {
        }

        /// <summary>
        /// Validate project data to check project data for potential errors and warnings like no exist borehole Id, 
        /// invalid borehole elevation and location, no exist top depth for stratum...
        /// </summary>
        public void ValidateData()
        {

            // Each call starts from empty collections, so a second call reports only on the
            // project as it stands, which has already lost the records removed by the first call.
            _errors = new Dictionary<string, List<string>>();
            _warnings = new Dictionary<string, List<string>>();
            Errors = new Dictionary<string, List<string>>();
            Warnings = new Dictionary<string, List<string>>();
            BoringIdWarnings = new List<string>();
            StratumNameWarnings = new Dictionary<string, List<string>>();

            // Records to delete are only collected here and removed at the end, so the loops below
            // never change the collections they are enumerating.
            List<DbBorehole> borehole_2_remove = new List<DbBorehole>();
            List<DbStratum> strata_2_remove = new List<DbStratum>();
            List<DbSample> samples_2_remove = new List<DbSample>();
            
            // processed_boring_ids holds only boreholes that passed every check.
            // imported_boring_ids holds every non-blank id seen, so a repeated id is rejected even
            // when the first borehole with that id failed its other checks.
            List<string> processed_boring_ids = new List<string>();
            List<string> imported_boring_ids = new List<string>();

            // Replacement runs before the grouping below, so strata and samples are grouped by
            // their ids as they stand after replacement.
            List<string> IdWarnings = ReplaceInvalidBoringIds(_projData.Boreholes, _projData.Strata, _projData.Samples);
            if (IdWarnings.Count > 0)
            {
                BoringIdWarnings = IdWarnings;
            }

            // Strata are sorted by TopDepth before grouping, and GroupBy keeps that order, so each
            // list runs from shallowest to deepest with any null tops first. Strata with a blank
            // boring id are left out here and reported separately.
            Dictionary<string, List<DbStratum>> exist_boring_strata = _projData.Strata.Where(o => !string.IsNullOrWhiteSpace(o.BoringId)).OrderBy(o => o.TopDepth).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());
            Dictionary<string, List<DbSample>> exist_boring_samples = _projData.Samples.Where(o => !string.IsNullOrWhiteSpace(o.BoringId)).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());


            #region Check borehole 
            foreach (DbBorehole boring in _projData.Boreholes)
            {
                // bImport becomes false whenever an error is recorded. Only boreholes that end
                // with true join processed_boring_ids, and that decides whether their strata and
                // samples are kept.
                bool bImport = true;

                // A null id becomes the empty string so it can still be a dictionary key, which
                // means every borehole with a blank id shares the "" entry.
                string boring_id = boring.BoringId ?? string.Empty;

                // A repeated id reuses the first borehole's message lists, so messages for both
                // boreholes land under one key.
                if (!_errors.ContainsKey(boring_id))
                {
                    _errors.Add(boring_id, new List<string>());
                    _warnings.Add(boring_id, new List<string>());
                }


                #region Check borehole Id
                if (string.IsNullOrWhiteSpace(boring_id))
                {
                    bImport = false;

                    if (!borehole_2_remove.Contains(boring))
                    {
                        borehole_2_remove.Add(boring);
                    }

                    _errors[boring_id].Add("Boring Id is not set, boring will not be imported.");

                    // continue skips the remaining checks, so a borehole without an id gets only
                    // this error.
                    continue;
                }
                else if (imported_boring_ids.Contains(boring_id))
                {
                    bImport = false;

                    if (!borehole_2_remove.Contains(boring))
                    {
                        borehole_2_remove.Add(boring);
                    }

                    // Only later occurrences are removed; the first borehole with this id stays if
                    // it passes its own checks.
                    _errors[boring_id].Add("Boring exists more than once, first boring will be used.");

                    continue;
                }
                else
                {
                    imported_boring_ids.Add(boring_id);
                }
                #endregion

                #region Check borehole XY and elevation
                // The elevation and XY checks don't stop at the first failure, so one borehole can
                // collect several errors.
                if (!boring.Elevation.HasValue)
                {
                    bImport = false;

                    if (!borehole_2_remove.Contains(boring))
                    {
                        borehole_2_remove.Add(boring);
                    }

                    _errors[boring_id].Add("Boring elevation is invalid, boring will not be imported.");
                }

                if (!boring.XCoord.HasValue || !boring.YCoord.HasValue)
                {
                    bImport = false;

                    if (!borehole_2_remove.Contains(boring))
                    {
                        borehole_2_remove.Add(boring);
                    }

                    _errors[boring_id].Add("Boring XY is invalid, boring will not be imported.");
                }

                // A missing start date is only a warning and leaves bImport unchanged.
                if (!boring.StartDate.HasValue)
                {
                    _warnings[boring_id].Add("Start date is not set, boring can't be filtered by date.");
                }

                #endregion

                #region Check boring bottom depth
                List<DbStratum> strata = null;
                DbStratum lastStratum = null;

                exist_boring_strata.TryGetValue(boring_id, out strata);

                if (null != strata && strata.Count > 0)
                {
                    // The deepest stratum is used for the bottom depth only if its base lies below
                    // its top. For example, top 4.0 and base 6.5 gives 6.5, while a base of 4.0 or
                    // no base gives nothing.
                    lastStratum = strata.LastOrDefault();
                    if (!lastStratum.BaseDepth.HasValue ||
                        lastStratum.BaseDepth <= lastStratum.TopDepth)
                    {
                        lastStratum = null;
                    }
                }
                else
                {
                    _warnings[boring_id].Add("No strata exists.");
                }

                // A missing or negative total depth is filled in on the borehole object itself.
                // For example, TotalDepth -1 with a last stratum of 2.0–5.0 becomes 5.0 with a
                // warning.
                if (!boring.TotalDepth.HasValue || boring.TotalDepth < 0d)
                {
                    //it can calculated from stratum
                    if (lastStratum != null)
                    {
                        boring.TotalDepth = lastStratum.BaseDepth;

                        _warnings[boring_id].Add("Boring bottom depth is invalid, bottom depth will be calculated from last stratum's base depth.");
                    }
                    else
                    {
                        bImport = false;

                        if (!borehole_2_remove.Contains(boring))
                        {
                            borehole_2_remove.Add(boring);
                        }

                        _errors[boring_id].Add("Boring bottom depth is invalid and bottom depth can not be calculated from last stratum's base depth, boring will not be imported.");
                    }
                }
                #endregion

                if (bImport)
                {
                    processed_boring_ids.Add(boring_id);
                }
            }
            #endregion

            #region Check stratum
            //Replace strata name
            var StrataWarnings = ReplaceInvalidStratumNames(_projData.Strata);
            // Only Item1 of the helper's result is used here.
            if (StrataWarnings.Item1.Count > 0)
            {
                StratumNameWarnings = StrataWarnings.Item1;
            }


            // This query is evaluated again at each Count() and AddRange, all before any removal,
            // so each evaluation yields the same strata.
            var nonbored_strata = _projData.Strata.Where(o => string.IsNullOrWhiteSpace(o.BoringId));
            if (nonbored_strata.Count() > 0)
            {
                strata_2_remove.AddRange(nonbored_strata);

                _errors.Add("No Boring Id", new List<string> { nonbored_strata.Count() + " strata are not assigned a boring id and will not be imported." });
            }

            //Check stratum top depth and base depth
            foreach (var entry in exist_boring_strata)
            {
                var boringId = entry.Key;

                // Strata are dropped as a group, with one count message, when their boring failed
                // a check or has no borehole at all.
                if (!processed_boring_ids.Contains(boringId))
                {
                    strata_2_remove.AddRange(entry.Value);

                    if (!_errors.ContainsKey(boringId))
                    {
                        _errors.Add(boringId, new List<string>());
                    }
                    _errors[boringId].Add(entry.Value.Count() + " strata do not have a matching borehole and will not be imported.");

                    continue;
                }

                // depths holds the top depths already seen in this boring as three-decimal
                // strings, so tops such as 1.0001 and 1.0004 both become "1.000" and count as
                // duplicates.
                List<string> depths = new List<string>();

                // depth carries the previous stratum's base as a three-decimal string; null means
                // there is no base to compare the next top with.
                string depth = null;

                List<DbStratum> strataInBor;

                if (exist_boring_strata.TryGetValue(boringId, out strataInBor))
                {

                    foreach (DbStratum st in strataInBor)
                    {
                        // A stratum without a top is skipped without touching depth, so the next
                        // stratum is compared with the base of the stratum before the skipped one.
                        if (!st.TopDepth.HasValue)
                        {
                            if (!strata_2_remove.Contains(st))
                            {
                                strata_2_remove.Add(st);
                            }

                            _errors[boringId].Add("Stratum's top depth is invalid, stratum will not be imported.");

                            continue;
                        }

                        string topDepth = ((double)st.TopDepth).ToString("0.000");

                        // Because tops are sorted, a duplicate follows its first occurrence, and
                        // continue keeps the duplicate's base out of the continuity check.
                        if (depths.Contains(topDepth))
                        {
                            if (!strata_2_remove.Contains(st))
                            {
                                strata_2_remove.Add(st);
                            }

                            _errors[boringId].Add("Stratum depth (" + topDepth + ") exists more than once, first stratum depth will be used.");

                            continue;
                        }
                        else
                        {
                            depths.Add(topDepth);
                        }

                        // The -0.001 tolerance lets a top such as -0.0005 pass, while -0.002 is
                        // removed. There is no continue, so the stratum still takes part in the
                        // continuity check below.
                        if (st.TopDepth < -0.001d)
                        {
                            if (!strata_2_remove.Contains(st))
                            {
                                strata_2_remove.Add(st);
                            }

                            _errors[boringId].Add("Stratum depth (" + topDepth + ") is negative, stratum will not be imported");
                        }

                        // The comparison is on rounded strings. For example, a previous base of
                        // 3.0 and a top of 3.0004 both give "3.000" and match, while a top of
                        // 3.002 raises a warning.
                        if (null != depth && topDepth != depth)
                        {
                            _warnings[boringId].Add($"Stratum top depth ({topDepth}) does not match the previous stratum base depth ({depth}).");
                        }

                        // A missing base resets depth, so the next stratum gets no continuity
                        // check.
                        if (!st.BaseDepth.HasValue)
                        {
                            depth = null;
                            _warnings[boringId].Add("Stratum base depth is invalid, stratum base depth will be calculated.");
                        }
                        else
                        {
                            depth = ((double)st.BaseDepth).ToString("0.000"); 
                        }

                    }
                }

                // boringId is in processed_boring_ids, which was filled from _projData.Boreholes
                // before any removal, so a match exists; with a repeated id, First returns the
                // borehole that was kept.
                var boring = _projData.Boreholes.Where(o => o.BoringId == boringId).First();
                // depth here is the last stratum's base. If TotalDepth was filled in from that
                // same base above, the two strings are equal and no warning is raised.
                if (depth != null)
                {
                    if (boring.TotalDepth.HasValue)
                    {
                        string boing_bottom_depth = ((double)boring.TotalDepth).ToString("0.000");
                        if (depth != boing_bottom_depth)
                        {
                            _warnings[boringId].Add($"Last stratum base depth ({depth}) does not match borehole depth ({boing_bottom_depth}).");
                        }
                    }
                }
            }
            #endregion

            //Check samples
            var nonbored_samples = _projData.Samples.Where(o => string.IsNullOrWhiteSpace(o.BoringId));
            // Samples with a blank id share the strata's "No Boring Id" entry, which is created
            // here if no stratum lacked an id.
            if (nonbored_samples.Count() > 0)
            {
                samples_2_remove.AddRange(nonbored_samples);

                if (!_errors.ContainsKey("No Boring Id"))
                {
                    _errors.Add("No Boring Id", new List<string>());
                }
                _errors["No Boring Id"].Add(nonbored_samples.Count() + " samples are not assigned a boring id and will not be imported.");
            }


            foreach (var entry in exist_boring_samples)
            {
                var boringId = entry.Key;

                // As with strata, every sample of a rejected or missing borehole is dropped with a
                // single count message.
                if (!processed_boring_ids.Contains(boringId))
                {
                    samples_2_remove.AddRange(entry.Value);

                    if (!_errors.ContainsKey(boringId))
                    {
                        _errors.Add(boringId, new List<string>());
                    }
                    _errors[boringId].Add(entry.Value.Count() + " samples do not have a matching borehole and will not be imported.");

                    continue;
                }

                foreach (DbSample sample in entry.Value)
                {
                    if (!sample.TopDepth.HasValue)
                    {
                        if (!samples_2_remove.Contains(sample))
                        {
                            samples_2_remove.Add(sample);
                        }

                        _errors[boringId].Add("Sample's top depth is invalid, sample will not be imported.");

                        continue;
                    }
                    string sampleTopDepth = ((double)sample.TopDepth).ToString("0.000");

                    // This uses the same -0.001 tolerance as for strata. A negative top removes
                    // the sample and skips the bottom-depth checks.
                    if (sample.TopDepth < -0.001d)
                    {
                        if (!samples_2_remove.Contains(sample))
                        {
                            samples_2_remove.Add(sample);
                        }

                        _errors[boringId].Add("Sample top depth (" + sampleTopDepth + ") is negative, sample will not be imported.");

                        continue;
                    }
                    
                    // A negative bottom depth only adds a warning. A top below the bottom removes
                    // the sample, while equal top and bottom depths pass.
                    if (sample.BottomDepth.HasValue)
                    {
                        string sampleBottomDepth = ((double)sample.BottomDepth).ToString("0.000");

                        if(sample.BottomDepth < -0.001d)
                        {
                            _warnings[boringId].Add("Sample bottom depth (" + sampleBottomDepth + ") is negative, bottom depth will be ignored.");
                        }

                        if (sample.TopDepth > sample.BottomDepth)
                        {
                            if (!samples_2_remove.Contains(sample))
                            {
                                samples_2_remove.Add(sample);
                            }

                            _errors[boringId].Add($"Sample's bottom depth ({sampleBottomDepth}) is not deeper than its top depth ({sampleTopDepth}), bottom depth will be ignored.");
                        }
                    }
                }
            }

            //remove invalid data in project
            foreach (DbBorehole bor in borehole_2_remove)
            {
                // Removal waits until every check is done, so the groups built at the start stay
                // consistent with the records being checked.
                _projData.Boreholes.Remove(bor);
            }
            foreach (DbStratum stra in strata_2_remove)
            {
                _projData.Strata.Remove(stra);
            }

            foreach (DbSample sam in samples_2_remove)
            {
                _projData.Samples.Remove(sam);
            }

            // Each borehole got an empty list at the start; only keys that actually received
            // messages are published.
            Errors = _errors.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
            Warnings = _warnings.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
        }

       
    }
}
