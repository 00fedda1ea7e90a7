namespace PRIRONOR
{
	/// <summary>
	/// The pages of the dashboard, in the order of its tabs.
	/// </summary>
	public enum DashboardTab
	{
		Home,
		Sources
	}
}
