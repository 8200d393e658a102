// Stand-in for the SimpleJSON library (not the real one): JSON.Parse and the JSONNode members the game calls, parsed with System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			return new JSONNode(JsonDocument.Parse(text).RootElement.Clone());
		}
	}

	public class JSONNode
	{
		readonly JsonElement element;

		public JSONNode(JsonElement element)
		{
			this.element = element;
		}

		public JSONNode this[string key]
		{
			// A missing key gives null here; SimpleJSON instead gives a lazy placeholder node that
			// only compares equal to null.
			get { return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement e) ? new JSONNode(e) : null; }
		}

		public JSONNode this[int index]
		{
			get { return element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength() ? new JSONNode(element[index]) : null; }
		}

		public int AsInt
		{
			get { return element.ValueKind == JsonValueKind.Number ? (int)element.GetDouble() : int.TryParse(element.ToString(), out int v) ? v : 0; }
		}

		public static explicit operator string(JSONNode node)
		{
			return node == null ? null : node.element.ValueKind == JsonValueKind.String ? node.element.GetString() : node.element.GetRawText();
		}
	}
}
