/*
 * Shows an About window built entirely in code: a read-only rich text area for RTF content, a
 * version line and an OK button, laid out in a dock panel. The constructor only creates empty
 * controls. Callers fill them afterwards through SetAboutRtf and SetVersionText, in either order.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Button = System.Windows.Controls.Button;
using DataFormats = System.Windows.DataFormats;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace Belretec.Dalretro.WpfUI.Views;

/// <summary>
/// The About window, built in code: the About text (RTF), the version line and an OK button.
/// </summary>
public class AboutBox : Window
{
    private readonly RichTextBox _rtbAbout = new RichTextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly TextBlock _tbVersion = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };

    public AboutBox()
    {
        Title = "About Geotechnical Modeler";
        Width = 560;
        Height = 480;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // With both IsDefault and IsCancel set, Enter and Escape each press OK, which closes the
        // window.
        var btnOk = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        btnOk.Click += (s, e) => Close();
        var panel = new DockPanel { Margin = new Thickness(12) };
        // Bottom-docked children stack upward in the order they are added, so OK sits lowest with
        // the version line above it, and the last child, the rich text box, fills what is left.
        DockPanel.SetDock(btnOk, Dock.Bottom);
        DockPanel.SetDock(_tbVersion, Dock.Bottom);
        panel.Children.Add(btnOk);
        panel.Children.Add(_tbVersion);
        panel.Children.Add(_rtbAbout);
        Content = panel;
    }

    public void SetAboutRtf(Stream rtf)
    {
        // Replaces the whole document with the RTF read from the stream; the stream is not
        // disposed here, so the caller still owns it.
        new TextRange(_rtbAbout.Document.ContentStart, _rtbAbout.Document.ContentEnd).Load(rtf, DataFormats.Rtf);
    }

    public void SetVersionText(string version)
    {
        // A null version still gives "Version ", because concatenating null adds nothing.
        _tbVersion.Text = "Version " + version;
    }
}
