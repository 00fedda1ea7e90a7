using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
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
			using (var form = new Form())
			{
				var label = new LinkLabel();
				form.Controls.Add(label);
				App.LinkClicked(label, "HELP:Charts");
				Assert.Equal("Charts", HelpSystem.Current.LastHelpID);

				App.LinkLabel_LinkClicked(null, new C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventArgs("HELP:Scans"));
				Assert.Equal("Scans", HelpSystem.Current.LastHelpID);

				string appURL = MTSettings.AppURL;
				MTSettings.AppURL = "HELP:Home";
				App.LinkClicked(null, "SITELOGIN:QUOTEMEDIA");
				MTSettings.AppURL = appURL;
				Assert.Equal("Home", HelpSystem.Current.LastHelpID);

				// A link is marked visited only when it was handled.
				label.Links.Clear();
				var link = label.Links.Add(0, 0, "ftp://example.com");
				App.LinkLabel_LinkClicked(label, new LinkLabelLinkClickedEventArgs(link));
				Assert.False(link.Visited);
				Assert.False(App.LinkClicked(label, null));
			}
		}

		[Fact]
		public void ScriptNotificationsArePoppedUpReplacedAndOpenTheSourcesTab()
		{
			var dashboardProperty = typeof(App).GetProperty("Dashboard");
			using (var dashboard = new MTDashboard())
			{
				dashboardProperty.SetValue(App, dashboard);
				var rec = new ScriptPrompt.NotificationEventRec { StreamerID = "TORREREN", EventID = "E1", Title = "Halt", Message = "SPY halted", DelayStaying = 60000, CloseExisting = true };
				ScriptPrompt.Notify(rec);
				// Queued for the main thread, not shown on the script's thread.
				Assert.DoesNotContain(NotifyManager.Events, e => e.Payload == rec);
				App.DoActions();
				var shown = Assert.Single(NotifyManager.Events, e => e.Payload == rec);
				Assert.Equal("CYVAVEX - Halt", shown.NotifyTitle);
				Assert.Equal("Torreren:  SPY halted", shown.NotifyContent);
				Assert.Equal(60000, shown.DelayStaying);

				var again = new ScriptPrompt.NotificationEventRec { StreamerID = "TORREREN", EventID = "E1", Title = "Halt", Message = "SPY still halted", CloseExisting = true };
				ScriptPrompt.Notify(again);
				App.DoActions();
				Assert.DoesNotContain(NotifyManager.Events, e => e.Payload == rec);
				var replaced = Assert.Single(NotifyManager.Events, e => e.Payload == again);
				Assert.Equal(TBNotifyEventGeneral.DefaultDelayStaying, replaced.DelayStaying);

				// Without a URL to open, a click shows the dashboard's sources.
				AppFixture.Call(replaced, "OnUserAction", "ContentClick");
				Assert.Equal(DashboardTab.Sources, dashboard.Controls.OfType<DashboardUC>().Single().CurrentTab);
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
			App.UpdateValidatedStreamers(101);
			App.UpdateValidatedStreamers(101);
			App.DoActions();
			Assert.True(App.TradableStreamers.Contains(101));
			Assert.Equal(1, refreshes);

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
				button.PerformClick();
				button.PerformClick();
				Assert.Single(TaskDialog.TaskDialog.OpenEventIDs, id => id == "DASHBOARDTEST");
				foreach (var dialog in Application.OpenForms.OfType<TaskDialog.TaskDialog>().ToList()) dialog.Close();
				Assert.Empty(TaskDialog.TaskDialog.OpenEventIDs);
			}
			MTSettings.IsCoreDeveloperBASE = false;
			using (var dashboard = new MTDashboard())
				Assert.False(AppFixture.Field<Button>(dashboard.Controls.OfType<DashboardUC>().Single(), "btnHtbLocateTest").Visible);
		}
	}
}
