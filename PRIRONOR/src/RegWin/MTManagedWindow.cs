using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The base of the program's windows. It holds the copies of the developer flags that the
	/// app pushes to the windows, and the lock that start-up work holds while a window is built.
	/// </summary>
	public class MTManagedWindow : Form
	{
		/// <summary>
		/// Copy of MTSettings.IsCoreDeveloper, set by the app whenever that flag changes.
		/// </summary>
		public static bool IsCoreDeveloper { get; set; }

		/// <summary>
		/// Copy of MTSettings.IsDevEnvironment, set by the app.
		/// </summary>
		public static bool IsDevEnvironment { get; set; }

		/// <summary>
		/// Taken while the program is starting up windows (e.g. during the login prompt).
		/// </summary>
		public static readonly object WinStartupLock = new object();

		/// <summary>
		/// Whether windows build their ComponentOne controls one at a time, under C1Lock.
		/// </summary>
		public static bool UseC1Lock { get; set; } = true;

		public static readonly object C1Lock = new object();

		/// <summary>
		/// The WM_COPYDATA message, which carries a COPYDATASTRUCT to another window.
		/// </summary>
		protected const uint WM_COPYDATA = 0x004A;

		private static readonly Dictionary<IntPtr, Type> _ptrTypes = new Dictionary<IntPtr, Type>();
		private readonly SynchronizationContext _syncContext;

		public MTManagedWindow()
		{
			_syncContext = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext();
			RegWinManager.RegisterWindow(this);
		}

		/// <summary>
		/// With applyCulture, the thread that builds the window takes the culture named (none when
		/// the name is empty) for its formats and texts.
		/// </summary>
		public MTManagedWindow(string cultureName, bool applyCulture) : this()
		{
			if (!applyCulture || string.IsNullOrEmpty(cultureName)) return;
			CultureInfo culture = CultureInfo.GetCultureInfo(cultureName);
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
		}

		/// <summary>
		/// False for the windows that are more than a managed window (the content windows).
		/// </summary>
		public bool IsJustMTManagedWindow { get; protected set; } = true;

		/// <summary>
		/// Set once the window has closed.
		/// </summary>
		public bool IsClosed { get; private set; }

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			IsClosed = true;
			base.OnFormClosed(e);
		}

		/// <summary>
		/// The context of the thread the window was built on, its UI thread.
		/// </summary>
		public SynchronizationContext GetSyncContext()
		{
			return _syncContext;
		}

		/// <summary>
		/// Runs work later on the window's UI thread; it may be called from any thread. An error of
		/// the work is reported under name.
		/// </summary>
		public void UIPost(SendOrPostCallback work, string name = null)
		{
			UIPost(work, name, MTErrorObj.Actions.Logged);
		}

		/// <summary>
		/// UIPost, the work's error reported with errorAction.
		/// </summary>
		public void UIPost(SendOrPostCallback work, string name, MTErrorObj.Actions errorAction)
		{
			_syncContext.Post(state =>
			{
				try
				{
					work(state);
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning, errorAction, null, null, ex, name ?? "UIPost");
				}
			}, null);
		}

		/// <summary>
		/// An unmanaged copy of the struct, to hand to another window; FreePtr releases it.
		/// </summary>
		protected static IntPtr GetPtr<T>(T value) where T : struct
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
			Marshal.StructureToPtr(value, ptr, false);
			lock (_ptrTypes) _ptrTypes[ptr] = typeof(T);
			return ptr;
		}

		/// <summary>
		/// Releases a copy made by GetPtr, with the memory its fields point to (strings).
		/// </summary>
		protected static void FreePtr(IntPtr ptr)
		{
			Type type;
			lock (_ptrTypes)
			{
				if (!_ptrTypes.TryGetValue(ptr, out type)) return;
				_ptrTypes.Remove(ptr);
			}
			Marshal.DestroyStructure(ptr, type);
			Marshal.FreeHGlobal(ptr);
		}

		/// <summary>
		/// The visual style the window is drawn in.
		/// </summary>
		protected VisualStyle WindowVisualStyle { get; private set; } = VisualStyle.Office2016White;

		/// <summary>
		/// The names of the controls the window colours itself, which SetTheme leaves as they are.
		/// </summary>
		protected List<string> ExcludedFromTheme { get; set; } = new List<string>();

		/// <summary>
		/// Whether the style is the program's theme (MTThemes' colours) rather than a built-in look.
		/// </summary>
		protected bool IsTheme(VisualStyle style)
		{
			return style == VisualStyle.Custom;
		}

		/// <summary>
		/// Whether the window is drawn in the program's theme.
		/// </summary>
		protected bool IsThemed => IsTheme(WindowVisualStyle);

		/// <summary>
		/// The grid look that goes with a window style.
		/// </summary>
		protected C1.Win.C1FlexGrid.VisualStyle FlexGridVisualStyle(VisualStyle style)
		{
			switch (style)
			{
				case VisualStyle.Office2016Black: return C1.Win.C1FlexGrid.VisualStyle.Office2016Black;
				case VisualStyle.Office2016White: return C1.Win.C1FlexGrid.VisualStyle.Office2016White;
				default: return C1.Win.C1FlexGrid.VisualStyle.Custom;
			}
		}

		/// <summary>
		/// Gives the control (with children, its child controls too) the colours of the window's
		/// visual style; a control named in ExcludedFromTheme keeps its own, with its children.
		/// </summary>
		public void SetTheme(Control control, bool children)
		{
			if (ExcludedFromTheme.Contains(control.Name)) return;
			bool themed = IsThemed;
			bool dark = WindowVisualStyle == VisualStyle.Office2016Black;
			control.BackColor = themed ? MTThemes.GetColor(Theme_Color.BACKGROUND) : dark ? Color.FromArgb(45, 45, 48) : control is TreeView || control is TextBoxBase ? SystemColors.Window : SystemColors.Control;
			control.ForeColor = themed ? MTThemes.GetColor(Theme_Color.TEXT) : dark ? Color.Gainsboro : SystemColors.ControlText;
			if (children)
				foreach (Control child in control.Controls)
					SetTheme(child, true);
		}

		/// <summary>
		/// Draws the whole window in the visual style again, also the controls added since.
		/// </summary>
		public void ForceReapplyVisualStyleOrTheme(VisualStyle style)
		{
			OnBeforeChangingVisualStyle(style);
			WindowVisualStyle = style;
			OnVisualThemeChanged(style);
		}

		/// <summary>
		/// Called before the window takes a new style, while it still has the old one.
		/// </summary>
		protected virtual void OnBeforeChangingVisualStyle(VisualStyle NewStyle)
		{
		}

		/// <summary>
		/// Called when the window has taken a new style: its controls take the style's colours
		/// (ApplyThemeColors). A window that colours some of its controls itself overrides it and calls ApplyThemeColors.
		/// </summary>
		protected virtual void OnVisualThemeChanged(VisualStyle NewStyle)
		{
			ApplyThemeColors(NewStyle);
		}

		/// <summary>
		/// Gives the window's controls the colours of the style, but those in ExcludedFromTheme.
		/// </summary>
		protected void ApplyThemeColors(VisualStyle NewStyle)
		{
			SetTheme(this, true);
		}
	}
}
