/*
 * Tests MTContentWindow as the layout opens it: its ribbon and shortcut keys, the error toast with
 * its repeat counter and links, and the static hotkey referrer table. It also covers reports sent
 * to the API server and to another window's handle, and the layout file written at shutdown and
 * read back by a fresh App. Windows are opened through App.OpenContentWindow with a layout record.
 * Dispose closes them, restores CurrentApp and the shortcuts, and deletes the layout file, so the
 * next test starts with none. The constructor cuts the toast duration to one second so that hiding
 * can be timed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using Newtonsoft.Json.Linq;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The content window base, created as the layout creates it, and the layout itself.
	/// </summary>
	[Collection("App")]
	public class ContentWindowTests : IDisposable
	{
		private readonly AppFixture _fx;

		public ContentWindowTests(AppFixture fixture)
		{
			_fx = fixture;
			MTSettings.TRADE_ErrorTooltipDuration = 1;
		}

		public void Dispose()
		{
			MTSettings.CurrentApp = _fx.App;
			MTSettings.KeyboardShortcuts = new MTShortcuts();
			// ToArray copies the list first, because closing a form removes it from OpenForms
			// while it is being enumerated.
			foreach (var window in Application.OpenForms.OfType<MTContentWindow>().ToArray()) window.Close();
			if (File.Exists(App.LayoutFileName)) File.Delete(App.LayoutFileName);
		}

		/// <summary>
		/// The layout record names only the window type, so the window opens with no symbol and no
		/// account.
		/// </summary>
		private MTContentWindow Open(App app = null) => (app ?? _fx.App).OpenContentWindow(new MTLayoutBase { WindowType = typeof(MTContentWindow).FullName });

		/// <summary>
		/// Reflection reaches the private ErrorTooltipShow; only the text and the delay vary
		/// between tests, and the other arguments stay fixed.
		/// </summary>
		private static void Show(MTContentWindow window, string text, int delay = 0) => AppFixture.Call(window, "ErrorTooltipShow", text, delay, 3000, false, null, false);

		[Fact]
		public void WindowOpensWithItsRibbonAndTheShortcutKeysOnItsButtons()
		{
			var window = Open();
			var ribbon = AppFixture.Field<MTRibbon>(window, "mainRibbon");
			var showHide = AppFixture.Field<RibbonToggleButton>(window, "ribBtShowHideRibbon");
			Assert.True(window.Visible && ribbon.Visible && ribbon.Minimized && ribbon.CaptureF10Key);
			Assert.False(window.ribNotifyBackfill.Visible);
			// Ctrl+F12 is the Global_DashboardMenu binding before any change, and it shows both on
			// the button and in its tooltip.
			Assert.Equal(Keys.Control | Keys.F12, window.ribBtShowDashboard.ShortcutKeys);
			Assert.Equal("Show Dashboard (Ctrl+F12)", window.ribBtShowDashboard.ToolTip);
			Assert.Equal("Ctrl+F1", showHide.ShortcutKeyDisplayString);
			// Options opens the settings window with its menu; the Window split button, which has nothing, is not shown.
			Assert.False(AppFixture.Field<RibbonSplitButton>(window, "ribSplitBtMenu").Visible);
			// OnClick is invoked directly, so the click runs without a message loop or a mouse.
			AppFixture.Call(AppFixture.Field<RibbonButton>(window, "ribBtOptions"), "OnClick", EventArgs.Empty);
			Assert.True(MTSettings.IsSettingsWindowOpen && !MTSettings.IsSettingsWindowOpenWithNoMenu);
			Application.OpenForms.OfType<SettingsUI.SettingsWindow>().Single().Close();

			// A fresh MTShortcuts is edited and then assigned, because assigning KeyboardShortcuts
			// is what pushes the keys to windows already open.
			var changed = new MTShortcuts();
			changed.ActionKeys[MTShortcuts.Action.Global_DashboardMenu] = Keys.F10;
			// Without a binding the button gets Keys.None and a tooltip with no bracketed key.
			changed.ActionKeys.Remove(MTShortcuts.Action.Global_ShowHideRibbon);
			MTSettings.KeyboardShortcuts = changed;
			Assert.Equal(Keys.F10, window.ribBtShowDashboard.ShortcutKeys);
			Assert.Equal("Show Dashboard (F10)", window.ribBtShowDashboard.ToolTip);
			Assert.Equal(Keys.None, showHide.ShortcutKeys);
			Assert.Equal("Show/Hide Ribbon", showHide.ToolTip);
			// F10 bound to a shortcut: the ribbon of a new window leaves it to the shortcut.
			Assert.False(AppFixture.Field<MTRibbon>(Open(), "mainRibbon").CaptureF10Key);

			// A key the ribbon refuses is logged; the tooltip still names it.
			changed.ActionKeys[MTShortcuts.Action.Global_DashboardMenu] = Keys.A;
			// The error count is taken first, so only the errors logged by this assignment are
			// searched.
			int errors = MTError.GetErrors().Length;
			MTSettings.KeyboardShortcuts = changed;
			Assert.Equal("Show Dashboard (A)", window.ribBtShowDashboard.ToolTip);
			Assert.Contains(MTError.GetErrors().Skip(errors), e => e.Exception is System.ComponentModel.InvalidEnumArgumentException);
		}

		[Fact]
		public void ErrorToastShowsForItsDurationFromAnyThreadAndHides()
		{
			var window = Open();
			Show(window, "Order rejected");
			Assert.Equal("Order rejected", AppFixture.Toast(window));
			Assert.Equal(MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG), window.ErrorToolTip.BackColor);
			var watch = Stopwatch.StartNew();
			// Pump runs messages until the condition holds; with the one-second duration the toast
			// must hide between 800 and 2000 ms.
			Assert.True(AppFixture.Pump(() => AppFixture.Toast(window) == null));
			Assert.InRange(watch.ElapsedMilliseconds, 800, 2000);

			// From another thread, a good ("!") message, after the default delay.
			Task.Run(() => Show(window, "!Order filled", 200)).Wait();
			// The show ran on a worker thread, so the toast appears only after the UI thread
			// processes messages.
			Assert.True(AppFixture.Pump(() => AppFixture.Toast(window) == "Order filled"));
			// The leading "!" is stripped from the shown text and selects the good background
			// colour.
			Assert.Equal(MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG_Good), window.ErrorToolTip.BackColor);
			AppFixture.Call(window, "ErrorTooltipHide");
			Assert.Null(AppFixture.Toast(window));

			// IsToastNoteError is private; a text without a leading "!" counts as an error, while
			// "!" text and null do not.
			var isError = typeof(MTContentWindow).GetMethod("IsToastNoteError", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			Assert.Equal(new object[] { true, false, false }, new[] { "Rejected", "!Filled", null }.Select(t => isError.Invoke(window, new object[] { t })));
		}

		[Fact]
		public void ErrorToastRepeatsShowOnceAndItsLinksCopyAndClose()
		{
			var window = Open();
			Show(window, "Rejected");
			Show(window, "Rejected");
			// The same text shown twice inside the expiry window appears once, prefixed with the
			// count, while the queue keeps both entries.
			Assert.Equal("(2) Rejected", AppFixture.Toast(window));
			Assert.Equal(2, AppFixture.Field<ExpiringList<(string, bool)>>(window, "ErrorToolTipQueue").Items.Count);

			// The link name picks the action: "copy" puts the shown text on the clipboard, counter
			// included, and "exit" hides the toast.
			AppFixture.Call(window, "ErrorToolTip_LinkClicked", window.ErrorToolTip, new C1SuperLabelLinkClickedEventArgs("copy"));
			Assert.Equal("(2) Rejected", Clipboard.GetText());
			AppFixture.Call(window, "ErrorToolTip_LinkClicked", window.ErrorToolTip, new C1SuperLabelLinkClickedEventArgs("exit"));
			Assert.Null(AppFixture.Toast(window));

			// Once the repeats have expired the text shows alone again.
			Show(window, "Rejected");
			// Waits 1.1 s, longer than the queue keeps entries here, so the first show has expired
			// before the second one.
			Thread.Sleep(1100);
			Show(window, "Rejected");
			Assert.Equal("Rejected", AppFixture.Toast(window));
		}

		[Fact]
		public void HotkeyReferrersAreFoundNotifiedAndRemoved()
		{
			MTContentWindow first = Open(), second = Open();
			// HotkeyReferrer is a shared static dictionary, so the test writes to it under its
			// lock.
			lock (MTContentWindow.HotkeyReferrer)
			{
				MTContentWindow.HotkeyReferrer["R1"] = first;
				MTContentWindow.HotkeyReferrer["R2"] = first;
				MTContentWindow.HotkeyReferrer["R3"] = second;
			}
			Assert.Same(first, MTContentWindow.GetHotkeyReferrer("R1"));
			// Both an empty key and an unknown key return null rather than throwing.
			Assert.Null(MTContentWindow.GetHotkeyReferrer(""));
			Assert.Null(MTContentWindow.GetHotkeyReferrer("R9"));

			// The notify runs off the UI thread; it removes the R1 entry and shows the text,
			// without its "!", on that window's toast.
			Task.Run(() => MTContentWindow.GetHotkeyReferrer("R1").GotHotkeyNotify("R1", "!Hotkey sent", true, 60000)).Wait();
			Assert.Null(MTContentWindow.GetHotkeyReferrer("R1"));
			Assert.True(AppFixture.Pump(() => AppFixture.Toast(first) == "Hotkey sent"));

			// A null id removes every entry pointing at the window. With an id, only that entry
			// goes, even though R3 belongs to the other window.
			MTContentWindow.RemoveHotkeyReferrers(null, first);
			Assert.Null(MTContentWindow.GetHotkeyReferrer("R2"));
			Assert.Same(second, MTContentWindow.GetHotkeyReferrer("R3"));
			MTContentWindow.RemoveHotkeyReferrers("R3", first);
			Assert.Null(MTContentWindow.GetHotkeyReferrer("R3"));

			// A change of the hotkeys drops the window's cached set.
			AppFixture.SetField(first, "_hotkeys", new HotkeysSet());
			MTSettings.Hotkeys.AddItem(new MTHotkeyRec { UniqueID = "K1" });
			Assert.Null(AppFixture.Field<HotkeysSet>(first, "_hotkeys"));
		}

		[Fact]
		public void WindowReportsItselfToTheAPIServerOnlyWhenOneRuns()
		{
			var window = Open();
			// With no symbol, the report holds only the window type name and the handle as a
			// decimal string.
			Assert.Equal(new JObject { ["window"] = "MTContentWindow", ["handle"] = window.Handle.ToString() }, window.MakeAPIJSON());
			// A symbol known to SDATA adds its fields under "data"; an unknown symbol leaves
			// "data" out.
			_fx.App.SDATA.AddSymbolItem("MSFT").CompanyName = "Microsoft";
			window.Symbol = new MTSymbol("MSFT");
			JObject json = window.MakeAPIJSON();
			Assert.Equal("MSFT", (string)json["symbol"]);
			Assert.Equal("Microsoft", (string)json["data"]["CompanyName"]);
			window.Symbol = new MTSymbol("NOSUCH");
			Assert.False(window.MakeAPIJSON().ContainsKey("data"));

			// With no server running, SendInfoToAPI has nowhere to send and must return quietly.
			Assert.Null(APIServer.APIServer.CurrentServer);
			window.SendInfoToAPI(new JObject { ["id"] = 1 });
			int port = AppFixture.FreePort();
			APIServer.APIServer.StartServer(port);
			try
			{
				using (var client = new APIClient(port))
				{
					// The client sends one command before the window reports, so the next line it
					// reads is the WindowInfo message.
					client.Ask(new { cmd = "EnumDataStreamers" });
					window.SendInfoToAPI(new JObject { ["id"] = 2 });
					var sent = JObject.Parse(client.ReadLine());
					Assert.Equal("WindowInfo", (string)sent["cmd"]);
					// The window wraps the caller's object under clientMsg and adds its current
					// symbol beside it.
					Assert.Equal(2, (int)sent["message"]["clientMsg"]["id"]);
					Assert.Equal("NOSUCH", (string)sent["message"]["symbol"]);
				}
			}
			finally
			{
				// The server is stopped in finally, so a failed assertion does not leave it
				// listening on the port.
				APIServer.APIServer.StopServer();
			}
		}

		/// <summary>
		/// A minimal form that records the string and the byte count carried by a copy-data message
		/// sent to its handle.
		/// </summary>
		private class CopyDataReceiver : Form
		{
			public string Received;
			public int Bytes;

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == 0x004A)
				{
					// LParam points to the copy-data structure, read with its data as a wide
					// string before the base handler runs.
					var data = Marshal.PtrToStructure<COPYDATASTRUCT_LPWStr>(m.LParam);
					Received = data.lpData;
					Bytes = data.cbData;
				}
				base.WndProc(ref m);
			}
		}

		[Fact]
		public void SendInfoToHWNDDeliversTheStringByWM_COPYDATA()
		{
			using (var receiver = new CopyDataReceiver())
			{
				receiver.Show();
				// SendInfoToHWND takes the target handle as an int, so the receiver's handle is
				// narrowed with ToInt32.
				Open().SendInfoToHWND("abc", receiver.Handle.ToInt32());
				Assert.Equal("abc", receiver.Received);
				Assert.Equal(7, receiver.Bytes);
			}
		}

		[Fact]
		public void TheLayoutSavedAtTheEndOpensAgainAfterTheNextLogin()
		{
			// A separate App stands for the first run, so its shutdown leaves the fixture's App
			// running.
			var first = new App();
			MTSettings.CurrentApp = first;
			// The trade record carries AccountKey ACC1, which must survive the save and reload.
			first.OpenContentWindow(new MTLayoutTradeBase { WindowType = typeof(MTContentWindow).FullName, AccountKey = "ACC1" }).Bounds = new System.Drawing.Rectangle(130, 140, 420, 310);
			Open(first);
			// AppShutdown writes the records of both open windows to App.LayoutFileName.
			first.AppShutdown("end of the first run", true, false);
			Assert.True(File.Exists(App.LayoutFileName));
			string zip = Path.Combine(_fx.Root, "layout.zip");
			// The private BuildZip, given the current-layout export, packs only the layout file,
			// under a Layout folder.
			AppFixture.Call(typeof(MTSendLogFile), "BuildZip", zip, ExportContent.CurrentLayout, CancellationToken.None);
			using (var archive = ZipFile.OpenRead(zip))
				Assert.Equal("Layout/" + Path.GetFileName(App.LayoutFileName), archive.Entries.Single().FullName);

			var next = new App();
			MTSettings.CurrentApp = next;
			int loaded = 0;
			// The completion event is counted to show that LoadLayout raises it exactly once.
			next.LayoutLoadCompleted += (s, e) => loaded++;
			AppFixture.Call(next, "LoadLayout");
			Assert.Equal(1, loaded);
			Assert.Equal(2, next.CurrentLayout.Count);
			Assert.Equal("ACC1", ((MTLayoutTradeBase)next.CurrentLayout[0]).AccountKey);
			// Only windows not yet closed are counted, so the reloaded pair is what is checked.
			var windows = Application.OpenForms.OfType<MTContentWindow>().Where(w => !w.IsClosed).ToArray();
			Assert.Equal(2, windows.Length);
			Assert.All(windows, w => Assert.True(AppFixture.Field<bool>(w, "LayoutLoadedCalled")));
			// The window moved and resized comes back there.
			Assert.Equal(new System.Drawing.Rectangle(130, 140, 420, 310), windows[0].Bounds);
			// Closing a window takes its record out of CurrentLayout, leaving one.
			windows[0].Close();
			Assert.Single(next.CurrentLayout);
		}

		[Fact]
		public void NoOrAnEmptyLayoutOpensOnlyTheDashboard()
		{
			// Runs twice, first with no layout file and then with an empty one; each run must
			// raise completion once and open no content window.
			foreach (bool empty in new[] { false, true })
			{
				// The folder is created first because writing the empty layout file needs it to
				// exist.
				Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
				if (empty) File.WriteAllText(App.LayoutFileName, "");
				var app = new App();
				MTSettings.CurrentApp = app;
				int loaded = 0;
				app.LayoutLoadCompleted += (s, e) => loaded++;
				AppFixture.Call(app, "LoadLayout");
				Assert.Equal(1, loaded);
				Assert.Empty(app.CurrentLayout);
				Assert.Empty(Application.OpenForms.OfType<MTContentWindow>());
			}
		}
	}
}
