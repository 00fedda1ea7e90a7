using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.C1Preview;

namespace PRIRONOR
{
	/// <summary>
	/// Renders windows for the print preview.
	/// </summary>
	public static class MTPrintPreview
	{
		/// <summary>
		/// Adds the window's client area as an image, on white with a margin (pixels) around it,
		/// to the document as a page; false, with nothing added, when cancelled.
		/// </summary>
		public static bool RenderMTContentWindowImage(MTContentWindow window, C1PrintDocument printDoc, float margin, ProgressWindow progressWin, CancellationToken cancelToken)
		{
			if (cancelToken.IsCancellationRequested) return false;
			progressWin?.SetStatus("Rendering " + window.SafeText, 0);
			int m = (int)margin;
			var page = new Bitmap(window.ClientSize.Width + 2 * m, window.ClientSize.Height + 2 * m);
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				using (var back = new SolidBrush(window.BackColor))
					g.FillRectangle(back, m, m, window.ClientSize.Width, window.ClientSize.Height);
				foreach (Control child in window.Controls.Cast<Control>().Reverse())
					Draw(child, g, new Point(m + child.Left, m + child.Top));
			}
			if (cancelToken.IsCancellationRequested)
			{
				page.Dispose();
				return false;
			}
			printDoc.AddImage(page);
			progressWin?.SetStatus("Rendered " + window.SafeText, 100);
			return true;
		}

		/// <summary>
		/// Draws a visible control at a place, then its children over it, the front one last.
		/// </summary>
		private static void Draw(Control control, Graphics g, Point at)
		{
			if (!control.Visible || control.Width <= 0 || control.Height <= 0) return;
			using (var image = new Bitmap(control.Width, control.Height))
			{
				control.DrawToBitmap(image, new Rectangle(Point.Empty, control.Size));
				g.DrawImage(image, at);
			}
			foreach (Control child in control.Controls.Cast<Control>().Reverse())
				Draw(child, g, new Point(at.X + child.Left, at.Y + child.Top));
		}
	}
}
