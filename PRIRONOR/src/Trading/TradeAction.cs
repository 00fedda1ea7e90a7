using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The side of an order's leg.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum TradeAction
	{
		BUY,
		SELL
	}
}
