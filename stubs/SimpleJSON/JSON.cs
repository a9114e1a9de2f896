// Stand-in for SimpleJSON: JSON.Parse, reading text with System.Text.Json into SimpleJSON nodes.
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		// As SimpleJSON: text that holds no object or array gives null; so does text that is not JSON.
		public static JSONNode Parse(string inJson)
		{
			if (string.IsNullOrWhiteSpace(inJson))
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(inJson, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				{
					JsonValueKind kind = doc.RootElement.ValueKind;
					return kind == JsonValueKind.Object || kind == JsonValueKind.Array ? Convert(doc.RootElement) : null;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static JSONNode Convert(JsonElement inElement)
		{
			switch (inElement.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty property in inElement.EnumerateObject())
					{
						obj[property.Name] = Convert(property.Value);
					}
					return obj;
				case JsonValueKind.Array:
					JSONArray array = new JSONArray();
					foreach (JsonElement item in inElement.EnumerateArray())
					{
						array.Add(Convert(item));
					}
					return array;
				case JsonValueKind.String:
					return new JSONData(inElement.GetString());
				default:
					// Written back unquoted here; SimpleJSON writes every value node as a quoted
					// string.
					return new JSONData(inElement.GetRawText(), true);
			}
		}
	}
}
