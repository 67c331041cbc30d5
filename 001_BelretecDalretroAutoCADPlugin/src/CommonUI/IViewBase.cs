namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// What every dialog view shares with its presenter.
/// </summary>
public interface IViewBase
{
    bool IsComboboxesBeingPopulated { get; set; }
}
