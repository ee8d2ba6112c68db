// Stand-in: UnityEngine.JsonUtility — öffentliche und [SerializeField]-Felder, verschachtelte [Serializable]-Klassen,
// Arrays und List<T>; fehlende Felder behalten ihren Anfangswert, Eigenschaften und Dictionaries werden übergangen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            var obj = Activator.CreateInstance(typeof(T), true);
            Fill(obj, doc.RootElement);
            return (T)obj;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly));
            return list;
        }

        private static void Fill(object obj, JsonElement e)
        {
            foreach (var f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
        }

        private static object Read(JsonElement v, Type type, object current)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? current : (type == typeof(string) ? current : null);
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (type.IsEnum) return Enum.ToObject(type, v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0);
            if (type.IsPrimitive)
            {
                if (v.ValueKind != JsonValueKind.Number) return current;
                if (type == typeof(float)) return (float)v.GetDouble();
                return Convert.ChangeType(v.TryGetInt64(out var l) ? l : (long)v.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var el = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = v.EnumerateArray().Select(x => Read(x, el, el.IsValueType ? Activator.CreateInstance(el) : null)).ToList();
                if (type.IsArray) { var a = Array.CreateInstance(el, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || typeof(Object).IsAssignableFrom(type)) return current;
            var obj = current ?? Activator.CreateInstance(type, true);
            Fill(obj, v);
            return obj;
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object v)
        {
            var ci = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: sb.Append("{}"); return;
                case string s: sb.Append(JsonSerializer.Serialize(s)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case float f: sb.Append(f.ToString("R", ci)); return;
                case Enum en: sb.Append(Convert.ToInt64(en, ci).ToString(ci)); return;
                case IConvertible c when v.GetType().IsPrimitive: sb.Append(c.ToString(ci)); return;
                case IEnumerable list:
                    sb.Append('[');
                    bool first = true;
                    foreach (var i in list) { if (!first) sb.Append(','); first = false; Write(sb, i); }
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool firstField = true;
            foreach (var f in Fields(v.GetType()))
            {
                var val = f.GetValue(v);
                if (val is Object || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                if (val == null && f.FieldType == typeof(string)) val = "";
                if (val == null && !f.FieldType.IsValueType && !(typeof(IEnumerable).IsAssignableFrom(f.FieldType))) val = Activator.CreateInstance(f.FieldType, true);
                if (!firstField) sb.Append(',');
                firstField = false;
                sb.Append('"').Append(f.Name).Append("\":");
                if (val == null) sb.Append("[]"); else Write(sb, val);
            }
            sb.Append('}');
        }
    }
}
