using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Forgiving reads of JSON text.
	/// </summary>
	public static class JSONUtil
	{
		/// <summary>
		/// The JSON object in the text; null when the text is blank or not a JSON object.
		/// </summary>
		public static JObject JObjectParse(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return null;
			try
			{
				return JObject.Parse(json);
			}
			catch (JsonReaderException)
			{
				return null;
			}
		}

		/// <summary>
		/// The value of the named property as text; null when the object, the property or its value is missing.
		/// </summary>
		public static string GetJPropertyString(JObject jobj, string name)
		{
			JToken token = jobj?[name];
			if (token == null || token.Type == JTokenType.Null) return null;
			return token.ToString();
		}
	}
}
