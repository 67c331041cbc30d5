// Stand-in for the CAD host's runtime base classes (Autodesk.AutoCAD.Runtime): disposable wrappers, RX objects and their classes.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public class DisposableWrapper : IDisposable
    {
        [NonSerialized] internal bool _disposed;

        public bool IsDisposed => _disposed;

        public virtual void Dispose() => _disposed = true;
    }

    public class RXObject : DisposableWrapper, ICloneable
    {
        public static RXClass GetClass(Type type) => RXClass.Of(type);

        // A deep copy of the object's state (see ObjectState).
        public virtual object Clone() => ObjectState.Clone(this, MemberwiseClone());
    }

    public class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();
        // Class names that do not follow the prefix + type name rule.
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            ["DBText"] = "Text", ["DBObject"] = "Object", ["DBDictionary"] = "Dictionary", ["Polyline3d"] = "3dPolyline",
            ["Solid3d"] = "3dSolid", ["Profile"] = "VAlignment", ["ProfileView"] = "GraphProfile"
        };

        private RXClass(Type type)
        {
            Type = type;
            Name = (type.Namespace?.StartsWith("Autodesk.Civil") == true ? "BelretecDb" : "AcDb") + (Names.TryGetValue(type.Name, out var n) ? n : type.Name);
        }

        internal Type Type { get; }

        public string Name { get; }

        internal static RXClass Of(Type type)
        {
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out var c))
                    Classes[type] = c = new RXClass(type);
                return c;
            }
        }
    }
}
