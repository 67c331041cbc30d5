/*
 * Checks a project's imported borehole and stratum records, strips out those that cannot be
 * imported and records errors and warnings per boring id. ValidateData first rewrites boring ids
 * through the base class and groups strata by boring, ordered by top depth. It then checks each
 * borehole's id, uniqueness, elevation, coordinates and total depth, filling a missing depth from
 * the deepest stratum. Next it checks the strata of each kept boring for missing, duplicate or
 * negative top depths and for gaps against the previous base. Removals are collected first and
 * applied at the end, and only ids that have messages are published to Errors and Warnings.
 */
#region References
using System;
using System.Collections.Generic;
using System.Linq;

using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Domain.CSV;

#endregion

namespace Belretec.Dalretro.DomainPersistence.Importers
{
	public class CSVDataValidator : ValidatorBase
	{
		#region Constructors
		public CSVDataValidator(BoreholeProject projData) : base(projData)
		{

		}
		#endregion

		#region Public methods

		/// <summary>
		/// Resets every result collection on each call, so an earlier run's results are discarded.
		/// The project's Boreholes and Strata lists are changed in place, so a second call sees
		/// data that has already been filtered.
		/// </summary>
		public void ValidateData()
		{
			//Initialize errors
			_errors = new Dictionary<string, List<string>>();
			_warnings = new Dictionary<string, List<string>>();
			this.Errors = new Dictionary<string, List<string>>();
			this.Warnings = new Dictionary<string, List<string>>();
			BoringIdWarnings = new List<string>();
			StratumNameWarnings = new Dictionary<string, List<string>>();

			//Initialize lists of items to remove
			List<DbBorehole> removeBoreholes = new List<DbBorehole>();
			List<DbStratum> removeStratums = new List<DbStratum>();

			//Initialize names 
			List<string> usedBoringIDs = new List<string>();
			List<string> keepBoringIDs = new List<string>();

			//Replace numeric values in borehole Ids with string values, excel is converting string to double
			List<string> boringIdWarnings = ReplaceInvalidBoringIds(_projData.Boreholes, _projData.Strata, _projData.Samples);
			if (boringIdWarnings.Count > 0)
			{
				BoringIdWarnings = boringIdWarnings;
			}

			//Only group by for strata with boring id value
			Dictionary<string, List<DbStratum>> stratumGroupsByBoring = _projData.Strata.Where(o => !String.IsNullOrWhiteSpace(o.BoringId)).OrderBy(o => o.TopDepth).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());
			Dictionary<string, List<DbSample>> sampleGroupsByBoring = _projData.Samples.Where(o => !String.IsNullOrWhiteSpace(o.BoringId)).GroupBy(o => o.BoringId).ToDictionary(o => o.Key, o => o.ToList());

			//Validate boring
			foreach (var boring in _projData.Boreholes)
			{
				// A null id is keyed as an empty string, so all boreholes without an id share one
				// entry; whitespace-only ids each get their own key.
				string id = boring.BoringId ?? String.Empty;
				bool keep = true;

				//Add boring id to errors and warnings
				if (!_errors.ContainsKey(id))
					_errors.Add(id, new List<string>());
				if (!_warnings.ContainsKey(id))
					_warnings.Add(id, new List<string>());

				//Check boring id
				if (String.IsNullOrWhiteSpace(id))
				{
					keep = false;
					if (!removeBoreholes.Contains(boring))
					{
						removeBoreholes.Add(boring);
					}
					_errors[id].Add("Boring Id is not set, boring will not be imported.");
					continue;
				}
				else if (usedBoringIDs.Contains(id))
				{
					keep = false;
					if (!removeBoreholes.Contains(boring))
					{
						removeBoreholes.Add(boring);
					}
					_errors[id].Add("Boring exists more than once, first boring will be used.");
					continue;
				}
				else
				{
					//Add boring id to list
					usedBoringIDs.Add(id);
				}

				//Check elevation
				if (!(boring.Elevation.HasValue))
				{
					keep = false;
					if (!removeBoreholes.Contains(boring))
					{
						removeBoreholes.Add(boring);
					}
					_errors[id].Add("Boring elevation is invalid, boring will not be imported.");
				}

				//Check xy coordinate
				if (!(boring.XCoord.HasValue && boring.YCoord.HasValue))
				{
					keep = false;
					if (!removeBoreholes.Contains(boring))
					{
						removeBoreholes.Add(boring);
					}
					_errors[id].Add("Boring XY is invalid, boring will not be imported.");
				}

				//Check depth
				DbStratum lastStratum = null;
				if (!stratumGroupsByBoring.TryGetValue(id, out List<DbStratum> strataForBoring) || strataForBoring.Count == 0)
				{
					_warnings[id].Add("No strata exists.");
				}
				else
				{
					// The last stratum in the ordered group has the deepest top. It is used only
					// if its base lies below its top: top 4.0 with base 6.5 qualifies, while a
					// base of 4.0 or a missing base does not.
					lastStratum = strataForBoring.LastOrDefault();
					if (!lastStratum.BaseDepth.HasValue || lastStratum.BaseDepth <= lastStratum.TopDepth)
					{
						lastStratum = null;
					}
				}

				// A null or negative total depth is invalid; zero is accepted. With the example
				// above, a missing total depth becomes 6.5 and a warning is raised; with no usable
				// stratum the boring is dropped.
				if (!((boring.TotalDepth.HasValue && boring.TotalDepth >= 0)))
				{
					if (lastStratum != null)
					{
						boring.TotalDepth = lastStratum.BaseDepth;
						_warnings[id].Add("Boring bottom depth is invalid, bottom depth will be calculated from last stratum's base depth.");
					}
					else
					{
						keep = false;
						if (!removeBoreholes.Contains(boring))
						{
							removeBoreholes.Add(boring);
						}
						_errors[id].Add("Boring bottom depth is invalid and bottom depth can not be calculated from last stratum's base depth, boring will not be imported.");
					}
				}

				//Add boring id to list
				if (keep)
				{
					// Only ids that passed every check reach this list, and it later decides
					// whether a boring's strata are validated or discarded.
					keepBoringIDs.Add(id);
				}
			}

			//Replace invalid stratum names
			(Dictionary<string, List<string>>, Dictionary<string, List<string>>) stratumNameWarningsAndConvertedNames = ReplaceInvalidStratumNames(_projData.Strata);
			Dictionary<string, List<string>> stratumNameWarnings = stratumNameWarningsAndConvertedNames.Item1;
			if (stratumNameWarnings.Count > 0)
			{
				StratumNameWarnings = stratumNameWarnings;
			}

			//Validate strata
			List<DbStratum> strataWithoutMatch = _projData.Strata.Where(o => String.IsNullOrWhiteSpace(o.BoringId)).ToList();//strata without boring id
			if (strataWithoutMatch.Count() > 0)
			{
				removeStratums.AddRange(strataWithoutMatch);
				_errors.Add("No Boring Id", new List<string> { $"{strataWithoutMatch.Count()} strata are not assigned a boring id and will not be imported." });
			}

			foreach (KeyValuePair<string, List<DbStratum>> item in stratumGroupsByBoring)
			{
				string boringId = item.Key;

				//Strata do not have a boring
				if (!keepBoringIDs.Contains(boringId))
				{
					removeStratums.AddRange(item.Value);

					if (!_errors.ContainsKey(boringId))
						_errors.Add(boringId, new List<string>());

					_errors[boringId].Add($"{item.Value.Count()} strata do not have a matching borehole and will not be imported.");
				}
				else
				{
					//Find last stratum and boring
					List<string> usedDepths = new List<string>();
					string lastBaseDepth = null;

					//Get strata based on boring id
					if (stratumGroupsByBoring.TryGetValue(boringId, out List<DbStratum> strataForBoring))
					{
						foreach (DbStratum stratum in strataForBoring)
						{
							//Check top depth
							if (!stratum.TopDepth.HasValue)
							{
								if (!removeStratums.Contains(stratum))
								{
									removeStratums.Add(stratum);
								}
								_errors[boringId].Add("Stratum's top depth is invalid, stratum will not be imported.");
								continue;
							}
							else
							{
								// Depths are compared as strings rounded to three decimals, so 2.0
								// and 2.0004 both give 2.000 and count as duplicates or as
								// matching depths.
								string topDepth = stratum.TopDepth.Value.ToString("0.000");

								//Check duplicate.
								if (usedDepths.Contains(topDepth))
								{
									if (!removeStratums.Contains(stratum))
									{
										removeStratums.Add(stratum);
									}
									_errors[boringId].Add($"Stratum depth ({topDepth}) exists more than once, first stratum depth will be used.");
									continue;
								}
								else
								{
									usedDepths.Add(topDepth);
								}

								//Check depth
								if (stratum.TopDepth < -0.001)
								{
									if (!removeStratums.Contains(stratum))
									{
										removeStratums.Add(stratum);
									}
									_errors[boringId].Add($"Stratum depth ({topDepth}) is negative, stratum will not be imported");
								}

								//Compare previous stratum's base depth with current stratum's top depth
								if (lastBaseDepth != null)
								{
									if (topDepth != lastBaseDepth)
									{
										_warnings[boringId].Add($"Stratum top depth ({topDepth}) does not match the previous stratum base depth ({lastBaseDepth}).");
									}
								}

								if (stratum.BaseDepth.HasValue)
								{
									lastBaseDepth = stratum.BaseDepth.Value.ToString("0.000");
								}
								else
								{
									// Clearing the base skips the comparison with the next
									// stratum's top, and it also skips the final depth comparison
									// if this is the last stratum.
									lastBaseDepth = null;
									_warnings[boringId].Add("Stratum base depth is invalid, stratum base depth will be calculated.");
								}
							}
						}
					}

					//Compare last stratum's base depth with boring depth.
					DbBorehole boring = _projData.Boreholes.Where(o => o.BoringId == boringId).First();
					if (lastBaseDepth != null)
					{
						if (boring.TotalDepth.HasValue)
						{
							string totalDepth = boring.TotalDepth.Value.ToString("0.000");
							if (totalDepth != lastBaseDepth)
							{
								_warnings[boringId].Add($"Last stratum base depth ({lastBaseDepth}) does not match borehole depth ({totalDepth}).");
							}
						}
					}
				}
			}

			//Remove imported and no need to import boreholes and strata
			foreach (DbBorehole item in removeBoreholes)
			{
				_projData.Boreholes.Remove(item);
			}
			foreach (DbStratum item in removeStratums)
			{
				_projData.Strata.Remove(item);
			}

			//Put only results with errors and warnings in errors and warnings.
			this.Errors = _errors.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
			this.Warnings = _warnings.Where(o => o.Value.Count > 0).ToDictionary(o => o.Key, o => o.Value);
		}

		#endregion
	}
}
