// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A number box of the ribbon, shown as its text and value: a click on its left half lowers
	/// the value by one, on its right half raises it, within Minimum and Maximum.
	/// </summary>
	public class RibbonNumericBox : RibbonItem
	{
		private decimal _value;

		public decimal Minimum { get; set; }
		public decimal Maximum { get; set; } = 100;

		public decimal Value
		{
			get => _value;
			set
			{
				value = Math.Max(Minimum, Math.Min(Maximum, value));
				if (_value == value) return;
				_value = value;
				Changed();
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Steps the value down (up false) or up, as a click on one half of the box does.
		/// </summary>
		internal void Step(bool up)
		{
			Value += up ? 1 : -1;
		}
	}
}
