/*
 * Declares PlanOrModel, and a contract of per-stratum display lists split into full stratum or
 * lens and plan or model. It also has an exaggeration toggle and value. The lists are getter-only,
 * so callers can change their contents but cannot replace them.
 */
using System.Collections.Generic;

namespace Belretec.Dalretro.CADServices
{
    public enum PlanOrModel
    {
        Plan,
        Model,
    }

    public interface IStratumVisibilitySettings
    {
        bool UseVerticalExaggeration { get; set; }
        
        double VerticalExag { get; set; }

        List<StratumVisibilityDisplaySettings> FullStratumModel { get; }

        List<StratumVisibilityDisplaySettings> FullStratumPlan { get; }

        List<StratumVisibilityDisplaySettings> LensPlan { get; }

        List<StratumVisibilityDisplaySettings> LensModel { get; }
    }
}
