namespace PRIRONOR
{
	/// <summary>
	/// Marks a window whose content the user can share.
	/// </summary>
	public interface ISharableObject
	{
	}
}
