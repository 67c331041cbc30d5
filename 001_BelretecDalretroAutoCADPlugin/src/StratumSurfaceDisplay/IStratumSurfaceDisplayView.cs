/*
 * Declares the form side of the stratum surface display pair: it receives its presenter through
 * SetPresenter and shows the settings objects passed to DisplayStratumVisibilitySettings.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;

namespace Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay
{
    public interface IStratumSurfaceDisplayView : IViewBase
    {
        System.Windows.Forms.Form Form { get; }

        void DisplayStratumVisibilitySettings(IStratumVisibilitySettings settings);
        void SetPresenter(IStratumSurfaceDisplayPresenter presenter);
        void DisplayProjectId(string projectId);
        void SaveApplicationSettings();
    }
}
