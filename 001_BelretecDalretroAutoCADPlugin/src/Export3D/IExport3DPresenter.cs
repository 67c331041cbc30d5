/*
 * Presenter contract for 3D export: whether to include boreholes, which named surfaces, and which
 * stratum components show.
 */
using Belretec.Dalretro.CADServices;

namespace Belretec.Dalretro.AutoCADPlugin.Export3D;

public interface IExport3DPresenter
{
    public void OnFormLoad();

    public void Export(bool exportBoreholes3D, List<string> surfacesToExport, StratumVisibilityDisplaySettings surfaceComponents);
}
