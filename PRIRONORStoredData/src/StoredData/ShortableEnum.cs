namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Whether the symbol can be sold short, as a feed reports it; stored with the quote record.
	/// </summary>
	public enum ShortableEnum
	{
	}
}
