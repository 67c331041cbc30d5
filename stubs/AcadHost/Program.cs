// Stands in for the CAD host program: one open drawing, the plug-in's commands typed on standard input, dialogs in a message loop.
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Gis.Map;
using Application = System.Windows.Forms.Application;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

internal static class Program
{
    private static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
    private static Document _doc;

    // The CAD program's own commands that the plug-in's jobs need: the map add-on's coordinate-system picker, a
    // polyline, an alignment from a polyline (civil add-on), the view direction, and the Esc key at the command line.
    private static readonly Dictionary<string, Action> _hostCommands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
    {
        ["ADESETCRDSYS"] = SetCoordinateSystem,
        ["PLINE"] = DrawPolyline,
        ["ALIGNMENT"] = CreateAlignment,
        ["VPOINT"] = SetViewDirection,
        ["ESC"] = () => _doc.Editor.WriteMessage("*Cancel*")
    };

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

    // Runs a plug-in command or one of the host's own.
    private static bool Run(string name)
    {
        if (_hostCommands.TryGetValue(name, out var hostCommand))
        {
            hostCommand();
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

    // The map add-on's coordinate-system picker: the code is read from the next line.
    private static void SetCoordinateSystem()
    {
        _doc.Editor.WriteMessage("\nCoordinate system code: ");
        var code = _doc.Editor.ReadLine()?.Trim();
        if (!string.IsNullOrEmpty(code))
            HostMapApplicationServices.Application.ActiveProject.Projection = code;
    }

    // A 2D polyline in model space through the points typed one a line (x,y); an empty line ends it. Prints its handle.
    private static void DrawPolyline()
    {
        var pline = new Polyline();
        PromptPointResult point;
        while ((point = _doc.Editor.GetPoint(pline.NumberOfVertices == 0 ? "\nStart point: " : "\nNext point or Enter to end: ")).Status == PromptStatus.OK)
            pline.AddVertexAt(pline.NumberOfVertices, new Point2d(point.Value.X, point.Value.Y), 0, 0, 0);
        if (pline.NumberOfVertices < 2)
            return;
        using (_doc.LockDocument())
        using (var tr = _doc.TransactionManager.StartTransaction())
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(_doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            modelSpace.AppendEntity(pline);
            tr.AddNewlyCreatedDBObject(pline, true);
            tr.Commit();
        }
        _doc.Editor.WriteMessage($"\nPolyline {pline.Handle}");
    }

    // The civil add-on's alignment from a polyline: the polyline's handle, then the alignment's name.
    private static void CreateAlignment()
    {
        var options = new PromptEntityOptions("\nSelect polyline (handle): ");
        options.SetRejectMessage("\nNot a polyline.");
        options.AddAllowedClass(typeof(Polyline), true);
        var pline = _doc.Editor.GetEntity(options);
        var name = pline.Status == PromptStatus.OK ? _doc.Editor.GetString(new PromptStringOptions("\nAlignment name: ") { AllowSpaces = true }) : null;
        if (string.IsNullOrEmpty(name?.StringResult))
            return;
        using (_doc.LockDocument())
        using (var tr = _doc.TransactionManager.StartTransaction())
        {
            Alignment.Create(CivilApplication.ActiveDocument, new PolylineOptions { PlineId = pline.ObjectId }, name.StringResult, ObjectId.Null, ObjectId.Null, ObjectId.Null, ObjectId.Null);
            tr.Commit();
        }
        _doc.Editor.WriteMessage($"\nAlignment \"{name.StringResult}\" created.");
    }

    // As the view-point command: the view looks from x,y,z towards the origin (0,0,1 is plan); VIEWDIR changes.
    private static void SetViewDirection()
    {
        var point = _doc.Editor.GetPoint("\nView point x,y,z: ");
        if (point.Status != PromptStatus.OK || point.Value.GetAsVector().Length == 0)
            return;
        var view = _doc.Editor.GetCurrentView();
        view.ViewDirection = point.Value.GetAsVector();
        _doc.Editor.SetCurrentView(view);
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
