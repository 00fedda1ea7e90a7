using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Shared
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

		/// <summary>
		/// The value of the named property as text, or defaultValue when it is missing.
		/// </summary>
		public static string GetJPropertyString(JObject jobj, string name, string defaultValue)
		{
			return GetJPropertyString(jobj, name) ?? defaultValue;
		}

		/// <summary>
		/// The value as text, or defaultValue for none.
		/// </summary>
		public static string GetJPropertyString(JToken value, string defaultValue)
		{
			if (value == null || value.Type == JTokenType.Null) return defaultValue;
			return value.ToString();
		}

		/// <summary>
		/// The named property as a boolean (true, or the text "true" in any case), or defaultValue
		/// when it is missing or not one.
		/// </summary>
		public static bool GetJPropertyBoolean(JObject jobj, string name, bool defaultValue = false)
		{
			string text = GetJPropertyString(jobj, name);
			return bool.TryParse(text, out bool value) ? value : defaultValue;
		}

		/// <summary>
		/// The named property as a number (also from its text), or 0 when it is missing or not one.
		/// </summary>
		public static double GetJPropertyDouble(JObject jobj, string name)
		{
			JToken token = jobj?[name];
			if (token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)) return token.Value<double>();
			return double.TryParse(GetJPropertyString(jobj, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
		}

		/// <summary>
		/// The named property as a date (also from its text), or default(DateTime) when it is
		/// missing or not one.
		/// </summary>
		public static DateTime GetJPropertyDateTime(JObject jobj, string name)
		{
			JToken token = jobj?[name];
			if (token != null && token.Type == JTokenType.Date) return token.Value<DateTime>();
			return GetJPropertyString(jobj, name).TryParse(default(DateTime));
		}

		/// <summary>
		/// The values of the named property, given as a JSON array or as comma-separated text;
		/// null when it is missing.
		/// </summary>
		public static List<string> GetJArrayOrCSV(JObject jobj, string name)
		{
			JToken token = jobj?[name];
			if (token == null || token.Type == JTokenType.Null) return null;
			if (token is JArray array) return array.Where(t => t.Type != JTokenType.Null).Select(t => t.ToString().Trim()).Where(t => t.Length > 0).ToList();
			return token.ToString().SplitCSV().Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
		}
	}
}
