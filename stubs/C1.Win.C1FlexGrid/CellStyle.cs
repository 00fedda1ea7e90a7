// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: a named look of grid cells.
using System.Drawing;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A named cell look. A colour left unset (Empty) is taken from the Normal style.
	/// </summary>
	public class CellStyle
	{
		readonly CellStyleCollection _owner;
		Color _backColor = Color.Empty;
		Color _foreColor = Color.Empty;

		internal CellStyle(CellStyleCollection owner, string name)
		{
			_owner = owner;
			Name = name;
		}

		public string Name { get; }

		public Color BackColor
		{
			get { return _backColor; }
			set { _backColor = value; _owner.Changed(); }
		}

		public Color ForeColor
		{
			get { return _foreColor; }
			set { _foreColor = value; _owner.Changed(); }
		}

		/// <summary>
		/// The back colour the cells get: this style's own, else the Normal style's.
		/// </summary>
		public Color GetBackColor()
		{
			if (!_backColor.IsEmpty || this == _owner.Normal)
				return _backColor.IsEmpty ? SystemColors.Window : _backColor;
			return _owner.Normal.GetBackColor();
		}

		/// <summary>
		/// The text colour the cells get: this style's own, else the Normal style's.
		/// </summary>
		public Color GetForeColor()
		{
			if (!_foreColor.IsEmpty || this == _owner.Normal)
				return _foreColor.IsEmpty ? SystemColors.WindowText : _foreColor;
			return _owner.Normal.GetForeColor();
		}

		internal bool IsEmpty => _backColor.IsEmpty && _foreColor.IsEmpty;

		internal void Clear()
		{
			_backColor = Color.Empty;
			_foreColor = Color.Empty;
		}
	}
}
