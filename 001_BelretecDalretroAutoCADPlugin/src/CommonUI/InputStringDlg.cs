/*
 * Builds a small modal prompt in code: a read-only, scrolling message area above a single-line
 * input, with OK and Cancel buttons. MessageHelper.ShowCustomMessage reuses it as a plain message
 * box by hiding the input.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// Asks for one line of text under a message; InputText holds what was typed when OK closes it.
/// </summary>
public class InputStringDlg : Form
{
    private readonly TextBox _tbInput = new TextBox();

    public InputStringDlg(string title, string message, string? defaultText, int width = 450, int height = 250)
    {
        Text = title;
        ClientSize = new Size(width, height);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new Size(75, 23) };
        var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new Size(75, 23) };
        // Positions are measured from the bottom-right of the client area; with the default 450 by
        // 250, OK sits at (280, 215), Cancel at (363, 215) and the input at y 180.
        btnOk.Location = new Point(width - 170, height - 35);
        btnCancel.Location = new Point(width - 87, height - 35);
        _tbInput.SetBounds(12, height - 70, width - 24, 20);
        _tbInput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        _tbInput.Text = defaultText ?? "";
        var lblMessage = new TextBox { Text = message, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None };
        // The message fills the space above the input; at the default height it runs from y 12 to
        // y 170.
        lblMessage.SetBounds(12, 12, width - 24, height - 92);
        lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

        Controls.AddRange(new Control[] { lblMessage, _tbInput, btnOk, btnCancel });
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    public string InputText => _tbInput.Text;
}
