/*
 * Holds the user's choices for the CAD commands in one mutable object, grouped by feature: data
 * filtering, stratum surface building, subsurface profiles, 3D boreholes and 2D stick logs. Each
 * group has its own Is...SettingsSaved flag next to its values. The constructor takes the
 * drawing's unit flag and passes it on to both nested stick log settings objects. Metric drawings
 * get sizes converted through SettingsHelper.ToMM, and other drawings keep the raw value.
 */
using System;
using System.Collections.Generic;
using Belretec.Dalretro.CADServices.Lensing;

namespace Belretec.Dalretro.CADServices.ApplicationSettings
{
	public class ApplicationSettings : IApplicationSettings
	{
		public ApplicationSettings(bool isMetric)
		{
			// Starts as an empty list, so callers can add location types without a null check.
			SelectedLocationTypes = new List<string>();
			ProfileStickLogSettings = new ProfileStickLogSettings(isMetric);
			StickLog2DSettings = new StickLog2DSettings(isMetric);

			// Metric label height is ToMM(0.1): 25.4 × 0.1 × 2 = 5.08 rounds to 5, then halved
			// gives 2.5; the diameter works out the same way, 6.35 to 6 to 3.
			Borehole3DLabelHeight = isMetric ? SettingsHelper.ToMM(0.1) : 0.1;
			Borehole3DDiameter = isMetric ? SettingsHelper.ToMM(0.125) : 0.125;
			// Borehole3D multiplies the collar elevation and every depth by this factor, so 1
			// draws depths at their true scale.
			Borehole3DVerticalExaggeration = 1;

			StratumSurfacesTrimEdgeTriangles = false;
			StratumSurfacesEdgeTrianglesUseTrimmedMean = false;
			StratumSurfacesEdgeTrianglesTrimmedMeanPercent = 5;
			StratumSurfacesEdgeTrianglesMaximumLength = -1;
			StratumSurfacesLensExtensionPercent = 50;
			StratumSurfacesInsertNodeElevationCalculation = NodeElevationCalculationMethod.CopyStratumDepth;
			StratumSurfacesExtensionNodeElevationCalculation = NodeElevationCalculationMethod.CopyStratumElevation;
			StratumSurfacesExtensionPointDistanceMethod = ExtensionPointDistanceType.Relative;
			StratumSurfacesExtensionPointDistance = 100;
			StratumSurfacesBuildStratumSurfaces = true;
		}

		public bool IsManageDataSettingsSaved { get; set; }
		public string ProjectId { get; set; }
		public List<string> SelectedLocationTypes { get; set; }
		public bool BeginDateChecked { get; set; }
		public DateTime? BeginDate { get; set; }
		public bool EndDateChecked { get; set; }
		public DateTime? EndDate { get; set; }
		public bool MinimumDepthChecked { get; set; }
		public double? MinimumDepth { get; set; }
		public string PolylineBoundaryHandle { get; set; }
		public bool UsePolylineBoundary { get; set; }


		public bool IsBuildSurfacesSettingsSaved { get; set; }
		public string StratumSurfacesGeologyField { get; set; }

		public bool StratumSurfacesDynamicDifferential { get; set; }
		public string StratumSurfacesExistingGroundSurfaceName { get; set; }

		public bool StratumSurfacesTrimEdgeTriangles { get; set; }
		public bool StratumSurfacesEdgeTrianglesUseTrimmedMean { get; set; }
		public double StratumSurfacesEdgeTrianglesTrimmedMeanPercent { get; set; }
		public double StratumSurfacesEdgeTrianglesMaximumLength { get; set; }
		/// <summary>
		/// Not set in the constructor, so it starts as MatchStrataMethod.Depth, the enum's zero
		/// value.
		/// </summary>
		public MatchStrataMethod StratumSurfacesMatchStrataBy { get; set; }
		public double StratumSurfacesLensExtensionPercent { get; set; }
		public NodeElevationCalculationMethod StratumSurfacesInsertNodeElevationCalculation { get; set; }
		public NodeElevationCalculationMethod StratumSurfacesExtensionNodeElevationCalculation { get; set; }
		public ExtensionPointDistanceType StratumSurfacesExtensionPointDistanceMethod { get; set; }
		public double StratumSurfacesExtensionPointDistance { get; set; }
		public bool StratumSurfacesShowLensPolylines { get; set; }
        /// <summary>
        /// Not set in the constructor, so it starts as Polyline2d; the string properties start as
        /// null.
        /// </summary>
        public LensBoundaryPolylineType StratumSurfacesLensBoundaryPolylineType { get; set; }
        public bool StratumSurfacesBuildTopSurface { get; set; }
        public bool StratumSurfacesBuildStratumSurfaces { get; set; }

        public bool IsStratumSurfaceDisplaySettingsSaved { get; set; }
		

		public bool IsSubsurfaceProfilesSettingsSaved { get; set; }
		public string AlignmentName { get; set; }
		public string ProfileViewName { get; set; }
		public string TopSurfaceName { get; set; }
		public ProfileStickLogSettings ProfileStickLogSettings { get; set; }


		public bool IsBorehole3DSettingsSaved { get; set; }
		public string Borehole3DGeologyField { get; set; }
		public double? Borehole3DLabelHeight { get; set; }
		public double? Borehole3DDiameter { get; set; }
		/// <summary>
		/// Nullable, yet the constructor always assigns 1, so a fresh instance never holds null
		/// here.
		/// </summary>
		public double? Borehole3DVerticalExaggeration { get; set; }


		public bool IsStickLog2DSettingsSaved { get; set; }
		public StickLog2DSettings StickLog2DSettings { get; set; }


	}
}
