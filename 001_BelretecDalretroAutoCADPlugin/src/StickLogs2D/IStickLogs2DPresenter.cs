/*
 * Presenter contract for 2D stick logs: a read-only ProjectId, drawing scale, creating and erasing
 * logs, and saving settings to a given Document.
 */
using Autodesk.AutoCAD.ApplicationServices;

namespace Belretec.Dalretro.AutoCADPlugin.StickLogs2D;

public interface IStickLogs2DPresenter
{
    public string ProjectId { get; }

    public void OnFormLoad();

    public void Create2DStickLogs();

    public void Erase2DStickLogs();

    public double GetDrawingScale();

    public void SaveApplicationSettings(Document documentToSaveTo);
}
