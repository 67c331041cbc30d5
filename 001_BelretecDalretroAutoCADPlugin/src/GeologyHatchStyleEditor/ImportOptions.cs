using System.Drawing;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;

/// <summary>
/// Shows how the imported hatch styles compare with the saved ones and asks how to merge them:
/// keep the existing styles and add the new ones, also overwrite the changed ones, or erase the
/// existing styles and use the imported set.
/// </summary>
public class ImportOptions : Form
{
    private Label lblCounts;
    private GroupBox groupBox1;
    private RadioButton rbAddNewStyles;
    private RadioButton rbOverwriteExistingStyles;
    private RadioButton rbEraseExistingStyles;
    private Button btnOK;
    private Button btnCancel;

    public ImportOptions()
    {
        InitializeComponent();
    }

    /// <summary>
    /// When both are false, the default applies: keep the existing styles and add the new ones.
    /// </summary>
    public bool EraseExistingStyles => rbEraseExistingStyles.Checked;

    public bool OverwriteExistingStyles => rbOverwriteExistingStyles.Checked;

    public void SetHatchStyleCounts(int existing, int imported, int noChange, int changed, int notInConfig)
    {
        // N0 adds group separators, e.g. 1234 shows as "1,234" in an English culture.
        lblCounts.Text = $"Existing hatch styles: {existing:N0}\r\nImported hatch styles: {imported:N0}\r\n" +
            $"    unchanged: {noChange:N0}\r\n    changed: {changed:N0}\r\n    new: {notInConfig:N0}";
    }

    public void DisableGroupBox()
    {
        // The add-new option stays checked, so both properties then read false.
        groupBox1.Enabled = false;
    }

    private void InitializeComponent()
    {
        lblCounts = new Label { Location = new Point(12, 12), Size = new Size(356, 90) };
        rbAddNewStyles = new RadioButton { AutoSize = true, Checked = true, Location = new Point(12, 22), TabIndex = 0, Text = "Keep existing styles and add the new styles" };
        rbOverwriteExistingStyles = new RadioButton { AutoSize = true, Location = new Point(12, 45), TabIndex = 1, Text = "Add the new styles and overwrite the changed styles" };
        rbEraseExistingStyles = new RadioButton { AutoSize = true, Location = new Point(12, 68), TabIndex = 2, Text = "Erase existing styles and use the imported styles" };
        groupBox1 = new GroupBox { Location = new Point(12, 108), Size = new Size(356, 96), TabIndex = 0, TabStop = false, Text = "Existing Styles" };
        groupBox1.Controls.AddRange(new Control[] { rbAddNewStyles, rbOverwriteExistingStyles, rbEraseExistingStyles });
        btnOK = new Button { DialogResult = DialogResult.OK, Location = new Point(202, 216), Size = new Size(80, 23), TabIndex = 1, Text = "OK", UseVisualStyleBackColor = true };
        btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(288, 216), Size = new Size(80, 23), TabIndex = 2, Text = "Cancel", UseVisualStyleBackColor = true };

        AcceptButton = btnOK;
        CancelButton = btnCancel;
        ClientSize = new Size(380, 251);
        Controls.AddRange(new Control[] { lblCounts, groupBox1, btnOK, btnCancel });
        Font = new Font("Microsoft Sans Serif", 8.25F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ImportOptions";
        Text = "Import Hatch Styles";
    }
}
