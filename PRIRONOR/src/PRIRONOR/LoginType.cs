namespace PRIRONOR
{
	/// <summary>
	/// How the user chose to log in.
	/// </summary>
	public enum LoginType
	{
		Password,
		Google,
		Apple
	}
}
