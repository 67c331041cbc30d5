// Stand-in for the CAD host's Editor (Autodesk.AutoCAD.EditorInput; the host cannot run here): the command line.
// Prompts write their message to the host's output and take the next input line as the answer: a point as "x,y[,z]",
// an entity as its handle in hex, a selection as handles separated by spaces (or ALL, or P for the previous selection),
// a keyword or string as the line. ESC (the Esc key) and the end of input answer Cancel; an empty line answers None (a
// string prompt takes it as an empty string or its default, a keyword prompt as its default keyword).
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        private readonly Document _document;
        private readonly Queue<string> _typed = new Queue<string>();
        private ObjectId[] _previous = new ObjectId[0];
        private Point2d _viewCenter;
        private double _viewHeight = 1, _viewWidth = 1;

        internal Editor(Document document)
        {
            _document = document;
        }

        // Runs a command named to Editor.Command (its name without the "_." prefixes); the host program sets it.
        // It returns false for a command it does not know.
        public static Func<string, bool> CommandRunner { get; set; }

        // The next line typed at the command line: text sent by SendStringToExecute first, then the host's input.
        // The host program reads its command lines here too.
        public string ReadLine()
        {
            return _typed.Count > 0 ? _typed.Dequeue() : CoreApplication.Input.ReadLine();
        }

        internal void Type(string text)
        {
            var lines = text.Split(' ', '\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i < lines.Length - 1 || lines[i].Length > 0)
                {
                    _typed.Enqueue(lines[i]);
                }
            }
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            CoreApplication.Output.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        public void Command(params object[] parameter)
        {
            var name = parameter[0].ToString().TrimStart('_', '.');
            if (CommandRunner?.Invoke(name) != true)
            {
                WriteMessage($"\nUnknown command \"{name.ToUpperInvariant()}\".");
            }
        }

        public void Regen()
        {
        }

        public void UpdateScreen()
        {
        }

        public ViewTableRecord GetCurrentView()
        {
            return new ViewTableRecord { CenterPoint = _viewCenter, Height = _viewHeight, Width = _viewWidth, ViewDirection = (Vector3d)CoreApplication.GetSystemVariable("VIEWDIR") };
        }

        public void SetCurrentView(ViewTableRecord view)
        {
            _viewCenter = view.CenterPoint;
            _viewHeight = view.Height;
            _viewWidth = view.Width;
            CoreApplication.SetSystemVariable("VIEWDIR", view.ViewDirection);
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            _previous = selectedObjects;
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            var line = Ask(options.Message);
            if (line == null)
            {
                return new PromptResult(PromptStatus.Cancel, null);
            }
            line = options.AllowSpaces ? line.Trim() : line.Trim().Split(' ')[0];
            return new PromptResult(PromptStatus.OK, line.Length == 0 && options.UseDefaultValue ? options.DefaultValue : line);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string keyword = null;
            var status = Read(options, line => (keyword = options.Keywords.Match(line)) == null ? "\nInvalid option keyword." : null);
            if (status == PromptStatus.None && options.Keywords.Default != null)
            {
                return new PromptResult(PromptStatus.OK, options.Keywords.Default);
            }
            return new PromptResult(status, keyword);
        }

        public PromptPointResult GetPoint(string message)
        {
            return GetPoint(new PromptPointOptions(message));
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            var point = new Point3d();
            var status = Read(options, line =>
            {
                var c = line.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
                if (c.Length is not (2 or 3) || c.Any(double.IsNaN))
                {
                    return "\nInvalid point.";
                }
                point = new Point3d(c[0], c[1], c.Length == 3 ? c[2] : 0);
                return null;
            });
            return new PromptPointResult(status, point);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double value = 0;
            var status = Read(options, line => double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? null : "\nRequires numeric value.");
            return new PromptDoubleResult(status, value);
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            var id = ObjectId.Null;
            var status = Read(options, line =>
            {
                var entity = Find(line);
                var type = entity?.GetType();
                if (entity == null || options.AllowedClasses.Count > 0 && !options.AllowedClasses.Any(a => a.DerivedToo ? a.Type.IsAssignableFrom(type) : a.Type == type))
                {
                    return entity == null ? "\n*Invalid selection*" : options.RejectMessage ?? "";
                }
                id = entity.ObjectId;
                return null;
            });
            return new PromptEntityResult(status, id);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            return GetSelection(options, null);
        }

        // A line that names one of the options' keywords raises KeywordInput and the prompt goes on.
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            while (true)
            {
                var line = Ask(options.MessageForAdding)?.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    return new PromptSelectionResult(line == null ? PromptStatus.Cancel : PromptStatus.None, null);
                }
                var keyword = options.Keywords.Match(line);
                if (keyword != null)
                {
                    options.OnKeywordInput(keyword);
                    continue;
                }
                var entities = new List<Entity>();
                foreach (var word in line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var upper = word.ToUpperInvariant();
                    entities.AddRange(upper == "ALL" ? ModelSpace() : upper == "P" ? _previous.Select(Open) : new[] { Find(word) });
                }
                var result = Selected(entities.Where(e => e != null && (filter == null || Passes(e, filter))));
                if (result.Status == PromptStatus.OK)
                {
                    return result;
                }
                WriteMessage("\n*Invalid selection*");
            }
        }

        // Every model space entity whose extents meet the window, in plan.
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2)
        {
            double x0 = Math.Min(pt1.X, pt2.X), x1 = Math.Max(pt1.X, pt2.X), y0 = Math.Min(pt1.Y, pt2.Y), y1 = Math.Max(pt1.Y, pt2.Y);
            return Selected(ModelSpace().Where(e =>
            {
                Extents3d x;
                try
                {
                    x = e.GeometricExtents;
                }
                catch (System.Exception)
                {
                    return false;
                }
                return x.MinPoint.X <= x1 && x.MaxPoint.X >= x0 && x.MinPoint.Y <= y1 && x.MaxPoint.Y >= y0;
            }));
        }

        private PromptSelectionResult Selected(IEnumerable<Entity> entities)
        {
            var ids = entities.Select(e => e.ObjectId).Distinct().ToArray();
            if (ids.Length == 0)
            {
                return new PromptSelectionResult(PromptStatus.Error, null);
            }
            _previous = ids;
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        // A DxfCode.Start value names the entity's class, underscores aside (the civil add-on's classes with the
        // BELRETEC prefix, e.g. BELRETEC_COGO_POINT a CogoPoint); the other filter codes are not applied.
        private static bool Passes(Entity entity, SelectionFilter filter)
        {
            var type = entity.GetType();
            var name = (type.Namespace.StartsWith("Autodesk.Civil") ? "BELRETEC" : "") + type.Name;
            return filter.Values.Where(v => v.TypeCode == (short)DxfCode.Start).All(v => string.Equals(v.Value?.ToString().Replace("_", ""), name, StringComparison.OrdinalIgnoreCase));
        }

        // A line ESC stands for the Esc key: the prompt answers Cancel.
        private string Ask(string message)
        {
            WriteMessage(message ?? "");
            var line = ReadLine();
            if (line?.Trim().Equals("ESC", StringComparison.OrdinalIgnoreCase) != true)
            {
                return line;
            }
            WriteMessage("*Cancel*");
            return null;
        }

        // Asks until a line is accepted: accept returns null, or the message that rejects the line.
        private PromptStatus Read(PromptOptions options, Func<string, string> accept)
        {
            while (true)
            {
                var line = Ask(options.Message)?.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    return line == null ? PromptStatus.Cancel : PromptStatus.None;
                }
                var rejection = accept(line);
                if (rejection == null)
                {
                    return PromptStatus.OK;
                }
                WriteMessage(rejection);
            }
        }

        private Entity Find(string handle)
        {
            return long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) && _document.Database.TryGetObjectId(new Handle(value), out var id) ? Open(id) : null;
        }

        private static Entity Open(ObjectId id)
        {
            return id.IsErased ? null : id.Find() as Entity;
        }

        private IEnumerable<Entity> ModelSpace()
        {
            var blockTable = (BlockTable)_document.Database.BlockTableId.Find();
            return ((BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].Find()).Select(Open).Where(e => e != null).ToList();
        }
    }
}
