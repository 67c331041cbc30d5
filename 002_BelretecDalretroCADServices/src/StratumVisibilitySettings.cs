/*
 * Carries four ordered lists of per-surface visibility entries (plan and model, for full strata
 * and for lenses), plus one exaggeration on/off flag and factor. The lists are created once and
 * exposed only through getters, so callers fill and read them in place with Add.
 */
using System.Collections.Generic;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices
{
    public class StratumVisibilitySettings : IStratumVisibilitySettings
    {
        /// <summary>
        /// Starts at 1.0, which remains the factor when no style was read to replace it.
        /// </summary>
        private double _verticalExag = 1.0;
        private List<StratumVisibilityDisplaySettings> _fullStratumPlanSettings = 
            new List<StratumVisibilityDisplaySettings>();
        private List<StratumVisibilityDisplaySettings> _fullStratumModelSettings = 
            new List<StratumVisibilityDisplaySettings>();
        private List<StratumVisibilityDisplaySettings> _lensPlanSettings = 
            new List<StratumVisibilityDisplaySettings>();
        private List<StratumVisibilityDisplaySettings> _lensModelSettings = 
            new List<StratumVisibilityDisplaySettings>();

        public bool UseVerticalExaggeration { get; set; }

        public double VerticalExag
        {
            get { return _verticalExag; }
            set { _verticalExag = value; }
        }

        public List<StratumVisibilityDisplaySettings> FullStratumPlan
        {
            get { return _fullStratumPlanSettings; }
        }
        public List<StratumVisibilityDisplaySettings> FullStratumModel
        {
            get { return _fullStratumModelSettings; }
        }

        public List<StratumVisibilityDisplaySettings> LensPlan
        {
            get { return _lensPlanSettings; }
        }
        public List<StratumVisibilityDisplaySettings> LensModel
        {
            get { return _lensModelSettings; }
        }
    }
}
