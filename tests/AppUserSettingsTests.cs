/*
 * Tests that the private SetUserSettings step, called through AppFixture.Call, turns the logged-in
 * account's grants and name into static switches on MTSettings, ScriptPrompt, LocateReserve and
 * ChartDataObject. It also checks that core-developer status turns on every feature. All of this
 * state is static and shared with the rest of the App collection, so each test puts back what it
 * changed before it returns.
 */
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The shared App collection fixture keeps these tests from running in parallel with other
	/// tests that touch the same static settings.
	/// </summary>
	[Collection("App")]
	public class AppUserSettingsTests
	{
		private readonly AppFixture _fixture;

		public AppUserSettingsTests(AppFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// Uses the fixture's App unless a test passes its own, which it does when command-line
		/// switches matter.
		/// </summary>
		private void SetUserSettings(App app = null) => AppFixture.Call(app ?? _fixture.App, "SetUserSettings");

		/// <summary>
		/// Clears the developer flags, then reruns _setDEVSettings so the windows and scripts take
		/// the cleared status too.
		/// </summary>
		private static void ResetDeveloper()
		{
			MTSettings.IsCoreDeveloperBASE = false;
			MTSettings.IsDeveloper = false;
			MTSettings.ShowImbalances = false;
			AppFixture.Call(typeof(App), "_setDEVSettings");
		}

		[Fact]
		public void AccountSettingsAreAppliedAndGrantsOfAPreviousAccountReset()
		{
			// These are turned on first, so the assertion below shows that the account switch
			// turned them off again.
			MTSettings.ShowSorters = MTSettings.ShowAllPrints = MTSettings.ShowHLScrollers = MTSettings.ShowSorterScans = true;
			_fixture.LogIn("Joe@Example.com", "RESTRICT_DaysOnCharts:5 TRIALSUB");
			SetUserSettings();

			Assert.False(MTSettings.ShowSorters || MTSettings.ShowAllPrints || MTSettings.ShowHLScrollers || MTSettings.ShowSorterScans);
			Assert.Equal("joe@example.com", ScriptPrompt.Username);
			Assert.Equal("joe@example.com", LocateReserve.username);
			Assert.Equal(5, ChartDataObject.NumDaysRestricted);
			// The account restricts charts to 5 days, yet MaxDaysOnCharts reads 6, one more than
			// the restriction, so the two values are kept apart.
			Assert.Equal(6, ScriptPrompt.MaxDaysOnCharts);
			Assert.True(ScriptPrompt.IsPremium);
			Assert.False(MTSettings.IsDeveloper);

			// A login without arguments drops the earlier account's grants, so MaxDaysOnCharts
			// falls back to 0.
			_fixture.LogIn();
			SetUserSettings();
			Assert.Equal(0, ScriptPrompt.MaxDaysOnCharts);

			// With no account at all the username is cleared; the final LogIn restores the
			// fixture's default login for later tests.
			MTSettings.AppAccount = null;
			SetUserSettings();
			Assert.Null(ScriptPrompt.Username);
			_fixture.LogIn();
		}

		[Fact]
		public void DevUsernamesAreDevelopers()
		{
			_fixture.LogIn("dev:joe@example.com");
			SetUserSettings();
			Assert.True(MTSettings.IsDeveloper && MTSettings.AllowPaintbarHotkeys && MTSettings.CHART_Preload);
			Assert.True(ScriptPrompt.IsDeveloper);
			Assert.True(MTTranslate.Enabled);
			ResetDeveloper();
			_fixture.LogIn();
		}

		[Fact]
		public void CoreDevelopersGetEveryFeatureAfterThePerAccountSwitch()
		{
			MTSettings.ShowImbalances = false;
			// Core-developer status is set before App is built, and /TRANSLATEBUILDER on its
			// command line is what turns on MTTranslate.BuilderEnabled below.
			MTSettings.IsCoreDeveloperBASE = true;
			var app = new App(new[] { "/TRANSLATEBUILDER" });
			SetUserSettings(app);

			Assert.True(MTSettings.ShowAllPrints && MTSettings.ShowSorters && MTSettings.ShowHLScrollers && MTSettings.ShowImbalances && MTSettings.ShowFloatColumn);
			Assert.True(ScriptPrompt.LOG_VWAP && RegWinManager.ShowStackTraceOnRegisterWindow);
			Assert.Equal(10, MTLogging.BufferQueLogLevel);
			// LocateReserve takes ShowImbalances as the per-account switch left it.
			Assert.False(LocateReserve.Operational);
			// _setDEVSettings hands the status on to the windows and the scripts.
			Assert.True(MTManagedWindow.IsCoreDeveloper && ScriptPrompt.IsCoreDeveloper);
			Assert.True(MTTranslate.BuilderEnabled);

			// ResetDeveloper does not set BuilderEnabled itself, so it is cleared here as well.
			ResetDeveloper();
			Assert.False(MTManagedWindow.IsCoreDeveloper || ScriptPrompt.IsCoreDeveloper);
			MTTranslate.BuilderEnabled = false;
		}
	}
}
