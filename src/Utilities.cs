using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using SimpleJSON;

namespace IXROVAN {
	public static class Utilities {
		/// <summary>
		/// Writes the dictionary as one JSON object. Its values are strings, ints, doubles, lists of
		/// those or of JSONNodes, and JSONNodes, which are written as they are.
		/// </summary>
		public static string ConvertToJsonString(Dictionary<string, object> data, bool indented) {
			JSONObject json = new JSONObject();
			foreach (KeyValuePair<string, object> entry in data) {
				json.Add(entry.Key, ToNode(entry.Value));
			}
			if (!indented) return json.ToString();
			return System.Text.Json.Nodes.JsonNode.Parse(json.ToString()).ToJsonString(new JsonSerializerOptions { WriteIndented = true });
		}

		static JSONNode ToNode(object value) {
			if (value == null) return new JSONNode();
			if (value is JSONNode node) return node;
			if (value is string text) return text;
			if (value is int number) return number;
			if (value is double real) return real;
			JSONArray array = new JSONArray();
			foreach (object item in (IEnumerable)value) {
				array.Add(ToNode(item));
			}
			return array;
		}
	}
}
