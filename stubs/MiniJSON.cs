// Stand-in for MiniJSON (third-party JSON for Unity): objects as Hashtable, arrays as ArrayList, numbers as double.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

public static class MiniJSON
{
    public static object jsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return ToObject(doc.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object ToObject(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable h = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject()) h[p.Name] = ToObject(p.Value);
                return h;
            case JsonValueKind.Array:
                ArrayList a = new ArrayList();
                foreach (JsonElement v in e.EnumerateArray()) a.Add(ToObject(v));
                return a;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    public static string jsonEncode(object json)
    {
        StringBuilder sb = new StringBuilder();
        Encode(json, sb);
        return sb.ToString();
    }

    static void Encode(object o, StringBuilder sb)
    {
        if (o == null) sb.Append("null");
        else if (o is bool b) sb.Append(b ? "true" : "false");
        else if (o is string || o is char || o is Enum) EncodeString(o.ToString(), sb);
        else if (o is IDictionary d)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in d)
            {
                if (!first) sb.Append(',');
                first = false;
                EncodeString(entry.Key.ToString(), sb);
                sb.Append(':');
                Encode(entry.Value, sb);
            }
            sb.Append('}');
        }
        else if (o is IEnumerable list)
        {
            sb.Append('[');
            bool first = true;
            foreach (object v in list)
            {
                if (!first) sb.Append(',');
                first = false;
                Encode(v, sb);
            }
            sb.Append(']');
        }
        else if (o is IFormattable f) sb.Append(f.ToString(null, CultureInfo.InvariantCulture));
        else EncodeString(o.ToString(), sb);
    }

    static void EncodeString(string s, StringBuilder sb)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            if (c == '"' || c == '\\') sb.Append('\\').Append(c);
            else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        }
        sb.Append('"');
    }
}
