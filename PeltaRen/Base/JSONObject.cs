// JSON tree of the main assembly (after Defective-Studios' JSONObject, customised): holds the Wz XML game data as JSON,
// keeps keys in document order, links each child to its ParentNode (for "../x" link nodes), and converts nodes to values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// A node is one of six kinds; objects and arrays keep their children in list, objects also keep
/// parallel names in keys at the same indices, and scalar kinds use only the fields for their type.
/// </summary>
public class JSONObject
{
    private enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    /// <summary>
    /// keys[k] names list[k]; AddField and the parser add to both together so the indices stay
    /// aligned. Repeated names are allowed, and lookups find the first.
    /// </summary>
    public List<string> keys = new List<string>();
    public List<JSONObject> list = new List<JSONObject>();
    /// <summary>
    /// Set on every child added by AddField, SetField or the parser, so a node can walk up to its
    /// enclosing object or array.
    /// </summary>
    public JSONObject ParentNode;
    private Type type = Type.NULL;
    private string str;
    /// <summary>
    /// For integer numbers i holds the exact value and n a copy of it; useInt chooses which one
    /// printing and conversion use.
    /// </summary>
    private double n;
    private long i;
    private bool useInt;
    private bool b;

    public JSONObject() { }

    // maxDepth / storeExcess / strict are accepted for the Defective-Studios signature; the whole text is always parsed.
    public JSONObject(string json, int maxDepth = -2, bool storeExcess = false, bool strict = false)
    {
        // Empty or whitespace text gives a NULL node instead of an error.
        if (string.IsNullOrWhiteSpace(json))
        {
            return;
        }
        var parser = new Parser(json);
        parser.ParseInto(this);
        // Rejects trailing text after the first value, e.g. "1 2" throws.
        parser.End();
    }

    public static JSONObject Create() => new JSONObject();

    public bool IsString => type == Type.STRING;

    public int Count => list.Count;

    /// <summary>
    /// Out-of-range indices return null instead of throwing.
    /// </summary>
    public JSONObject this[int index] => index >= 0 && index < list.Count ? list[index] : null;

    public JSONObject this[string key]
    {
        get
        {
            int index = keys.IndexOf(key);
            // Missing names return null; on a parsed array, whose keys stay empty, every name is
            // missing.
            return index >= 0 && index < list.Count ? list[index] : null;
        }
    }

    public bool HasField(string key) => keys.Contains(key);

    public void AddField(string name, JSONObject value)
    {
        if (type != Type.OBJECT)
        {
            // Turning an array into an object names its existing elements "0", "1", ... so keys
            // lines up with list again.
            if (type == Type.ARRAY)
            {
                keys.Clear();
                for (int k = 0; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
            }
            type = Type.OBJECT;
        }
        // A null value is stored as a NULL node so it prints as null and still gets a parent.
        value ??= new JSONObject();
        value.ParentNode = this;
        keys.Add(name);
        list.Add(value);
    }

    public void AddField(string name, string value) => AddField(name, StringNode(value));
    public void AddField(string name, int value) => AddField(name, IntNode(value));
    public void AddField(string name, float value) => AddField(name, FloatNode(value));
    public void AddField(string name, bool value) => AddField(name, new JSONObject { type = Type.BOOL, b = value });

    // Replaces the value in place when the key exists, else adds it.
    public void SetField(string name, JSONObject value)
    {
        // Only the first entry with this name is replaced.
        int index = keys.IndexOf(name);
        if (index < 0)
        {
            AddField(name, value);
            return;
        }
        value ??= new JSONObject();
        value.ParentNode = this;
        list[index] = value;
    }

    public void SetField(string name, string value) => SetField(name, StringNode(value));

    /// <summary>
    /// A null string yields a NULL node, not an empty string.
    /// </summary>
    private static JSONObject StringNode(string value) =>
        value == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = value };

    private static JSONObject IntNode(long value) => new JSONObject { type = Type.NUMBER, useInt = true, i = value, n = value };

    /// <summary>
    /// Goes through the float's shortest text so 0.1f stores 0.1 rather than 0.100000001490116...,
    /// and prints as 0.1.
    /// </summary>
    private static JSONObject FloatNode(float value) => new JSONObject
    {
        type = Type.NUMBER,
        n = double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
    };

    // ---- text ----

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    private void Print(StringBuilder sb)
    {
        // NULL and any other kind print as null; keys and strings go through Quote.
        switch (type)
        {
            case Type.STRING: Quote(sb, str); break;
            case Type.NUMBER: sb.Append(NumberText()); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    Quote(sb, keys[k]);
                    sb.Append(':');
                    list[k].Print(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    list[k].Print(sb);
                }
                sb.Append(']');
                break;
            default: sb.Append("null"); break;
        }
    }

    /// <summary>
    /// Integers print exactly; other numbers use "R" so parsing the text back gives the same
    /// double, e.g. 1.5 prints as 1.5.
    /// </summary>
    private string NumberText() =>
        useInt ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture);

    private static void Quote(StringBuilder sb, string s)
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
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    // ---- values ----

    private long LongValue()
    {
        switch (type)
        {
            // Non-integer numbers truncate toward zero: 2.7 gives 2, -2.7 gives -2.
            case Type.NUMBER: return useInt ? i : (long)n;
            case Type.STRING:
                // Integer text parses directly; "3.5" falls through to double.Parse and gives 3,
                // while text that is not a number throws FormatException.
                return long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)
                    ? l : (long)double.Parse(str, CultureInfo.InvariantCulture);
            case Type.BOOL: return b ? 1 : 0;
            // NULL, objects and arrays read as 0.
            default: return 0;
        }
    }

    private double DoubleValue()
    {
        switch (type)
        {
            case Type.NUMBER: return useInt ? i : n;
            case Type.STRING: return double.Parse(str, CultureInfo.InvariantCulture);
            case Type.BOOL: return b ? 1 : 0;
            default: return 0;
        }
    }

    public static implicit operator string(JSONObject o)
    {
        // The cast to object skips the overloaded ==, so this is a plain null test.
        if ((object)o == null) return null;
        switch (o.type)
        {
            case Type.STRING: return o.str;
            case Type.NUMBER: return o.NumberText();
            case Type.BOOL: return o.b ? "true" : "false";
            // A JSON null becomes a C# null; objects and arrays become their JSON text.
            case Type.NULL: return null;
            default: return o.ToString();
        }
    }

    /// <summary>
    /// Casts truncate the 64-bit value: 300 read as byte gives 44, and 70000 as short gives 4464.
    /// </summary>
    public static implicit operator int(JSONObject o) => (int)o.LongValue();
    public static explicit operator long(JSONObject o) => o.LongValue();
    public static explicit operator short(JSONObject o) => (short)o.LongValue();
    public static explicit operator sbyte(JSONObject o) => (sbyte)o.LongValue();
    public static explicit operator byte(JSONObject o) => (byte)o.LongValue();
    /// <summary>
    /// Goes through the double value, so a string like "1.5" converts as well.
    /// </summary>
    public static explicit operator float(JSONObject o) => (float)o.DoubleValue();

    // An absent node reads as false; a number is true when non-zero; a string when "true" or a non-zero number.
    public static explicit operator bool(JSONObject o)
    {
        if ((object)o == null) return false;
        switch (o.type)
        {
            case Type.BOOL: return o.b;
            case Type.NUMBER: return o.DoubleValue() != 0;
            case Type.STRING:
                if (bool.TryParse(o.str, out bool v)) return v;
                // Checks bool text first ("True" or "false" in any case), then any number: "2.5"
                // gives true, "0" false, and "abc" false.
                return double.TryParse(o.str, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d != 0;
            default: return false;
        }
    }

    /// <summary>
    /// Reads the children named x and y.
    /// </summary>
    public static explicit operator Vector2(JSONObject o) => new Vector2((float)o["x"], (float)o["y"]);

    /// <summary>
    /// All equality is by reference, so two nodes with the same content are never equal, and
    /// comparing with null is a plain reference test.
    /// </summary>
    public static bool operator ==(JSONObject a, object b) => ReferenceEquals(a, b);
    public static bool operator !=(JSONObject a, object b) => !ReferenceEquals(a, b);
    public override bool Equals(object obj) => ReferenceEquals(this, obj);
    public override int GetHashCode() => base.GetHashCode();

    // ---- parser: small recursive descent over standard JSON ----

    private sealed class Parser
    {
        private readonly string s;
        private int p;

        public Parser(string s) { this.s = s; }

        /// <summary>
        /// Reports the current character offset p in the message.
        /// </summary>
        private Exception Error(string what) => new FormatException($"JSON: {what} at {p}");

        private void SkipSpace()
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
        }

        /// <summary>
        /// Skips whitespace first, so every token check allows spacing; running out of text throws.
        /// </summary>
        private char Peek()
        {
            SkipSpace();
            if (p >= s.Length) throw Error("unexpected end");
            return s[p];
        }

        private void Expect(char c)
        {
            if (Peek() != c) throw Error($"expected '{c}'");
            p++;
        }

        public void End()
        {
            SkipSpace();
            if (p < s.Length) throw Error("unexpected text");
        }

        public void ParseInto(JSONObject node)
        {
            char c = Peek();
            if (c == '{')
            {
                p++;
                node.type = Type.OBJECT;
                if (Peek() == '}') { p++; return; }
                while (true)
                {
                    if (Peek() != '"') throw Error("expected key");
                    string key = ReadString();
                    Expect(':');
                    // The child gets its parent before parsing, and the key is added only after
                    // the child has parsed, so keys and list grow together.
                    var child = new JSONObject { ParentNode = node };
                    ParseInto(child);
                    node.keys.Add(key);
                    node.list.Add(child);
                    // Reads the separator after each member and consumes it, whichever it is,
                    // before deciding whether to stop or continue.
                    c = Peek();
                    p++;
                    if (c == '}') return;
                    if (c != ',') throw Error("expected ',' or '}'");
                }
            }
            if (c == '[')
            {
                p++;
                node.type = Type.ARRAY;
                if (Peek() == ']') { p++; return; }
                while (true)
                {
                    var child = new JSONObject { ParentNode = node };
                    ParseInto(child);
                    node.list.Add(child);
                    c = Peek();
                    p++;
                    if (c == ']') return;
                    if (c != ',') throw Error("expected ',' or ']'");
                }
            }
            if (c == '"')
            {
                node.type = Type.STRING;
                node.str = ReadString();
                return;
            }
            // Literals match case-sensitively and by prefix only, so "trueX" reads true and leaves
            // X for the caller, where it then fails.
            if (Word("true")) { node.type = Type.BOOL; node.b = true; return; }
            if (Word("false")) { node.type = Type.BOOL; node.b = false; return; }
            if (Word("null")) { node.type = Type.NULL; return; }
            ReadNumber(node);
        }

        private bool Word(string w)
        {
            if (string.CompareOrdinal(s, p, w, 0, w.Length) != 0) return false;
            p += w.Length;
            return true;
        }

        private void ReadNumber(JSONObject node)
        {
            int start = p;
            // A leading '+' or '-' is taken.
            if (p < s.Length && (s[p] == '-' || s[p] == '+')) p++;
            while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.' || s[p] == 'e' || s[p] == 'E' || s[p] == '-' || s[p] == '+')) p++;
            string text = s.Substring(start, p - start);
            node.type = Type.NUMBER;
            // Whole numbers that fit a long stay exact: "42" sets useInt, while "1e3", "1.5" or
            // 9223372036854775808, too big for long, fall through to double.
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
            {
                node.useInt = true;
                node.i = l;
                node.n = l;
            }
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                node.n = d;
            }
            else
            {
                // Nothing numeric was read, e.g. at a stray letter: p goes back so the error
                // reports where the value started.
                p = start;
                throw Error("bad value");
            }
        }

        private string ReadString()
        {
            p++; // opening quote
            var sb = new StringBuilder();
            while (true)
            {
                if (p >= s.Length) throw Error("unterminated string");
                char c = s[p++];
                if (c == '"') return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (p >= s.Length) throw Error("unterminated string");
                char e = s[p++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (p + 4 > s.Length) throw Error("bad \\u escape");
                        // Four hex digits become one char; a surrogate pair arrives as two escapes
                        // and stays two chars. Non-hex digits make int.Parse throw
                        // FormatException.
                        sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        p += 4;
                        break;
                    // Any other escaped character is taken literally.
                    default: sb.Append(e); break; // \" \\ \/
                }
            }
        }
    }
}
