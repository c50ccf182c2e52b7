// Stand-in for the GSDataHelpers script that comes with GameSparks projects: turns an object's
// public fields into GameSparks data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameSparks.Core;

public static class GSDataHelpers
{
    /// <summary>
    /// The object's public instance fields as GSData: strings, numbers (long or double), bools, enums
    /// (by name), lists and nested objects; null fields are left out.
    /// </summary>
    public static GSData ObjectToGSData(object obj)
    {
        return obj == null ? null : new GSData(Fields(obj));
    }

    static IDictionary<string, object> Fields(object obj)
    {
        var data = new Dictionary<string, object>();
        foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = Value(f.GetValue(obj));
            if (v != null) data[f.Name] = v;
        }
        return data;
    }

    static object Value(object v)
    {
        if (v == null || v is string || v is bool) return v;
        if (v is Enum) return v.ToString();
        if (v is float || v is double || v is decimal) return Convert.ToDouble(v);
        if (v.GetType().IsPrimitive) return Convert.ToInt64(v);
        if (v is GSData) return ((GSData)v).BaseData;
        if (v is IDictionary)
        {
            var d = new Dictionary<string, object>();
            foreach (DictionaryEntry e in (IDictionary)v) d[e.Key.ToString()] = Value(e.Value);
            return d;
        }
        if (v is IEnumerable)
        {
            var l = new List<object>();
            foreach (object o in (IEnumerable)v) l.Add(Value(o));
            return l;
        }
        return Fields(v);
    }
}
