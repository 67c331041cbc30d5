// Stand-in plumbing for the CAD host's object filing: an object's state is its instance fields (over the class
// hierarchy, public and private), except [NonSerialized] ones and links to the database, transactions or delegates.
// The same walk gives deep copies (Clone, undo snapshots, cloning between drawings) and the JSON drawing format.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class ObjectState
    {
        private static readonly ConcurrentDictionary<Type, KeyValuePair<string, FieldInfo>[]> FieldCache = new ConcurrentDictionary<Type, KeyValuePair<string, FieldInfo>[]>();

        internal static KeyValuePair<string, FieldInfo>[] Fields(Type type) => FieldCache.GetOrAdd(type, t =>
        {
            var fields = new List<KeyValuePair<string, FieldInfo>>();
            for (var c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || Skipped(f.FieldType) || f.FieldType.IsPointer)
                        continue;
                    var name = f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
                    fields.Add(new KeyValuePair<string, FieldInfo>(fields.Any(p => p.Key == name) ? c.Name + "." + name : name, f));
                }
            return fields.ToArray();
        });

        private static bool Skipped(Type t) => t == typeof(Database) || typeof(Transaction).IsAssignableFrom(t) || typeof(TransactionManager).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t);

        private static bool Atomic(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Handle) || typeof(Type).IsAssignableFrom(t) || Skipped(t) || Plain(t);

        // Value types with no references inside are copied as they are.
        private static readonly ConcurrentDictionary<Type, bool> PlainCache = new ConcurrentDictionary<Type, bool>();

        private static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Handle) ||
            t.IsValueType && t != typeof(ObjectId) && PlainCache.GetOrAdd(t, v => v.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => Plain(f.FieldType)));

        private sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        private static Dictionary<object, object> Seen() => new Dictionary<object, object>(new RefEq());

        internal static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
            ? FormatterServices.GetUninitializedObject(t) : Activator.CreateInstance(t, true);

        // Deep copy of a value; ObjectIds pass through map when one is given.
        internal static object Copy(object v, Func<ObjectId, ObjectId> map, Dictionary<object, object> seen)
        {
            if (v == null)
                return null;
            if (v is ObjectId id)
                return map == null ? id : map(id);
            var t = v.GetType();
            if (Atomic(t))
                return v;
            if (!t.IsValueType && seen.TryGetValue(v, out var done))
                return done;
            if (v is Array a)
            {
                var b = (Array)a.Clone();
                seen[v] = b;
                if (a.Rank == 1 && !Atomic(t.GetElementType()))
                    for (int i = 0; i < a.Length; i++)
                        b.SetValue(Copy(a.GetValue(i), map, seen), i);
                return b;
            }
            var c = FormatterServices.GetUninitializedObject(t);
            if (!t.IsValueType)
                seen[v] = c;
            foreach (var f in Fields(t))
                f.Value.SetValue(c, Copy(f.Value.GetValue(v), map, seen));
            return c;
        }

        internal static object[] Save(object o)
        {
            var seen = Seen();
            return Fields(o.GetType()).Select(f => Copy(f.Value.GetValue(o), null, seen)).ToArray();
        }

        internal static void Restore(object o, object[] state)
        {
            var fields = Fields(o.GetType());
            for (int i = 0; i < fields.Length; i++)
                fields[i].Value.SetValue(o, state[i]);
        }

        internal static void CopyState(object from, object to, Func<ObjectId, ObjectId> map)
        {
            var seen = Seen();
            foreach (var f in Fields(from.GetType()))
                f.Value.SetValue(to, Copy(f.Value.GetValue(from), map, seen));
        }

        internal static object Clone(RXObject source, object shallow)
        {
            CopyState(source, shallow, null);
            ((RXObject)shallow)._disposed = false;
            return shallow;
        }

        internal static string TypeName(Type t) => t.Assembly == typeof(ObjectState).Assembly || t.Assembly == typeof(object).Assembly ? t.FullName : t.AssemblyQualifiedName;

        internal static Type ResolveType(string name) => Type.GetType(name, true);

        private static Type ElementType(Type t, Type generic) =>
            t.IsArray ? t.GetElementType() : t.GetInterfaces().Concat(new[] { t }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == generic)?.GetGenericArguments()[0] ?? typeof(object);

        internal static JToken Write(object v, Type declared)
        {
            if (v == null)
                return JValue.CreateNull();
            if (v is Type type)
                return new JValue(TypeName(type));
            var t = v.GetType();
            if (t != declared && t != Nullable.GetUnderlyingType(declared))
                return declared == typeof(object) && (v is string || v is bool || v is double) ? new JValue(v) : new JObject { ["$t"] = TypeName(t), ["v"] = Write(v, t) };
            switch (v)
            {
                case ObjectId id:
                    return id.IsNull ? JValue.CreateNull() : new JValue(id.Handle.ToString());
                case Handle h:
                    return new JValue(h.ToString());
                case DateTime d:
                    return new JValue(d.ToString("o", CultureInfo.InvariantCulture));
                case Enum e:
                    return new JValue(e.ToString());
            }
            if (t.IsPrimitive || v is string || v is decimal)
                return new JValue(v);
            if (v is IDictionary dict)
            {
                var kv = t.GetInterfaces().Concat(new[] { t }).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();
                return new JArray(dict.Keys.Cast<object>().Select(k => new JArray(Write(k, kv[0]), Write(dict[k], kv[1]))));
            }
            if (v is IList list)
            {
                var et = ElementType(t, typeof(IList<>));
                return new JArray(list.Cast<object>().Select(e => Write(e, et)));
            }
            var o = new JObject();
            foreach (var f in Fields(t))
                o[f.Key] = Write(f.Value.GetValue(v), f.Value.FieldType);
            return o;
        }

        internal static object Read(JToken j, Type t, Database db)
        {
            if (j.Type == JTokenType.Null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Type).IsAssignableFrom(t))
                return ResolveType((string)j);
            if (j is JObject w && w["$t"] != null)
                return Read(w["v"], ResolveType((string)w["$t"]), db);
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(object))
                return ((JValue)j).Value;
            if (t == typeof(ObjectId))
                return new ObjectId(db, Convert.ToInt64((string)j, 16));
            if (t == typeof(Handle))
                return new Handle(Convert.ToInt64((string)j, 16));
            if (t == typeof(DateTime))
                return DateTime.Parse((string)j, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t.IsEnum)
                return Enum.Parse(t, (string)j);
            if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal))
                return j.ToObject(t);
            if (t.IsArray)
            {
                var items = (JArray)j;
                var a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(Read(items[i], t.GetElementType(), db), i);
                return a;
            }
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                var d = (IDictionary)New(t);
                var kv = t.GetInterfaces().Concat(new[] { t }).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();
                foreach (JArray p in (JArray)j)
                    d[Read(p[0], kv[0], db)] = Read(p[1], kv[1], db);
                return d;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var l = (IList)New(t);
                var et = ElementType(t, typeof(IList<>));
                foreach (var e in (JArray)j)
                    l.Add(Read(e, et, db));
                return l;
            }
            var o = New(t);
            ReadFields(o, (JObject)j, db);
            return o;
        }

        internal static void ReadFields(object o, JObject j, Database db)
        {
            foreach (var f in Fields(o.GetType()))
                if (j.TryGetValue(f.Key, out var v))
                    f.Value.SetValue(o, Read(v, f.Value.FieldType, db));
        }
    }
}
