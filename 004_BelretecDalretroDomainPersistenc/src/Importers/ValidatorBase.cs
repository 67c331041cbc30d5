/*
 * Supports importers that check a borehole project before storing it. Subclasses fill the error
 * and warning collections, and the helpers here rename boring ids and stratum names that contain
 * characters from a fixed set. Each rename first builds an old-to-new lookup from the distinct,
 * non-blank values. It then rewrites matching values in the passed records in place and returns
 * readable "Old name / New name" lines. GenerateReport renders Errors, BoringIdWarnings,
 * StratumNameWarnings and Warnings into one text report. Every banned character becomes its
 * decimal code in brackets, so a renamed value stays readable.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    /// <summary>
    /// Subclasses supply the actual checks; this base holds the project, the result collections and
    /// the shared renaming and report helpers.
    /// </summary>
    public abstract class ValidatorBase
    {
        protected BoreholeProject _projData;
        protected Dictionary<string, List<string>> _errors;
        protected Dictionary<string, List<string>> _warnings;

        /// <summary>
        /// Keyed by test name, each holding that test's messages; GenerateReport reads Count on
        /// this and on the three collections below with no null check, so all four must be assigned
        /// before it is called.
        /// </summary>
        public Dictionary<string, List<string>> Errors { get; set; }
        public Dictionary<string, List<string>> Warnings { get; set; }

        /// <summary>
        /// GenerateReport prints each entry on its own line, indented eight spaces, under the
        /// boring id heading.
        /// </summary>
        public List<string> BoringIdWarnings { get; set; }
        /// <summary>
        /// Keyed by stratum field name, in the same shape as the dictionaries
        /// ReplaceInvalidStratumNames returns; GenerateReport prints each key as a "Field:" line
        /// with its messages beneath.
        /// </summary>
        public Dictionary<string, List<string>> StratumNameWarnings { get; set; }

        public ValidatorBase(BoreholeProject projData)
        {
            _projData = projData;
        }

        /// <summary>
        /// Renames invalid boring ids across all three record lists at once, so boreholes, strata
        /// and samples that shared an id still share the renamed id afterwards.
        /// </summary>
        protected List<string> ReplaceInvalidBoringIds(List<DbBorehole> boreholes, List<DbStratum> strata, List<DbSample> samples)
        {
            // The lookup is built from borehole ids only, so a stratum or sample whose id matches
            // no borehole keeps its invalid characters.
            var boringIdReplacementLookup = GetBoringIdReplacementLookup(boreholes.Select(o => o.BoringId));

            if (boringIdReplacementLookup.Count > 0)
            {
                foreach (var bh in boreholes)
                {
                    // Blank ids are never in the lookup, and the check also keeps a null key away
                    // from ContainsKey, which would throw on it.
                    if (!string.IsNullOrWhiteSpace(bh.BoringId) && boringIdReplacementLookup.ContainsKey(bh.BoringId))
                        bh.BoringId = boringIdReplacementLookup[bh.BoringId];
                }

                foreach (var st in strata)
                {
                    if (!string.IsNullOrWhiteSpace(st.BoringId) && boringIdReplacementLookup.ContainsKey(st.BoringId))
                        st.BoringId = boringIdReplacementLookup[st.BoringId];
                }

                foreach (var s in samples)
                {
                    if (!string.IsNullOrWhiteSpace(s.BoringId) && boringIdReplacementLookup.ContainsKey(s.BoringId))
                        s.BoringId = boringIdReplacementLookup[s.BoringId];
                }
            }

            // One line per renamed id, e.g. "Old name: BH/1    -    New name: BH[47]1"; the list
            // is empty when nothing was renamed.
            return boringIdReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList();
        }

        /// <summary>
        /// Distinct ensures Add never meets a duplicate key, and the blank filter keeps null away
        /// from ReplaceInvalidCharacters. Sorting fixes the order of the report lines, and only ids
        /// that actually change get an entry.
        /// </summary>
        private Dictionary<string, string> GetBoringIdReplacementLookup(IEnumerable<string> boringIds)
        {
            var replacementLookup = new Dictionary<string, string>();

            foreach (var boringId in boringIds.Distinct().Where(o => !string.IsNullOrWhiteSpace(o)).OrderBy(o => o))
            {
                var updatedBoringId = ReplaceInvalidCharacters(boringId);

                if (updatedBoringId != boringId)
                {
                    replacementLookup.Add(boringId, updatedBoringId);
                }
            }

            return replacementLookup;
        }

        /// <summary>
        /// Handles eight stratum text fields, each with its own lookup, so the same raw text is
        /// judged separately per field. Code fields (LegendCode, GeologyCode1, GeologyCode2,
        /// BGSCode) report into the first dictionary and name fields into the second, each keyed by
        /// field name. A field appears only if at least one of its values changed.
        /// </summary>
        protected (Dictionary<string, List<string>> Invalids, Dictionary<string, List<string>>) ReplaceInvalidStratumNames(List<DbStratum> strata)
        {
            // Set when any field has a rename, so the rewrite loop below runs only when there is
            // something to change.
            var replacedValue = false;

            var legendStrataWarnings = new Dictionary<string, List<string>>();
            var geologyStrataWarnings = new Dictionary<string, List<string>>();

            // Every lookup is built before any stratum is modified, so all eight see the original
            // values.
            var legendCodeReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.LegendCode));
            if (legendCodeReplacementLookup.Count > 0)
            {
                replacedValue = true;

                legendStrataWarnings.Add("LegendCode", legendCodeReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var legendNameReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.LegendName));
            if (legendNameReplacementLookup.Count > 0)
            {
                replacedValue = true;

                geologyStrataWarnings.Add("LegendName", legendNameReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var geologyCode1ReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.GeologyCode1));
            if (geologyCode1ReplacementLookup.Count > 0)
            {
                replacedValue = true;

                legendStrataWarnings.Add("GeologyCode1", geologyCode1ReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var geologyName1ReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.GeologyName1));
            if (geologyName1ReplacementLookup.Count > 0)
            {
                replacedValue = true;

                geologyStrataWarnings.Add("GeologyName1", geologyName1ReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var geologyCode2ReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.GeologyCode2));
            if (geologyCode2ReplacementLookup.Count > 0)
            {
                replacedValue = true;

                legendStrataWarnings.Add("GeologyCode2", geologyCode2ReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var geologyName2ReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.GeologyName2));
            if (geologyName2ReplacementLookup.Count > 0)
            {
                replacedValue = true;

                geologyStrataWarnings.Add("GeologyName2", geologyName2ReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var bgsCodeReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.BGSCode));
            if (bgsCodeReplacementLookup.Count > 0)
            {
                replacedValue = true;

                legendStrataWarnings.Add("BGSCode", bgsCodeReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            var bgsNameReplacementLookup = GetStratumNameReplacementLookup(strata.Select(o => o.BGSName));
            if (bgsNameReplacementLookup.Count > 0)
            {
                replacedValue = true;

                geologyStrataWarnings.Add("BGSName", bgsNameReplacementLookup.Select(o => "Old name: " + o.Key + "    -    New name: " + o.Value).ToList());
            }

            if (replacedValue == true)
            {
                // Rewrites in place; each field is checked against its own lookup only, so a value
                // renamed under LegendCode is not touched where it appears in LegendName.
                foreach (var strat in strata)
                {
                    if (!string.IsNullOrWhiteSpace(strat.LegendCode) && legendCodeReplacementLookup.ContainsKey(strat.LegendCode))
                        strat.LegendCode = legendCodeReplacementLookup[strat.LegendCode];

                    if (!string.IsNullOrWhiteSpace(strat.LegendName) && legendNameReplacementLookup.ContainsKey(strat.LegendName))
                        strat.LegendName = legendNameReplacementLookup[strat.LegendName];

                    if (!string.IsNullOrWhiteSpace(strat.GeologyCode1) && geologyCode1ReplacementLookup.ContainsKey(strat.GeologyCode1))
                        strat.GeologyCode1 = geologyCode1ReplacementLookup[strat.GeologyCode1];

                    if (!string.IsNullOrWhiteSpace(strat.GeologyName1) && geologyName1ReplacementLookup.ContainsKey(strat.GeologyName1))
                        strat.GeologyName1 = geologyName1ReplacementLookup[strat.GeologyName1];

                    if (!string.IsNullOrWhiteSpace(strat.GeologyCode2) && geologyCode2ReplacementLookup.ContainsKey(strat.GeologyCode2))
                        strat.GeologyCode2 = geologyCode2ReplacementLookup[strat.GeologyCode2];

                    if (!string.IsNullOrWhiteSpace(strat.GeologyName2) && geologyName2ReplacementLookup.ContainsKey(strat.GeologyName2))
                        strat.GeologyName2 = geologyName2ReplacementLookup[strat.GeologyName2];

                    if (!string.IsNullOrWhiteSpace(strat.BGSCode) && bgsCodeReplacementLookup.ContainsKey(strat.BGSCode))
                        strat.BGSCode = bgsCodeReplacementLookup[strat.BGSCode];

                    if (!string.IsNullOrWhiteSpace(strat.BGSName) && bgsNameReplacementLookup.ContainsKey(strat.BGSName))
                        strat.BGSName = bgsNameReplacementLookup[strat.BGSName];
                }
            }

            // The warning dictionaries come back even when empty; callers can test Count to see
            // whether anything was renamed.
            return (legendStrataWarnings, geologyStrataWarnings);
        }

        /// <summary>
        /// Same rules as the boring id lookup: distinct, non-blank, sorted, and only values that
        /// change are kept.
        /// </summary>
        private Dictionary<string, string> GetStratumNameReplacementLookup(IEnumerable<string> stratumNamesForType)
        {
            var replacementLookup = new Dictionary<string, string>();

            foreach (var stratumName in stratumNamesForType.Distinct().Where(o => !string.IsNullOrWhiteSpace(o)).OrderBy(o => o))
            {
                var updatedStratumName = ReplaceInvalidCharacters(stratumName);

                if (updatedStratumName != stratumName)
                {
                    replacementLookup.Add(stratumName, updatedStratumName);
                }
            }

            return replacementLookup;
        }

        /// <summary>
        /// Builds the report in a fixed order: errors, boring id renames, stratum name renames,
        /// then warnings. A section is left out when its collection is empty, so if all four are
        /// empty the result is an empty string.
        /// </summary>
        public string GenerateReport()
        {
            var report = new StringBuilder();

            if (Errors.Count > 0)
            {
                report.AppendLine("\r\n\r\nThe following errors were found...\r\n");

                // Each key becomes a heading line, and its messages follow indented four spaces.
                foreach (var testName in Errors)
                {
                    report.AppendLine(testName.Key);

                    foreach (var message in testName.Value)
                    {
                        report.AppendLine("    " + message);
                    }
                }
            }

            if (BoringIdWarnings.Count > 0)
            {
                report.AppendLine("\r\n\r\nThe following boring ids contain invalid characters and were renamed...");
                // Append is used here rather than AppendLine, with its own CRLF pair, so that one
                // blank line is left before the entries.
                report.Append("(Boring ids cannot contain the characters: \" ` * + , / : ; < = > ? \\ | )\r\n\r\n");

                foreach (var message in BoringIdWarnings)
                {
                    report.AppendLine("        " + message);
                }
            }

            if (StratumNameWarnings.Count > 0)
            {
                report.AppendLine("\r\n\r\nThe following stratum names contain invalid characters and were renamed...");
                report.Append("(Stratum names cannot contain the characters: \" ` * + , / : ; < = > ? \\ | )\r\n\r\n");

                foreach (var warning in StratumNameWarnings)
                {
                    // Each field gets a four-space "Field:" line, and its rename lines sit eight
                    // spaces in.
                    report.AppendLine("    Field: " + warning.Key);

                    foreach (var message in warning.Value)
                    {
                        report.AppendLine("        " + message);
                    }
                }
            }

            if (Warnings.Count > 0)
            {
                // Printed last, after every rename section, so that the items that need attention
                // come first.
                report.AppendLine("\r\n\r\nThe following issues were found but do not affect the application...\r\n");

                foreach (var testName in Warnings)
                {
                    report.AppendLine(testName.Key);

                    foreach (var message in testName.Value)
                    {
                        report.AppendLine("    " + message);
                    }
                }
            }

            return report.ToString();
        }

        /// <summary>
        /// Replaces each of fifteen characters with its decimal code in square brackets, e.g. "A:B"
        /// becomes "A[58]B". The replacements contain only digits and brackets, none of which are
        /// in the set, so later calls in the chain never alter earlier output and the order of the
        /// calls does not matter.
        /// </summary>
        private string ReplaceInvalidCharacters(string nameToSanitize)
        {
            string replaceTemplate = "[{0}]";
            return nameToSanitize.Replace("<", string.Format(replaceTemplate, (int)'<'))
                .Replace(">", string.Format(replaceTemplate, (int)'>'))
                .Replace("/", string.Format(replaceTemplate, (int)'/'))
                .Replace("\\", string.Format(replaceTemplate, (int)'\\'))
                .Replace("+", string.Format(replaceTemplate, (int)'+'))
                .Replace("\"", string.Format(replaceTemplate, (int)'\"'))
                .Replace("`", string.Format(replaceTemplate, (int)'`'))
                .Replace("'", string.Format(replaceTemplate, (int)'\''))
                .Replace(":", string.Format(replaceTemplate, (int)':'))
                .Replace(";", string.Format(replaceTemplate, (int)';'))
                .Replace("=", string.Format(replaceTemplate, (int)'='))
                .Replace("|", string.Format(replaceTemplate, (int)'|'))
                .Replace(",", string.Format(replaceTemplate, (int)','))
                .Replace("*", string.Format(replaceTemplate, (int)'*'))
                .Replace("?", string.Format(replaceTemplate, (int)'?'));
        }
    }
}
