using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// What the plug-in's dialogs share: an error provider, a status strip whose text can clear itself
/// after a delay, and a fixed-size frame centred on the screen unless the dialog sets its own.
/// </summary>
public class DialogView : Form
{
    protected readonly IContainer components = new Container();
    protected readonly ErrorProvider errorProvider1;
    private readonly StatusStrip _statusStrip = new StatusStrip();
    private readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel();

    public DialogView()
    {
        errorProvider1 = new ErrorProvider(components) { ContainerControl = this };
        _statusStrip.Items.Add(_statusLabel);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
    }

    public Form Form => this;

    public bool IsComboboxesBeingPopulated { get; set; }

    public void DisplayProjectId(string projectId)
    {
        Text = Text + @" - Project: " + projectId;
    }

    public void SetStripStatusText(string text, bool clearTextAfterDelay)
    {
        _statusLabel.Text = text;
        if (clearTextAfterDelay)
        {
            _ = ClearStripStatusText();
        }
    }

    private async Task ClearStripStatusText()
    {
        await Task.Delay(5000);
        _statusLabel.Text = "";
    }

    protected void NumericTextBox_Validating(object sender, CancelEventArgs e)
    {
        errorProvider1.SetError((Control)sender, "");
        if (!double.TryParse(((TextBox)sender).Text, out _))
        {
            e.Cancel = true;
            errorProvider1.SetError((Control)sender, "Invalid number");
        }
    }

    /// <summary>
    /// Adds the controls and then the status strip, and sets the dialog's size, font, name and title.
    /// </summary>
    protected void LayOut(string name, string text, Size clientSize, EventHandler? load, params Control[] controls)
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = clientSize;
        Controls.AddRange(controls);
        Controls.Add(_statusStrip);
        Font = new Font("Microsoft Sans Serif", 8.25F);
        Name = name;
        Text = text;
        Load += load;
        ResumeLayout(false);
        PerformLayout();
    }

    protected override void OnLoad(EventArgs e)
    {
        _statusLabel.Text = "";
        base.OnLoad(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
