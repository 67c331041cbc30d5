/*
 * Declares the settings contract that ApplicationSettings implements, with the same properties the
 * class defines. It also declares MatchStrataMethod, the type of StratumSurfacesMatchStrataBy.
 * Properties are grouped by feature, and each group begins with an Is...SettingsSaved flag. The
 * profile and 2D stick log members are typed as the concrete settings classes, so every
 * implementation must use those exact types.
 */
using System;
using System.Collections.Generic;
using Belretec.Dalretro.CADServices.ApplicationSettings;
using Belretec.Dalretro.CADServices.Lensing;

namespace Belretec.Dalretro.CADServices.ApplicationSettings
{
    /// <summary>
    /// Depth is value 0, so any settings object that never assigns StratumSurfacesMatchStrataBy
    /// reports Depth.
    /// </summary>
    public enum MatchStrataMethod
    {
        Depth = 0,
        Elevation = 1
    }

    public interface IApplicationSettings
	{
		/// <summary>
		/// One of the per-feature flags; each feature group in this contract starts with a flag
		/// like it.
		/// </summary>
		bool IsManageDataSettingsSaved { get; set; }
		string ProjectId { get; set; }
		/// <summary>
		/// Settable, so a caller can replace the whole list as well as edit its contents.
		/// </summary>
		List<string> SelectedLocationTypes { get; set; }
		bool BeginDateChecked { get; set; }
		DateTime? BeginDate { get; set; }
		bool EndDateChecked { get; set; }
		DateTime? EndDate { get; set; }
		bool MinimumDepthChecked { get; set; }
		double? MinimumDepth { get; set; }
		bool UsePolylineBoundary { get; set; }
		string PolylineBoundaryHandle { get; set; }

		bool IsBuildSurfacesSettingsSaved { get; set; }
		string StratumSurfacesGeologyField { get; set; }

		bool StratumSurfacesDynamicDifferential { get; set; }
		string StratumSurfacesExistingGroundSurfaceName { get; set; }

		bool StratumSurfacesTrimEdgeTriangles { get; set; }
		bool StratumSurfacesEdgeTrianglesUseTrimmedMean { get; set; }
		double StratumSurfacesEdgeTrianglesTrimmedMeanPercent { get; set; }
		double StratumSurfacesEdgeTrianglesMaximumLength { get; set; }
		MatchStrataMethod StratumSurfacesMatchStrataBy { get; set; }
		double StratumSurfacesLensExtensionPercent { get; set; }
		NodeElevationCalculationMethod StratumSurfacesInsertNodeElevationCalculation { get; set; }
		NodeElevationCalculationMethod StratumSurfacesExtensionNodeElevationCalculation { get; set; }
		ExtensionPointDistanceType StratumSurfacesExtensionPointDistanceMethod { get; set; }
		double StratumSurfacesExtensionPointDistance { get; set; }
		bool StratumSurfacesShowLensPolylines { get; set; }
        LensBoundaryPolylineType StratumSurfacesLensBoundaryPolylineType { get; set; }
        bool StratumSurfacesBuildTopSurface { get; set; }
        bool StratumSurfacesBuildStratumSurfaces { get; set; }

		bool IsStratumSurfaceDisplaySettingsSaved { get; set; }


		bool IsSubsurfaceProfilesSettingsSaved { get; set; }
		string AlignmentName { get; set; }
		string ProfileViewName { get; set; }
		string TopSurfaceName { get; set; }
		/// <summary>
		/// Typed as the concrete class rather than IStickLogSettings, so extra members such as
		/// DiagramDirection are visible through this contract.
		/// </summary>
		ProfileStickLogSettings ProfileStickLogSettings { get; set; }

		
		bool IsBorehole3DSettingsSaved { get; set; }
		string Borehole3DGeologyField { get; set; }
		double? Borehole3DLabelHeight { get; set; }
		double? Borehole3DDiameter { get; set; }
		double? Borehole3DVerticalExaggeration { get; set; }


		bool IsStickLog2DSettingsSaved { get; set; }
		StickLog2DSettings StickLog2DSettings { get; set; }
	}
}
