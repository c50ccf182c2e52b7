// Stand-in for the GameSparks client SDK: GSData, a read view over a JSON-like dictionary
// (values: string, long/double, bool, null, IDictionary<string, object>, IList<object>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GameSparks.Core
{
    public class GSData
    {
        private readonly IDictionary<string, object> data;

        public GSData() : this(new Dictionary<string, object>())
        {
        }

        public GSData(IDictionary<string, object> data)
        {
            this.data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData
        {
            get { return data; }
        }

        public string JSON
        {
            get { return Json.Write(data); }
        }

        public bool ContainsKey(string name)
        {
            return data.ContainsKey(name);
        }

        public string GetString(string name)
        {
            return Get(name) as string;
        }

        public int? GetInt(string name)
        {
            double? d = Json.Number(Get(name));
            return d.HasValue ? (int?)(int)d.Value : null;
        }

        public long? GetLong(string name)
        {
            double? d = Json.Number(Get(name));
            return d.HasValue ? (long?)(long)d.Value : null;
        }

        public float? GetFloat(string name)
        {
            double? d = Json.Number(Get(name));
            return d.HasValue ? (float?)(float)d.Value : null;
        }

        public bool? GetBoolean(string name)
        {
            object v = Get(name);
            return v is bool b ? (bool?)b : null;
        }

        public GSData GetGSData(string name)
        {
            object v = Get(name);
            if (v is GSData g)
                return g;
            return v is IDictionary<string, object> d ? new GSData(d) : null;
        }

        public List<GSData> GetGSDataList(string name)
        {
            IList list = Get(name) as IList;
            if (list == null)
                return null;
            var result = new List<GSData>();
            foreach (object o in list)
            {
                if (o is GSData g)
                    result.Add(g);
                else if (o is IDictionary<string, object> d)
                    result.Add(new GSData(d));
            }
            return result;
        }

        public List<int> GetIntList(string name)
        {
            IList list = Get(name) as IList;
            if (list == null)
                return null;
            var result = new List<int>();
            foreach (object o in list)
            {
                double? d = Json.Number(o);
                if (d.HasValue)
                    result.Add((int)d.Value);
            }
            return result;
        }

        public List<float> GetFloatList(string name)
        {
            IList list = Get(name) as IList;
            if (list == null)
                return null;
            var result = new List<float>();
            foreach (object o in list)
            {
                double? d = Json.Number(o);
                if (d.HasValue)
                    result.Add((float)d.Value);
            }
            return result;
        }

        public List<string> GetStringList(string name)
        {
            IList list = Get(name) as IList;
            if (list == null)
                return null;
            var result = new List<string>();
            foreach (object o in list)
            {
                if (o is string s)
                    result.Add(s);
            }
            return result;
        }

        public override string ToString()
        {
            return JSON;
        }

        private object Get(string name)
        {
            object v;
            return name != null && data.TryGetValue(name, out v) ? v : null;
        }
    }

    /// <summary>
    /// JSON text to and from the plain values GSData holds: objects become Dictionary&lt;string, object&gt;,
    /// arrays List&lt;object&gt;, integral numbers long and other numbers double.
    /// </summary>
    internal static class Json
    {
        public static Dictionary<string, object> Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return Read(doc.RootElement) as Dictionary<string, object>;
            }
        }

        public static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj[p.Name] = Read(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l))
                        return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Write(object value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                {
                    Write(writer, value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// A deep copy through JSON text, as data crossing the network would be.
        /// </summary>
        public static Dictionary<string, object> Copy(IDictionary<string, object> data)
        {
            return Parse(Write(data));
        }

        public static double? Number(object v)
        {
            switch (v)
            {
                case long l: return l;
                case int i: return i;
                case double d: return d;
                case float f: return f;
                case short s: return s;
                case byte b: return b;
                case decimal m: return (double)m;
                default: return null;
            }
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            if (value is GSData g)
                value = g.BaseData;

            if (value == null)
                w.WriteNullValue();
            else if (value is string s)
                w.WriteStringValue(s);
            else if (value is bool b)
                w.WriteBooleanValue(b);
            else if (value is long || value is int || value is short || value is byte)
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (Number(value).HasValue)
                w.WriteNumberValue(Number(value).Value);
            else if (value is IDictionary<string, object> dict)
            {
                w.WriteStartObject();
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    w.WritePropertyName(kv.Key);
                    Write(w, kv.Value);
                }
                w.WriteEndObject();
            }
            else if (value is IEnumerable list)
            {
                w.WriteStartArray();
                foreach (object o in list)
                    Write(w, o);
                w.WriteEndArray();
            }
            else
                w.WriteStringValue(value.ToString());
        }
    }
}
