/*
 * Defines the 3D borehole view, paired with IBoreholes3DPresenter through SetPresenter. It exposes
 * its Form, nullable geology, label, diameter and exaggeration inputs, a metric flag, and
 * status-text and enable calls.
 */
using Belretec.Dalretro.AutoCADPlugin.CommonUI;

namespace Belretec.Dalretro.AutoCADPlugin.Boreholes3D;

public interface IBoreholes3DView : IViewBase
{
    public Form Form { get; }

    public bool IsComboboxesBeingPopulated { get; set; }

    /// <summary>
    /// Each tuple carries a field's name, length and order; selectedGeologyField, when given, names
    /// the entry to select.
    /// </summary>
    public void DisplayGeologyFields(List<(string Name, int Length, int Order)> geologyFields, string? selectedGeologyField = null);

    public string? GeologyField { get; set; }

    public double? LabelHeight { get; set; }

    public double? Diameter { get; set; }

    public double? VerticalExaggeration { get; set; }

    public void SetPresenter(IBoreholes3DPresenter presenter);

    void DisplayProjectId(string projectId);

    void SetStripStatusText(string text, bool clearTextAfterDelay);

    public bool IsMetric { get; set; }

    void EnableControls();
}
