using System.Reflection;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.AutoCADPlugin.ManageData;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.Tests.CadServices;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;

namespace Belretec.Dalretro.Tests.Plugin;

/// <summary>
/// The plug-in's container over a test database and a copy of the hatch style file (an Application.config under a
/// temporary PROGRAMDATA), and
/// a watcher that answers the modal boxes the code shows: message boxes with Answer, InputStringDlg with "yes".
/// </summary>
public abstract class PluginJob : CadJob, IDisposable
{
    private readonly string _programData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    private readonly List<IDisposable> _scopes = new List<IDisposable>();
    private volatile bool _done;
    private readonly Thread _watcher;
    protected readonly List<string> Boxes = new List<string>();
    protected DialogResult Answer = DialogResult.Yes;

    protected PluginJob()
    {
        var data = Directory.CreateDirectory(Path.Combine(_programData, "Autodesk", "C3D-GeoTechModeler-2026")).FullName;
        const string shipped = @"%PROGRAMDATA%\Autodesk\C3D-GeoTechModeler-2026";
        File.Copy(Path.Combine(ProgramData, "GeologyHatchStyle.config"), Path.Combine(data, "GeologyHatchStyle.config"));
        File.WriteAllText(Path.Combine(data, "Application.config"), File.ReadAllText(Path.Combine(ProgramData, "Application.config"))
            .Replace($@"{shipped}\GeologyHatchStyle.config", Path.Combine(data, "GeologyHatchStyle.config"))
            .Replace($@"Data Source={shipped}\Database\GeotechnicalModeler.db;Version=3;", ConnectionString).Replace($"\"{shipped}\"", $"\"{data}\"").Replace(shipped, ProgramData));
        Environment.SetEnvironmentVariable("PROGRAMDATA", _programData);
        IoCMappings.Init();
        _watcher = new Thread(Watch) { IsBackground = true };
        _watcher.Start();
    }

    private void Watch()
    {
        var text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        while (!_done)
        {
            Thread.Sleep(50);
            try
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    form.BeginInvoke(new Action(() =>
                    {
                        if (form.DialogResult != DialogResult.None) return;
                        var boxes = form.Controls.OfType<TextBox>().ToList();
                        Boxes.Add(form is InputStringDlg ? boxes.First(b => b.Multiline).Text : (string)text.GetValue(form));
                        if (form is InputStringDlg) boxes.First(b => !b.Multiline).Text = "yes";
                        form.DialogResult = form is InputStringDlg ? DialogResult.OK : Answer;
                    }));
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// A dialog's view and presenter, resolved in a new scope as CADController does.
    /// </summary>
    protected (TView View, TPresenter Presenter) Open<TView, TPresenter>()
    {
        _scopes.Add(IoC.Container.BeginScope());
        var view = IoC.Resolve<TView>();
        return (view, IoC.Container.Resolve<TPresenter>(new Dictionary<string, object> { { "view", view } }));
    }

    /// <summary>
    /// Manage Data shown on the project and its boreholes added to the drawing; then, unless it is kept open, the
    /// dialog's Close button, which saves the project as the drawing's.
    /// </summary>
    protected (ManageDataView View, ManageDataPresenter Presenter) ManageData(string projectId, bool keepOpen = false)
    {
        ImportStyles();
        var (view, presenter) = Open<IManageDataView, ManageDataPresenter>();
        ((Form)view).Show();
        presenter.OnFormLoad(projectId);
        presenter.AddBoreholesToDrawing();
        ((ManageDataView)view).ActiveDocument = Doc;
        if (!keepOpen) Click((Form)view, "Close");
        return ((ManageDataView)view, presenter);
    }

    protected static void Click(Control form, string text) =>
        form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).OfType<Button>().Single(b => b.Text == text).PerformClick();

    public new void Dispose()
    {
        _done = true;
        _watcher.Join();
        _scopes.ForEach(s => s.Dispose());
        IoC.Container.Dispose();
        Directory.Delete(_programData, true);
        base.Dispose();
    }
}
