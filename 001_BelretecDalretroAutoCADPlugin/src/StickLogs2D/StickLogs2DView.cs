/*
 * Drives a WinForms dialog that a presenter uses to collect settings for creating and erasing 2D
 * sticklogs. The presenter must be attached through SetPresenter before the form loads, because
 * the Load handler calls back into it to fill the controls. The presenter then reads the typed
 * properties, which parse the text boxes, and calls DisplayGeologyFields to fill the combo box.
 * Choosing a geology field runs EnableControls, which turns the Create and Erase buttons on or
 * off. Status messages can optionally be cleared five seconds after they are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Autodesk.AutoCAD.ApplicationServices;

namespace Belretec.Dalretro.AutoCADPlugin.StickLogs2D;

public class StickLogs2DView : Form, IStickLogs2DView, IViewBase
{
    /// <summary>
    /// Recorded in the Load handler and restored in the Shown handler, so the form ends up at its
    /// loaded size.
    /// </summary>
    private Size _designSize;
    private IStickLogs2DPresenter _presenter;
    private bool _isMetric;

    private IContainer components;
    private Button btnCreate2DStickLogs;
    private CheckBox cbGeologyLabelVisible;
    private Label lblVerticalExag;
    private TextBox tbDepthLabelHeight;
    private Label lblAxisTickLabelHeight;
    private TextBox tbStickLogWidth;
    private Label lblWidth;
    private TextBox tbStickLogRotation;
    private CheckBox cbDepthLabelVisible;
    private TextBox tbGeologyLabelHeight;
    private Label label10;
    private Label lblDrawingMeasurement;
    private Label label12;
    private ComboBox cbxGeologyField;
    private Label label16;
    private Button btnClose;
    private TextBox tbStickLogVerticalExag;
    private ErrorProvider errorProvider1;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private GroupBox groupBox1;
    private GroupBox groupBox3;
    private Button btnErase2DStickLogs;
    private Button btnHelp;

    public StickLogs2DView()
    {
        InitializeComponent();
    }

    public Form Form => this;

    /// <summary>
    /// Must be called before the form loads, because StickLogs2DView_Load calls
    /// _presenter.OnFormLoad and a null presenter would throw there.
    /// </summary>
    public void SetPresenter(IStickLogs2DPresenter presenter)
    {
        _presenter = presenter;
    }
    private void StickLogs2DView_Load(object sender, EventArgs e)
    {
        _designSize = Size;
        toolStripStatusLabel1.Text = "";

        SetToolTips();

        _presenter.OnFormLoad();
    }

    /// <summary>
    /// The first assignment takes the larger value in each dimension. For example, a current size
    /// of 450x380 and a design size of 442x400 give 450x400, and the second assignment then sets
    /// 442x400.
    /// </summary>
    private void StickLogs2DView_Shown(object sender, EventArgs e)
    {
        var junkWidth = Size.Width > _designSize.Width ? Size.Width : _designSize.Width;
        var junkHeight = Size.Height > _designSize.Height ? Size.Height : _designSize.Height;

        Size = new Size(junkWidth, junkHeight);

        Size = _designSize;
    }

    private void SetToolTips()
    {
        var tt = new ToolTip();
        tt.SetToolTip(cbxGeologyField, "Select the field from the database to use for the sticklogs.");
    }

    public void DisplayProjectId(string projectId)
    {
        Text = Text + @" - Project: " + projectId;
    }


    /// <summary>
    /// The clearing task is not awaited, so this returns at once and the label is emptied five
    /// seconds later.
    /// </summary>
    public void SetStripStatusText(string text, bool clearTextAfterDelay)
    {
        toolStripStatusLabel1.Text = text;
        if (clearTextAfterDelay)
        {
            ClearStripStatusText();
        }
    }

    /// <summary>
    /// Awaiting from the UI thread resumes on the WinForms synchronization context, so the label is
    /// updated on the UI thread.
    /// </summary>
    private async Task ClearStripStatusText()
    {
        await Task.Delay(5000);

        toolStripStatusLabel1.Text = "";
    }

    #region IStickLogsView

    public Document ActiveDocument { get; set; }
    public bool IsComboboxesBeingPopulated { get; set; }

    public bool IsMetric
    {
        get => _isMetric;
        set
        {
            _isMetric = value;
            if (value)
            {
                lblDrawingMeasurement.Text = "All values are in plotted millimeters";
            }
            else
            {
                lblDrawingMeasurement.Text = "All values are in plotted inches";
            }
        }
    }

    /// <summary>
    /// The getter returns null when nothing is selected. The setter ignores null and leaves the
    /// selection unchanged when no item has that name.
    /// </summary>
    public string GeologyField
    {
        get
        {
            string geologyField = null;

            if (cbxGeologyField.SelectedItem != null)
            {
                geologyField = ((GeologyField)cbxGeologyField.SelectedItem).Name;
            }

            return geologyField;
        }
        set
        {
            if (value != null)
            {
                foreach (var o in cbxGeologyField.Items)
                {
                    if (((GeologyField)o).Name == value)
                    {
                        cbxGeologyField.SelectedItem = o;
                        break;
                    }
                }
                cbxGeologyField.Text = value;
            }
        }
    }

    /// <summary>
    /// The default is the name of the entry with the highest FieldLocationId. Items are then
    /// appended in name order without clearing earlier ones. For example, [(B,3),(A,7),(C,5)] adds
    /// A, B and C and selects A. An empty list makes Last throw InvalidOperationException. With
    /// duplicate names, the last match in name order stays selected.
    /// </summary>
    public void DisplayGeologyFields(List<(string Name, int FieldLocationId, int GeologyId)> geologyFields)
    {
        var selectedFieldName = geologyFields.OrderBy(o => o.FieldLocationId).Select(o => o.Name).Last();  // default to last one added

        foreach (var (itemName, fieldLocationId, geologyId) in geologyFields.OrderBy(o => o.Name))
        {
            var item = new GeologyField(itemName, fieldLocationId, geologyId);

            cbxGeologyField.Items.Add(item);

            // Set default
            if (item.Name == selectedFieldName)
            {
                cbxGeologyField.SelectedItem = item;
            }
        }
    }

    /// <summary>
    /// This handler also fires while DisplayGeologyFields sets the default selection, so the
    /// buttons are updated during population.
    /// </summary>
    private void cbxGeologyField_SelectedIndexChanged(object sender, EventArgs e)
    {
        EnableControls();
    }

    /// <summary>
    /// Text that does not parse reads as 0.0, and parsing and ToString both use the current
    /// culture.
    /// </summary>
    public double StickLogWidth
    {
        get => double.TryParse(tbStickLogWidth.Text, out var stickLogWidth) ? stickLogWidth : 0.0;
        set => tbStickLogWidth.Text = value.ToString();
    }

    public double VerticalExaggeration
    {
        // Unlike the other numeric fields, an unparseable vertical exaggeration reads as -1 rather
        // than 0.
        get => double.TryParse(tbStickLogVerticalExag.Text, out var verticalExaggeration) ? verticalExaggeration : -1;
        set => tbStickLogVerticalExag.Text = value.ToString();
    }

    public double Rotation
    {
        get => double.TryParse(tbStickLogRotation.Text, out var rotation) ? rotation : 0.0;
        set => tbStickLogRotation.Text = value.ToString();
    }

    public bool DepthLabelVisible
    {
        get => cbDepthLabelVisible.Checked;
        set => cbDepthLabelVisible.Checked = value;
    }

    public double DepthLabelHeight
    {
        get => double.TryParse(tbDepthLabelHeight.Text, out var depthLabelHeight) ? depthLabelHeight : 0.0;
        set => tbDepthLabelHeight.Text = value.ToString();
    }

    public bool GeologyLabelVisible
    {
        get => cbGeologyLabelVisible.Checked;
        set => cbGeologyLabelVisible.Checked = value;
    }

    public double GeologyLabelHeight
    {
        get => double.TryParse(tbGeologyLabelHeight.Text, out var geologyLabelHeight) ? geologyLabelHeight : 0.0;
        set => tbGeologyLabelHeight.Text = value.ToString();
    }

    #endregion

    private void btnCreate2DStickLogs_Click(object sender, EventArgs e)
    {
        _presenter.Create2DStickLogs();

        // Set the focus after create.  Otherwise, may screw up the combobox selection.
        groupBox1.Focus();
    }

    private void btnErase2DStickLogs_Click(object sender, EventArgs e)
    {
        _presenter.Erase2DStickLogs();

        // Set the focus after erase.  Otherwise, may screw up the combobox selection.
        groupBox1.Focus();
    }


    private void StickLogs2DView_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    /// <summary>
    /// Clear removes every error shown by this provider, not only this box's error. Setting Cancel
    /// keeps focus in the box until it holds a number, and blank text also fails.
    /// </summary>
    private void NumericTextBox_Validating(object sender, CancelEventArgs e)
    {
        errorProvider1.Clear();
        if (!double.TryParse(((TextBox)sender).Text, out _))
        {
            e.Cancel = true;
            errorProvider1.SetError(sender as Control, "Invalid number");
            return;
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    #region IEnableControlView

    /// <summary>
    /// The buttons are enabled only when the selected field has a non-blank name. They start
    /// disabled in InitializeComponent.
    /// </summary>
    public void EnableControls()
    {
        var isEnabled = true;

        if (string.IsNullOrWhiteSpace(GeologyField))
        {
            isEnabled = false;
        }

        btnCreate2DStickLogs.Enabled = isEnabled;
        btnErase2DStickLogs.Enabled = isEnabled;
    }

    #endregion

    private void btnHelp_Click(object sender, EventArgs e)
    {
        HelpHelper.OpenHelpContent("IDH_BELRETEC_GM_2D_STICKLOGS", "Civil3D_GeoTech_VisualizingBoreholeandSticklogData_Generating2DSticklogs_html");
    }

    /// <summary>
    /// components owns errorProvider1, so it is disposed here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The five numeric text boxes share NumericTextBox_Validating, and the Create and Erase
    /// buttons start disabled until a geology field is chosen.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        lblDrawingMeasurement = new Label();
        label10 = new Label();
        cbGeologyLabelVisible = new CheckBox();
        tbGeologyLabelHeight = new TextBox();
        tbStickLogRotation = new TextBox();
        label12 = new Label();
        tbDepthLabelHeight = new TextBox();
        lblAxisTickLabelHeight = new Label();
        cbDepthLabelVisible = new CheckBox();
        lblVerticalExag = new Label();
        cbxGeologyField = new ComboBox();
        label16 = new Label();
        lblWidth = new Label();
        tbStickLogWidth = new TextBox();
        btnCreate2DStickLogs = new Button();
        btnClose = new Button();
        tbStickLogVerticalExag = new TextBox();
        errorProvider1 = new ErrorProvider(components);
        statusStrip1 = new StatusStrip();
        toolStripStatusLabel1 = new ToolStripStatusLabel();
        groupBox1 = new GroupBox();
        groupBox3 = new GroupBox();
        btnErase2DStickLogs = new Button();
        btnHelp = new Button();
        ((ISupportInitialize)errorProvider1).BeginInit();
        statusStrip1.SuspendLayout();
        groupBox1.SuspendLayout();
        groupBox3.SuspendLayout();
        SuspendLayout();
        //
        // lblDrawingMeasurement
        //
        lblDrawingMeasurement.AutoSize = true;
        lblDrawingMeasurement.Location = new Point(214, 46);
        lblDrawingMeasurement.Name = "lblDrawingMeasurement";
        lblDrawingMeasurement.Size = new Size(164, 13);
        lblDrawingMeasurement.TabIndex = 50;
        lblDrawingMeasurement.Text = "All values are in plotted inches";
        //
        // label10
        //
        label10.AutoSize = true;
        label10.Location = new Point(7, 49);
        label10.Name = "label10";
        label10.Size = new Size(75, 13);
        label10.TabIndex = 1;
        label10.Text = "Label Height:";
        //
        // cbGeologyLabelVisible
        //
        cbGeologyLabelVisible.AutoSize = true;
        cbGeologyLabelVisible.Location = new Point(10, 23);
        cbGeologyLabelVisible.Name = "cbGeologyLabelVisible";
        cbGeologyLabelVisible.Size = new Size(85, 17);
        cbGeologyLabelVisible.TabIndex = 9;
        cbGeologyLabelVisible.Text = "Show Label";
        cbGeologyLabelVisible.UseVisualStyleBackColor = true;
        //
        // tbGeologyLabelHeight
        //
        tbGeologyLabelHeight.Location = new Point(126, 46);
        tbGeologyLabelHeight.Name = "tbGeologyLabelHeight";
        tbGeologyLabelHeight.Size = new Size(60, 22);
        tbGeologyLabelHeight.TabIndex = 10;
        tbGeologyLabelHeight.TextAlign = HorizontalAlignment.Right;
        tbGeologyLabelHeight.Validating += NumericTextBox_Validating;
        //
        // tbStickLogRotation
        //
        tbStickLogRotation.Location = new Point(138, 95);
        tbStickLogRotation.Name = "tbStickLogRotation";
        tbStickLogRotation.Size = new Size(60, 22);
        tbStickLogRotation.TabIndex = 4;
        tbStickLogRotation.TextAlign = HorizontalAlignment.Right;
        tbStickLogRotation.Validating += NumericTextBox_Validating;
        //
        // label12
        //
        label12.AutoSize = true;
        label12.Location = new Point(12, 98);
        label12.Name = "label12";
        label12.Size = new Size(55, 13);
        label12.TabIndex = 41;
        label12.Text = "Rotation:";
        //
        // tbDepthLabelHeight
        //
        tbDepthLabelHeight.Location = new Point(126, 46);
        tbDepthLabelHeight.Name = "tbDepthLabelHeight";
        tbDepthLabelHeight.Size = new Size(60, 22);
        tbDepthLabelHeight.TabIndex = 7;
        tbDepthLabelHeight.TextAlign = HorizontalAlignment.Right;
        tbDepthLabelHeight.Validating += NumericTextBox_Validating;
        //
        // lblAxisTickLabelHeight
        //
        lblAxisTickLabelHeight.AutoSize = true;
        lblAxisTickLabelHeight.Location = new Point(10, 49);
        lblAxisTickLabelHeight.Name = "lblAxisTickLabelHeight";
        lblAxisTickLabelHeight.Size = new Size(75, 13);
        lblAxisTickLabelHeight.TabIndex = 1;
        lblAxisTickLabelHeight.Text = "Label Height:";
        //
        // cbDepthLabelVisible
        //
        cbDepthLabelVisible.AutoSize = true;
        cbDepthLabelVisible.Location = new Point(10, 23);
        cbDepthLabelVisible.Name = "cbDepthLabelVisible";
        cbDepthLabelVisible.Size = new Size(85, 17);
        cbDepthLabelVisible.TabIndex = 6;
        cbDepthLabelVisible.Text = "Show Label";
        cbDepthLabelVisible.UseVisualStyleBackColor = true;
        //
        // lblVerticalExag
        //
        lblVerticalExag.AutoSize = true;
        lblVerticalExag.Location = new Point(12, 72);
        lblVerticalExag.Name = "lblVerticalExag";
        lblVerticalExag.Size = new Size(118, 13);
        lblVerticalExag.TabIndex = 38;
        lblVerticalExag.Text = "Vertical Exaggeration:";
        //
        // cbxGeologyField
        //
        cbxGeologyField.DropDownStyle = ComboBoxStyle.DropDownList;
        cbxGeologyField.FormattingEnabled = true;
        cbxGeologyField.Location = new Point(138, 12);
        cbxGeologyField.Name = "cbxGeologyField";
        cbxGeologyField.Size = new Size(292, 21);
        cbxGeologyField.TabIndex = 1;
        cbxGeologyField.SelectedIndexChanged += cbxGeologyField_SelectedIndexChanged;
        //
        // label16
        //
        label16.AutoSize = true;
        label16.Location = new Point(12, 15);
        label16.Name = "label16";
        label16.Size = new Size(78, 13);
        label16.TabIndex = 77;
        label16.Text = "Geology Field";
        //
        // lblWidth
        //
        lblWidth.AutoSize = true;
        lblWidth.Location = new Point(12, 46);
        lblWidth.Name = "lblWidth";
        lblWidth.Size = new Size(39, 13);
        lblWidth.TabIndex = 41;
        lblWidth.Text = "Width";
        //
        // tbStickLogWidth
        //
        tbStickLogWidth.Location = new Point(138, 43);
        tbStickLogWidth.Name = "tbStickLogWidth";
        tbStickLogWidth.Size = new Size(60, 22);
        tbStickLogWidth.TabIndex = 2;
        tbStickLogWidth.TextAlign = HorizontalAlignment.Right;
        tbStickLogWidth.Validating += NumericTextBox_Validating;
        //
        // btnCreate2DStickLogs
        //
        btnCreate2DStickLogs.Enabled = false;
        btnCreate2DStickLogs.Location = new Point(138, 315);
        btnCreate2DStickLogs.Name = "btnCreate2DStickLogs";
        btnCreate2DStickLogs.Size = new Size(120, 23);
        btnCreate2DStickLogs.TabIndex = 12;
        btnCreate2DStickLogs.Text = "Create 2D Sticklogs";
        btnCreate2DStickLogs.UseVisualStyleBackColor = true;
        btnCreate2DStickLogs.Click += btnCreate2DStickLogs_Click;
        //
        // btnClose
        //
        btnClose.Location = new Point(264, 315);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(80, 23);
        btnClose.TabIndex = 13;
        btnClose.Text = "Close";
        btnClose.UseVisualStyleBackColor = true;
        btnClose.Click += btnClose_Click;
        //
        // tbStickLogVerticalExag
        //
        tbStickLogVerticalExag.Location = new Point(138, 69);
        tbStickLogVerticalExag.Name = "tbStickLogVerticalExag";
        tbStickLogVerticalExag.Size = new Size(60, 22);
        tbStickLogVerticalExag.TabIndex = 3;
        tbStickLogVerticalExag.TextAlign = HorizontalAlignment.Right;
        tbStickLogVerticalExag.Validating += NumericTextBox_Validating;
        //
        // errorProvider1
        //
        errorProvider1.ContainerControl = this;
        //
        // statusStrip1
        //
        statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1 });
        statusStrip1.Location = new Point(0, 351);
        statusStrip1.Name = "statusStrip1";
        statusStrip1.Size = new Size(442, 22);
        statusStrip1.TabIndex = 87;
        statusStrip1.Text = "statusStrip1";
        //
        // toolStripStatusLabel1
        //
        toolStripStatusLabel1.Name = "toolStripStatusLabel1";
        toolStripStatusLabel1.Size = new Size(118, 17);
        toolStripStatusLabel1.Text = "toolStripStatusLabel1";
        //
        // groupBox1
        //
        groupBox1.Controls.Add(cbGeologyLabelVisible);
        groupBox1.Controls.Add(tbGeologyLabelHeight);
        groupBox1.Controls.Add(label10);
        groupBox1.Location = new Point(12, 223);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new Size(418, 76);
        groupBox1.TabIndex = 8;
        groupBox1.TabStop = false;
        groupBox1.Text = "Geology Label (Right)";
        //
        // groupBox3
        //
        groupBox3.Controls.Add(cbDepthLabelVisible);
        groupBox3.Controls.Add(lblAxisTickLabelHeight);
        groupBox3.Controls.Add(tbDepthLabelHeight);
        groupBox3.Location = new Point(12, 131);
        groupBox3.Name = "groupBox3";
        groupBox3.Size = new Size(418, 76);
        groupBox3.TabIndex = 5;
        groupBox3.TabStop = false;
        groupBox3.Text = "Depth Label (Left)";
        //
        // btnErase2DStickLogs
        //
        btnErase2DStickLogs.Enabled = false;
        btnErase2DStickLogs.Location = new Point(12, 315);
        btnErase2DStickLogs.Name = "btnErase2DStickLogs";
        btnErase2DStickLogs.Size = new Size(120, 23);
        btnErase2DStickLogs.TabIndex = 11;
        btnErase2DStickLogs.Text = "Erase 2D Sticklogs";
        btnErase2DStickLogs.UseVisualStyleBackColor = true;
        btnErase2DStickLogs.Click += btnErase2DStickLogs_Click;
        //
        // btnHelp
        //
        btnHelp.Location = new Point(350, 315);
        btnHelp.Name = "btnHelp";
        btnHelp.Size = new Size(80, 23);
        btnHelp.TabIndex = 88;
        btnHelp.Text = "Help";
        btnHelp.UseVisualStyleBackColor = true;
        btnHelp.Click += btnHelp_Click;
        //
        // StickLogs2DView
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(442, 373);
        Controls.Add(btnHelp);
        Controls.Add(groupBox3);
        Controls.Add(groupBox1);
        Controls.Add(statusStrip1);
        Controls.Add(label12);
        Controls.Add(tbStickLogRotation);
        Controls.Add(lblVerticalExag);
        Controls.Add(lblWidth);
        Controls.Add(btnClose);
        Controls.Add(btnErase2DStickLogs);
        Controls.Add(btnCreate2DStickLogs);
        Controls.Add(lblDrawingMeasurement);
        Controls.Add(tbStickLogWidth);
        Controls.Add(tbStickLogVerticalExag);
        Controls.Add(cbxGeologyField);
        Controls.Add(label16);
        Font = new Font("Microsoft Sans Serif", 8.25F);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "StickLogs2DView";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "2D Sticklogs";
        FormClosed += StickLogs2DView_FormClosed;
        Load += StickLogs2DView_Load;
        Shown += StickLogs2DView_Shown;
        ((ISupportInitialize)errorProvider1).EndInit();
        statusStrip1.ResumeLayout(false);
        statusStrip1.PerformLayout();
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        groupBox3.ResumeLayout(false);
        groupBox3.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
