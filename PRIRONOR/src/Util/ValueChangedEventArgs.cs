using System;

namespace PRIRONOR.Util
{
	/// <summary>
	/// A changed value and how it changed.
	/// </summary>
	public class ValueChangedEventArgs<T> : EventArgs
	{
		public ValueChangedEventArgs(ValueChangeType changeType, T value)
		{
			ChangeType = changeType;
			Value = value;
		}

		public ValueChangeType ChangeType { get; }
		public T Value { get; }
	}
}
