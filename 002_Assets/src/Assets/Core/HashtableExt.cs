using System;
using System.Collections;
using System.Globalization;

// Typed reads of a JSON object (MiniJSON gives numbers as double); the default when the key is missing, null or not convertible.
public static class HashtableExt
{
    public static object TryGet(this Hashtable hashTable, string key, object defaultValue)
    {
        object value = hashTable != null && key != null ? hashTable[key] : null;
        return value ?? defaultValue;
    }

    static T TryGet<T>(Hashtable hashTable, string key, T defaultValue)
    {
        object value = hashTable.TryGet(key, null);
        if (value == null) return defaultValue;
        try
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static string TryGetString(this Hashtable hashTable, string key, string defaultValue) { return TryGet(hashTable, key, defaultValue); }
    public static int TryGetInt(this Hashtable hashTable, string key, int defaultValue) { return TryGet(hashTable, key, defaultValue); }
    public static long TryGetLong(this Hashtable hashTable, string key, long defaultValue) { return TryGet(hashTable, key, defaultValue); }
    public static bool TryGetBool(this Hashtable hashTable, string key, bool defaultValue) { return TryGet(hashTable, key, defaultValue); }
    public static double TryGetDouble(this Hashtable hashTable, string key, double defaultValue) { return TryGet(hashTable, key, defaultValue); }
    public static float TryGetFloat(this Hashtable hashTable, string key, float defaultValue) { return TryGet(hashTable, key, defaultValue); }
}
