using Belretec.Dalretro.CADServices;
using System.Windows.Forms;

namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// The message boxes and small dialogs the commands and presenters show, owned by the view when
/// one is given.
/// </summary>
public static class MessageHelper
{
    private const string Caption = "Geotechnical Modeler";

    public static void ShowException(Exception ex)
    {
        ShowException(null, ex);
    }

    public static void ShowException(IViewBase? view, Exception ex)
    {
        // A wrapping exception may carry no message of its own; the inner one tells what went wrong.
        var message = ex.InnerException == null ? ex.Message : (ex.Message + "\r\n" + ex.InnerException.Message).Trim();
        MessageBox.Show(view as IWin32Window, message + "\r\n\r\n" + ex.StackTrace, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static DialogResult ShowMessageBox(IViewBase? view, string message, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK)
    {
        return MessageBox.Show(view as IWin32Window, message, string.IsNullOrEmpty(caption) ? Caption : caption, buttons);
    }

    public static void ShowCustomMessage(IViewBase? view, string title, string text, int width, int height)
    {
        using (var dlg = new InputStringDlg(title, text, null, width, height))
        {
            dlg.Controls.OfType<TextBox>().First(o => !o.Multiline).Visible = false;
            dlg.ShowDialog(view as IWin32Window);
        }
    }

    public static FormProgress DisplayProgressForm(IViewBase? view, string message)
    {
        var progress = new FormProgress();
        progress.Label2.Text = message;
        progress.StartPosition = FormStartPosition.CenterScreen;
        progress.Show(view as IWin32Window);
        progress.Update();
        return progress;
    }

    public static DialogResult ShowModalDialog(IViewBase? view, Form dialog)
    {
        return Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(view as IWin32Window, dialog);
    }
}
