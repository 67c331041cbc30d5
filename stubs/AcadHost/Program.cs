// Stands in for the CAD host program: one open drawing, the plug-in's commands typed on standard input, dialogs in a message loop.
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Gis.Map;
using Application = System.Windows.Forms.Application;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

internal static class Program
{
    private static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
    private static Document _doc;

    // AcadHost.exe [--imperial] <plug-in dll>
    [STAThread]
    private static void Main(string[] args)
    {
        _doc = CoreApplication.Start(new PumpingReader(), Console.Out);
        _doc.Database.Measurement = args.Contains("--imperial") ? MeasurementValue.English : MeasurementValue.Metric;
        Application.ThreadException += (s, e) => Console.Write($"\nUnhandled exception: {e.Exception.GetType().FullName}: {e.Exception.Message}");
        var plugin = Assembly.LoadFrom(args.Last());
        Type[] types;
        try
        {
            types = plugin.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types.Where(t => t != null).ToArray(); // types built on WPF, which Mono lacks
        }
        foreach (var method in types.SelectMany(t => t.GetMethods()))
            foreach (var command in method.GetCustomAttributes<CommandMethodAttribute>())
                _commands[command.GlobalName] = method;
        var app = (IExtensionApplication)Activator.CreateInstance(types.First(t => typeof(IExtensionApplication).IsAssignableFrom(t)));
        app.Initialize();
        Editor.CommandRunner = Run;
        while (true)
        {
            Console.Write("\nCommand: ");
            var line = _doc.Editor.ReadLine()?.Trim();
            if (line == null || line.Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                break;
            var words = line.Split(new[] { ' ' }, 2);
            if (words[0].Equals("SAVE", StringComparison.OrdinalIgnoreCase) && words.Length == 2)
            {
                _doc.CommandInProgress = "SAVE";
                using (_doc.LockDocument())
                    _doc.Database.SaveAs(words[1], DwgVersion.Current);
                _doc.CommandInProgress = "";
            }
            else if (line.Length > 0)
                _doc.Editor.Command(line);
        }
        app.Terminate();
        Console.WriteLine();
    }

    // Runs a plug-in command, or the map add-on's coordinate-system picker (the code is read from the next line).
    private static bool Run(string name)
    {
        if (name.Equals("ADESETCRDSYS", StringComparison.OrdinalIgnoreCase))
        {
            _doc.Editor.WriteMessage("\nCoordinate system code: ");
            var code = _doc.Editor.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(code))
                HostMapApplicationServices.Application.ActiveProject.Projection = code;
            return true;
        }
        if (!_commands.TryGetValue(name, out var method))
            return false;
        var type = method.DeclaringType;
        if (!method.IsStatic && !_instances.ContainsKey(type))
            _instances[type] = Activator.CreateInstance(type);
        _doc.CommandInProgress = name.ToUpperInvariant();
        try
        {
            method.Invoke(method.IsStatic ? null : _instances[type], null);
        }
        catch (TargetInvocationException e)
        {
            _doc.Editor.WriteMessage($"\nCommand {name.ToUpperInvariant()} failed: {e.InnerException.GetType().FullName}: {e.InnerException.Message}");
        }
        finally
        {
            _doc.CommandInProgress = "";
        }
        return true;
    }

    // Standard input read on a background thread; while waiting for a line with dialogs open, their messages are pumped.
    private sealed class PumpingReader : TextReader
    {
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public PumpingReader()
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    _lines.Add(line);
                _lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public override string ReadLine()
        {
            string line;
            while (!_lines.TryTake(out line, Application.OpenForms.Count == 0 ? -1 : 20))
            {
                if (_lines.IsCompleted)
                    return null;
                Application.DoEvents();
            }
            return line;
        }
    }
}
