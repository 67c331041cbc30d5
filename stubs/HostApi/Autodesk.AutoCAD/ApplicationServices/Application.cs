// Stand-in for the CAD host's Application classes (Autodesk.AutoCAD.ApplicationServices and .Core; the host cannot run here):
// one document manager, the system variables and the dialogs.
using System.Globalization;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> _systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["CMDDIA"] = (short)1,
            ["CVPORT"] = (short)2,
            ["VIEWDIR"] = Vector3d.ZAxis
        };

        internal static TextReader Input { get; private set; } = Console.In;

        internal static TextWriter Output { get; private set; } = Console.Out;

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        // Called once by the host program: opens one new drawing as the active document; the Editor's
        // prompts read their answers from input, and messages go to output.
        public static Document Start(TextReader input, TextWriter output)
        {
            Input = input;
            Output = output;
            return DocumentManager.MdiActiveDocument = new Document(new Database(true, true));
        }

        public static object GetSystemVariable(string name)
        {
            return _systemVariables.TryGetValue(name, out var value) ? value : throw new ArgumentException("Unknown system variable " + name);
        }

        // The value takes the variable's type, as the host converts it; a change raises SystemVariableChanged.
        public static void SetSystemVariable(string name, object value)
        {
            var old = GetSystemVariable(name);
            var converted = old is IConvertible && value is IConvertible ? Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture) : value;
            _systemVariables[name] = converted;
            if (!Equals(old, converted))
            {
                SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant()));
            }
        }

        // A blocking message box would hang a scripted run, so the alert goes to the host's output.
        public static void ShowAlertDialog(string message)
        {
            Output.Write("\n" + message);
        }

        public static bool? ShowModalWindow(System.Windows.Window window)
        {
            return window.ShowDialog();
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static DialogResult ShowModalDialog(Form form)
        {
            return form.ShowDialog();
        }

        public static DialogResult ShowModalDialog(IWin32Window owner, Form form)
        {
            return form.ShowDialog(owner);
        }

        // The form shows without blocking; the host program's message loop keeps it working.
        public static void ShowModelessDialog(Form form)
        {
            form.Show();
        }

        public static void ShowModelessDialog(IWin32Window owner, Form form)
        {
            form.Show(owner);
        }

        // There is no help viewer here: the request goes to the host's output.
        public static void InvokeHelp(string helpFile, string topic)
        {
            Core.Application.Output.Write($"\nHelp: {helpFile}, topic {topic}");
        }
    }
}
