using System;
using System.Linq;
using DynamicExpresso;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The evaluator of a hotkey's expressions: the DynamicExpresso interpreter, case-insensitive,
	/// reading numbers as decimals, with the market values a hotkey reads, the peg functions and the
	/// names its fields take (Buy, Day, OTO, Limit ...) as text.
	/// </summary>
	public class MTInterpreter : Interpreter
	{
		/// <summary>
		/// The names a hotkey field may take; each evaluates to its own text.
		/// </summary>
		public static readonly string[] FieldNames = Enum.GetNames(typeof(OrderTimeInForce))
			.Concat(new[] { "Buy", "Sell", "None", "OCO", "OTO", "OCA", "Market", "Limit", "Stop", "StopLimit", "TStop", "TStopLimit" }).ToArray();

		public MTInterpreter() : base(InterpreterOptions.Default | InterpreterOptions.CaseInsensitive)
		{
			SetDefaultNumberType(DefaultNumberType.Decimal);
			// peg(base, offset) is the base price plus the offset; pegpct(base, offset) moves the
			// base by offset percent.
			SetFunction("peg", new Func<decimal, decimal, decimal>((price, offset) => price + offset));
			SetFunction("pegpct", new Func<decimal, decimal, decimal>((price, offset) => price * (1 + offset / 100)));
			foreach (string name in FieldNames)
				SetVariable(name, name);
		}

		public void SetPrice(decimal price) => SetVariable("Price", price);

		public void SetBid(decimal bid) => SetVariable("Bid", bid);

		public void SetAsk(decimal ask) => SetVariable("Ask", ask);

		public void SetTickSize(float tickSize) => SetVariable("TickSize", (decimal)tickSize);

		/// <summary>
		/// The contract's cost multiplier (1 for stocks).
		/// </summary>
		public void SetCostMult(int costMult) => SetVariable("CostMult", (decimal)costMult);
	}
}
