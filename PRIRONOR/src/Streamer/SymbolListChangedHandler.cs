/*
 * Signature for symbol list change handlers; it passes plain EventArgs with no details.
 */
using System;

namespace PRIRONOR.Streamer
{
	public delegate void SymbolListChangedHandler(object sender, EventArgs e);
}
