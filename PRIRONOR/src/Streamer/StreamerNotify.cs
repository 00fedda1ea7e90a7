namespace PRIRONOR.Streamer
{
	/// <summary>
	/// What a streamer tells the user through ScriptNotify.
	/// </summary>
	public enum StreamerNotify
	{
		/// <summary>The site's login keys are missing: the user must configure the site.</summary>
		Configure,
		/// <summary>Setting up the connection to the market-data server failed.</summary>
		EventSubscriptionError,
		/// <summary>The site wants a new login after inactivity.</summary>
		LoginNeeded,
		/// <summary>The sign-in service refused the login.</summary>
		LoginFailed,
	}
}
