// Stand-in for the JSON class (Procurios-style MiniJSON helper the game's NetCommunicator uses):
// Hashtable/ArrayList trees to and from JSON text, handing the text work on to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JSON
{
    // Returns null when the value cannot be encoded.
    public static string JsonEncode(object json, bool pretty = false)
    {
        try
        {
            return JsonConvert.SerializeObject(json, pretty ? Formatting.Indented : Formatting.None);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    // Objects become Hashtable, arrays ArrayList, numbers long or double; returns null on bad input.
    public static object JsonDecode(string json)
    {
        if (json == null)
            return null;
        try
        {
            using var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None };
            JToken token = JToken.ReadFrom(reader);
            if (reader.Read() && reader.TokenType != JsonToken.Comment)
                return null;
            return Convert(token);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object Convert(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (JProperty p in ((JObject)token).Properties())
                    table[p.Name] = Convert(p.Value);
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (JToken item in (JArray)token)
                    list.Add(Convert(item));
                return list;
            case JTokenType.Integer:
                object v = ((JValue)token).Value;
                if (v is System.Numerics.BigInteger big)
                    return (double)big;
                return System.Convert.ToInt64(v);
            case JTokenType.Float:
                return System.Convert.ToDouble(((JValue)token).Value);
            case JTokenType.Boolean:
                return (bool)token;
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return token.ToString();
        }
    }
}
