namespace PRIRONOR.Trading
{
	/// <summary>
	/// A trading account at a broker, by its key ("STREAMERID:ACCOUNTID").
	/// </summary>
	public class TradeAccount
	{
		public TradeAccount(string accountKey)
		{
			AccountKey = accountKey;
		}

		public string AccountKey { get; private set; }

		/// <summary>
		/// The broker's ID of the account: its key after the streamer's ID.
		/// </summary>
		public string AccountID => MTTradeManager.GetAccountIDFromKey(AccountKey);
	}
}
