/*
 * Presenter contract for hatch styles; saving, exporting and importing each return a bool.
 */
namespace Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;

public interface IGeologyHatchStyleEditorPresenter
{
    public void OnFormLoad();

    public void RetrieveAndDisplayHatchStyles();

    public bool SaveHatchStyles();

    public bool ExportHatchStyles();

    public bool ImportHatchStyles();
}
