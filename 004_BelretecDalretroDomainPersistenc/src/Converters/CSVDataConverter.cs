/*
 * Maps parsed CSV rows for location details, hole orientation and field geology descriptions into
 * database borehole, hole orientation and stratum records. Each method walks its input list once
 * and makes one record per row, in input order. Every record is stamped with the project id given
 * to the constructor, and the row's location id is carried over as the boring id.
 */
#region References
using System.Collections.Generic;

using Belretec.Dalretro.Domain.AGM;
using Belretec.Dalretro.Domain.AGS;
using Belretec.Dalretro.Domain.CSV;

#endregion

namespace Belretec.Dalretro.DomainPersistence.Converters
{
	/// <summary>
	/// Holds one project id for its whole lifetime, so each project needs its own instance; the
	/// methods keep no other state and can be called in any order.
	/// </summary>
	public class CSVDataConverter
	{
		#region Fields
		private string _projectId;
		#endregion

		#region Constructors
		public CSVDataConverter(string projectId)
		{
			_projectId = projectId;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Copies location fields across without checking them: easting becomes XCoord, northing
		/// YCoord, ground level Elevation and final depth TotalDepth. Missing values therefore
		/// reach the validator unchanged. An empty input gives an empty list.
		/// </summary>
		public (List<DbBorehole>, List<string>) ConvertCSVLocationDetailsToBoreholes(List<LocationDetail> locationDetails)
		{
			List<DbBorehole> boreholes = new List<DbBorehole>();
			List<string> updatedLocationIds = new List<string>();

			foreach (LocationDetail locationDetail in locationDetails)
			{
				DbBorehole borehole = new DbBorehole
				{
					ProjectId = _projectId,
					BoringId = locationDetail.LocationId,
					LocationType = locationDetail.LocationType,
					XCoord = locationDetail.Easting,
					YCoord = locationDetail.Northing,
					Elevation = locationDetail.GroundLevel,
					TotalDepth = locationDetail.FinalDepth
				};

				boreholes.Add(borehole);
			}

			return (boreholes, updatedLocationIds);
		}

		/// <summary>
		/// Orientation becomes Azimuth; rows that repeat a location id give repeated records, since
		/// nothing here groups or merges them.
		/// </summary>
		public (List<DbHoleOrientation>, List<string>) ConvertCSVOrientationAndInclinationToHoleOrientation(List<OrientationAndInclination> orientationAndInclinations)
		{
			List<DbHoleOrientation> holeOrientations = new List<DbHoleOrientation>();
			List<string> updatedLocationIds = new List<string>();

			foreach (OrientationAndInclination orientationAndInclination in orientationAndInclinations)
			{
				DbHoleOrientation holeOrientation = new DbHoleOrientation
				{
					ProjectId = _projectId,
					BoringId = orientationAndInclination.LocationId,
					Azimuth = orientationAndInclination.Orientation,
					Inclination = orientationAndInclination.Inclination
				};

				holeOrientations.Add(holeOrientation);
			}

			return (holeOrientations, updatedLocationIds);
		}

		/// <summary>
		/// Depths are copied with no ordering or overlap check; the BGS lexicon value becomes
		/// BGSCode.
		/// </summary>
		public (List<DbStratum>, List<string>) ConvertCSVFieldGeologicalDescriptionsToStratum(List<FieldGeologicalDescription> fieldGeologicalDescriptions)
		{
			List<DbStratum> strata = new List<DbStratum>();
			List<string> updatedLocationIds = new List<string>();

			foreach (FieldGeologicalDescription fieldGeologicalDescription in fieldGeologicalDescriptions)
			{
				DbStratum stratum = new DbStratum
				{
					ProjectId = _projectId,
					BoringId = fieldGeologicalDescription.LocationId,
					TopDepth = fieldGeologicalDescription.DepthTop,
					BaseDepth = fieldGeologicalDescription.DepthBase,
					LegendCode = fieldGeologicalDescription.LegendCode,
					GeologyCode1 = fieldGeologicalDescription.GeologyCode,
					GeologyCode2 = fieldGeologicalDescription.GeologyCode2,
					BGSCode = fieldGeologicalDescription.BGSLexicon,
					Description = fieldGeologicalDescription.Description
				};

				strata.Add(stratum);
			}

			return (strata, updatedLocationIds);
		}


		#endregion
	}
}
