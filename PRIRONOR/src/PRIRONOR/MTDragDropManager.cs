using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{
	/// <summary>
	/// Drags rows out of a grid: a press on a selected row arms the drag, and moving the mouse
	/// past the drag distance with the button down starts it with the data the window gives.
	/// </summary>
	public class MTDragDropManager
	{
		Rectangle _dragBox = Rectangle.Empty;

		/// <summary>The data formats the grid takes when something is dropped on it.</summary>
		public string[] PermittedDropTypes { get; set; }
		public bool AllowRowDragging { get; set; }
		public bool AllowColDragging { get; set; }
		public bool UseTrashCanColumns { get; set; }
		public bool UseTrashCanRows { get; set; }
		/// <summary>Whether the target may copy the dragged rows.</summary>
		public bool AllowRowCopy { get; set; }
		/// <summary>Whether the target may move the dragged rows.</summary>
		public bool AllowRowMove { get; set; }
		/// <summary>The last column a row drag may start from; -1 for any.</summary>
		public int MaxDragColumn { get; set; } = -1;

		/// <summary>Whether a press on the selected rows has armed a row drag.</summary>
		public bool CanDragRow { get; private set; }

		/// <summary>
		/// Arms a row drag for a left press on a selected data row (in a column up to
		/// MaxDragColumn); a press inside a selection of several rows keeps that selection.
		/// </summary>
		public void OnGridBeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
		{
			C1FlexGrid grid = (C1FlexGrid)sender;
			CellRange sel = grid.Selection;
			int row = grid.MouseRow;
			CanDragRow = AllowRowDragging && e.Button == MouseButtons.Left && row >= grid.Rows.Fixed
				&& row >= sel.TopRow && row <= sel.BottomRow && (MaxDragColumn < 0 || grid.MouseCol <= MaxDragColumn);
			if (!CanDragRow)
				return;

			Size size = SystemInformation.DragSize;
			_dragBox = new Rectangle(e.X - size.Width / 2, e.Y - size.Height / 2, size.Width, size.Height);
			if (sel.TopRow != sel.BottomRow)
				e.Cancel = true;
		}

		/// <summary>
		/// Keeps the selection while a row drag is armed; true when the change may go ahead.
		/// </summary>
		public bool OnGridBeforeSelChange(object sender, RangeEventArgs e)
		{
			if (CanDragRow)
				e.Cancel = true;
			return !e.Cancel;
		}

		/// <summary>
		/// Starts the armed drag once the mouse leaves the drag box with the left button down. The
		/// data comes from getData; null (nothing selected) starts nothing.
		/// </summary>
		public void OnGridMouseMove(object sender, MouseEventArgs e, Func<C1FlexGrid, DataObject> getData)
		{
			if (!CanDragRow || (e.Button & MouseButtons.Left) == 0 || _dragBox.Contains(e.X, e.Y))
				return;
			CanDragRow = false;

			DataObject data = getData((C1FlexGrid)sender);
			if (data == null)
				return;
			DragDropEffects effects = (AllowRowCopy ? DragDropEffects.Copy : DragDropEffects.None) | (AllowRowMove ? DragDropEffects.Move : DragDropEffects.None);
			((Control)sender).DoDragDrop(data, effects);
		}

		public void OnMouseUp(object sender, MouseEventArgs e)
		{
			CanDragRow = false;
		}

		/// <summary>
		/// Drops a drag armed by a press whose button was released outside the grid.
		/// </summary>
		public void OnGridMouseEnter(object sender, EventArgs e)
		{
			if ((Control.MouseButtons & MouseButtons.Left) == 0)
				CanDragRow = false;
		}

		/// <summary>
		/// A drag leaving the grid: nothing is marked on the grid while dragging over it, so there
		/// is nothing to take back.
		/// </summary>
		public void OnGridDragLeave(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The drag shows the system's copy and move cursors.
		/// </summary>
		public void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = true;
		}
	}
}
