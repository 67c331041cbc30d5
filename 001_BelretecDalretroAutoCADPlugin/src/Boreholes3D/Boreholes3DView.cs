/*
 * Collects the settings for building 3D borehole solids and passes each button press to an
 * IBoreholes3DPresenter. SetPresenter must run before the form is shown, because the Load handler
 * calls the presenter's OnFormLoad, which fills the dialog through DisplayGeologyFields, IsMetric
 * and the three number properties. Every change to the combo box or to a number box re-runs
 * EnableControls, so the Create button follows the inputs as they are typed. Close saves the
 * application settings before the dialog shuts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;

namespace Belretec.Dalretro.AutoCADPlugin.Boreholes3D;

/// <summary>
/// 3D borehole dialog: the geology field, label height, diameter and vertical exaggeration the
/// presenter builds the borehole solids from.
/// </summary>
public class Boreholes3DView : DialogView, IBoreholes3DView, IViewBase
{
    private IBoreholes3DPresenter _presenter;
    /// <summary>
    /// Backs IsMetric; the setter also rewrites the units label, which starts out reading inches.
    /// </summary>
    private bool _isMetric;

    private Label lblGeologyField;
    private ComboBox cbxGeologyField;
    private Label lblLabelHeight;
    private TextBox tbLabelHeight;
    private Label lblDiameter;
    private TextBox tbDiameter;
    private Label lblVerticalExaggeration;
    private TextBox tbVerticalExaggeration;
    private Label lblDrawingMeasurement;
    private Button btnErase3DBoreholes;
    private Button btnCreate3DBoreholes;
    private Button btnClose;
    private Button btnHelp;

    public Boreholes3DView()
    {
        InitializeComponent();
    }

    public void SetPresenter(IBoreholes3DPresenter presenter)
    {
        _presenter = presenter;
    }

    private void Boreholes3DView_Load(object sender, EventArgs e)
    {
        _presenter.OnFormLoad();
    }

    public bool IsMetric
    {
        get => _isMetric;
        set
        {
            _isMetric = value;
            lblDrawingMeasurement.Text = value ? "All values are in plotted millimeters" : "All values are in plotted inches";
        }
    }

    /// <summary>
    /// Lists the fields by name; the saved field is selected when given and listed, otherwise the
    /// field with the highest second value (the last one added).
    /// </summary>
    public void DisplayGeologyFields(List<(string Name, int Length, int Order)> geologyFields, string? selectedGeologyField = null)
    {
        // The list is rebuilt from scratch and shown sorted by name, whatever order the caller
        // passes.
        cbxGeologyField.Items.Clear();
        foreach (var (name, length, order) in geologyFields.OrderBy(o => o.Name))
        {
            cbxGeologyField.Items.Add(new GeologyField(name, length, order));
        }
        if (geologyFields.Count > 0)
        {
            // Default pick: the entry with the largest Length. The sort is stable, so among equal
            // lengths the later one in the caller's list wins; lengths 10, 40, 40 select the third
            // entry.
            GeologyField = geologyFields.OrderBy(o => o.Length).Last().Name;
        }
        // Applied last so a saved name overrides the default; null or a name that is not listed
        // leaves the default in place.
        GeologyField = selectedGeologyField;
    }

    public string? GeologyField
    {
        get => ((GeologyField)cbxGeologyField.SelectedItem)?.Name;
        set
        {
            // A null or unknown name leaves the current selection as it is.
            var item = cbxGeologyField.Items.Cast<GeologyField>().FirstOrDefault(o => o.Name == value);
            if (item != null)
            {
                cbxGeologyField.SelectedItem = item;
            }
        }
    }

    public double? LabelHeight { get => ReadDouble(tbLabelHeight); set => tbLabelHeight.Text = value?.ToString(); }

    public double? Diameter { get => ReadDouble(tbDiameter); set => tbDiameter.Text = value?.ToString(); }

    public double? VerticalExaggeration { get => ReadDouble(tbVerticalExaggeration); set => tbVerticalExaggeration.Text = value?.ToString(); }

    private static double? ReadDouble(TextBox textBox)
    {
        // Parses with the current culture; empty or non-numeric text reads as null, which keeps
        // Create disabled.
        return double.TryParse(textBox.Text, out var value) ? value : null;
    }

    /// <summary>
    /// Creating needs a geology field and the three numbers; erasing is always offered.
    /// </summary>
    public void EnableControls()
    {
        btnCreate3DBoreholes.Enabled = !string.IsNullOrWhiteSpace(GeologyField) && LabelHeight.HasValue && Diameter.HasValue && VerticalExaggeration.HasValue;
    }

    private void Input_Changed(object sender, EventArgs e)
    {
        // Runs on every keystroke and selection change, so the Create button's state is always
        // current.
        EnableControls();
    }

    private void btnCreate3DBoreholes_Click(object sender, EventArgs e)
    {
        _presenter.Create3DBoreholes();
    }

    private void btnErase3DBoreholes_Click(object sender, EventArgs e)
    {
        _presenter.Erase3DBoreholes();
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        // Saving comes before Close, while the form is still open.
        _presenter.SaveApplicationSettings();
        Close();
    }

    private void btnHelp_Click(object sender, EventArgs e)
    {
        HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_3D_BOREHOLES", "Civil3D_GeoTech_VisualizingBoreholeandSticklogData_Generating3DBoreholes_html");
    }

    /// <summary>
    /// Builds the controls in code. The three number boxes share one TextChanged handler for the
    /// Create button and the base class's Validating check, which keeps focus in a box until its
    /// text parses as a number.
    /// </summary>
    private void InitializeComponent()
    {
        lblGeologyField = new Label { AutoSize = true, Location = new Point(12, 15), Text = "Geology Field" };
        cbxGeologyField = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, Location = new Point(138, 12), Size = new Size(292, 21), TabIndex = 1 };
        lblLabelHeight = new Label { AutoSize = true, Location = new Point(12, 46), Text = "Label Height:" };
        tbLabelHeight = new TextBox { Location = new Point(138, 43), Size = new Size(60, 20), TabIndex = 2, TextAlign = HorizontalAlignment.Right };
        lblDiameter = new Label { AutoSize = true, Location = new Point(12, 72), Text = "Diameter:" };
        tbDiameter = new TextBox { Location = new Point(138, 69), Size = new Size(60, 20), TabIndex = 3, TextAlign = HorizontalAlignment.Right };
        lblVerticalExaggeration = new Label { AutoSize = true, Location = new Point(12, 98), Text = "Vertical Exaggeration:" };
        tbVerticalExaggeration = new TextBox { Location = new Point(138, 95), Size = new Size(60, 20), TabIndex = 4, TextAlign = HorizontalAlignment.Right };
        lblDrawingMeasurement = new Label { AutoSize = true, Location = new Point(214, 46), Text = "All values are in plotted inches" };
        btnErase3DBoreholes = new Button { Location = new Point(12, 135), Size = new Size(120, 23), TabIndex = 5, Text = "Erase 3D Boreholes", UseVisualStyleBackColor = true };
        btnCreate3DBoreholes = new Button { Enabled = false, Location = new Point(138, 135), Size = new Size(120, 23), TabIndex = 6, Text = "Create 3D Boreholes", UseVisualStyleBackColor = true };
        btnClose = new Button { Location = new Point(264, 135), Size = new Size(80, 23), TabIndex = 7, Text = "Close", UseVisualStyleBackColor = true };
        btnHelp = new Button { Location = new Point(350, 135), Size = new Size(80, 23), TabIndex = 8, Text = "Help", UseVisualStyleBackColor = true };

        cbxGeologyField.SelectedIndexChanged += Input_Changed;
        foreach (var textBox in new[] { tbLabelHeight, tbDiameter, tbVerticalExaggeration })
        {
            textBox.TextChanged += Input_Changed;
            textBox.Validating += NumericTextBox_Validating;
        }
        btnErase3DBoreholes.Click += btnErase3DBoreholes_Click;
        btnCreate3DBoreholes.Click += btnCreate3DBoreholes_Click;
        btnClose.Click += btnClose_Click;
        btnHelp.Click += btnHelp_Click;

        LayOut("Boreholes3DView", "3D Boreholes", new Size(442, 192), Boreholes3DView_Load, lblGeologyField, cbxGeologyField, lblLabelHeight, tbLabelHeight, lblDiameter, tbDiameter, lblVerticalExaggeration, tbVerticalExaggeration, lblDrawingMeasurement, btnErase3DBoreholes, btnCreate3DBoreholes, btnClose, btnHelp);
    }
}
