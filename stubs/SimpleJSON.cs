// Stand-in for the SimpleJSON library: JSON.Parse(text)[key].Value, on System.Text.Json.
using System.Text.Json.Nodes;

namespace SimpleJSON;

public class JSONNode(JsonNode node)
{
	public JSONNode this[string key] => new(node?[key]);

	/// <summary>
	/// An object or array gives its JSON text here, whereas SimpleJSON's Value for one is an empty
	/// string.
	/// </summary>
	public string Value => node is JsonValue value && value.TryGetValue(out string text) ? text : node?.ToJsonString() ?? "";
}

public static class JSON
{
	public static JSONNode Parse(string text) => new(JsonNode.Parse(text));
}
