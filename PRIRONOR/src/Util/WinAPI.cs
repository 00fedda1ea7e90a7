using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	public static class WinAPI
	{
		/// <summary>
		/// How long the system has been running (Environment.TickCount wraps after 24.9 days).
		/// </summary>
		public static TimeSpan GetUpTime()
		{
			return TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
		}

		/// <summary>
		/// A window's new place, as WM_WINDOWPOSCHANGING/CHANGED carry it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public uint flags;
		}

		/// <summary>
		/// Window messages.
		/// </summary>
		public enum WM_ : uint
		{
			LBUTTONDOWN = 0x0201,
			MOUSEWHEEL = 0x020A,
			MOUSEHWHEEL = 0x020E,
			PARENTNOTIFY = 0x0210
		}

		/// <summary>
		/// The character a key types on a US keyboard (letters in upper case, Shift+4 gives '$');
		/// empty for a key that types none. Ctrl and Alt are not looked at.
		/// </summary>
		public static string VirtualKeyToChar(Keys keyData)
		{
			Keys code = keyData & Keys.KeyCode;
			bool shift = (keyData & Keys.Shift) != 0;
			if (code >= Keys.A && code <= Keys.Z) return ((char)('A' + (code - Keys.A))).ToString();
			if (code >= Keys.NumPad0 && code <= Keys.NumPad9) return ((char)('0' + (code - Keys.NumPad0))).ToString();
			if (code >= Keys.D0 && code <= Keys.D9) return shift ? (code == Keys.D4 ? "$" : code == Keys.D6 ? "^" : "") : ((char)('0' + (code - Keys.D0))).ToString();
			switch (code)
			{
				case Keys.OemPeriod: return shift ? "" : ".";
				case Keys.Decimal: return ".";
				case Keys.OemQuestion: return shift ? "" : "/";
				case Keys.Divide: return "/";
				default: return "";
			}
		}

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessageUser32(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Sends a message to a window and waits until it is handled. Where there is no user32
		/// (Mono on Linux), Mono's own window system delivers it to the program's windows.
		/// </summary>
		public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return SendMessageUser32(hWnd, msg, wParam, lParam);
			Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			MethodInfo send = xplatUI.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
			return (IntPtr)send.Invoke(null, new object[] { hWnd, Enum.ToObject(msgType, msg), wParam, lParam });
		}
	}
}
