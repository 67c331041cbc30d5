/*
 * Hatch-style editor view, paired with its presenter by SetPresenter. Edited styles come back from
 * its grid keyed by string, and configurations plus drawing pattern names go in through two
 * display methods.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;

public interface IGeologyHatchStyleEditorView : IViewBase
{
    /// <summary>
    /// Has no setter, so the dictionary instance can't be replaced through this interface.
    /// </summary>
    public Dictionary<string, string> DeletedHatchStyles { get; }

    public bool StylesWereImported { get; set; }

    void SetPresenter(IGeologyHatchStyleEditorPresenter presenter);

    public Dictionary<string, GeologyHatchStyle> RetrieveHatchStylesFromGrid();

    public void DisplayHatchStyles(List<string> drawingHatchPatternNames, GeologyHatchStyleConfiguration hatchStyleConfig);

    void DisplayImportedHatchStyles(List<string> drawingHatchPatternNames, GeologyHatchStyleConfiguration hatchStyleConfig);
}
