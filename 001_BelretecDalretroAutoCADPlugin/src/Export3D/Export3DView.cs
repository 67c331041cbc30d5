/*
 * Shows the export choices and gathers them for Export3DPresenter.Export. These are the 3D
 * boreholes checkbox, the ticked surface names and a StratumVisibilityDisplaySettings built from
 * one checkbox per surface component. The presenter fills the surface list and the two vertical
 * exaggeration labels when the form loads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;

namespace Belretec.Dalretro.AutoCADPlugin.Export3D;

/// <summary>
/// 3D export dialog: the 3D boreholes, the surfaces to export and which surface components they
/// carry into the new drawing.
/// </summary>
public class Export3DView : DialogView, IExport3DView, IViewBase
{
    /// <summary>
    /// Each name must be a property of StratumVisibilityDisplaySettings, because its checkbox is
    /// tagged with that property and writes through it on Export.
    /// </summary>
    private static readonly string[] ComponentNames = { "Points", "Triangles", "Borders", "MajorContours", "MinorContours", "UserContours", "Gridded", "Directions", "Elevations", "Slopes", "SlopeArrows", "Watersheds" };

    private IExport3DPresenter _presenter;

    private CheckBox cbExportBoreholes3D;
    private Label lblBoreholesVerticalExaggeration;
    private GroupBox gbSurfaces;
    private CheckedListBox clbSurfaces;
    private Label lblSurfacesVerticalExaggeration;
    private GroupBox gbSurfaceComponents;
    private List<CheckBox> _componentCheckBoxes;
    private Button btnExport;
    private Button btnClose;
    private Button btnHelp;

    public Export3DView()
    {
        InitializeComponent();
    }

    public void SetPresenter(IExport3DPresenter presenter)
    {
        _presenter = presenter;
    }

    private void Export3DView_Load(object sender, EventArgs e)
    {
        _presenter.OnFormLoad();
    }

    public void DisplaySurfaces(IEnumerable<string> surfaceNames)
    {
        clbSurfaces.Items.Clear();
        clbSurfaces.Items.AddRange(surfaceNames.Cast<object>().ToArray());
    }

    /// <summary>
    /// Shows both exaggerations and flags them when they differ, since the exported boreholes and
    /// surfaces would then not line up.
    /// </summary>
    public void SetVerticalExaggeration(double? borehole3DVerticalExaggeration, double surfacsVerticalExaggeration)
    {
        lblBoreholesVerticalExaggeration.Text = "Vertical exaggeration: " + (borehole3DVerticalExaggeration?.ToString() ?? "not set");
        lblSurfacesVerticalExaggeration.Text = "Vertical exaggeration: " + surfacsVerticalExaggeration;
        // The values are compared exactly. An unset borehole factor is never flagged, while
        // boreholes at 2 against surfaces at 1 are.
        if (borehole3DVerticalExaggeration.HasValue && borehole3DVerticalExaggeration.Value != surfacsVerticalExaggeration)
        {
            errorProvider1.SetError(lblSurfacesVerticalExaggeration, "The 3D boreholes and the surfaces use different vertical exaggerations.");
        }
    }

    private void btnExport_Click(object sender, EventArgs e)
    {
        // A fresh settings object is built on each click, so a property with no checkbox keeps its
        // default.
        var surfaceComponents = new StratumVisibilityDisplaySettings();
        foreach (var checkBox in _componentCheckBoxes)
        {
            ((PropertyInfo)checkBox.Tag).SetValue(surfaceComponents, checkBox.Checked);
        }
        _presenter.Export(cbExportBoreholes3D.Checked, clbSurfaces.CheckedItems.Cast<string>().ToList(), surfaceComponents);
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnHelp_Click(object sender, EventArgs e)
    {
        HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_3D_EXPORT", "Civil3D_GeoTech_Exporting3DObjects_html");
    }

    /// <summary>
    /// Component checkboxes stack 21 pixels apart from y 20, so the twelfth sits at y 251. Only
    /// Triangles and Borders start ticked. The regex puts a space before each inner capital,
    /// turning MajorContours into Major Contours.
    /// </summary>
    private void InitializeComponent()
    {
        cbExportBoreholes3D = new CheckBox { AutoSize = true, Checked = true, Location = new Point(12, 12), Text = "Export 3D boreholes", UseVisualStyleBackColor = true };
        lblBoreholesVerticalExaggeration = new Label { AutoSize = true, Location = new Point(200, 13), Text = "" };
        gbSurfaces = new GroupBox { Location = new Point(12, 40), Size = new Size(250, 280), Text = "Surfaces", TabStop = false };
        clbSurfaces = new CheckedListBox { CheckOnClick = true, Location = new Point(10, 20), Size = new Size(230, 214) };
        lblSurfacesVerticalExaggeration = new Label { AutoSize = true, Location = new Point(10, 250), Text = "" };
        gbSurfaces.Controls.AddRange(new Control[] { clbSurfaces, lblSurfacesVerticalExaggeration });

        gbSurfaceComponents = new GroupBox { Location = new Point(272, 40), Size = new Size(180, 280), Text = "Surface Components", TabStop = false };
        _componentCheckBoxes = ComponentNames.Select((name, i) => new CheckBox
        {
            AutoSize = true,
            Checked = name == "Triangles" || name == "Borders",
            Location = new Point(10, 20 + i * 21),
            Tag = typeof(StratumVisibilityDisplaySettings).GetProperty(name),
            Text = System.Text.RegularExpressions.Regex.Replace(name, "(\\B[A-Z])", " $1"),
            UseVisualStyleBackColor = true
        }).ToList();
        gbSurfaceComponents.Controls.AddRange(_componentCheckBoxes.ToArray<Control>());

        btnExport = new Button { Location = new Point(200, 330), Size = new Size(80, 23), Text = "Export", UseVisualStyleBackColor = true };
        btnClose = new Button { Location = new Point(286, 330), Size = new Size(80, 23), Text = "Close", UseVisualStyleBackColor = true };
        btnHelp = new Button { Location = new Point(372, 330), Size = new Size(80, 23), Text = "Help", UseVisualStyleBackColor = true };
        btnExport.Click += btnExport_Click;
        btnClose.Click += btnClose_Click;
        btnHelp.Click += btnHelp_Click;

        LayOut("Export3DView", "3D Export", new Size(464, 387), Export3DView_Load, cbExportBoreholes3D, lblBoreholesVerticalExaggeration, gbSurfaces, gbSurfaceComponents, btnExport, btnClose, btnHelp);
    }
}
