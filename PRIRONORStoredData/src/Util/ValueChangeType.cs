namespace PRIRONOR.Util
{
	/// <summary>
	/// How a value changed, carried by ValueChangedEventArgs and the stores' change events.
	/// </summary>
	public enum ValueChangeType
	{
		/// <summary>
		/// The value was replaced; the event is raised for the main (UI) thread's handlers.
		/// </summary>
		MainThread,
		/// <summary>
		/// An item was added.
		/// </summary>
		ADD
	}
}
