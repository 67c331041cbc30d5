/*
 * Presenter contract for project and borehole data: location-type filtering, import by file type,
 * adding boreholes to the drawing, coordinate-system and boundary selection, and custom CSV
 * preview.
 */
using Belretec.Dalretro.Domain.CustomCSV;
using Autodesk.AutoCAD.ApplicationServices;

namespace Belretec.Dalretro.AutoCADPlugin.ManageData;

public interface IManageDataPresenter
{
    void ApplyBoreholeFilter(List<string> locationTypes);

    void TurnOffBoreholeFilter();

    void ResetBoreholeFilter();

    void OnFormLoad(string? projectId = null);

    void ImportBoreholeDataFromFile(ImportFileType dataSourceType);

    public void AddBoreholesToDrawing();

    public void SaveApplicationSettings(Document documentToSaveTo);

    public void SelectProjectCoordinateSystem();

    public void SelectDrawingCoordinateSystem();

    void SelectBoundaryPolyline();

    void OnSelectedProjectChanged();

    /// <summary>
    /// previewData is passed by ref, so the implementation may replace the caller's ProjectData
    /// instance.
    /// </summary>
    public void RetrievePreviewDataFromCustomCSV(string selectedFile, ref ProjectData previewData, CustomCsvTableType tableType);
}
