namespace PRIRONOR
{
	/// <summary>
	/// Short-locate reservation (hard-to-borrow locates): the user it is for and whether it runs.
	/// </summary>
	public class LocateReserve
	{
		public static string username;
		public static bool Operational;
	}
}
