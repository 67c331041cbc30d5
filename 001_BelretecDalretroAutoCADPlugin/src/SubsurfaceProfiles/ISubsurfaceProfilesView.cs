/*
 * Defines the subsurface profiles form as its presenter sees it. Most option controls appear as
 * read-write properties, and a few are write-only. Display and selection methods let the presenter
 * fill the surface, alignment and profile view lists and read back the user's choices. Station
 * bounds can be set either as numbers or as preformatted strings.
 */
using System.Collections.Generic;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
namespace Belretec.Dalretro.AutoCADPlugin.SubsurfaceProfiles
{
    public interface ISubsurfaceProfilesView : IViewBase
    {
        System.Windows.Forms.Form Form { get; }

        /// <summary>
        /// Declared with new, so through this interface it hides any same-named member reached
        /// through IViewBase.
        /// </summary>
        new bool IsComboboxesBeingPopulated { get; set; }

        /// <summary>
        /// Write-only: the presenter pushes the unit system in, and the view has no getter to read
        /// it back.
        /// </summary>
        bool IsMetric { set; }

        bool WaterTableProfile { get; set; }

        bool StratumProfiles { get; set; }

        double VerticalExaggeration { get; set; }

        /// <summary>
        /// Write-only, unlike VerticalExaggeration above, so the view cannot report a scale back.
        /// </summary>
        double VerticalScale { set; }

        Belretec.Dalretro.CADServices.ApplicationSettings.DiagramDirectionType DiagramDirection { get; set; }

        double AlignmentStationStart { get; set; }

        double AlignmentStationEnd { get; set; }

        double ProfileViewStationStart { get; set; }

        double ProfileViewStationEnd { get; set; }

        /// <summary>
        /// These string setters let the presenter show a station that is already formatted,
        /// alongside the double properties above that carry raw values.
        /// </summary>
        void SetAlignmentStationStartString(string station);

        void SetAlignmentStationEndString(string station);

        void SetProfileViewStationStartString(string station);

        void SetProfileViewStationEndString(string station);

        bool SampleTypeVisible { get; set; }

        bool GridLinesVisible { get; set; }

        bool WaterContentVisible { get; set; }

        bool BlowCountVisible { get; set; }

        bool NValueVisible { get; set; }

        bool LocationLabelVisible { get; set; }

        bool LocationLineVisible { get; set; }

        Belretec.Dalretro.CADServices.ApplicationSettings.StratumType StratumType { get; set; }

        bool SolidFilledStrata { get; set; }

        bool MaterialSymbolVisible { get; set; }

        bool MaterialColorVisible { get; set; }

        bool MaterialDepthVisible { get; set; }

        bool MaterialNameVisible { get; set; }

        bool WaterTableLevelVisible { get; set; }

        double AxisTickLabelHeight { get; set; }

        double AxisTickLength { get; set; }

        double AxisSpacing { get; set; }

        bool SamplesAxisLeft { get; set; }

        bool SampleCodesVisible { get; set; }

        string LocationLineColor { get; set; }

        double LocationLineWidth { get; set; }

        double MaterialLabelSpace { get; set; }

        double MaterialLabelHeight { get; set; }

        double StickLogLabelHeight { get; set; }

        double StickLogWidth { get; set; }

        string ProfileGeologyField { get; set; }

        void SetGeologyFields(List<(string EsriFieldName, int EsriFieldAlias, int EsriFieldOrder)> geologyFields);

        /// <summary>
        /// Write-only flag set by the presenter, so the view cannot be asked whether the profile
        /// view exists.
        /// </summary>
        bool ProfileViewExists { set; }

        void DisplayBoreholesSelected(int selectedBoreholeCount);

        /// <summary>
        /// Here and in the two methods below, the selected name defaults to null, so a call can
        /// fill a list without naming a selection.
        /// </summary>
        void DisplaySurfaces(List<string> surfaces, string selectedSurfaceName = null);

        void DisplayAlignments(List<string> alignmentNames, string selectedAlignmentName = null);

        void DisplayProfileViews(List<string> profileViewNames, string selectedProfileViewName = null);

        void SetDefaultAlignmentName();

        void SetDefaultProfileViewName();

        void SetSelectedTopSurfaceName(string topSurfaceName);

        void SetSelectedAlignmentName(string alignmentName);

        void SetSelectedProfileViewName(string profileViewName);

        string GetSelectedTopSurfaceName();

        string GetSelectedAlignmentName();

        string GetSelectedProfileViewName();

        void SetPresenter(ISubsurfaceProfilesPresenter presenter);

        void DisplayProjectId(string projectId);

        void SaveApplicationSettings();

        void EnableControls();
    }
}
