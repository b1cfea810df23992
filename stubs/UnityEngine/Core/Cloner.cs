// Stands in for the engine's Instantiate: clones a hierarchy, copying serialized fields and pointing references (and UnityEvent listeners' targets) into it at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        static Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Action<Transform> place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            // An Object that is neither a GameObject nor a Component is copied member by member in
            // this stub. Lists and other reference fields therefore stay shared with the original,
            // and non-serialized fields are copied too. Unity, by contrast, copies only serialized
            // data.
            if (srcGo == null) return original.CloneRaw();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = CloneTree(srcGo, map);
            go.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            if (place != null) place(go.transform);
            go.Refresh();
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
                if (!(c is Transform)) map[c] = go.AddRaw(c.GetType(), true);
            foreach (var child in src.transform.m_Children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        /// <summary>The public or [SerializeField] instance fields, base classes' included, that are not readonly or [NonSerialized] (JsonUtility's too).</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> list;
            if (!s_Fields.TryGetValue(type, out list)) s_Fields[type] = list = SerializedFields(type).Where(f => Serializable(f.FieldType, true)).ToList();
            return list;
        }

        static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return allowCollection && (!t.IsArray || t.GetArrayRank() == 1) && Serializable(e, false);
            }
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.Assembly == typeof(Object).Assembly || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
        }

        /// <summary>Like the engine's serializer: fields of serializable class, array, list or string type are never null.</summary>
        internal static void FillNulls(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
                if (f.GetValue(obj) == null) f.SetValue(obj, Default(f.FieldType, depth));
        }

        static object Default(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(type) || depth >= 7 || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var obj = Activator.CreateInstance(type);
            if (type.Assembly != typeof(Object).Assembly && !(obj is IList)) FillNulls(obj, depth + 1);
            return obj;
        }

        static object Copy(object value, Type type, Dictionary<object, object> map, int depth)
        {
            if (value == null) return Default(type, depth);
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Object) { object mapped; return map.TryGetValue(value, out mapped) ? mapped : value; }
            if (type.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), type.GetElementType(), map, depth), i);
                return arr;
            }
            if (value is IList)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Copy(item, type.GetGenericArguments()[0], map, depth));
                return list;
            }
            if (value is UnityEventBase)
            {
                var ev = Activator.CreateInstance(value.GetType(), true);
                // This stub drops listeners of generic UnityEvent types and listeners whose target
                // lies outside the cloned hierarchy. Unity keeps the persistent listeners of every
                // event type, and targets outside the hierarchy are left as they were.
                if (value is UnityEvent calls)
                    foreach (var call in calls.m_Calls)
                        if (call.Target != null && map.TryGetValue(call.Target, out var target))
                            ((UnityEvent)ev).AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method));
                return ev;
            }
            if (type.Assembly == typeof(Object).Assembly) return value;
            // Nesting stops at depth 7 in this stub, where Unity's serializer allows 10 levels.
            if (depth >= 7) return null;
            var copy = type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
