namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// A script that streams Level II depth.
	/// </summary>
	public interface IL2StreamerScript
	{
		/// <summary>
		/// True when Level I data needs its own subscription beside a Level II one.
		/// </summary>
		bool UseSeparateL1SubWithL2 { get; }
		bool AllowDOMCustPriceInc { get; }
	}
}
