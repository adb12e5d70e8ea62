// Stands in for the Unity engine, written for this game: JsonUtility with Unity's serializer rules
// (public instance fields of [Serializable] types, arrays and List<T>, enums as ints, field
// initialisers kept for missing fields, unknown fields ignored, null strings and arrays written empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

#pragma warning disable SYSLIB0050 // Unity's [Serializable] and [NonSerialized] rules are read from these flags.

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's JsonUtility, this stub has no FromJsonOverwrite and no ToJson(object, bool)
    /// overload for pretty printing, so callers can only create new objects from JSON and get
    /// compact output.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Null for a null or empty string; invalid JSON throws ArgumentException.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // Types that derive from MonoBehaviour or ScriptableObject are not rejected before
            // being created here, unlike Unity, which throws an ArgumentException for them.
            object target = Activator.CreateInstance(typeof(T), true);
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Fill(target, doc.RootElement, 0);
            }
            return (T)target;
        }

        /// <summary>Compact; "" for null.</summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), 0);
            return sb.ToString();
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !HasAttribute(f, "SerializeField")) continue;
                        if (!Serializable(f.FieldType, true)) continue;
                        list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }
        static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (var data in f.CustomAttributes) if (data.AttributeType.Name == name || data.AttributeType.Name == name + "Attribute") return true;
            return false;
        }
        static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            Type element = ElementType(t);
            if (element != null) return allowCollection && Serializable(element, false);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.FullName.StartsWith("System.", StringComparison.Ordinal);
        }

        static void Fill(object target, JsonElement json, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target), depth + 1));
        }
        static object Read(JsonElement v, Type t, object existing, int depth)
        {
            try
            {
                if (t == typeof(string))
                    return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
                if (t == typeof(bool))
                    return v.ValueKind == JsonValueKind.True ? true : v.ValueKind == JsonValueKind.False ? false
                        : v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : existing;
                if (t.IsEnum)
                    return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.TryGetInt64(out long e) ? e : (long)v.GetDouble()) : existing;
                if (t.IsPrimitive)
                {
                    if (v.ValueKind != JsonValueKind.Number) return existing;
                    if (t == typeof(float)) return (float)v.GetDouble();
                    if (t == typeof(double)) return v.GetDouble();
                    if (t == typeof(ulong)) return v.TryGetUInt64(out ulong u) ? u : (ulong)v.GetDouble();
                    return Convert.ChangeType(v.TryGetInt64(out long l) ? l : (long)v.GetDouble(), t, CultureInfo.InvariantCulture);
                }
                Type element = ElementType(t);
                if (element != null)
                {
                    if (v.ValueKind != JsonValueKind.Array) return v.ValueKind == JsonValueKind.Null ? Empty(t, element) : existing;
                    var items = new List<object>();
                    foreach (JsonElement item in v.EnumerateArray()) items.Add(Read(item, element, Default(element), depth));
                    if (t.IsArray)
                    {
                        Array array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        return array;
                    }
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (object item in items) list.Add(item);
                    return list;
                }
                if (v.ValueKind != JsonValueKind.Object || depth > MaxDepth) return existing;
                object target = existing ?? Activator.CreateInstance(t, true);
                Fill(target, v, depth);
                return target;
            }
            catch (OverflowException) { return existing; }
        }
        static object Default(Type t) =>
            t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : null;
        static object Empty(Type t, Type element) => t.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(t);

        static void WriteObject(StringBuilder sb, object obj, Type t, int level)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(t))
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType, level + 1);
            }
            sb.Append('}');
        }
        static void WriteValue(StringBuilder sb, object value, Type t, int level)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (t == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(value, inv).ToString(inv));
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = t == typeof(float) ? (float)value : (double)value;
                string s = t == typeof(float) ? ((float)value).ToString("R", inv) : d.ToString("R", inv);
                if (double.IsNaN(d) || double.IsInfinity(d)) s = "0";
                else if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) s += ".0";
                sb.Append(s);
            }
            else if (t.IsPrimitive) sb.Append(Convert.ToString(value, inv));
            else if (ElementType(t) is Type element)
            {
                sb.Append('[');
                bool first = true;
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, item, element, level + 1);
                    }
                    sb.Append(']');
            }
            else if (level > MaxDepth) sb.Append("{}");
            else WriteObject(sb, value ?? Activator.CreateInstance(t, true), t, level);
        }
        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
