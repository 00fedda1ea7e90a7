/*
 * Covers App's link handling, script notifications, streamer validation, chart indicator settings,
 * layout key upgrades and the dashboard's HTB test button, all on the shared logged-in App
 * fixture. Link tests go through the shell: a Win32Exception from it still counts as a launch, and
 * one test puts executable scripts on PATH so that opened help and login pages leave a line on
 * disk. UI tests create real forms and dashboards, and they remove the popups and the dashboard
 * they installed before finishing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests
{
	[Collection("App")]
	public class AppLinksAndNotificationsTests
	{
		private readonly AppFixture _fixture;
		private App App => _fixture.App;

		public AppLinksAndNotificationsTests(AppFixture fixture)
		{
			_fixture = fixture;
			fixture.LogIn();
		}

		/// <summary>
		/// True when the link went to the shell; this machine has no handler for URLs, so Mono's
		/// shell then throws.
		/// </summary>
		private bool Launched(string url)
		{
			try { return App.LaunchLink(url); }
			catch (Win32Exception) { return true; }
		}

		[Fact]
		public void OnlyWebAndMailLinksGoToTheShell()
		{
			// Only http, https (in any case) and mailto links are handed to the shell; ftp, file
			// and blank links return false.
			Assert.True(Launched("https://example.com/a"));
			Assert.True(Launched("HTTP://example.com/a"));
			Assert.True(Launched("mailto:help@example.com"));
			Assert.False(Launched("ftp://example.com/a"));
			Assert.False(Launched("file:///etc/passwd"));
			Assert.False(Launched(" "));
		}

		[Fact]
		public void LinksReachTheHelpSystemAndSiteLoginsOpenTheAppUrl()
		{
			// With no URL handler here, the shell runs an http URL as a program on the PATH: each page is a script noting it was opened.
			string browser = Path.Combine(_fixture.Root, "browser"), opened = Path.Combine(browser, "opened");
			foreach (string page in new[] { "help/Charts", "help/Scans", "login" })
			{
				// The "http:" folder matches the URL's text, so a path lookup of a helptest URL
				// lands on the script for that page.
				string file = Path.Combine(browser, "http:", "helptest", page);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, $"#!/bin/sh\necho {page} >> {opened}\n");
				Process.Start("chmod", "+x " + file).WaitForExit();
			}
			// Prepended so these scripts are found before anything else on the path.
			Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));
			string appURL = MTSettings.AppURL;
			using (var form = new Form())
			{
				var label = new LinkLabel();
				form.Controls.Add(label);
				MTSettings.AppURL = "http://helptest/";
				// HELP: links open pages under AppURL's help folder, and SITELOGIN opens AppURL
				// itself.
				App.LinkClicked(label, "HELP:Charts");
				App.LinkLabel_LinkClicked(null, new C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventArgs("HELP:Scans"));
				MTSettings.AppURL = "http://helptest/login";
				App.LinkClicked(null, "SITELOGIN:QUOTEMEDIA");
				MTSettings.AppURL = appURL;
				// The launches finish in their own time, so the test waits until all three lines
				// are written and then compares them sorted.
				Assert.True(AppFixture.Pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 3));
				Assert.Equal(new[] { "help/Charts", "help/Scans", "login" }, File.ReadAllLines(opened).OrderBy(l => l));

				// A link is marked visited only when it was handled.
				label.Links.Clear();
				var link = label.Links.Add(0, 0, "ftp://example.com");
				App.LinkLabel_LinkClicked(label, new LinkLabelLinkClickedEventArgs(link));
				Assert.False(link.Visited);
				// A null link is not handled.
				Assert.False(App.LinkClicked(label, null));
			}
		}

		/// <summary>
		/// The notifications of the popups on show with the payload.
		/// </summary>
		private static TBNotifyEventGeneral[] Shown(object payload) =>
			Application.OpenForms.OfType<TaskbarNotifierWindow>().Select(w => AppFixture.Field<TBNotifyEventGeneral>(w, "_event")).Where(e => e.Payload == payload).ToArray();

		[Fact]
		public void ScriptNotificationsArePoppedUpReplacedAndOpenTheSourcesTab()
		{
			var dashboardProperty = typeof(App).GetProperty("Dashboard");
			using (var dashboard = new MTDashboard())
			{
				dashboardProperty.SetValue(App, dashboard);
				// CloseExisting with the same streamer and event ids makes a later notification
				// replace this one.
				var rec = new ScriptPrompt.NotificationEventRec { StreamerID = "TORREREN", EventID = "E1", Title = "Halt", Message = "SPY halted", DelayStaying = 60000, CloseExisting = true };
				ScriptPrompt.Notify(rec);
				// Queued for the main thread, not shown on the script's thread.
				Assert.Empty(Shown(rec));
				App.DoActions();
				var shown = Assert.Single(Shown(rec));
				// The title gets the app's prefix and the content gets the streamer's prefix.
				Assert.Equal("CYVAVEX - Halt", shown.NotifyTitle);
				Assert.Equal("Torreren:  SPY halted", shown.NotifyContent);
				Assert.Equal(60000, shown.DelayStaying);

				var again = new ScriptPrompt.NotificationEventRec { StreamerID = "TORREREN", EventID = "E1", Title = "Halt", Message = "SPY still halted", CloseExisting = true };
				ScriptPrompt.Notify(again);
				App.DoActions();
				Assert.Empty(Shown(rec));
				var replaced = Assert.Single(Shown(again));
				// With no DelayStaying given, the replacement uses the default stay time.
				Assert.Equal(TBNotifyEventGeneral.DefaultDelayStaying, replaced.DelayStaying);

				// Without a URL to open, a click shows the dashboard's sources.
				AppFixture.Call(replaced, "OnUserAction", "ContentClick");
				Assert.Equal((int)DashboardTab.Sources, AppFixture.Field<TabControl>(dashboard.Controls.OfType<DashboardUC>().Single(), "tabControl").SelectedIndex);
				// Removes every remaining popup and unsets the dashboard so that other tests start
				// without them.
				NotifyManager.RemoveEvent(e => true);
				dashboardProperty.SetValue(App, null);
			}
		}

		[Fact]
		public void ValidatedStreamersAreAddedOnceNowOrAfterTwoSeconds()
		{
			int refreshes = 0;
			EventHandler counter = (s, e) => refreshes++;
			App.RefreshRSE += counter;
			// The duplicate call for 101 adds nothing and the refresh event fires only once.
			App.UpdateValidatedStreamers(101);
			App.UpdateValidatedStreamers(101);
			App.DoActions();
			Assert.True(App.TradableStreamers.Contains(101));
			Assert.Equal(1, refreshes);

			// With the delay flag the add waits about two seconds, so the 2.5 s sleep followed by
			// DoActions brings it in.
			App.UpdateValidatedStreamers(102, true);
			Assert.False(App.TradableStreamers.Contains(102));
			Thread.Sleep(2500);
			App.DoActions();
			Assert.True(App.TradableStreamers.Contains(102));
			Assert.Equal(2, refreshes);
			App.RefreshRSE -= counter;
		}

		[Fact]
		public void ChartSettingsReachTheIndicators()
		{
			MTSettings.CHART_IndSelectColor = Color.Red;
			MTSettings.CHART_IndSelectThickness = 4;
			MTSettings.CHART_IndSelectHighlight = false;
			Assert.Equal(Color.Red, Indicator.Chart_IndSelectColor);
			Assert.Equal(4, Indicator.Chart_IndSelectThickness);
			Assert.False(Indicator.Chart_IndSelectHighlight);
		}

		[Fact]
		public void LayoutAccountKeysAreUpdatedFromOlderVersions()
		{
			string Updated(string key)
			{
				var layout = new MTLayoutTradeBase(new MTLayoutBase()) { AccountKey = key };
				layout.VersionUpdateLayout();
				return layout.AccountKey;
			}
			// ETRADEUST keys are renamed to ETRADEUS, MBT keys are cleared, other keys stay as
			// they are and null stays null.
			Assert.Equal("ETRADEUS:123:A", Updated("ETRADEUST:123:A"));
			Assert.Null(Updated("MBT:55"));
			Assert.Equal("IB:7", Updated("IB:7"));
			Assert.Null(Updated(null));
			Assert.Equal("MTLayoutTradeBase, AccountKey=IB:7", new MTLayoutTradeBase { AccountKey = "IB:7" }.CustToString());
		}

		[Fact]
		public void TheDashboardsHtbTestShowsOneDialog()
		{
			MTSettings.IsCoreDeveloperBASE = true;
			using (var dashboard = new MTDashboard())
			{
				dashboard.Show();
				var button = AppFixture.Field<Button>(dashboard.Controls.OfType<DashboardUC>().Single(), "btnHtbLocateTest");
				// Two clicks give one dialog, because the second click is held back while the
				// first dialog, with the same EventID, is still open.
				button.PerformClick();
				button.PerformClick();
				Assert.Single(Application.OpenForms.OfType<TaskDialog.TaskDialog>());
				Application.OpenForms.OfType<TaskDialog.TaskDialog>().Single().Close();
				// Closed, its EventID is free: the test shows its dialog again.
				button.PerformClick();
				Assert.Single(Application.OpenForms.OfType<TaskDialog.TaskDialog>()).Close();
			}
			// Without the developer setting, the button is hidden.
			MTSettings.IsCoreDeveloperBASE = false;
			using (var dashboard = new MTDashboard())
				Assert.False(AppFixture.Field<Button>(dashboard.Controls.OfType<DashboardUC>().Single(), "btnHtbLocateTest").Visible);
		}
	}
}
