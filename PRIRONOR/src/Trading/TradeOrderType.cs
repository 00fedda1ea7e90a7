using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The kind of an order's leg: market or limit.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum TradeOrderType
	{
		MKT,
		LMT
	}
}
