// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the grid's cell styles, written to and read from a string.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// The grid's styles: the built-in Normal, Fixed, Highlight and EmptyArea and any added by name.
	/// </summary>
	public class CellStyleCollection
	{
		readonly C1FlexGrid _grid;
		readonly List<CellStyle> _styles = new List<CellStyle>();

		internal CellStyleCollection(C1FlexGrid grid)
		{
			_grid = grid;
			Normal = Add("Normal");
			Fixed = Add("Fixed");
			Highlight = Add("Highlight");
			EmptyArea = Add("EmptyArea");
		}

		/// <summary>The data cells.</summary>
		public CellStyle Normal { get; }
		/// <summary>The fixed (header) rows and columns.</summary>
		public CellStyle Fixed { get; }
		/// <summary>The selected cells.</summary>
		public CellStyle Highlight { get; }
		/// <summary>The grid's area beyond its last row and column.</summary>
		public CellStyle EmptyArea { get; }

		/// <summary>
		/// Adds a style of that name, or gives the one already there.
		/// </summary>
		public CellStyle Add(string name)
		{
			CellStyle style = _styles.Find(s => s.Name == name);
			if (style == null)
			{
				style = new CellStyle(this, name);
				_styles.Add(style);
			}
			return style;
		}

		/// <summary>
		/// Writes the styles as text, one "Name{Property:value;...}" per line; with includeEmpty the
		/// styles that set nothing are written too.
		/// </summary>
		public string BuildString(bool includeEmpty)
		{
			StringBuilder sb = new StringBuilder();
			foreach (CellStyle style in _styles)
			{
				if (style.IsEmpty && !includeEmpty)
					continue;
				sb.Append(style.Name).Append('{');
				if (!style.BackColor.IsEmpty)
					sb.Append("BackColor:").Append(ColorTranslator.ToHtml(style.BackColor)).Append(';');
				if (!style.ForeColor.IsEmpty)
					sb.Append("ForeColor:").Append(ColorTranslator.ToHtml(style.ForeColor)).Append(';');
				sb.Append("}\r\n");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads styles written by BuildString: each named style is set to exactly what the text
		/// gives, and a name not yet known is added.
		/// </summary>
		public void ParseString(string text)
		{
			foreach (string entry in text.Split('}'))
			{
				int brace = entry.IndexOf('{');
				if (brace < 0)
					continue;
				CellStyle style = Add(entry.Substring(0, brace).Trim());
				style.Clear();
				foreach (string item in entry.Substring(brace + 1).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int colon = item.IndexOf(':');
					string key = item.Substring(0, colon).Trim();
					string value = item.Substring(colon + 1).Trim();
					switch (key)
					{
						case "BackColor":
							style.BackColor = ColorTranslator.FromHtml(value);
							break;
						case "ForeColor":
							style.ForeColor = ColorTranslator.FromHtml(value);
							break;
					}
				}
			}
			Changed();
		}

		/// <summary>
		/// Colours the built-in styles for a look; Custom changes nothing.
		/// </summary>
		internal void ApplyVisualStyle(VisualStyle look)
		{
			switch (look)
			{
				case VisualStyle.System:
					SetColors(Normal, SystemColors.Window, SystemColors.WindowText);
					SetColors(Fixed, SystemColors.Control, SystemColors.ControlText);
					SetColors(Highlight, SystemColors.Highlight, SystemColors.HighlightText);
					SetColors(EmptyArea, SystemColors.Window, SystemColors.WindowText);
					break;
				case VisualStyle.Office2016White:
					SetColors(Normal, Color.White, Color.Black);
					SetColors(Fixed, Color.FromArgb(240, 240, 240), Color.Black);
					SetColors(Highlight, Color.FromArgb(198, 198, 198), Color.Black);
					SetColors(EmptyArea, Color.White, Color.Black);
					break;
				case VisualStyle.Office2016Black:
					SetColors(Normal, Color.FromArgb(37, 37, 38), Color.FromArgb(230, 230, 230));
					SetColors(Fixed, Color.FromArgb(62, 62, 64), Color.FromArgb(230, 230, 230));
					SetColors(Highlight, Color.FromArgb(0, 122, 204), Color.White);
					SetColors(EmptyArea, Color.FromArgb(30, 30, 30), Color.FromArgb(230, 230, 230));
					break;
			}
			Changed();
		}

		static void SetColors(CellStyle style, Color back, Color fore)
		{
			style.BackColor = back;
			style.ForeColor = fore;
		}

		internal void Changed()
		{
			_grid?.Invalidate();
		}
	}
}
