/*
 * Serializes any object with System.Text.Json, and parses JSON back into plain dictionaries,
 * lists, longs, doubles, strings and bools. The typed getters then read keys from such a
 * dictionary, giving an empty list, null or the caller's fallback when the key is missing or holds
 * another kind of value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CupheadArsenal;

/// <summary>
/// A small JSON writer and reader for the side saves: objects become dictionaries, arrays lists,
/// numbers longs or doubles.
/// </summary>
public static class MiniJson
{
	public static string Write(object value) => JsonSerializer.Serialize(value);

	public static object Parse(string json)
	{
		using JsonDocument doc = JsonDocument.Parse(json);
		return Convert(doc.RootElement);
	}

	private static object Convert(JsonElement e) => e.ValueKind switch
	{
		JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value)),
		JsonValueKind.Array => e.EnumerateArray().Select(Convert).ToList(),
		JsonValueKind.Number => e.TryGetInt64(out long l) ? l : e.GetDouble(),
		JsonValueKind.String => e.GetString(),
		JsonValueKind.True => true,
		JsonValueKind.False => false,
		_ => null
	};

	public static List<int> Ints(IDictionary<string, object> o, string key) =>
		o.TryGetValue(key, out object v) && v is List<object> list
			? list.Select(x => System.Convert.ToInt32(x)).ToList()
			: new List<int>();

	public static bool Bool(IDictionary<string, object> o, string key, bool fallback) =>
		o.TryGetValue(key, out object v) && v is bool b ? b : fallback;

	/// <summary>
	/// A double is rounded to the nearest int, with halves going to the even one (2.5 gives 2); a
	/// value beyond the int range throws OverflowException.
	/// </summary>
	public static int Int(IDictionary<string, object> o, string key, int fallback) =>
		o.TryGetValue(key, out object v) && (v is long || v is double) ? System.Convert.ToInt32(v) : fallback;

	public static IDictionary<string, object> Obj(IDictionary<string, object> o, string key) =>
		o.TryGetValue(key, out object v) ? v as IDictionary<string, object> : null;
}
