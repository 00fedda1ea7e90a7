// Stand-in for the ComponentOne FlexGrid library's grid control (C1.Win.C1FlexGrid), a paid WinForms
// library that no package registry serves: a plain working grid of rows and columns with a cell
// selection, styles, mouse and key selection and copying, painted plainly.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A grid of cells: fixed (header) rows and columns, data rows that scroll, a cursor cell
	/// (Row, Col) and a selection running from it to (RowSel, ColSel).
	/// </summary>
	public class C1FlexGrid : Control
	{
		int _row = -1;
		int _col = -1;
		int _rowSel = -1;
		int _colSel = -1;
		int _rowHeight;
		bool _selecting;
		VisualStyle _visualStyle;
		readonly VScrollBar _vScroll;

		public C1FlexGrid()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			Rows = new RowCollection(this);
			Cols = new ColumnCollection(this);
			Styles = new CellStyleCollection(this);
			VisualStyle = VisualStyle.System;
			_rowHeight = Font.Height + 4;
			_vScroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
			_vScroll.ValueChanged += (s, e) => Invalidate();
			Controls.Add(_vScroll);
		}

		#region Events

		/// <summary>Raised after the cursor cell or the selection changed.</summary>
		public event EventHandler<RangeEventArgs> AfterRowColChange;
		/// <summary>Raised before the selection changes; Cancel keeps the old one.</summary>
		public event EventHandler<RangeEventArgs> BeforeSelChange;
		/// <summary>Raised on a mouse press before the grid selects; Cancel stops the selecting.</summary>
		public event EventHandler<BeforeMouseDownEventArgs> BeforeMouseDown;

		#endregion

		#region Contents

		public RowCollection Rows { get; }
		public ColumnCollection Cols { get; }
		public CellStyleCollection Styles { get; }

		/// <summary>
		/// The value of a cell.
		/// </summary>
		public object this[int row, int col]
		{
			get { return Cols[col][row]; }
			set { Cols[col][row] = value; }
		}

		/// <summary>
		/// The height of every row in pixels; it follows the font.
		/// </summary>
		public int RowHeight
		{
			get { return _rowHeight; }
			set { _rowHeight = value; SizeChanged_RowsCols(); }
		}

		/// <summary>
		/// The built-in look; setting one other than Custom recolours the built-in styles.
		/// </summary>
		public VisualStyle VisualStyle
		{
			get { return _visualStyle; }
			set { _visualStyle = value; Styles.ApplyVisualStyle(value); }
		}

		#endregion

		#region Selection

		/// <summary>
		/// The cursor row; setting it moves the cursor there and selects that one cell.
		/// </summary>
		public int Row
		{
			get { return _row; }
			set
			{
				int col = _col >= 0 ? _col : (Cols.Count > Cols.Fixed ? Cols.Fixed : -1);
				SetSelection(value, col, value, col);
			}
		}

		/// <summary>
		/// The row the selection extends to from the cursor.
		/// </summary>
		public int RowSel
		{
			get { return _rowSel; }
			set { SetSelection(_row, _col, value, _colSel); }
		}

		public CellRange Selection => new CellRange(_row, _col, _rowSel, _colSel);

		/// <summary>The row under the mouse, or -1.</summary>
		public int MouseRow { get; private set; } = -1;
		/// <summary>The column under the mouse, or -1.</summary>
		public int MouseCol { get; private set; } = -1;

		/// <summary>
		/// Moves the selection, after BeforeSelChange lets it, then raises AfterRowColChange.
		/// </summary>
		void SetSelection(int row, int col, int rowSel, int colSel)
		{
			if (row == _row && col == _col && rowSel == _rowSel && colSel == _colSel)
				return;

			RangeEventArgs e = new RangeEventArgs(new CellRange(row, col, rowSel, colSel));
			BeforeSelChange?.Invoke(this, e);
			if (e.Cancel)
				return;

			_row = row;
			_col = col;
			_rowSel = rowSel;
			_colSel = colSel;
			ShowRow(rowSel);
			Invalidate();
			AfterRowColChange?.Invoke(this, new RangeEventArgs(e.NewRange));
		}

		/// <summary>
		/// Copies the selected cells of the visible columns to the clipboard as text: cells
		/// separated by tabs, rows ending with CRLF.
		/// </summary>
		public void Copy()
		{
			CellRange range = Selection;
			if (range.TopRow < 0 || range.LeftCol < 0)
				return;

			StringBuilder sb = new StringBuilder();
			for (int r = range.TopRow; r <= range.BottomRow; r++)
			{
				bool first = true;
				for (int c = range.LeftCol; c <= range.RightCol; c++)
				{
					if (!Cols[c].Visible)
						continue;
					if (!first)
						sb.Append('\t');
					sb.Append(this[r, c]);
					first = false;
				}
				sb.Append("\r\n");
			}
			Clipboard.SetDataObject(new DataObject(DataFormats.Text, sb.ToString()), true);
		}

		#endregion

		#region Layout

		int FixedHeight => Math.Min(Rows.Fixed, Rows.Count) * _rowHeight;

		/// <summary>The number of scrolling rows that fit below the fixed ones.</summary>
		int PageRows => Math.Max(1, (ClientSize.Height - FixedHeight) / _rowHeight);

		/// <summary>The first scrolling row shown.</summary>
		int TopScrollRow => Rows.Fixed + (_vScroll.Visible ? _vScroll.Value : 0);

		/// <summary>
		/// Sizes the scroll bar to the rows and drops a selection past the last row or column.
		/// </summary>
		internal void SizeChanged_RowsCols()
		{
			if (_vScroll == null)
				return;
			if (Math.Max(_row, _rowSel) >= Rows.Count || Math.Max(_col, _colSel) >= Cols.Count)
				_row = _rowSel = _col = _colSel = -1;

			int scrollRows = Math.Max(0, Rows.Count - Rows.Fixed);
			_vScroll.Visible = scrollRows > PageRows;
			_vScroll.LargeChange = PageRows;
			_vScroll.Maximum = Math.Max(0, scrollRows - 1);
			if (_vScroll.Value > Math.Max(0, scrollRows - PageRows))
				_vScroll.Value = Math.Max(0, scrollRows - PageRows);
			Invalidate();
		}

		/// <summary>
		/// Scrolls so that a data row is in view.
		/// </summary>
		void ShowRow(int row)
		{
			if (!_vScroll.Visible || row < Rows.Fixed)
				return;
			int top = TopScrollRow;
			if (row < top)
				_vScroll.Value = row - Rows.Fixed;
			else if (row >= top + PageRows)
				_vScroll.Value = Math.Min(_vScroll.Maximum, row - Rows.Fixed - PageRows + 1);
		}

		/// <summary>
		/// The cell at a point, or (-1, -1).
		/// </summary>
		void HitTest(Point pt, out int row, out int col)
		{
			row = col = -1;
			if (pt.Y >= 0 && pt.Y < FixedHeight)
				row = pt.Y / _rowHeight;
			else if (pt.Y >= FixedHeight)
			{
				int r = TopScrollRow + (pt.Y - FixedHeight) / _rowHeight;
				if (r < Rows.Count)
					row = r;
			}

			int x = 0;
			foreach (Column c in Cols)
			{
				if (!c.Visible)
					continue;
				if (pt.X >= x && pt.X < x + c.Width)
				{
					col = c.Index;
					break;
				}
				x += c.Width;
			}
			if (row < 0 || col < 0)
				row = col = -1;
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			RowHeight = Font.Height + 4;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SizeChanged_RowsCols();
		}

		#endregion

		#region Mouse and keys

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			BeforeMouseDownEventArgs args = new BeforeMouseDownEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
			BeforeMouseDown?.Invoke(this, args);

			if (!args.Cancel && e.Button == MouseButtons.Left)
			{
				HitTest(e.Location, out int row, out int col);
				if (row >= Rows.Fixed && col >= Cols.Fixed)
				{
					if ((ModifierKeys & Keys.Shift) != 0 && _row >= 0)
						SetSelection(_row, _col, row, col);
					else
						SetSelection(row, col, row, col);
					_selecting = true;
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			HitTest(e.Location, out int row, out int col);
			MouseRow = row;
			MouseCol = col;
			if (_selecting && e.Button == MouseButtons.Left && row >= Rows.Fixed && col >= Cols.Fixed)
				SetSelection(_row, _col, row, col);
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_selecting = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (_vScroll.Visible)
				_vScroll.Value = Math.Max(0, Math.Min(_vScroll.Maximum - _vScroll.LargeChange + 1, _vScroll.Value - e.Delta / 40));
			base.OnMouseWheel(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// The arrow, page, Home and End keys move the cursor over the data cells; with Shift they
		/// extend the selection instead.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || Rows.Count <= Rows.Fixed || Cols.Count <= Cols.Fixed)
				return;

			int row = e.Shift ? _rowSel : _row;
			int col = e.Shift ? _colSel : _col;
			switch (e.KeyCode)
			{
				case Keys.Up: row--; break;
				case Keys.Down: row++; break;
				case Keys.Left: col--; break;
				case Keys.Right: col++; break;
				case Keys.PageUp: row -= PageRows; break;
				case Keys.PageDown: row += PageRows; break;
				case Keys.Home: row = Rows.Fixed; break;
				case Keys.End: row = Rows.Count - 1; break;
				default: return;
			}
			row = Math.Max(Rows.Fixed, Math.Min(Rows.Count - 1, row));
			col = Math.Max(Cols.Fixed, Math.Min(Cols.Count - 1, col));
			if (e.Shift && _row >= 0)
				SetSelection(_row, _col, row, col);
			else
				SetSelection(row, col, row, col);
			e.Handled = true;
		}

		#endregion

		#region Painting

		/// <summary>
		/// Paints the fixed rows, then the data rows from the scroll position: fixed cells in the
		/// Fixed style, selected cells in Highlight, the rest in Normal, beyond them EmptyArea.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(Styles.EmptyArea.GetBackColor());
			CellRange sel = Selection;
			int width = ClientSize.Width - (_vScroll.Visible ? _vScroll.Width : 0);

			using (Pen linePen = new Pen(SystemColors.ControlDark))
			{
				int y = 0;
				for (int r = 0; r < Math.Min(Rows.Fixed, Rows.Count); r++, y += _rowHeight)
					PaintRow(g, linePen, r, y, width, sel);
				for (int r = TopScrollRow; r < Rows.Count && y < ClientSize.Height; r++, y += _rowHeight)
					PaintRow(g, linePen, r, y, width, sel);
			}
			base.OnPaint(e);
		}

		void PaintRow(Graphics g, Pen linePen, int r, int y, int width, CellRange sel)
		{
			int x = 0;
			foreach (Column c in Cols)
			{
				if (!c.Visible)
					continue;
				if (x >= width)
					break;

				int ci = c.Index;
				CellStyle style = r < Rows.Fixed || ci < Cols.Fixed ? Styles.Fixed
					: sel.TopRow >= 0 && sel.LeftCol >= 0 && sel.Contains(r, ci) ? Styles.Highlight
					: Styles.Normal;
				Rectangle rect = new Rectangle(x, y, c.Width, _rowHeight);
				using (SolidBrush back = new SolidBrush(style.GetBackColor()))
					g.FillRectangle(back, rect);

				object value = c[r];
				string text = value == null && r == 0 && Rows.Fixed > 0 ? c.Caption : Convert.ToString(value);
				TextFormatFlags align = value is string || value == null ? TextFormatFlags.Left : TextFormatFlags.Right;
				TextRenderer.DrawText(g, text, Font, rect, style.GetForeColor(),
					align | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
				g.DrawRectangle(linePen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
				x += c.Width;
			}
		}

		#endregion
	}
}
