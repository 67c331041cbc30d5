/*
 * Reads and writes the on/off visibility of twelve surface display components, separately for plan
 * and model views, together with the elevation exaggeration of the surface styles used by stratum
 * and lens surfaces. GetStratumVisibilitySettings walks the graph surface, the full-stratum
 * surfaces and the lens surfaces supplied by LandServices. It copies each style's flags into a
 * StratumVisibilitySettings and condenses the exaggeration of the ten component styles into one
 * on/off value and one factor. ApplyStratumVisibilitySettings takes such an object back and
 * resolves each entry's SurfaceName to a surface, then to a style by the name stored in that
 * surface's XData. It writes the flags onto that style and, in the model pass, the exaggeration as
 * well. Styles are edited rather than surfaces, so entries that resolve to the same style
 * overwrite each other and the last one wins.
 */
using System.Collections.Generic;
using Belretec.Dalretro.CADServices.ValueObjects;
using Belretec.Dalretro.Domain;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Keeps no state beyond the two services; every call reads or writes live style objects in the
    /// drawing. ObjectId.GetObject works through the top transaction, so callers need a transaction
    /// open before these methods run.
    /// </summary>
    public class StratumVisibilityService
    {
        private LandServices _landServices;
        private AcadDocumentService _docService;
        /// <summary>
        /// The document service comes from the same LandServices instance, so both fields refer to
        /// one drawing.
        /// </summary>
        public StratumVisibilityService(LandServices landServices)
        {
            _landServices = landServices;
            _docService = landServices.DocService;
        }

        /// <summary>
        /// Entries are added in a fixed order: the graph surface first, then the full strata in
        /// enumeration order, then one entry per distinct lens stratum. Example: graph G, full
        /// strata A and B, and lenses "A &gt; B", "A &gt; C", "B &gt; C". The full-stratum lists
        /// become [G, A, B] and the lens lists become [G, A, B], where the A entry points at
        /// surface "A &gt; B". styleCount ends at 5.
        /// </summary>
        public IStratumVisibilitySettings GetStratumVisibilitySettings()
        {
            var settings = new StratumVisibilitySettings();
            SubsurfaceCollection subsurface = _landServices.GetStratumAndLensSurfaces();
            // vertExagList gathers the distinct exaggeration factors in first-seen order.
            // vertExagCtr counts components in exaggerate mode. styleCount counts the styles read,
            // each of which contributes ten components.
            var vertExagList = new List<double>();
            int vertExagCtr = 0;
            int styleCount = 0;

            // Add the graph surface first
            if(subsurface.SubsurfaceTrianglesGraph != null)
            {
                // The graph surface's name serves as both the display name and the lookup name. It
                // is added to all four lists, so applying either full-stratum or lens settings
                // also rewrites the graph surface's style.
                string fullGraphSurfaceName = subsurface.SubsurfaceTrianglesGraph.Name;
                var graphId = subsurface.SubsurfaceTrianglesGraph.StyleId;
                var graphSurfaceStyle = ((SurfaceStyle)graphId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForNotify));

                settings.FullStratumPlan.Add(GetDisplaySettingsPlan(fullGraphSurfaceName,
                    fullGraphSurfaceName, graphSurfaceStyle));
                settings.FullStratumModel.Add(GetDisplaySettingsModel(fullGraphSurfaceName,
                    fullGraphSurfaceName, graphSurfaceStyle));
                settings.LensPlan.Add(GetDisplaySettingsPlan(fullGraphSurfaceName,
                    fullGraphSurfaceName, graphSurfaceStyle));
                settings.LensModel.Add(GetDisplaySettingsModel(fullGraphSurfaceName,
                    fullGraphSurfaceName, graphSurfaceStyle));
                // The graph style is read first, so its PointStyle factor becomes the list's first
                // element and the reported VerticalExag whenever a graph surface exists.
                GetVerticalExaggerationSettings(graphSurfaceStyle, ref vertExagList, ref vertExagCtr);
                ++styleCount;
            }

            // Setup for the rest of the surfaces
            var processedStratums = new List<string>();

            // Every full-stratum surface gets its own entry even when several share one style.
            // Unlike the lens loop, there is no duplicate check here.
            foreach (var surface in subsurface.FullStratumSurfaces)
            {
                var surfaceStyleId = surface.StyleId;
                var surfaceStyle = ((SurfaceStyle)surfaceStyleId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead));

                settings.FullStratumPlan.Add(GetDisplaySettingsPlan(surface.Name,
                    surface.Name, surfaceStyle));
                settings.FullStratumModel.Add(GetDisplaySettingsModel(surface.Name,
                    surface.Name, surfaceStyle));
                GetVerticalExaggerationSettings(surfaceStyle, ref vertExagList, ref vertExagCtr);
                ++styleCount;
            }

            foreach (var surface in subsurface.LensSurfaces)
            {
                var surfaceStyleId = surface.StyleId;
                var surfaceStyle = ((SurfaceStyle)surfaceStyleId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead));

                // Lens names are Stratum A to Stratum B should get display name Stratum A
                string stratumName = surface.Name.Split(new[] { " > " }, StringSplitOptions.None)[0];

                // The display name is the part before the first " > ", so "Clay > Sand" gives
                // "Clay"; a name without the separator is used whole. Only the first lens seen for
                // each stratum is kept, and its full name becomes SurfaceName. Later lenses of
                // that stratum contribute no flags or exaggeration data, and applying lens
                // settings edits only the style reached through that first surface.
                if (!processedStratums.Contains(stratumName))
                {
                    processedStratums.Add(stratumName);
                    settings.LensPlan.Add(GetDisplaySettingsPlan(stratumName,
                        surface.Name, surfaceStyle));
                    settings.LensModel.Add(GetDisplaySettingsModel(stratumName,
                        surface.Name, surfaceStyle));
                    GetVerticalExaggerationSettings(surfaceStyle, ref vertExagList, ref vertExagCtr);
                    ++styleCount;
                }
            }

            // Each style has ten components, all given the same factor by an Apply.
            settings.UseVerticalExaggeration = GetVerticalExaggerationSetting(vertExagCtr, styleCount * 10);
            // VerticalExag takes the first distinct factor seen, not an average or a majority. For
            // factors [1.0, 2.5], 1.0 is reported and 2.5 is dropped. With no styles read the list
            // stays empty and the 1.0 default of StratumVisibilitySettings remains.
            if (vertExagList.Count > 0)
            {
                settings.VerticalExag = vertExagList[0];
            }

            return settings;
        }
        /// <summary>
        /// Reads the Visible flag of each of the twelve plan-view display components into a new
        /// entry. stratumName is what the user sees; surfaceName is what
        /// ApplyStratumVisibilitySettings later looks up. Borders maps to the Boundary component.
        /// </summary>
        private StratumVisibilityDisplaySettings GetDisplaySettingsPlan(string stratumName, string surfaceName, SurfaceStyle surfaceStyle)
        {
            return new StratumVisibilityDisplaySettings
            {
                StratumName = stratumName,
                SurfaceName = surfaceName,
                Points = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Points).Visible,
                Triangles = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Visible,
                Borders = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Boundary).Visible,
                MajorContours = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.MajorContour).Visible,
                MinorContours = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.MinorContour).Visible,
                UserContours = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.UserContours).Visible,
                Gridded = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Gridded).Visible,
                Directions = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Directions).Visible,
                Elevations = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Elevations).Visible,
                Slopes = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Slopes).Visible,
                SlopeArrows = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.SlopeArrows).Visible,
                Watersheds = surfaceStyle.GetDisplayStylePlan(SurfaceDisplayStyleType.Watersheds).Visible
            };
        }
        /// <summary>
        /// Reads the same twelve flags as GetDisplaySettingsPlan, but from the model (3D) display
        /// styles.
        /// </summary>
        private StratumVisibilityDisplaySettings GetDisplaySettingsModel(string stratumName, string surfaceName, SurfaceStyle surfaceStyle)
        {
            return new StratumVisibilityDisplaySettings
            {
                StratumName = stratumName,
                SurfaceName = surfaceName,
                Points = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Points).Visible,
                Triangles = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Triangles).Visible,
                Borders = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Boundary).Visible,
                MajorContours = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.MajorContour).Visible,
                MinorContours = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.MinorContour).Visible,
                UserContours = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.UserContours).Visible,
                Gridded = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Gridded).Visible,
                Directions = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Directions).Visible,
                Elevations = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Elevations).Visible,
                Slopes = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Slopes).Visible,
                SlopeArrows = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.SlopeArrows).Visible,
                Watersheds = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Watersheds).Visible
            };
        }

        /// <summary>
        /// FullStratum selects the full-stratum list pair; any other surfaceType selects the lens
        /// pair. The plan pass runs over every entry before the model pass. Only the model pass
        /// writes the exaggeration, once per model entry, with the same values from newSettings
        /// each time.
        /// </summary>
        public void ApplyStratumVisibilitySettings(IStratumVisibilitySettings newSettings, GmSurfaceType surfaceType)
        {
            var stratumSettings = surfaceType == GmSurfaceType.FullStratum
                ? newSettings.FullStratumPlan
                : newSettings.LensPlan;
            var stratumModelSettings = surfaceType == GmSurfaceType.FullStratum
                ? newSettings.FullStratumModel
                : newSettings.LensModel;

            foreach (var settings in stratumSettings)
            {
                // The surface is fetched by the entry's SurfaceName. Its style then comes from the
                // style name stored in the surface's XData, not from the surface's StyleId.
                var tin = _landServices.GetSurface(settings.SurfaceName);
                var surfaceProps = XDataRepository.RetrieveTinSurfaceProperties(tin);
                string surfaceName = tin.Name;
                var surfaceStyle = _landServices.GetSurfaceStyle(surfaceProps.SurfaceStyleName);

                // Display styles can only change on a write-enabled object. UpgradeOpen promotes
                // the read-opened style so the setters below do not throw for that reason.
                if (!surfaceStyle.IsWriteEnabled)
                {
                    surfaceStyle.UpgradeOpen();
                }

                // An exception on any component ends the updates for this entry. Components set
                // before it keep their new values, and the loop continues with the next entry.
                try
                {
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Points, PlanOrModel.Plan, settings.Points);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Triangles, PlanOrModel.Plan, settings.Triangles);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Boundary, PlanOrModel.Plan, settings.Borders);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MajorContour, PlanOrModel.Plan, settings.MajorContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MinorContour, PlanOrModel.Plan, settings.MinorContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.UserContours, PlanOrModel.Plan, settings.UserContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Gridded, PlanOrModel.Plan, settings.Gridded);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Directions, PlanOrModel.Plan, settings.Directions);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Elevations, PlanOrModel.Plan, settings.Elevations);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Slopes, PlanOrModel.Plan, settings.Slopes);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.SlopeArrows, PlanOrModel.Plan, settings.SlopeArrows);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Watersheds, PlanOrModel.Plan, settings.Watersheds);
                }
                catch
                {

                }
            }

            foreach (var settings in stratumModelSettings)
            {
                var tin = _landServices.GetSurface(settings.SurfaceName);
                var surfaceProps = XDataRepository.RetrieveTinSurfaceProperties(tin);
                string surfaceName = tin.Name;
                var surfaceStyle = _landServices.GetSurfaceStyle(surfaceProps.SurfaceStyleName);

                if (!surfaceStyle.IsWriteEnabled)
                {
                    surfaceStyle.UpgradeOpen();
                }

                try
                {
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Points, PlanOrModel.Model, settings.Points);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Triangles, PlanOrModel.Model, settings.Triangles);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Boundary, PlanOrModel.Model, settings.Borders);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MajorContour, PlanOrModel.Model, settings.MajorContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.MinorContour, PlanOrModel.Model, settings.MinorContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.UserContours, PlanOrModel.Model, settings.UserContours);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Gridded, PlanOrModel.Model, settings.Gridded);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Directions, PlanOrModel.Model, settings.Directions);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Elevations, PlanOrModel.Model, settings.Elevations);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Slopes, PlanOrModel.Model, settings.Slopes);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.SlopeArrows, PlanOrModel.Model, settings.SlopeArrows);
                    SetSurfaceVisibility(surfaceStyle, SurfaceDisplayStyleType.Watersheds, PlanOrModel.Model, settings.Watersheds);

                    // The single on/off value and factor from newSettings go to every style in the
                    // model list, so all edited styles end up with the same exaggeration. This
                    // call sits inside the try, so a failing visibility setter above skips it for
                    // that entry.
                    SetSurfaceVerticalExaggeration(surfaceStyle, 
                        newSettings.UseVerticalExaggeration, newSettings.VerticalExag);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Picks the plan or model display style of one component and sets its Visible flag. A
        /// planOrModel other than Plan or Model, or a null display style, leaves the style
        /// unchanged.
        /// </summary>
        private void SetSurfaceVisibility(SurfaceStyle surfaceStyle, SurfaceDisplayStyleType styleType, PlanOrModel planOrModel, bool isVisible)
        {
            DisplayStyle displayStyle = null;

            if (planOrModel == PlanOrModel.Plan)
            {
                displayStyle = surfaceStyle.GetDisplayStylePlan(styleType);
            }
            else if (planOrModel == PlanOrModel.Model)
            {
                displayStyle = surfaceStyle.GetDisplayStyleModel(styleType);
            }

            if (displayStyle != null)
            {
                displayStyle.Visible = isVisible;
            }
        }

        /// <summary>
        /// Reads the ten component styles of one surface style; there are fewer than the twelve
        /// visibility flags because all contours share ContourStyle. A factor is appended only if
        /// no exactly equal value is already listed. vertExagCtr rises by one per component whose
        /// DisplayMode is ExaggerateElevation, so by at most ten per call. Example: all factors
        /// 2.0, with only triangles and contours exaggerated, adds 2.0 once and raises the counter
        /// by 2.
        /// </summary>
        void GetVerticalExaggerationSettings(SurfaceStyle surfaceStyle, ref List<double> vertExagList, ref int vertExagCtr)
        {
            double exag = surfaceStyle.PointStyle.ExaggerateElevationBy;

            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.PointStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.TriangleStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.TriangleStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.BoundaryStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.BoundaryStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.ContourStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.ContourStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }
            exag = surfaceStyle.GridStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.GridStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.DirectionStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.DirectionStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.ElevationStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.ElevationStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }
            exag = surfaceStyle.SlopeStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.SlopeStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }
            exag = surfaceStyle.SlopeArrowStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.SlopeArrowStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }

            exag = surfaceStyle.WatershedStyle.ExaggerateElevationBy;
            if (!vertExagList.Contains(exag))
            {
                vertExagList.Add(exag);
            }
            if (surfaceStyle.WatershedStyle.DisplayMode == SurfaceDisplay3dType.ExaggerateElevation)
            {
                ++vertExagCtr;
            }
        }
        /// <summary>
        /// Holds one integer per visibility flag; GetTotal adds all twelve.
        /// </summary>
        private class VisibilityCounter
        {
            public int Points;
            public int Triangles;
            public int Borders;
            public int MajorContours;
            public int MinorContours;
            public int UserContours;
            public int Gridded;
            public int Directions;
            public int Elevations;
            public int Slopes;
            public int SlopeArrows;
            public int Watersheds;

            public int GetTotal()
            {
                return Points + Triangles +
                Borders + MajorContours + MinorContours +
                UserContours + Gridded + Directions +
                Elevations + Slopes + SlopeArrows +
                Watersheds;
            }
        }

        /// <summary>
        /// Writes the same factor into all ten component styles. It then sets every DisplayMode to
        /// ExaggerateElevation when exaggeration is requested and the factor is not negative,
        /// otherwise to UseSurfaceElevation. A factor such as -1.0 is still written, with the mode
        /// switched off.
        /// </summary>
        void SetSurfaceVerticalExaggeration(SurfaceStyle surfaceStyle, bool useExaggeration, double exaggeration)
        {
            if ((useExaggeration == false) || (exaggeration < 0.0))
            {
                useExaggeration = false;
            }

            surfaceStyle.PointStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.TriangleStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.BoundaryStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.ContourStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.GridStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.DirectionStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.ElevationStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.SlopeStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.SlopeArrowStyle.ExaggerateElevationBy = exaggeration;
            surfaceStyle.WatershedStyle.ExaggerateElevationBy = exaggeration;

            SurfaceDisplay3dType displayExag = useExaggeration ? SurfaceDisplay3dType.ExaggerateElevation : SurfaceDisplay3dType.UseSurfaceElevation;

            surfaceStyle.PointStyle.DisplayMode = displayExag;
            surfaceStyle.TriangleStyle.DisplayMode = displayExag;
            surfaceStyle.BoundaryStyle.DisplayMode = displayExag;
            surfaceStyle.ContourStyle.DisplayMode = displayExag;
            surfaceStyle.GridStyle.DisplayMode = displayExag;
            surfaceStyle.DirectionStyle.DisplayMode = displayExag;
            surfaceStyle.ElevationStyle.DisplayMode = displayExag;
            surfaceStyle.SlopeStyle.DisplayMode = displayExag;
            surfaceStyle.SlopeArrowStyle.DisplayMode = displayExag;
            surfaceStyle.WatershedStyle.DisplayMode = displayExag;
        }

        /// <summary>
        /// Returns false only for a count of zero; total does not affect the result.
        /// </summary>
        bool GetVerticalExaggerationSetting(int trueCount, int total)
        {
            if (trueCount == 0)
            {
                return false;
            }
            return true;
        }
    }
}
