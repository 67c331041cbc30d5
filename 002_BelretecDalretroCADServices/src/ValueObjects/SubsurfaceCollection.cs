/*
 * Holds the TIN surfaces built for one subsurface model: a top surface, a triangle-graph surface,
 * full stratum surfaces and lens surfaces. Both lists start empty, so callers can append to them
 * without creating them first.
 */
using Autodesk.Civil.DatabaseServices;

namespace Belretec.Dalretro.CADServices.ValueObjects
{
    public class SubsurfaceCollection
    {
        #region Public Properties

        public TinSurface TopSurface { get; set; }
        public TinSurface SubsurfaceTrianglesGraph { get; set; }
        public List<TinSurface> FullStratumSurfaces { get; set; } = [];
        public List<TinSurface> LensSurfaces { get; set; } = [];

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns a new list with full strata first and lenses after. Changing that list leaves
        /// the stored lists as they are, but the surfaces in it are the same objects.
        /// </summary>
        public List<TinSurface> GetFullStratumAndLensSurfaces()
        {
            List<TinSurface> allStratum = FullStratumSurfaces.ToList();
            allStratum.AddRange(LensSurfaces);
            return allStratum;
        }

        #endregion Public Methods
    }
}
