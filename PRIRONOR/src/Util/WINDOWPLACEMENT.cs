using System.Drawing;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	/// <summary>
	/// A window's show state and its normal, minimized and maximized places.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public Point ptMinPosition;
		public Point ptMaxPosition;
		public Rectangle rcNormalPosition;
	}
}
