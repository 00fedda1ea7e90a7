// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The ribbon docked at the top of a window: a row with the application menu, the quick access
	/// toolbar and, at the right, the top and configuration toolbars; unless minimized, a second
	/// part below with the bottom toolbar. Items are clicked with the mouse or their shortcut keys,
	/// menus drop down and items show their tooltips.
	/// </summary>
	public class C1Ribbon : Control
	{
		private const int RowHeight = 26;
		private const int ExpandedHeight = 92;
		private const int ArrowWidth = 12;
		private const string AppMenuText = "Menu";
		private readonly ToolTip _toolTip = new ToolTip();
		private readonly List<KeyValuePair<object, Rectangle>> _layout = new List<KeyValuePair<object, Rectangle>>();
		private RibbonApplicationMenu _appMenu;
		private RibbonQat _qat;
		private RibbonConfigToolBar _configToolBar;
		private RibbonTopToolBar _topToolBar;
		private RibbonBottomToolBar _bottomToolBar;
		private bool _minimized;
		private object _hot;
		private Form _form;
		private ContextMenuStrip _menu;

		public C1Ribbon()
		{
			Dock = DockStyle.Top;
			Height = ExpandedHeight;
			DoubleBuffered = true;
			ToolTipSettings = new RibbonToolTipSettings(_toolTip);
		}

		public RibbonApplicationMenu ApplicationMenuHolder { get => _appMenu; set => _appMenu = Attach(value); }
		public RibbonQat QatHolder { get => _qat; set => _qat = Attach(value); }
		public RibbonConfigToolBar ConfigToolBarHolder { get => _configToolBar; set => _configToolBar = Attach(value); }
		public RibbonTopToolBar TopToolBarHolder { get => _topToolBar; set => _topToolBar = Attach(value); }
		public RibbonBottomToolBar BottomToolBarHolder { get => _bottomToolBar; set => _bottomToolBar = Attach(value); }

		public RibbonToolTipSettings ToolTipSettings { get; }

		/// <summary>
		/// Whether Alt may show the items' key tips; the stand-in's items have none, so it is only kept.
		/// </summary>
		public bool SupportsKeyTips { get; set; } = true;

		/// <summary>
		/// The ribbon takes F10 (it drops down the application menu) instead of leaving it to the
		/// window.
		/// </summary>
		public bool CaptureF10Key { get; set; } = true;

		/// <summary>
		/// Only the top row is shown.
		/// </summary>
		public bool Minimized
		{
			get => _minimized;
			set
			{
				if (_minimized == value) return;
				_minimized = value;
				Height = value ? RowHeight : ExpandedHeight;
				OnMinimizedChanged(EventArgs.Empty);
				Relayout();
			}
		}

		/// <summary>
		/// Called after Minimized changed, for a derived ribbon to follow it.
		/// </summary>
		protected virtual void OnMinimizedChanged(EventArgs e)
		{
		}

		private T Attach<T>(T toolBar) where T : RibbonToolBar
		{
			if (toolBar != null) toolBar.Ribbon = this;
			Relayout();
			return toolBar;
		}

		#region Layout and painting
		/// <summary>
		/// Places the items again and repaints.
		/// </summary>
		internal void Relayout()
		{
			_layout.Clear();
			int x = 2;
			if (_appMenu != null && _appMenu.Visible)
				x = Place(_appMenu, AppMenuText, x, 0, 1);
			foreach (RibbonItem item in VisibleItems(_qat))
				x = Place(item, item.Text, x, 0, 1);
			int right = Width - 2;
			foreach (RibbonItem item in VisibleItems(_configToolBar).Reverse().Concat(VisibleItems(_topToolBar).Reverse()))
				right = Place(item, item.Text, right, 0, -1);
			if (!_minimized)
			{
				x = 2;
				foreach (RibbonItem item in VisibleItems(_bottomToolBar))
					x = Place(item, item.Text, x, ExpandedHeight - RowHeight, 1);
			}
			Invalidate();
		}

		private static IEnumerable<RibbonItem> VisibleItems(RibbonToolBar toolBar)
		{
			if (toolBar == null || !toolBar.Visible) return Enumerable.Empty<RibbonItem>();
			return toolBar.Items.Where(i => i.Visible);
		}

		private int Place(object element, string text, int x, int y, int direction)
		{
			if (element is RibbonCheckBox) text = "\u2611 " + text;
			else if (element is RibbonNumericBox number) text += " \u25C2" + number.Maximum + "\u25B8";
			int width = element is RibbonSeparator ? 8 : TextRenderer.MeasureText(text ?? "", Font).Width + 12;
			if (element is RibbonMenu || element is RibbonSplitButton || element is RibbonApplicationMenu) width += ArrowWidth;
			var bounds = new Rectangle(direction > 0 ? x : x - width, y + 2, width, RowHeight - 4);
			_layout.Add(new KeyValuePair<object, Rectangle>(element, bounds));
			return direction > 0 ? bounds.Right + 2 : bounds.Left - 2;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Relayout();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			using (var band = new SolidBrush(ControlPaint.Light(ControlPaint.Dark(BackColor))))
				g.FillRectangle(band, 0, 0, Width, RowHeight);
			g.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width, Height - 1);
			foreach (var placed in _layout)
			{
				Rectangle r = placed.Value;
				if (placed.Key is RibbonSeparator)
				{
					g.DrawLine(SystemPens.ControlDark, r.X + r.Width / 2, r.Top + 2, r.X + r.Width / 2, r.Bottom - 2);
					continue;
				}
				bool pressed = (placed.Key as RibbonToggleButton)?.Pressed == true;
				if (pressed || placed.Key == _hot)
				{
					g.FillRectangle(pressed ? SystemBrushes.ControlLight : SystemBrushes.ControlLightLight, r);
					g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
				}
				var item = placed.Key as RibbonItem;
				string text = item != null ? item.Text : AppMenuText;
				if (item is RibbonCheckBox box) text = (box.Checked ? "\u2611 " : "\u2610 ") + text;
				else if (item is RibbonNumericBox number) text += " \u25C2" + number.Value + "\u25B8";
				Color color = item != null && !item.Enabled ? SystemColors.GrayText : item != null && !item.ForeColor.IsEmpty ? item.ForeColor : ForeColor;
				bool hasArrow = placed.Key is RibbonMenu || placed.Key is RibbonSplitButton || placed.Key is RibbonApplicationMenu;
				var textBounds = new Rectangle(r.X, r.Y, r.Width - (hasArrow ? ArrowWidth : 0), r.Height);
				TextRenderer.DrawText(g, text, Font, textBounds, color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				if (hasArrow)
					TextRenderer.DrawText(g, "\u25BE", Font, new Rectangle(textBounds.Right, r.Y, ArrowWidth, r.Height), color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}
		#endregion

		#region Mouse
		private KeyValuePair<object, Rectangle> ElementAt(Point point)
		{
			return _layout.FirstOrDefault(p => p.Value.Contains(point));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			object hot = ElementAt(e.Location).Key;
			if (hot == _hot) return;
			_hot = hot;
			_toolTip.SetToolTip(this, (hot as RibbonItem)?.ToolTip);
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_hot = null;
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			var placed = ElementAt(e.Location);
			if (placed.Key is RibbonApplicationMenu appMenu)
				DropDown(appMenu.Items, placed.Value);
			else if (placed.Key is RibbonItem item && item.Enabled)
			{
				if (item is RibbonMenu menu)
				{
					menu.OnDropDown();
					DropDown(menu.Items, placed.Value);
				}
				else if (item is RibbonSplitButton split && e.X >= placed.Value.Right - ArrowWidth)
					DropDown(split.Items, placed.Value);
				else if (item is RibbonNumericBox number)
					number.Step(e.X >= placed.Value.Left + placed.Value.Width / 2);
				else
					item.OnClick(EventArgs.Empty);
			}
		}

		private void DropDown(RibbonItemCollection items, Rectangle under)
		{
			_menu?.Dispose();
			_menu = new ContextMenuStrip();
			_menu.Items.AddRange(MenuItems(items));
			_menu.Show(this, new Point(under.Left, under.Bottom));
		}

		private static ToolStripItem[] MenuItems(RibbonItemCollection items)
		{
			var result = new List<ToolStripItem>();
			foreach (RibbonItem item in items.Where(i => i.Visible))
			{
				if (item is RibbonSeparator)
				{
					result.Add(new ToolStripSeparator());
					continue;
				}
				var menuItem = new ToolStripMenuItem(item.Text) { Enabled = item.Enabled, ToolTipText = item.ToolTip };
				if (item is RibbonMenu menu)
				{
					menuItem.DropDownOpening += (s, e) => menu.OnDropDown();
					menuItem.DropDownItems.AddRange(MenuItems(menu.Items));
				}
				else
				{
					if (item is RibbonSplitButton split) menuItem.DropDownItems.AddRange(MenuItems(split.Items));
					menuItem.Checked = (item as RibbonToggleButton)?.Pressed == true || (item as RibbonCheckBox)?.Checked == true;
					menuItem.ShortcutKeyDisplayString = (item as RibbonButton)?.ShortcutKeyDisplayString;
					menuItem.Click += (s, e) => item.OnClick(EventArgs.Empty);
				}
				result.Add(menuItem);
			}
			return result.ToArray();
		}
		#endregion

		#region Keys
		/// <summary>
		/// Watches the keys of the window the ribbon is on, for the items' shortcut keys and F10.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			Form form = FindForm();
			if (form == _form) return;
			if (_form != null) _form.KeyDown -= Form_KeyDown;
			_form = form;
			if (_form == null) return;
			_form.KeyPreview = true;
			_form.KeyDown += Form_KeyDown;
		}

		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.F10 && CaptureF10Key)
			{
				if (_appMenu != null) DropDown(_appMenu.Items, new Rectangle(2, 0, 0, RowHeight));
				e.Handled = true;
				return;
			}
			RibbonButton button = AllItems().OfType<RibbonButton>().FirstOrDefault(b => b.ShortcutKeys != Keys.None && b.ShortcutKeys == e.KeyData && b.Enabled);
			if (button == null) return;
			button.OnClick(EventArgs.Empty);
			e.Handled = true;
		}

		private IEnumerable<RibbonItem> AllItems()
		{
			var toolBars = new RibbonToolBar[] { _appMenu, _qat, _configToolBar, _topToolBar, _bottomToolBar };
			var pending = new Stack<RibbonItem>(toolBars.Where(t => t != null).SelectMany(t => t.Items));
			while (pending.Count > 0)
			{
				RibbonItem item = pending.Pop();
				yield return item;
				IEnumerable<RibbonItem> children = (item as RibbonMenu)?.Items ?? (item as RibbonSplitButton)?.Items ?? Enumerable.Empty<RibbonItem>();
				foreach (RibbonItem child in children) pending.Push(child);
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_toolTip.Dispose();
				_menu?.Dispose();
				if (_form != null) _form.KeyDown -= Form_KeyDown;
			}
			base.Dispose(disposing);
		}
	}
}
