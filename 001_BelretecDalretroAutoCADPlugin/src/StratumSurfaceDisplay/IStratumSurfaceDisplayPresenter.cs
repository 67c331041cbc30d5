/*
 * Lists what a stratum surface display form can ask of its presenter: filling the view, reading
 * values back from the drawing, adding or removing custom stratum boundaries, applying visibility
 * settings for a given surface type, and restoring settings or saving them into a chosen AutoCAD
 * document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.ValueObjects;

namespace Belretec.Dalretro.AutoCADPlugin.StratumSurfaceDisplay
{
    public interface IStratumSurfaceDisplayPresenter
    {
        void AddCustomStratumBoundary(IStratumVisibilitySettings stratumVisibilitySettings);

        void ApplyStratumVisibilitySettings(IStratumVisibilitySettings stratumVisibilitySettings,
            GmSurfaceType surfaceType);

        void DisplayStratumVisibilitySettings();

        void PopulateView();

        void RefreshValuesFromDrawing();

        void RemoveCustomStratumBoundary(IStratumVisibilitySettings stratumVisibilitySettings);

        void RestoreApplicationSettings();

        void SaveApplicationSettings(Document documentToSaveTo);
    }
}
