// Stand-in for the JSONObject plug-in: a JSON value (object, array, number, string, bool or null)
// parsed from JSON text, built by code and written back as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject : IEnumerable
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    // Object: keys[i] names list[i]. Array: the items in list.
    public List<string> keys;
    public List<JSONObject> list;
    public string str;
    public float n;
    public bool b;
    double number;

    public JSONObject() { }

    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return;
        int i = 0;
        Copy(ParseValue(json, ref i));
        SkipSpace(json, ref i);
        if (i < json.Length) throw Fail(json, i);
    }

    public static JSONObject Create(string json) { return new JSONObject(json); }

    /// <summary>The field's value, or null when this is not an object or has no such field.</summary>
    public JSONObject GetField(string name)
    {
        int at = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return at < 0 ? null : list[at];
    }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

    public JSONObject this[string index] { get { return GetField(index); } }

    /// <summary>Appends an item; a null value becomes an array.</summary>
    public void Add(JSONObject obj)
    {
        if (type == Type.NULL) { type = Type.ARRAY; list = new List<JSONObject>(); }
        if (type != Type.ARRAY) throw new InvalidOperationException("JSONObject.Add on a " + type + " value");
        list.Add(obj ?? new JSONObject());
    }

    public void Add(int val) { Add(Number(val)); }

    /// <summary>Adds a named field; a null value becomes an object.</summary>
    public void AddField(string name, JSONObject obj)
    {
        if (type == Type.NULL) { type = Type.OBJECT; keys = new List<string>(); list = new List<JSONObject>(); }
        if (type != Type.OBJECT) throw new InvalidOperationException("JSONObject.AddField on a " + type + " value");
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }

    public IEnumerator GetEnumerator() { return (list ?? new List<JSONObject>()).GetEnumerator(); }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: WriteString(sb, str); break;
            case Type.NUMBER:
                double d = (float)number == n ? number : n;
                sb.Append(Math.Floor(d) == d && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.ARRAY:
            case Type.OBJECT:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (obj) { WriteString(sb, keys[i]); sb.Append(':'); }
                    list[i].Write(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
            default: sb.Append("null"); break;
        }
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s ?? "")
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

    static JSONObject Number(double d) { return new JSONObject { type = Type.NUMBER, number = d, n = (float)d }; }

    void Copy(JSONObject o)
    {
        type = o.type; keys = o.keys; list = o.list; str = o.str; n = o.n; b = o.b; number = o.number;
    }

    static FormatException Fail(string s, int i) { return new FormatException("Bad JSON at " + i + ": " + (s.Length > 80 ? s.Substring(0, 80) + "..." : s)); }

    static void SkipSpace(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

    static JSONObject ParseValue(string s, ref int i)
    {
        SkipSpace(s, ref i);
        if (i >= s.Length) throw Fail(s, i);
        char c = s[i];
        if (c == '{' || c == '[')
        {
            bool obj = c == '{';
            var o = new JSONObject { type = obj ? Type.OBJECT : Type.ARRAY, list = new List<JSONObject>(), keys = obj ? new List<string>() : null };
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == (obj ? '}' : ']')) { i++; return o; }
            while (true)
            {
                if (obj)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw Fail(s, i);
                    o.keys.Add(ParseString(s, ref i));
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != ':') throw Fail(s, i);
                    i++;
                }
                o.list.Add(ParseValue(s, ref i));
                SkipSpace(s, ref i);
                if (i >= s.Length) throw Fail(s, i);
                if (s[i] == ',') { i++; continue; }
                if (s[i] == (obj ? '}' : ']')) { i++; return o; }
                throw Fail(s, i);
            }
        }
        if (c == '"') return new JSONObject { type = Type.STRING, str = ParseString(s, ref i) };
        if (Word(s, ref i, "true")) return new JSONObject { type = Type.BOOL, b = true };
        if (Word(s, ref i, "false")) return new JSONObject { type = Type.BOOL, b = false };
        if (Word(s, ref i, "null")) return new JSONObject();
        int start = i;
        while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
        double d;
        if (i == start || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) throw Fail(s, start);
        return Number(d);
    }

    static bool Word(string s, ref int i, string w)
    {
        if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
        i += w.Length;
        return true;
    }

    static string ParseString(string s, ref int i)
    {
        var sb = new StringBuilder();
        i++;
        while (i < s.Length && s[i] != '"')
        {
            char c = s[i++];
            if (c != '\\') { sb.Append(c); continue; }
            if (i >= s.Length) break;
            char e = s[i++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    if (i + 4 > s.Length) throw Fail(s, i);
                    sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 4;
                    break;
                default: sb.Append(e); break;
            }
        }
        if (i >= s.Length) throw Fail(s, i);
        i++;
        return sb.ToString();
    }
}
