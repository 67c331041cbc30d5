/*
 * Declares what the subsurface profiles form can ask of its presenter: creating a 2D profile,
 * copying it to 3D, erasing or reversing 3D stick log text, selecting boreholes and stations on an
 * alignment, and validating names. Profile view name validation and station selection return
 * tuples that carry an error message beside the result.
 */
using Belretec.Dalretro.CADServices;

namespace Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles
{
    public interface ISubsurfaceProfilesPresenter
    {
        string ProjectId { get; }

        bool LoggingEnabled { get; set; }

        void OnFormLoad();

        void CopySubsurfaceProfileTo3D();

        void EraseStickLogProfile3D();

        void CreateSubsurfaceProfile2D();

        double GetDrawingScale();

        void OnSelectedAlignmentChanged();

        void OnSelectedProfileViewNameChanged();

        (bool ValidationResult, string Station, string Error) ValidateProfileViewName();

        (double? Station, string ErrorMessage) SelectStationOnAlignment(string alignmentName);

        void Reverse3DStickLogProfileText();

        void SaveApplicationSettings(Autodesk.AutoCAD.ApplicationServices.Document documentToSaveTo);

        int SelectStickLogBoreholes(string alignmentName);

        void SetStickLogDiagramParameters(StickLogConfiguration config);

        bool ValidateAlignmentName(string alignmentName);

        void ClearBoreholeSelection();
    }
}
