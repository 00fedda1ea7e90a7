using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A symbol's quote data; the switches below change how it is checked when merged.
	/// </summary>
	public class SymbolData : SymbolPersistentData
	{
		public static bool CHECK_PremarketGap;
		public static bool ValidateMergeData;

		public SymbolData(string sym)
			: base(sym)
		{
		}

		/// <summary>
		/// The record as JSON: its public values by name, written by the serializer given (the
		/// default one for null).
		/// </summary>
		public JObject GetJSON(JsonSerializer serializer)
		{
			return JObject.FromObject(this, serializer ?? JsonSerializer.CreateDefault());
		}
	}
}
