using System;
using System.Collections;
using System.Reflection;
using GameSparks.Core;

public static class Helper
{
    /// <summary>
    /// Reads an enum name in any case ("hat", "craftingMat1"). A null or unknown name gives the
    /// enum's first value.
    /// </summary>
    public static T ConvertStringToEnum<T>(this string value) where T : struct
    {
        T result;
        if (string.IsNullOrEmpty(value) || !Enum.TryParse(value, true, out result))
        {
            return default(T);
        }
        return result;
    }

    /// <summary>
    /// Copies an object with its fields, lists and dictionaries, so changing the copy leaves the
    /// original as it was. Unity objects (a card's view) and server data (GSData) are shared, not
    /// copied.
    /// </summary>
    public static T DeepCopy<T>(T obj)
    {
        return (T)CopyValue(obj);
    }

    private static object CopyValue(object value)
    {
        if (value == null)
            return null;

        Type type = value.GetType();
        if (type.IsValueType || value is string || value is UnityEngine.Object || value is GSData || value is Delegate)
            return value;

        if (type.IsArray)
        {
            Array array = (Array)value;
            Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                arrayCopy.SetValue(CopyValue(array.GetValue(i)), i);
            }
            return arrayCopy;
        }

        if (value is IList)
        {
            IList listCopy = (IList)Activator.CreateInstance(type);
            foreach (object item in (IList)value)
            {
                listCopy.Add(CopyValue(item));
            }
            return listCopy;
        }

        if (value is IDictionary)
        {
            IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(type);
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                dictionaryCopy.Add(entry.Key, CopyValue(entry.Value));
            }
            return dictionaryCopy;
        }

        object copy = Activator.CreateInstance(type, true);
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                field.SetValue(copy, CopyValue(field.GetValue(value)));
            }
        }
        return copy;
    }

    /// <summary>
    /// Hours, minutes and seconds, for example 3725 seconds gives "01:02:05". Hours go past 24 and a
    /// time that has passed shows as "00:00:00".
    /// </summary>
    public static string FormatTime(float seconds)
    {
        if (seconds < 0f)
            seconds = 0f;

        int total = (int)seconds;
        return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
    }

    /// <summary>
    /// The server sends times as milliseconds since 1 January 1970 (UTC), as GameSparks does.
    /// </summary>
    public static DateTime FromUnixTime(long unixTime)
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime);
    }

    /// <summary>
    /// First letter upper case, the rest lower case: "HAT" and "hat" both give "Hat".
    /// </summary>
    public static string NormalizeString(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;

        return s.Substring(0, 1).ToUpper() + s.Substring(1).ToLower();
    }
}
