namespace PRIRONOR
{
	/// <summary>
	/// The login window shown when the user logs in again while the program runs; the start-up
	/// window under another title.
	/// </summary>
	public class AppLogin : AppStartupLogin
	{
		public AppLogin()
		{
			Text = "CYVAVEX Login Again";
		}
	}
}
