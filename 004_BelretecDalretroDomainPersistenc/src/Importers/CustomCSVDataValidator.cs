/*
 * Checks a borehole project's boreholes and strata before import, repairing some values in place
 * and removing records that cannot be imported. Boring ids and stratum names are first repaired
 * through base-class helpers. The strata are grouped by boring id once, sorted by top depth, and
 * those groups feed two steps: the fallback for a borehole's bottom depth, and the checks on each
 * boring's stratum sequence. Messages are collected per boring id. Bad records are removed from
 * _projData only after both loops finish, because removing items from a list while a foreach walks
 * it would throw.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public class CustomCSVDataValidator : ValidatorBase
    {
        public CustomCSVDataValidator(BoreholeProject projData) : base(projData) { }

        public void ValidateData()
        {
            // Every collection is recreated at the start, so running validation again does not
            // keep messages from an earlier run.
            _errors = new Dictionary<string, List<string>>();
            _warnings = new Dictionary<string, List<string>>();

            Errors = new Dictionary<string, List<string>>();
            Warnings = new Dictionary<string, List<string>>();

            BoringIdWarnings = new List<string>();
            StratumNameWarnings = new Dictionary<string, List<string>>();

            var invalidBoreholes = new List<DbBorehole>();
            var invalidStrata = new List<DbStratum>();

            var boreholes = new List<string>();
            var boreholesWithInvalidStrata = new List<string>();

            // Replace invalid boring IDs
            var replacedBoringIds = ReplaceInvalidBoringIds(_projData.Boreholes, _projData.Strata, _projData.Samples);
            // Ids are replaced before the strata and samples are grouped, so the groups use the
            // repaired ids. BoringIdWarnings stays an empty list when nothing was replaced.
            if (replacedBoringIds.Count > 0)
            {
                BoringIdWarnings = replacedBoringIds;
            }

            // Get the groups of strata
            var strataGroups = _projData.Strata.Where(o => !string.IsNullOrWhiteSpace(o.BoringId))
                                               .OrderBy(o => o.TopDepth)
                                               .GroupBy(o => o.BoringId)
                                               .ToDictionary(o => o.Key, o => o.ToList());

            // Get the groups of samples
            var samplesGroups = _projData.Samples.Where(o => !string.IsNullOrWhiteSpace(o.BoringId))
                                                 .GroupBy(o => o.BoringId)
                                                 .ToDictionary(o => o.Key, o => o.ToList());

            foreach (var borehole in _projData.Boreholes)
            {
                string boringId = borehole.BoringId;
                bool isValidBorehole = true;

                // Each borehole gets empty message lists up front so later steps can append
                // without checking. Lists that stay empty are dropped at the end.
                if (!_errors.ContainsKey(boringId)) _errors.Add(boringId, new List<string>());
                if (!_warnings.ContainsKey(boringId)) _warnings.Add(boringId, new List<string>());

                if (string.IsNullOrWhiteSpace(boringId))
                {
                    isValidBorehole = false;
                    if (!invalidBoreholes.Contains(borehole)) invalidBoreholes.Add(borehole);

                    _errors[boringId].Add("Boring Id is not set, boring will not be imported.");
                }
                else if (boreholes.Contains(boringId))
                {
                    // This is a repeated id. The first borehole with it is already in boreholes
                    // and is kept, while this later one is removed. Its message goes into the same
                    // entry as the first borehole's messages.
                    isValidBorehole = false;
                    if (!invalidBoreholes.Contains(borehole)) invalidBoreholes.Add(borehole);

                    _errors[boringId].Add("Boring exists more than once, first boring will be used.");
                }
                else
                {
                    // The id is recorded as seen before the elevation and XY checks. A later
                    // duplicate is therefore flagged even if this first borehole fails those
                    // checks.
                    boreholes.Add(boringId);

                    if (!borehole.Elevation.HasValue)
                    {
                        isValidBorehole = false;
                        if (!invalidBoreholes.Contains(borehole)) invalidBoreholes.Add(borehole);

                        _errors[boringId].Add("Boring elevation is invalid, boring will not be imported.");
                    }

                    if (!borehole.XCoord.HasValue || !borehole.YCoord.HasValue)
                    {
                        isValidBorehole = false;
                        if (!invalidBoreholes.Contains(borehole)) invalidBoreholes.Add(borehole);

                        _errors[boringId].Add("Boring XY is invalid, boring will not be imported.");
                    }

                    List<DbStratum> strata = null;
                    DbStratum lastStratum = null;
                    // TryGetValue leaves strata null when the boring has no group.
                    strataGroups.TryGetValue(boringId, out strata);
                    if (strata == null || strata.Count == 0)
                    {
                        _warnings[boringId].Add("No strata exists.");
                    }
                    else
                    {
                        // Strata are sorted by top depth, so this is the deepest-starting stratum.
                        // It is usable as a depth source only if its base is set and lies below
                        // its top. For example, top 5.0 with base 5.0 is discarded.
                        lastStratum = strata.LastOrDefault();
                        if (!lastStratum.BaseDepth.HasValue || (lastStratum.BaseDepth <= lastStratum.TopDepth))
                        {
                            lastStratum = null;
                        }
                    }

                    // Example: TotalDepth is null and the last stratum runs 12.0 to 15.5, so the
                    // borehole's TotalDepth is overwritten with 15.5 and a warning is logged.
                    // Without a usable last stratum, the borehole is dropped.
                    if (!borehole.TotalDepth.HasValue || (borehole.TotalDepth < 0))
                    {
                        if (lastStratum != null)
                        {
                            borehole.TotalDepth = lastStratum.BaseDepth;
                            _warnings[boringId].Add("Boring bottom depth is invalid, bottom depth will be calculated from last stratum's base depth.");
                        }
                        else
                        {
                            isValidBorehole = false;
                            if (!invalidBoreholes.Contains(borehole)) invalidBoreholes.Add(borehole);

                            _errors[boringId].Add("Boring bottom depth is invalid and bottom depth can not be calculated from last stratum's base depth, boring will not be imported.");
                        }
                    }

                    // Despite its name, boreholesWithInvalidStrata collects the ids of boreholes
                    // that passed every check above. Strata are checked further only for these
                    // ids.
                    if (isValidBorehole)
                    {
                        boreholesWithInvalidStrata.Add(boringId);
                    }
                }
            }

            // Replace invalid stratum names
            var replacedStratumNames = ReplaceInvalidStratumNames(_projData.Strata);
            if (replacedStratumNames.Invalids.Count > 0)
            {
                StratumNameWarnings = replacedStratumNames.Invalids;
            }

            // Check for strata with missing boring id
            var strataInvalidBoringId = _projData.Strata.Where(o => string.IsNullOrWhiteSpace(o.BoringId));
            // Strata without a boring id were left out of strataGroups, so they are reported here
            // as one count under the "No Boring Id" key.
            if (strataInvalidBoringId.Count() > 0)
            {
                invalidStrata.AddRange(strataInvalidBoringId);
                _errors.Add("No Boring Id", new List<string>() { strataInvalidBoringId.Count() + " strata are not assigned a boring id and will not be imported." });
            }

            // Check for strata with missing/inconsistent boring id & depths
            foreach (var item in strataGroups)
            {
                string boringId = item.Key;

                ///////////////////////////////
                // If the associated borehole is invalid, skip the strata checks
                ///////////////////////////////
                if (!boreholesWithInvalidStrata.Contains(boringId))
                {
                    // This covers strata whose id has no borehole, or whose borehole failed its
                    // checks. They are all dropped and reported with a single count.
                    invalidStrata.AddRange(item.Value);

                    // The key can be missing here when no borehole in the file has this id.
                    if (!_errors.ContainsKey(boringId)) _errors.Add(boringId, new List<string>());
                    _errors[boringId].Add(item.Value.Count() + " strata do not have a matching borehole and will not be imported.");

                    continue;
                }

                List<string> topDepths = new List<string>();
                string lastBaseDepth = null;
                // This lookup finds the group, since the key comes from the same dictionary.
                if (strataGroups.TryGetValue(boringId, out var strata))
                {
                    foreach (var stratum in strata)
                    {

                        if (!stratum.TopDepth.HasValue)
                        {
                            if (!invalidStrata.Contains(stratum)) invalidStrata.Add(stratum);
                            _errors[boringId].Add("Stratum's top depth is invalid, stratum will not be imported.");
                            continue;
                        }

                        // Depths are compared as text rounded to three decimals. For example,
                        // 2.0001 and 2.0 both become "2.000" and so count as the same depth.
                        string topDepth = ((double)stratum.TopDepth.Value).ToString("0.000");

                        if (topDepths.Contains(topDepth))
                        {
                            if (!invalidStrata.Contains(stratum)) invalidStrata.Add(stratum);
                            _errors[boringId].Add("Stratum depth (" + topDepth + ") exists more than once, first stratum depth will be used.");
                            continue;
                        }

                        // The depth is recorded before the sign check, so even a negative stratum
                        // blocks later duplicates of its depth.
                        topDepths.Add(topDepth);

                        // A top depth below -0.001 is rejected. Such a stratum still sets
                        // lastBaseDepth below, so it still takes part in the continuity check.
                        if (stratum.TopDepth < -0.001)
                        {
                            if (!invalidStrata.Contains(stratum)) invalidStrata.Add(stratum);
                            _errors[boringId].Add("Stratum depth (" + topDepth + ") is negative, stratum will not be imported");
                        }

                        // Example: the previous base is "3.000" and this top is "3.500", which
                        // gives a gap warning. Strata skipped above for a missing or repeated top
                        // depth never update lastBaseDepth.
                        if ((lastBaseDepth != null) && (topDepth != lastBaseDepth))
                        {
                            _warnings[boringId].Add($"Stratum top depth ({topDepth}) does not match the previous stratum base depth ({lastBaseDepth}).");
                        }

                        // A missing base resets lastBaseDepth to null, so the next stratum's top
                        // is not compared.
                        lastBaseDepth = !stratum.BaseDepth.HasValue ? null : ((double)stratum.BaseDepth.Value).ToString("0.000");
                        if (lastBaseDepth == null)
                        {
                            _warnings[boringId].Add("Stratum base depth is invalid, stratum base depth will be calculated.");
                        }
                    }
                }

                // The id passed the borehole checks, so a borehole with it exists. First returns
                // the earliest one, which is the borehole that was kept.
                var borehole = _projData.Boreholes.Where(o => o.BoringId == boringId).First();
                // After the loop, lastBaseDepth is the base of the last stratum processed, or null
                // if none was recorded.
                if (lastBaseDepth != null && borehole.TotalDepth.HasValue)
                {
                    string depth = ((double)borehole.TotalDepth.Value).ToString("0.000");
                    if (depth != lastBaseDepth)
                    {
                        _warnings[boringId].Add($"Last stratum base depth ({lastBaseDepth}) does not match borehole depth ({depth}).");
                    }
                }
            }
            //Remove bad records
            foreach (var borehole in invalidBoreholes)
            {
                _projData.Boreholes.Remove(borehole);
            }

            foreach (var stratum in invalidStrata)
            {
                _projData.Strata.Remove(stratum);
            }

            // Only ids with at least one message are copied into the public results.
            Errors = _errors.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
            Warnings = _warnings.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
        }
    }
}
