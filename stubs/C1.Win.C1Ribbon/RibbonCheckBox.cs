// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A check box of the ribbon: a click toggles Checked, which raises CheckedChanged.
	/// </summary>
	public class RibbonCheckBox : RibbonItem
	{
		private bool _checked;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value) return;
				_checked = value;
				Changed();
				CheckedChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler CheckedChanged;

		protected internal override void OnClick(EventArgs e)
		{
			Checked = !Checked;
			base.OnClick(e);
		}
	}
}
