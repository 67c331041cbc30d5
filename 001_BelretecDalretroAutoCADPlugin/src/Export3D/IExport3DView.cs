/*
 * Export view paired with IExport3DPresenter via SetPresenter; it lists surface names and shows
 * vertical exaggeration.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;

namespace Belretec.Dalretro.AutoCADPlugin.Export3D;

public interface IExport3DView : IViewBase
{
    public Form Form { get; }

    void SetPresenter(IExport3DPresenter presenter);

    void DisplayProjectId(string projectId);

    void SetStripStatusText(string text, bool clearTextAfterDelay);

    public void DisplaySurfaces(IEnumerable<string> surfaceNames);

    /// <summary>
    /// The borehole value is nullable and the surface value is not, so only the borehole value may
    /// be absent.
    /// </summary>
    public void SetVerticalExaggeration(double? borehole3DVerticalExaggeration, double surfacsVerticalExaggeration);
}
