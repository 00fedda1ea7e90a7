namespace PRIRONOR.Util
{
	/// <summary>
	/// Handles an event that reports a changed value.
	/// </summary>
	public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);
}
