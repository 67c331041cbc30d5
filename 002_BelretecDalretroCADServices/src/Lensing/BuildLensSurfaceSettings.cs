/*
 * Holds the options for building lens surfaces: geology field and stratum names, edge-triangle
 * trimming, how strata are matched, lens extension, node elevation methods, and how lens boundary
 * polylines are shown. StratumNames starts as an empty list rather than null.
 */
using Belretec.Dalretro.CADServices.ApplicationSettings;
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices.Lensing
{
    public class BuildLensSurfaceSettings
    {
        public string GeologyField { get; set; }
        
        public List<string> StratumNames { get; set; } = new List<string>();
        
        public bool IsDynamicDifferential { get; set; }

        public string TopSurfaceName { get; set; }

        /// <summary>
        /// GraphService checks this before rebuilding its master surface. When it is false, none of
        /// the edge-triangle settings below are applied.
        /// </summary>
        public bool TrimEdgeTriangles { get; set; }

        public bool EdgeTrianglesUseTrimmedMean { get; set; }

        public double EdgeTrianglesTrimmedMeanPercent { get; set; }

        /// <summary>
        /// Applied as the surface's maximum triangle length only when TrimEdgeTriangles is true and
        /// EdgeTrianglesUseTrimmedMean is false.
        /// </summary>
        public double EdgeTrianglesMaximumLength { get; set; }

        public MatchStrataMethod MatchStrataBy { get; set; }

        public double LensExtensionPercent { get; set; }

        public NodeElevationCalculationMethod InsertNodeElevationCalculation { get; set; }

        public NodeElevationCalculationMethod ExtensionNodeElevationCalculation { get; set; }

        public ExtensionPointDistanceType ExtensionPointDistanceMethod { get; set; }

        public double ExtensionPointDistance { get; set; }

        public bool ShowLensPolylines { get; set; }

        public LensBoundaryPolylineType LensBoundaryPolylineType { get; set; }
    }
}
