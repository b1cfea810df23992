// Stand-in for UnityEngine.JsonUtility: JSON to and from public and [SerializeField] fields, handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings ms_Settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        /// <summary>
        /// Like Unity's serializer, leaves no array, list or [Serializable] class field null.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            object obj = JsonConvert.DeserializeObject(json, type, ms_Settings);
            FillNulls(obj, 0);
            return obj;
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, ms_Settings);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                        yield return f;
                }
            }
        }

        static void FillNulls(object obj, int depth)
        {
            if (obj == null || depth > 7 || obj.GetType().IsPrimitive || obj is string)
                return;
            if (obj is IList list)
            {
                foreach (object item in list)
                    FillNulls(item, depth + 1);
                return;
            }
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(obj);
                if (value == null && t.IsArray)
                    value = Array.CreateInstance(t.GetElementType(), 0);
                else if (value == null && (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ||
                    t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && !typeof(Object).IsAssignableFrom(t)))
                    value = Activator.CreateInstance(t);
                if (value != null && !t.IsValueType)
                {
                    f.SetValue(obj, value);
                    FillNulls(value, depth + 1);
                }
            }
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return SerializedFields(type).Select(f =>
                {
                    JsonProperty p = CreateProperty(f, memberSerialization);
                    p.Readable = true;
                    p.Writable = true;
                    return p;
                }).ToList();
            }
        }
    }
}
