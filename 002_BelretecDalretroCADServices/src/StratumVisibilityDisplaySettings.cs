/*
 * Holds per-stratum display toggles for a named surface. Every flag starts false in the
 * constructor, so a new instance shows nothing until its flags are set.
 */
namespace Belretec.Dalretro.CADServices
{
    public class StratumVisibilityDisplaySettings
    {
        public StratumVisibilityDisplaySettings()
        {
            Points = false;
            Triangles = false;
            Borders = false;
            MajorContours = false;
            MinorContours = false;
            UserContours = false;
            Gridded = false;
            Directions = false;
            Elevations = false;
            Slopes = false;
            SlopeArrows = false;
            Watersheds = false;
        }

        /// <summary>
        /// The constructor sets neither SurfaceName nor StratumName, so both stay null until
        /// assigned.
        /// </summary>
        public string SurfaceName { get; set; }

        public string StratumName { get; set; }

        public bool Points { get; set; }

        public bool Triangles { get; set; }

        public bool Borders { get; set; }

        public bool MajorContours { get; set; }

        public bool MinorContours { get; set; }

        public bool UserContours { get; set; }

        public bool Gridded { get; set; }

        public bool Directions { get; set; }

        public bool Elevations { get; set; }

        public bool Slopes { get; set; }

        public bool SlopeArrows { get; set; }

        public bool Watersheds { get; set; }
    }
}
