/*
 * Presenter contract: create or erase 3D boreholes, handle form load, save settings.
 */
namespace Belretec.Dalretro.AutoCADPlugin.Boreholes3D;

public interface IBoreholes3DPresenter
{
    void Create3DBoreholes();

    void Erase3DBoreholes();

    void OnFormLoad();

    void SaveApplicationSettings();
}
