namespace PRIRONOR.Trading
{
	/// <summary>
	/// The authorisation of trading accounts that log in with the program's own account.
	/// </summary>
	public static class TradingAuthPrompt
	{
		/// <summary>
		/// Hands a changed account password on to every site login that uses the account.
		/// </summary>
		public static void SetAccountAuth(string password)
		{
			foreach (var user in MTSettings.Sites.Values)
				if (user.Username != null && user.Username == MTSettings.AppAccount?.Username)
					user.Password = password;
		}
	}
}
