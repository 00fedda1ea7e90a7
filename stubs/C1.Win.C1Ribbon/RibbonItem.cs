// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;
using System.ComponentModel;
using System.Drawing;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// An element of the ribbon (a button, a menu, a separator ...). The ribbon draws it and raises
	/// its Click.
	/// </summary>
	public class RibbonItem : Component
	{
		private string _text;
		private bool _visible = true;
		private bool _enabled = true;
		private Color _foreColor = Color.Empty;

		public string Name { get; set; }
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public string Text { get => _text; set { _text = value; Changed(); } }
		public bool Visible { get => _visible; set { _visible = value; Changed(); } }
		public bool Enabled { get => _enabled; set { _enabled = value; Changed(); } }
		/// <summary>
		/// The colour of the item's text; Empty for the ribbon's.
		/// </summary>
		public Color ForeColor { get => _foreColor; set { _foreColor = value; Changed(); } }

		public event EventHandler Click;

		/// <summary>
		/// The collection the item is in; through it the item finds its ribbon.
		/// </summary>
		internal RibbonItemCollection Parent { get; set; }

		internal C1Ribbon Ribbon => Parent?.Ribbon;

		protected internal virtual void OnClick(EventArgs e)
		{
			Click?.Invoke(this, e);
		}

		/// <summary>
		/// Lets the ribbon lay out and draw the item again.
		/// </summary>
		protected void Changed()
		{
			Ribbon?.Relayout();
		}
	}
}
