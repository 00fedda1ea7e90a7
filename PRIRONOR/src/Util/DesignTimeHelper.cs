using System.ComponentModel;
using System.Diagnostics;

namespace PRIRONOR.Util
{
	public static class DesignTimeHelper
	{
		/// <summary>
		/// True while a designer (Visual Studio) builds the windows.
		/// </summary>
		public static bool IsInDesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime || Process.GetCurrentProcess().ProcessName == "devenv";
	}
}
