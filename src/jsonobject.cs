/*
 * Wraps a parsed LitJson tree so callers can read values by key or by slash-separated path,
 * falling back to a caller-supplied default or null. FromString and FromBytes parse text into a
 * root node. Every reader goes through GetJsonData, which looks keys up only on object nodes.
 * IsEmptyJsonData treats null and empty-string nodes alike as absent, so an empty string reads as
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using SLua;

[CustomLuaClass]
public class JsonObject
{
	/// <summary>
	/// May hold null when ReadObject wrapped a missing key; every reader on such a wrapper then
	/// returns its default or null.
	/// </summary>
	LitJson.JsonData m_data = null;
	/// <summary>
	/// Private, so instances come only from the factories and the Read methods.
	/// </summary>
	JsonObject(LitJson.JsonData data)
	{		
		m_data = data;
	}
	public static JsonObject FromString(string text)
	{
		if (string.IsNullOrEmpty (text)) {
			return null;
		}
		LitJson.JsonData data = LitJson.JsonMapper.ToObject (text);
		JsonObject json = new JsonObject (data);
		return json;
	}

	public static JsonObject FromBytes(byte[] bytes)
	{
		if (null == bytes || bytes.Length == 0) {
			return null;
		}
		string text = System.Text.Encoding.UTF8.GetString (bytes);
		LitJson.JsonData data = LitJson.JsonMapper.ToObject (text);
		JsonObject json = new JsonObject (data);
		return json;
	}
		
	/// <summary>
	/// Always returns a wrapper, even for a missing key, so chained reads fall through to defaults
	/// instead of needing null checks.
	/// </summary>
	public JsonObject ReadObject(string key)
	{
		JsonData data = GetJsonData (m_data, key);
		JsonObject result = new JsonObject (data);
		return result;
	}
	public JsonObject[] ReadArray(string key)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data) || !data.IsArray) {
			return null;
		}
		// Each element is wrapped as-is, so scalar elements become wrappers whose key reads all
		// return defaults.
		JsonObject[] result = new JsonObject[data.Count]; 
		for(int i = 0; i < result.Length; ++i) {
			result[i] = new JsonObject(data[i]);
		}
		return result;
	}
	public JsonObject ReadObjectFromPath(string path)
	{
		// "a/b/c" descends through the keys a, b and c in turn; "a//b" asks for an empty-string
		// key at the middle step.
		string[] keys = path.Split ('/');
		if (null == keys || keys.Length == 0) {
			return null;
		}
		JsonData data = m_data;
		for (int i = 0; i < keys.Length; ++i) {
			JsonData temp = GetJsonData (data, keys [i]);
			if (null == temp) {
				return null;
			}
			data = temp;
		}
		JsonObject result = new JsonObject (data);
		return result;
	}
	public JsonObject[] ReadArrayFromPath(string path)
	{
		string[] keys = path.Split ('/');
		if (null == keys || keys.Length == 0) {
			return null;
		}
		JsonData data = m_data;
		for (int i = 0; i < keys.Length; ++i) {
			JsonData temp = GetJsonData (data, keys [i]);
			if (null == temp) {
				return null;
			}
			data = temp;
		}
		// Array wrappers are built only once the full path has resolved; an empty-string node ends
		// the walk here.
		if (IsEmptyJsonData(data) || !data.IsArray) {
			return null;
		}
		JsonObject[] result = new JsonObject[data.Count]; 
		for(int i = 0; i < result.Length; ++i) {
			result[i] = new JsonObject(data[i]);
		}
		return result;
	}
	public string ReadString(string key, string def )
	{
		JsonData data = GetJsonData(m_data, key);
		// A present but empty string returns def, not "".
		if (IsEmptyJsonData(data) || !data.IsString) {
			return def;
		}
		return (string)data;
	}
	public bool ReadBool(string key, bool def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data) || !data.IsBoolean) {
			return def;
		}
		return (bool)data;
	}
	public int ReadInt(string key, int def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data) || !data.IsInt) {
			return def;
		}
		return (int)data;
	}
	public uint ReadUint(string key, uint def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data)) {
			return def;
		}
		// A negative number wraps under the default unchecked context, so -1 reads as 4294967295.
		if (data.IsInt) {
			int temp = (int)data;
			return (uint)temp;
		} else if (data.IsLong) {
			long temp = (long)data;
			return (uint)temp;
		} else {
			return def;
		}
	}
	public long ReadLong(string key, long def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data)) {
			return def;
		}
		if (data.IsInt) {
			int temp = (int)data;
			return temp;
		} else if (data.IsLong) {
			long temp = (long)data;
			return temp;
		} else {
			return def;
		}
	}
	public ulong ReadUlong(string key, ulong def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data)) {
			return def;
		}
		if (data.IsInt) {
			int temp = (int)data;
			return (ulong)temp;
		} else if (data.IsLong) {
			long temp = (long)data;
			return (ulong)temp;
		} else if (data.IsDouble) {
			double temp = (double)data;
			return Convert.ToUInt64(temp);
		} else {
			return def;
		}
	}
	public float ReadFloat(string key, float def)
	{
		JsonData data = GetJsonData(m_data, key);
		if (IsEmptyJsonData(data) || !(data.IsDouble || data.IsInt || data.IsLong)) {
			return def;
		}
		// Every numeric kind is widened to double first, then narrowed to float, so 16777217 reads
		// as 16777216.
		double temp = data.IsInt ? (int)data : data.IsLong ? (long)data : (double)data;
		return (float)temp;
	}

	static LitJson.JsonData GetJsonData(LitJson.JsonData json_data, string key)
	{
		if (IsEmptyJsonData(json_data) || !json_data.IsObject) {
			return null;
		}
		LitJson.JsonData result = null;
		// Keys is only valid on object nodes; arrays and scalars have no key lookup and yield
		// null above.
		ICollection<string> all_keys = json_data.Keys;
		// Testing Keys first makes an absent key yield null instead of reaching the indexer.
		if (null != all_keys && all_keys.Contains (key)) {
			result = json_data [key];
		}
		return result;
	}
	static bool IsEmptyJsonData(LitJson.JsonData json_data)
	{
		if (null == json_data) {
			return true;
		}
		// Only string nodes can be empty; numbers, booleans, arrays and objects always count as
		// present.
		if (json_data.IsString) {
			string temp = (string)json_data;
			return temp == string.Empty;
		}
		return false;
	}
}
