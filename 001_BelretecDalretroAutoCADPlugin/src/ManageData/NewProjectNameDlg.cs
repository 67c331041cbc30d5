/*
 * Collects a trimmed project name. The dialog closes with OK only when the name is not blank and
 * no entry in the given id list matches it, ignoring case; a rejected name gets an error mark
 * beside the text box instead. Cancel closes through the button's own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;

namespace Belretec.Dalretro.AutoCADPlugin.ManageData;

/// <summary>
/// Asks for the id of a new project; OK is refused while the name is blank or already used.
/// </summary>
public class NewProjectNameDlg : DialogView
{
    private readonly List<string> _existingProjectIds;

    private Label lblProjectName;
    private TextBox tbProjectName;
    private Button btnOK;
    private Button btnCancel;

    public NewProjectNameDlg(List<string> existingProjectIds)
    {
        // The list is only searched, never changed; comparison ignores case, so "Site A" clashes
        // with "SITE A".
        _existingProjectIds = existingProjectIds;
        InitializeComponent();
    }

    /// <summary>
    /// Trimmed on every read, so "  A1 " is both checked and returned as "A1".
    /// </summary>
    public string ProjectName => tbProjectName.Text.Trim();

    private void btnOK_Click(object sender, EventArgs e)
    {
        // Cleared first so a message from an earlier rejected attempt does not stay after a valid
        // entry.
        errorProvider1.Clear();
        if (ProjectName.Length == 0)
        {
            errorProvider1.SetError(tbProjectName, "Enter a project name");
        }
        else if (_existingProjectIds.Contains(ProjectName, StringComparer.OrdinalIgnoreCase))
        {
            errorProvider1.SetError(tbProjectName, "A project with this name already exists");
        }
        else
        {
            // Setting DialogResult closes a modal dialog, so only this branch ends the dialog with
            // OK.
            DialogResult = DialogResult.OK;
        }
    }

    private void InitializeComponent()
    {
        lblProjectName = new Label { AutoSize = true, Location = new Point(12, 15), Text = "Project Name:" };
        tbProjectName = new TextBox { Location = new Point(100, 12), Size = new Size(250, 22), TabIndex = 0 };
        btnOK = new Button { Location = new Point(184, 48), Size = new Size(80, 23), TabIndex = 1, Text = "OK", UseVisualStyleBackColor = true };
        btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(270, 48), Size = new Size(80, 23), TabIndex = 2, Text = "Cancel", UseVisualStyleBackColor = true };
        btnOK.Click += btnOK_Click;

        AcceptButton = btnOK;
        CancelButton = btnCancel;
        ClientSize = new Size(380, 83);
        Controls.AddRange(new Control[] { lblProjectName, tbProjectName, btnOK, btnCancel });
        Font = new Font("Microsoft Sans Serif", 8.25F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Name = "NewProjectNameDlg";
        StartPosition = FormStartPosition.CenterParent;
        Text = "New Project";
    }
}
