// Stand-in for UnityEngine.JsonUtility: JSON into public and [SerializeField] fields, handing on to Newtonsoft.Json.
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
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        /// <summary>
        /// Like Unity's serializer, leaves no array, list or [Serializable] class field null.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            // Malformed JSON throws Newtonsoft's JsonReaderException here, where Unity's
            // JsonUtility throws an ArgumentException.
            object obj = JsonConvert.DeserializeObject(json, type, s_Settings);
            FillNulls(obj, 0);
            return obj;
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
            foreach (FieldInfo f in Cloner.SerializedFields(obj.GetType()))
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
                return Cloner.SerializedFields(type).Select(f =>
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
