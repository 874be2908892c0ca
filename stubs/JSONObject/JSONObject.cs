// Stand-in for the JSONObject library (global namespace): a JSON value read and written through
// Newtonsoft.Json.Linq. Text that is not JSON reads as a NULL object; GetField of a missing key is null.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	JToken _token;

	public JSONObject() { _token = JValue.CreateNull(); }

	public JSONObject(Type type) { _token = type == Type.OBJECT ? new JObject() : type == Type.ARRAY ? (JToken)new JArray() : JValue.CreateNull(); }

	public JSONObject(string text)
	{
		try { _token = string.IsNullOrEmpty(text) ? JValue.CreateNull() : JToken.Parse(text); }
		catch (JsonException) { _token = JValue.CreateNull(); }
	}

	JSONObject(JToken token) { _token = token; }

	public Type type
	{
		get
		{
			switch (_token.Type)
			{
				case JTokenType.Object: return Type.OBJECT;
				case JTokenType.Array: return Type.ARRAY;
				case JTokenType.String: case JTokenType.Date: case JTokenType.Guid: case JTokenType.Uri: case JTokenType.TimeSpan: return Type.STRING;
				case JTokenType.Integer: case JTokenType.Float: return Type.NUMBER;
				case JTokenType.Boolean: return Type.BOOL;
				default: return Type.NULL;
			}
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public int Count { get { return _token is JContainer ? ((JContainer)_token).Count : 0; } }
	/// <summary>The text of a STRING value, otherwise null.</summary>
	public string str { get { return type == Type.STRING ? (string)_token : null; } }
	public float n { get { return type == Type.NUMBER ? (float)_token : 0f; } }
	public float f { get { return n; } }
	public long i { get { return type == Type.NUMBER ? (long)Math.Round((double)_token) : 0L; } }
	public bool b { get { return type == Type.BOOL && (bool)_token; } }
	public List<string> keys { get { return _token is JObject ? ((JObject)_token).Properties().Select(p => p.Name).ToList() : null; } }
	/// <summary>The values of an OBJECT (in key order) or the items of an ARRAY.</summary>
	public List<JSONObject> list
	{
		get
		{
			var items = _token is JObject ? ((JObject)_token).Properties().Select(p => p.Value) : _token is JArray ? _token.Children() : Enumerable.Empty<JToken>();
			return items.Select(t => new JSONObject(t)).ToList();
		}
	}

	public JSONObject this[string key] { get { return GetField(key); } }
	public JSONObject this[int index] { get { var items = list; return index >= 0 && index < items.Count ? items[index] : null; } }

	public bool HasField(string name) { return _token is JObject && ((JObject)_token).ContainsKey(name); }

	public JSONObject GetField(string name) { return HasField(name) ? new JSONObject(_token[name]) : null; }

	/// <summary>A field's plain value as text (a string's own text, a number's digits), or null when missing.</summary>
	public string GetValue(string name)
	{
		var field = GetField(name);
		return field == null ? null : field.type == Type.STRING ? field.str : field.Print();
	}

	public void AddField(string name, string value) { AddField(name, new JSONObject(new JValue(value))); }
	public void AddField(string name, bool value) { AddField(name, new JSONObject(new JValue(value))); }
	public void AddField(string name, int value) { AddField(name, new JSONObject(new JValue(value))); }
	public void AddField(string name, float value) { AddField(name, new JSONObject(new JValue(value))); }

	public void AddField(string name, JSONObject value)
	{
		if (!(_token is JObject))
			_token = new JObject();
		((JObject)_token)[name] = value == null ? JValue.CreateNull() : value._token;
	}

	public void Add(JSONObject value)
	{
		if (!(_token is JArray))
			_token = new JArray();
		((JArray)_token).Add(value == null ? JValue.CreateNull() : value._token);
	}

	public string Print(bool pretty = false) { return _token.ToString(pretty ? Formatting.Indented : Formatting.None); }

	public override string ToString() { return Print(); }

	/// <summary>True for any JSONObject that is there, as in `if (json.GetField("x"))`.</summary>
	public static implicit operator bool(JSONObject o) { return (object)o != null; }
}
