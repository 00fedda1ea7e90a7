using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The data of a WM_COPYDATA message whose payload is a UTF-16 string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct COPYDATASTRUCT_LPWStr
	{
		public IntPtr dwData;
		public int cbData;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string lpData;
	}
}
