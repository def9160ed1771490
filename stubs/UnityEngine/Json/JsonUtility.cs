// Part of the plain engine stand-in: JsonUtility with the engine's field rules (public and [SerializeField] instance
// fields, [Serializable] nested types, arrays and List<T>, enums as numbers), written on System reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsArray || obj is IList || type.IsEnum)
                throw new ArgumentException("JSON must represent an object type.");
            var w = new Writer(prettyPrint);
            w.WriteObject(obj, type, 0);
            return w.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json) || json.Trim().Length == 0) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == null) throw new ArgumentNullException("type");
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var root = Parser.Parse(json) as Dictionary<string, object>;
            if (root == null) throw new ArgumentException("JSON must represent an object type.");
            object result = Create(type);
            // as the engine's serializer makes it: a string, array, list or [Serializable] class field the text leaves out is empty, not null
            StandIn.Cloner.FillSerializedDefaults(result, StopAt(type), 0);
            return Reader.ReadInto(result, type, root, 0);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            var type = objectToOverwrite.GetType();
            if (type.IsValueType) throw new ArgumentException("Cannot overwrite a value type.");
            var root = Parser.Parse(json) as Dictionary<string, object>;
            if (root == null) throw new ArgumentException("JSON must represent an object type.");
            Reader.ReadInto(objectToOverwrite, type, root, 0);
        }

        static object Create(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type); }
        }

        static Type StopAt(Type type)
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(type)) return typeof(MonoBehaviour);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return typeof(ScriptableObject);
            if (typeof(Object).IsAssignableFrom(type)) return typeof(Object);
            return null;
        }

        internal static bool IsLeaf(Type t) { return t.IsPrimitive || t == typeof(string) || t.IsEnum; }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }

        // what the engine's serializer takes as a field
        static bool IsSerializable(Type t, bool inCollection)
        {
            if (IsLeaf(t)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
                return !inCollection && IsSerializable(ElementType(t), true);
            if (t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsGenericTypeDefinition) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(Nullable<>))) return false;
            if (t.IsPrimitive || t == typeof(decimal) || t == typeof(DateTime)) return false;
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            foreach (var f in Cloner.SerializedFields(type, StopAt(type)))
                if (IsSerializable(f.FieldType, false)) yield return f;
        }

        sealed class Writer
        {
            readonly StringBuilder m_sb = new StringBuilder();
            readonly bool m_pretty;

            public Writer(bool pretty) { m_pretty = pretty; }
            public override string ToString() { return m_sb.ToString(); }

            void NewLine(int indent)
            {
                if (!m_pretty) return;
                m_sb.Append('\n');
                m_sb.Append(' ', indent * 4);
            }

            public void WriteObject(object obj, Type type, int depth)
            {
                if (obj == null) obj = Create(type);
                (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                m_sb.Append('{');
                bool first = true;
                foreach (var f in Fields(type))
                {
                    var ft = f.FieldType;
                    if (depth >= MaxDepth && !IsLeaf(ft)) continue;
                    if (!first) m_sb.Append(',');
                    first = false;
                    NewLine(depth + 1);
                    WriteString(f.Name);
                    m_sb.Append(m_pretty ? ": " : ":");
                    WriteValue(f.GetValue(obj), ft, depth + 1);
                }
                if (!first) NewLine(depth);
                m_sb.Append('}');
            }

            void WriteValue(object v, Type t, int depth)
            {
                if (t == typeof(string)) { WriteString((string)v ?? ""); return; }
                if (t == typeof(bool)) { m_sb.Append((bool)v ? "true" : "false"); return; }
                if (t == typeof(float)) { WriteNumber((float)v); return; }
                if (t == typeof(double)) { WriteDouble((double)v); return; }
                if (t == typeof(char)) { m_sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return; }
                if (t.IsEnum) { m_sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
                if (t.IsPrimitive) { m_sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
                if (typeof(Object).IsAssignableFrom(t))
                {
                    var o = v as Object;
                    m_sb.Append("{\"instanceID\":").Append(o != null ? o.GetInstanceID() : 0).Append('}');
                    return;
                }
                var et = ElementType(t);
                if (et != null)
                {
                    m_sb.Append('[');
                    bool first = true;
                    if (v != null)
                        foreach (var item in (IEnumerable)v)
                        {
                            if (!first) m_sb.Append(',');
                            first = false;
                            NewLine(depth + 1);
                            WriteValue(item, et, depth + 1);
                        }
                    if (!first) NewLine(depth);
                    m_sb.Append(']');
                    return;
                }
                WriteObject(v, t, depth);
            }

            void WriteNumber(float f)
            {
                if (float.IsNaN(f) || float.IsInfinity(f)) { m_sb.Append(float.IsNaN(f) ? "NaN" : f > 0 ? "Infinity" : "-Infinity"); return; }
                m_sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
            }

            void WriteDouble(double d)
            {
                if (double.IsNaN(d) || double.IsInfinity(d)) { m_sb.Append(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity"); return; }
                m_sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
            }

            void WriteString(string s)
            {
                m_sb.Append('"');
                foreach (char c in s)
                {
                    switch (c)
                    {
                        case '"': m_sb.Append("\\\""); break;
                        case '\\': m_sb.Append("\\\\"); break;
                        case '\n': m_sb.Append("\\n"); break;
                        case '\r': m_sb.Append("\\r"); break;
                        case '\t': m_sb.Append("\\t"); break;
                        case '\b': m_sb.Append("\\b"); break;
                        case '\f': m_sb.Append("\\f"); break;
                        default:
                            if (c < 0x20) m_sb.Append("\\u").Append(((int)c).ToString("x4"));
                            else m_sb.Append(c);
                            break;
                    }
                }
                m_sb.Append('"');
            }
        }

        sealed class Number
        {
            public readonly string Text;
            public Number(string text) { Text = text; }
        }

        static class Reader
        {
            public static object ReadInto(object target, Type type, Dictionary<string, object> data, int depth)
            {
                foreach (var f in Fields(type))
                {
                    if (!TryGet(data, f, out var raw)) continue;
                    var current = f.GetValue(target);
                    if (Convert(raw, f.FieldType, current, depth + 1, out var value)) f.SetValue(target, value);
                }
                (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return target;
            }

            static bool TryGet(Dictionary<string, object> data, FieldInfo f, out object raw)
            {
                if (data.TryGetValue(f.Name, out raw)) return true;
                foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                    if (data.TryGetValue(a.oldName, out raw)) return true;
                return false;
            }

            static bool Convert(object raw, Type t, object current, int depth, out object value)
            {
                value = null;
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t == typeof(string))
                {
                    if (raw is string s) { value = s; return true; }
                    if (raw is Number n) { value = n.Text; return true; }
                    if (raw is bool b) { value = b ? "true" : "false"; return true; }
                    return false;
                }
                if (t == typeof(bool))
                {
                    if (raw is bool b) { value = b; return true; }
                    if (raw is Number n && double.TryParse(n.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) { value = d != 0; return true; }
                    return false;
                }
                if (t.IsEnum)
                {
                    if (raw is Number n && long.TryParse(n.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) { value = Enum.ToObject(t, l); return true; }
                    if (raw is string s)
                    {
                        try { value = Enum.Parse(t, s, true); return true; }
                        catch (ArgumentException) { return false; }
                    }
                    return false;
                }
                if (t.IsPrimitive)
                {
                    string text = raw is Number n ? n.Text : raw as string;
                    if (text == null) return false;
                    return ParseNumber(text, t, out value);
                }
                var et = ElementType(t);
                if (et != null)
                {
                    var items = raw as List<object>;
                    if (items == null) return false;
                    var list = new List<object>();
                    foreach (var item in items)
                        list.Add(Convert(item, et, null, depth, out var v) ? v : (et.IsValueType ? Activator.CreateInstance(et) : null));
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(et, list.Count);
                        for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
                        value = arr;
                    }
                    else
                    {
                        var l = (IList)Activator.CreateInstance(t);
                        foreach (var x in list) l.Add(x);
                        value = l;
                    }
                    return true;
                }
                var dict = raw as Dictionary<string, object>;
                if (dict == null || depth > MaxDepth) return false;
                var obj = current ?? Create(t);
                value = ReadInto(obj, t, dict, depth);
                return true;
            }

            static bool ParseNumber(string text, Type t, out object value)
            {
                value = null;
                var inv = CultureInfo.InvariantCulture;
                if (t == typeof(float))
                {
                    if (float.TryParse(text, NumberStyles.Float, inv, out var f)) { value = f; return true; }
                    return false;
                }
                if (t == typeof(double))
                {
                    if (double.TryParse(text, NumberStyles.Float, inv, out var d)) { value = d; return true; }
                    return false;
                }
                if (t == typeof(ulong) && ulong.TryParse(text, NumberStyles.Integer, inv, out var ul)) { value = ul; return true; }
                if (long.TryParse(text, NumberStyles.Integer, inv, out var l))
                {
                    try { value = t == typeof(char) ? (object)(char)l : System.Convert.ChangeType(l, t, inv); return true; }
                    catch (OverflowException) { return false; }
                }
                if (double.TryParse(text, NumberStyles.Float, inv, out var dd))
                {
                    try { value = System.Convert.ChangeType(Math.Truncate(dd), t, inv); return true; }
                    catch (OverflowException) { return false; }
                }
                return false;
            }
        }

        sealed class Parser
        {
            readonly string m_s;
            int m_i;

            Parser(string s) { m_s = s; }

            public static object Parse(string json)
            {
                var p = new Parser(json);
                p.Skip();
                var v = p.Value();
                p.Skip();
                if (p.m_i < p.m_s.Length) throw p.Error("unexpected text after the value");
                return v;
            }

            ArgumentException Error(string what) { return new ArgumentException("JSON parse error: " + what + " at " + m_i + "."); }

            void Skip()
            {
                while (m_i < m_s.Length && char.IsWhiteSpace(m_s[m_i])) m_i++;
            }

            object Value()
            {
                if (m_i >= m_s.Length) throw Error("The document is empty");
                char c = m_s[m_i];
                switch (c)
                {
                    case '{': return Obj();
                    case '[': return Arr();
                    case '"': return Str();
                    case 't': Word("true"); return true;
                    case 'f': Word("false"); return false;
                    case 'n': Word("null"); return null;
                    default:
                        if (c == '-' || c == '+' || char.IsDigit(c) || c == 'N' || c == 'I') return Num();
                        throw Error("Invalid value");
                }
            }

            void Word(string w)
            {
                if (string.CompareOrdinal(m_s, m_i, w, 0, w.Length) != 0) throw Error("Invalid value");
                m_i += w.Length;
            }

            Number Num()
            {
                int start = m_i;
                while (m_i < m_s.Length && "+-0123456789.eEaNIfinity".IndexOf(m_s[m_i]) >= 0) m_i++;
                return new Number(m_s.Substring(start, m_i - start));
            }

            string Str()
            {
                m_i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (m_i >= m_s.Length) throw Error("Missing a closing quotation mark in string");
                    char c = m_s[m_i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (m_i >= m_s.Length) throw Error("Invalid escape");
                    char e = m_s[m_i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (m_i + 4 > m_s.Length) throw Error("Incorrect hex digit after \\u escape");
                            // Hex digits that do not parse raise FormatException from int.Parse
                            // here, while Unity reports JSON parse errors as ArgumentException.
                            sb.Append((char)int.Parse(m_s.Substring(m_i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            m_i += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }

            List<object> Arr()
            {
                m_i++;
                var list = new List<object>();
                Skip();
                if (m_i < m_s.Length && m_s[m_i] == ']') { m_i++; return list; }
                while (true)
                {
                    Skip();
                    list.Add(Value());
                    Skip();
                    if (m_i >= m_s.Length) throw Error("Missing a comma or ']' after an array element");
                    char c = m_s[m_i++];
                    if (c == ']') return list;
                    if (c != ',') throw Error("Missing a comma or ']' after an array element");
                }
            }

            Dictionary<string, object> Obj()
            {
                m_i++;
                var d = new Dictionary<string, object>();
                Skip();
                if (m_i < m_s.Length && m_s[m_i] == '}') { m_i++; return d; }
                while (true)
                {
                    Skip();
                    if (m_i >= m_s.Length || m_s[m_i] != '"') throw Error("Missing a name for object member");
                    string key = Str();
                    Skip();
                    if (m_i >= m_s.Length || m_s[m_i] != ':') throw Error("Missing a colon after a name of object member");
                    m_i++;
                    Skip();
                    d[key] = Value();
                    Skip();
                    if (m_i >= m_s.Length) throw Error("Missing a comma or '}' after an object member");
                    char c = m_s[m_i++];
                    if (c == '}') return d;
                    if (c != ',') throw Error("Missing a comma or '}' after an object member");
                }
            }
        }
    }
}
