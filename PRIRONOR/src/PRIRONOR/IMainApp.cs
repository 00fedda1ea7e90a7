namespace PRIRONOR
{
	/// <summary>
	/// The running program as the other parts see it.
	/// </summary>
	public interface IMainApp
	{
		bool LaunchLink(string URL);
	}
}
