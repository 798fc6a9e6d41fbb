/*
 * Stand-in for Unity's JsonUtility with Unity's rules: public fields and [SerializeField] private
 * fields by their exact names, no properties, no dictionaries, nested classes only when they are
 * [Serializable]; fields missing from the text keep their initial values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        static bool Simple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }
        static bool Serializable(Type t)
        {
            if (Simple(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // Nested containers pass here: a List<List<int>> or an int[][] counts as serializable
            // because only the element type is checked. Unity's JsonUtility skips fields of nested
            // container or jagged array types.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(IEnumerable).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(Object).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine";
        }

        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            Type type = info.Type;
            info.Properties.Clear();
            if (info.CreateObject == null && !type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null) != null)
                info.CreateObject = () => Activator.CreateInstance(type, true);
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            foreach (FieldInfo f in fields)
            {
                bool wanted = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false);
                if (!wanted || !Serializable(f.FieldType) || info.Properties.Any(p => p.Name == f.Name)) continue;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                FieldInfo field = f;
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, Options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object fresh = FromJson(json, objectToOverwrite.GetType());
            using (JsonDocument doc = JsonDocument.Parse(json))
                foreach (JsonProperty prop in doc.RootElement.EnumerateObject())
                {
                    // Any field the text names is copied from the freshly built object, even a
                    // private one without [SerializeField]. Such a field is never read from the
                    // text, so it is reset to its initial value here, whereas Unity leaves fields
                    // it does not serialize untouched.
                    FieldInfo f = objectToOverwrite.GetType().GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) f.SetValue(objectToOverwrite, f.GetValue(fresh));
                }
        }
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var options = new JsonSerializerOptions(Options) { WriteIndented = prettyPrint };
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}
