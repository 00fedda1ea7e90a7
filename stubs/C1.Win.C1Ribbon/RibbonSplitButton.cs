// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A button with an arrow part: the button clicks, the arrow drops down its Items.
	/// </summary>
	public class RibbonSplitButton : RibbonButton
	{
		public RibbonSplitButton()
		{
			Items = new RibbonItemCollection(this);
		}

		public RibbonItemCollection Items { get; }
	}
}
