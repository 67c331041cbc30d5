/*
 * Defines what a stick log form exposes to its presenter: read-write properties for the drawing
 * options, and methods the presenter calls to fill the geology list and show status. The presenter
 * is handed over through SetPresenter.
 */
using System.Collections.Generic;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;

namespace Belretec.Dalretro.AutoCADPlugin.StickLogs2D
{
    public interface IStickLogs2DView : IViewBase
    {
        System.Windows.Forms.Form Form { get; }

        /// <summary>
        /// Declared with new, so through this interface it hides any same-named member inherited
        /// from IViewBase.
        /// </summary>
        new bool IsComboboxesBeingPopulated { get; set; }

        bool IsMetric { set; }

        string GeologyField { get; set; }

        double StickLogWidth { get; set; }

        double VerticalExaggeration { get; set; }

        double Rotation { get; set; }

        bool DepthLabelVisible { get; set; }

        double DepthLabelHeight { get; set; }

        bool GeologyLabelVisible { get; set; }

        double GeologyLabelHeight { get; set; }

        void DisplayGeologyFields(List<(string Name, int FieldLocationId, int GeologyId)> geologyFields);

        void SetPresenter(IStickLogs2DPresenter presenter);

        void DisplayProjectId(string projectId);

        void SetStripStatusText(string text, bool clearTextAfterDelay);

        void EnableControls();
    }
}
