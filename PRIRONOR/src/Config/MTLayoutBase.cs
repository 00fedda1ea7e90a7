using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The saved layout of a window; each kind of window derives its own layout from it.
	/// </summary>
	[Serializable]
	public class MTLayoutBase
	{
		/// <summary>
		/// The full name of the window's type; the layout opens that window from this record.
		/// </summary>
		public string WindowType { get; set; }

		/// <summary>
		/// The window's place and size (those it goes back to from minimized or maximized); empty
		/// until the window has updated its layout.
		/// </summary>
		public Rectangle Bounds { get; set; }

		/// <summary>
		/// Whether the window is minimized or maximized.
		/// </summary>
		public FormWindowState WindowState { get; set; }

		/// <summary>
		/// Copies the fields every layout has into another layout.
		/// </summary>
		public void CopyTo(MTLayoutBase target)
		{
			foreach (FieldInfo field in typeof(MTLayoutBase).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				field.SetValue(target, field.GetValue(this));
		}

		/// <summary>
		/// Brings a layout saved by an older version up to date.
		/// </summary>
		public virtual void VersionUpdateLayout()
		{
		}

		public virtual string CustToString()
		{
			return GetType().Name;
		}
	}
}
