/*
 * Turns the parsed AGS group rows of one file into a BoreholeProject tagged with the given project
 * id: a DbProject from the PROJ row, then one DbBorehole per LOCA row, one DbStratum per GEOL row
 * and one DbSample per SAMP row. First it builds three lookups that are passed to the borehole and
 * stratum constructors: abbreviation descriptions by heading and code, orientation and inclination
 * by location, and the shallowest water-strike depth by location.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.AGM;
using System;
using System.Collections.Generic;
using System.Linq;
using Belretec.Dalretro.Domain.AGS;

namespace Belretec.Dalretro.DomainPersistence.Converters
{
    public class AGSDataConverter
    {
        private Project _project;

        public AGSDataConverter() { }
        public AGSDataConverter(Project project)
        {
            _project = project;
        }

        public BoreholeProject ConvertAGSDataToAGMData(string projectId, ProjectData agsProject)
        {
            var convertedProject = new BoreholeProject();

            convertedProject.Project = new DbProject(projectId, agsProject.PROJ_data);

            // Two-level lookup from heading to code to description. A code repeated under the same
            // heading keeps the description from its last row.
            var groupedAbbrDict = new Dictionary<string, Dictionary<string, string>>();
            foreach (var abbrGroup in agsProject.ABBR_data.GroupBy(o => o.ABBR_HDNG))
            {
                var abbrDict = new Dictionary<string, string>();

                foreach (var abbr in abbrGroup)
                {
                    abbrDict[abbr.ABBR_CODE] = abbr.ABBR_DESC;
                }

                groupedAbbrDict[abbrGroup.Key] = abbrDict;
            }

            var orientDict = new Dictionary<string, (double?, double?)>();
            foreach (var orient in agsProject.HORN_data)
            {
                // Keyed by LOCA_ID, so a location with several HORN rows keeps only the last one.
                orientDict[orient.LOCA_ID] = (orient.HORN_ORNT, orient.HORN_INCL);
            }

            var waterStrikeDict = new Dictionary<string, double?>();
            // Rows without a location or a depth are dropped. GroupBy keeps the depth order inside
            // each group, so First() is the shallowest strike: depths 4.2 and 1.8 for one location
            // give 1.8.
            foreach (var waterStrike in agsProject.WSTG_data.Where(o => !string.IsNullOrEmpty(o.LOCA_ID) && o.WSTG_DPTH.HasValue).OrderBy(o => o.WSTG_DPTH).GroupBy(o => o.LOCA_ID))
            {
                waterStrikeDict[waterStrike.Key] = waterStrike.First().WSTG_DPTH;
            }

            var locaWithValues = agsProject.LOCA_data.Where(o => o.LOCA_NATE.HasValue && o.LOCA_NATN.HasValue).Count();
            // The fallback runs only when some LOCA row lacks a national pair and more rows carry
            // local X and Y than carry national values. Example: 10 rows, 6 with national and 8
            // with local pairs. Every row, including the 6, then gets LOCX, LOCY and LOCZ copied
            // onto NATE, NATN and GL, changing the LOCA objects in place.
            if (locaWithValues != agsProject.LOCA_data.Count)
            {
                if (agsProject.LOCA_data.Where(o => o.LOCA_LOCX.HasValue && o.LOCA_LOCY.HasValue).Count() > locaWithValues)
                {
                    agsProject.LOCA_data = agsProject.LOCA_data.Select(o =>
                    {
                        o.LOCA_NATE = o.LOCA_LOCX;
                        o.LOCA_NATN = o.LOCA_LOCY;
                        o.LOCA_GL = o.LOCA_LOCZ;
                        return o;
                    }).ToList();
                }
            }

            var boreholes = agsProject.LOCA_data.Select(o => new DbBorehole(projectId, o, orientDict, waterStrikeDict)).ToList();
            convertedProject.Boreholes = boreholes;

            var strata = agsProject.GEOL_data.Select(o => new DbStratum(projectId, o, groupedAbbrDict)).ToList();
            convertedProject.Strata = strata;

            var samples = agsProject.SAMP_data.Select(o => new DbSample(projectId, o)).ToList();
            convertedProject.Samples = samples;

            return convertedProject;
        }
    }
}
