namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// A script whose site may log in with OAuth keys instead of a username and password.
	/// </summary>
	public interface IOAuthStreamerScript
	{
		bool IsOAUTH { get; }
		void StartLogin(string CK, string CS, string AT, string AS);
	}
}
