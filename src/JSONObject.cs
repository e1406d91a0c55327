using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A parsed JSON value, such as the server's reply {"StatusCode", "Message", "Content"}. The parsing is
/// handed on to Newtonsoft.Json.
/// </summary>
public class JSONObject
{
    private JToken token;
    private List<JSONObject> items;

    public JSONObject(string text) : this(JToken.Parse(text)) { }

    private JSONObject(JToken token)
    {
        this.token = token;
    }

    /// <summary>
    /// Null when this is no object or has no such field.
    /// </summary>
    public JSONObject GetField(string name)
    {
        JToken field = token is JObject ? token[name] : null;
        return field == null ? null : new JSONObject(field);
    }

    public double n { get { return (double)token; } }
    public long i { get { return (long)token; } }

    /// <summary>
    /// The items of an array, else null.
    /// </summary>
    public List<JSONObject> list
    {
        get
        {
            if (items == null && token is JArray)
                items = token.Select(item => new JSONObject(item)).ToList();
            return items;
        }
    }

    /// <summary>
    /// A string's text; any other value as its JSON text.
    /// </summary>
    public string MyStr { get { return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None); } }

    public int StatusCode { get { return (int)GetField("StatusCode").n; } }
    public string Message { get { return GetField("Message").MyStr; } }
    public JSONObject Content { get { return GetField("Content"); } }

    public Dictionary<string, object> ToDictionary()
    {
        return token.ToObject<Dictionary<string, object>>();
    }
}
