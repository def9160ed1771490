// Stand-in for the SimpleJSON library: a JSON tree (objects, arrays, strings and other literals)
// with a parser and a compact writer. Only the members the project calls are here. Reading a key
// or index that is not there gives an empty node (Value "", Count 0) instead of an exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public abstract class JSONNode
    {
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }
        public virtual bool IsObject { get { return false; } }
        public JSONArray AsArray { get { return this as JSONArray; } }

        public virtual JSONNode this[string aKey]
        {
            // A missing key reads as a new, detached empty node. An assignment through it, such as
            // obj["a"]["b"] = "c" when "a" is absent, is therefore dropped, whereas SimpleJSON's
            // lazy creator would add an object "a" to the parent.
            get { return new JSONEmpty(); }
            set { }
        }

        /// <summary>
        /// Only JSONArray overrides this in the stub, so reading an object by position gives an
        /// empty node, where SimpleJSON's JSONObject returns its value at that position.
        /// </summary>
        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONEmpty(); }
        }

        /// <summary>
        /// JSONArray overrides only Add(JSONNode), so calling Add with a key on an array does
        /// nothing here, where SimpleJSON appends the item and ignores the key.
        /// </summary>
        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual void Add(JSONNode aItem) { }

        internal abstract void Write(StringBuilder aSB);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? (JSONNode)new JSONLiteral("null") : new JSONString(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static JSONNode Parse(string aJSON)
        {
            return new JSONParser(aJSON).ParseDocument();
        }
    }

    public class JSONObject : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();

        public override bool IsObject { get { return true; } }
        public override int Count { get { return m_Items.Count; } }

        public override JSONNode this[string aKey]
        {
            get
            {
                int i = IndexOf(aKey);
                return i < 0 ? new JSONEmpty() : m_Items[i].Value;
            }
            set { Add(aKey, value); }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (aItem == null)
                aItem = new JSONLiteral("null");
            int i = IndexOf(aKey);
            if (i < 0)
                m_Items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
            else
                m_Items[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
        }

        private int IndexOf(string aKey)
        {
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i].Key == aKey)
                    return i;
            }
            return -1;
        }

        internal override void Write(StringBuilder aSB)
        {
            aSB.Append('{');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0)
                    aSB.Append(',');
                JSONString.WriteQuoted(aSB, m_Items[i].Key);
                aSB.Append(':');
                m_Items[i].Value.Write(aSB);
            }
            aSB.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public override int Count { get { return m_List.Count; } }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONEmpty() : m_List[aIndex]; }
        }

        public override void Add(JSONNode aItem)
        {
            m_List.Add(aItem ?? new JSONLiteral("null"));
        }

        internal override void Write(StringBuilder aSB)
        {
            aSB.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                    aSB.Append(',');
                m_List[i].Write(aSB);
            }
            aSB.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        private readonly string m_Data;

        public JSONString(string aData)
        {
            m_Data = aData;
        }

        public override string Value { get { return m_Data; } }

        internal override void Write(StringBuilder aSB)
        {
            WriteQuoted(aSB, m_Data);
        }

        internal static void WriteQuoted(StringBuilder aSB, string s)
        {
            aSB.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': aSB.Append("\\\""); break;
                    case '\\': aSB.Append("\\\\"); break;
                    case '\n': aSB.Append("\\n"); break;
                    case '\r': aSB.Append("\\r"); break;
                    case '\t': aSB.Append("\\t"); break;
                    case '\b': aSB.Append("\\b"); break;
                    case '\f': aSB.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            aSB.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            aSB.Append(c);
                        break;
                }
            }
            aSB.Append('"');
        }
    }

    /// <summary>A number, true, false or null, kept as its text.</summary>
    public class JSONLiteral : JSONNode
    {
        private readonly string m_Text;

        public JSONLiteral(string aText)
        {
            m_Text = aText;
        }

        /// <summary>
        /// A number's Value is its text exactly as parsed ("1.50" stays "1.50"), where SimpleJSON
        /// keeps a double and gives "1.5".
        /// </summary>
        public override string Value { get { return m_Text; } }

        internal override void Write(StringBuilder aSB)
        {
            aSB.Append(m_Text);
        }
    }

    /// <summary>What a missing key or index reads as.</summary>
    internal sealed class JSONEmpty : JSONNode
    {
        internal override void Write(StringBuilder aSB)
        {
            aSB.Append("null");
        }
    }

    internal sealed class JSONParser
    {
        private readonly string m_Text;
        private int m_Pos;

        internal JSONParser(string aText)
        {
            m_Text = aText ?? "";
        }

        internal JSONNode ParseDocument()
        {
            JSONNode node = ParseValue();
            SkipSpace();
            if (m_Pos != m_Text.Length)
                throw Error("unexpected text after the value");
            return node;
        }

        private JSONNode ParseValue()
        {
            SkipSpace();
            if (m_Pos >= m_Text.Length)
                throw Error("unexpected end");
            char c = m_Text[m_Pos];
            if (c == '{')
                return ParseObject();
            if (c == '[')
                return ParseArray();
            if (c == '"')
                return new JSONString(ParseString());
            return ParseLiteral();
        }

        private JSONNode ParseObject()
        {
            JSONObject obj = new JSONObject();
            m_Pos++;
            SkipSpace();
            if (Peek() == '}')
            {
                m_Pos++;
                return obj;
            }
            while (true)
            {
                SkipSpace();
                if (Peek() != '"')
                    throw Error("key expected");
                string key = ParseString();
                SkipSpace();
                Expect(':');
                obj.Add(key, ParseValue());
                SkipSpace();
                if (Peek() == ',')
                {
                    m_Pos++;
                    continue;
                }
                Expect('}');
                return obj;
            }
        }

        private JSONNode ParseArray()
        {
            JSONArray array = new JSONArray();
            m_Pos++;
            SkipSpace();
            if (Peek() == ']')
            {
                m_Pos++;
                return array;
            }
            while (true)
            {
                array.Add(ParseValue());
                SkipSpace();
                if (Peek() == ',')
                {
                    m_Pos++;
                    continue;
                }
                Expect(']');
                return array;
            }
        }

        private string ParseString()
        {
            StringBuilder sb = new StringBuilder();
            m_Pos++;
            while (m_Pos < m_Text.Length)
            {
                char c = m_Text[m_Pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (m_Pos >= m_Text.Length)
                    break;
                char e = m_Text[m_Pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (m_Pos + 4 > m_Text.Length
                            || !int.TryParse(m_Text.Substring(m_Pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("bad \\u escape");
                        sb.Append((char)code);
                        m_Pos += 4;
                        break;
                    default:
                        throw Error("bad escape");
                }
            }
            throw Error("unterminated string");
        }

        private JSONNode ParseLiteral()
        {
            int start = m_Pos;
            while (m_Pos < m_Text.Length && "{}[],:\" \t\r\n".IndexOf(m_Text[m_Pos]) < 0)
                m_Pos++;
            string text = m_Text.Substring(start, m_Pos - start);
            double number;
            if (text == "true" || text == "false" || text == "null"
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return new JSONLiteral(text);
            // A bare word that is neither a number nor exactly true, false or null throws a
            // FormatException here. SimpleJSON keeps such a token as a string and also accepts
            // true and false in any letter case.
            throw Error("bad value '" + text + "'");
        }

        private void SkipSpace()
        {
            while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
                m_Pos++;
        }

        private char Peek()
        {
            return m_Pos < m_Text.Length ? m_Text[m_Pos] : '\0';
        }

        private void Expect(char c)
        {
            if (Peek() != c)
                throw Error("'" + c + "' expected");
            m_Pos++;
        }

        private FormatException Error(string what)
        {
            return new FormatException("JSON: " + what + " at " + m_Pos);
        }
    }
}
