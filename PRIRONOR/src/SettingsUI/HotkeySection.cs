using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// A section of the hotkey editor: a caption bar (panTop) that rolls the section up and down
	/// when clicked, with the content below it.
	/// </summary>
	public class HotkeySection : UserControl
	{
		public readonly Panel panTop = new Panel { Dock = DockStyle.Top, Height = 22 };
		public readonly Button btRemoveVars = new Button { Dock = DockStyle.Right, Width = 24, Text = "X" };
		private readonly Label lbCaption = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
		private string _captionOpened = "", _captionClosed = "";
		private int _openedHeight;
		private bool _rolledUp;

		public HotkeySection()
		{
			panTop.Controls.Add(lbCaption);
			panTop.Controls.Add(btRemoveVars);
			Controls.Add(panTop);
			lbCaption.Click += (s, e) => RolledUp = !RolledUp;
			DoLayout();
		}

		public string CaptionOpened
		{
			get { return _captionOpened; }
			set { _captionOpened = value; DoLayout(); }
		}

		public string CaptionClosed
		{
			get { return _captionClosed; }
			set { _captionClosed = value; DoLayout(); }
		}

		/// <summary>
		/// The height of the content when the section is open.
		/// </summary>
		public int OpenedHeight
		{
			get { return _openedHeight; }
			set { _openedHeight = value; DoLayout(); }
		}

		public bool RolledUp
		{
			get { return _rolledUp; }
			set { _rolledUp = value; DoLayout(); }
		}

		public void ExpandIt()
		{
			RolledUp = false;
		}

		private void DoLayout()
		{
			lbCaption.Text = (_rolledUp ? "+ " : "- ") + (_rolledUp ? _captionClosed : _captionOpened);
			Height = panTop.Height + (_rolledUp ? 0 : _openedHeight);
		}
	}
}
