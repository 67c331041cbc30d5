/*
 * Presenter contract for surfaces: lens surfaces take stratum names, full stratum surfaces take
 * none, and PopulateView needs an AcadTransactionManager.
 */
using Belretec.Dalretro.CADServices;

namespace Belretec.Dalretro.AutoCADPlugin.BuildSurfaces;

public interface IBuildSurfacesPresenter
{
    void OnFormLoad();

    void PopulateView(AcadTransactionManager transMgr);

    void DisplayStratumNames();

    void SaveApplicationSettings();

    void BuildLensSurfaces(List<string> stratumNames);

    void BuildFullStratumSurfaces();
}
