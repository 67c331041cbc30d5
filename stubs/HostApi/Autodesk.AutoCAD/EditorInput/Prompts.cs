// Stand-in for the CAD host's prompt options and results (Autodesk.AutoCAD.EditorInput; the host cannot run here).
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// The members here number 0 to 3, unlike AutoCAD, whose values follow the host's result codes
    /// and which also has Keyword and other members.
    /// </summary>
    public enum PromptStatus
    {
        OK,
        None,
        Cancel,
        Error
    }

    public class KeywordCollection
    {
        private readonly List<string> _keywords = new List<string>();

        public string Default { get; set; }

        public void Add(string keyword)
        {
            _keywords.Add(keyword);
        }

        // A typed line names a keyword when it equals it, in any letter case.
        internal string Match(string input)
        {
            return _keywords.FirstOrDefault(k => string.Equals(k, input, StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        /// <summary>
        /// Stored only: the Editor here answers None to an empty line whatever this is set to,
        /// whereas AutoCAD with false refuses the empty reply and asks again.
        /// </summary>
        public bool AllowNone { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message)
        {
        }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message)
        {
        }

        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message)
        {
        }

        public bool AllowSpaces { get; set; }

        public bool UseDefaultValue { get; set; }

        public string DefaultValue { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<(Type Type, bool DerivedToo)> AllowedClasses = new List<(Type, bool)>();

        public PromptEntityOptions(string message) : base(message)
        {
        }

        internal string RejectMessage { get; private set; }

        // As the project's caller reads it, true also admits classes derived from the type.
        public void AddAllowedClass(Type type, bool derivedToo)
        {
            // There is no check of order here, whereas AutoCAD throws when a class is added before
            // SetRejectMessage has been called.
            AllowedClasses.Add((type, derivedToo));
        }

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }
    }

    public class PromptSelectionOptions
    {
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public string MessageForAdding { get; set; } = "\nSelect objects: ";

        public event SelectionTextInputEventHandler KeywordInput;

        internal void OnKeywordInput(string input)
        {
            KeywordInput?.Invoke(this, new SelectionTextInputEventArgs(input));
        }
    }

    public class SelectionTextInputEventArgs : EventArgs
    {
        public SelectionTextInputEventArgs(string input)
        {
            Input = input;
        }

        public string Input { get; }
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values)
        {
            Values = values;
        }

        internal TypedValue[] Values { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;

        internal SelectionSet(ObjectId[] ids)
        {
            _ids = ids;
        }

        public int Count => _ids.Length;

        public ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status, null)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status, null)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public SelectionSet Value { get; }
    }
}
