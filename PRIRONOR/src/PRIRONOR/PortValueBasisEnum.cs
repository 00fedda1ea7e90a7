/*
 * Lists the price bases a portfolio valuation can be chosen from, each member carrying a short
 * display name and a longer explanatory text through attributes.
 */
using PRIRONOR.Util;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
  public enum PortValueBasisEnum
  {
    [LongDescription("Totals, Gain, and Value will be computed based on the BID price")]
    [System.ComponentModel.Description("Bid")]
    BID,
    [LongDescription("Totals, Gain, Value will be computed based on the ASK price")]
    [System.ComponentModel.Description("Ask")]
    ASK,
    [LongDescription("Totals, Gain, Value will be computed based on the LAST price")]
    [System.ComponentModel.Description("Last")]
    LAST,
    /// <summary>
    /// This is the only member whose described basis depends on position side, pairing BID with
    /// long holdings and ASK with short ones.
    /// </summary>
    [LongDescription("Totals, Gain, Value will be computed based on the BID price for LONG securities and ASK for SHORT securities")]
    [System.ComponentModel.Description("Long/Short")]
    LONGSHORT,
    [LongDescription("Totals, Gain, Value will be computed based on the Average of BID and ASK prices. Or LAST if bid/ask are not available")]
    [System.ComponentModel.Description("Bid/Ask Avg")]
    BIDASKAVG,
  }
}
