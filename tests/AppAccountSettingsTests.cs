/*
 * Tests AppAccountSettingsClass against the auth server stub held by the shared App fixture: flag
 * parsing, online and offline authentication, the saved-login cache, password checks, server API
 * calls and the reload events. Tests change process-wide statics such as MTSettings.AuthAPIURL,
 * the log upload mode, ScriptPrompt flags and the Torreren environment prefix, so Dispose restores
 * them and logs the fixture back in after every test. Request checks first count the stub's
 * recorded requests, then act, then look only at the requests that came after that count, because
 * the log is shared by every test in the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Stubs;
using PRIRONOR.Util.ServerShared;
using Xunit;
using AuthResult = PRIRONOR.AppAccountSettingsClass.AuthResult;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// Puts this class in the "App" collection so xUnit runs it one test at a time with the other
	/// App tests, which change the same static settings and share one fixture.
	/// </summary>
	[Collection("App")]
	public class AppAccountSettingsTests : IDisposable
	{
		/// <summary>
		/// Holds one token of each shape: a bare name, a name with a value, a name with a value and
		/// extra data, and a pipe-delimited value; SetFlagsReadsEachTokensNameValueAndOtherData
		/// checks what each one becomes.
		/// </summary>
		const string Full = "DEV API_SERV:KEY RESTRICT_Charts:3 OPTRISK:2:SPY|QQQ RESTRICT_Sites:|DEFAULT| AUTHIND:X1";
		readonly AppFixture fixture;
		/// <summary>
		/// Captured when the test instance is built, before the test can change it, so Dispose can
		/// put the build kind back.
		/// </summary>
		readonly bool wasTorrerenApp = TORREREN_SharedData.IsTorrerenApp;

		public AppAccountSettingsTests(AppFixture fixture)
		{
			this.fixture = fixture;
		}

		public void Dispose()
		{
			// Points the account back at the stub server, undoing ServerUnreachable in the offline
			// tests.
			MTSettings.AuthAPIURL = fixture.AuthURL;
			// SetFlags with COLLECT_LOGS writes the global upload mode, and Authenticate can set
			// LOGGING_SendLogsAL, so both are cleared here and cannot leak into later tests.
			MTSettings.LogBackupsAutoUpload = LOGSEND_Type.NO;
			ScriptPrompt.LOGGING_SendLogsAL = false;
			TORREREN_SharedData.CurrentEnvPrefix = null;
			TORREREN_SharedData.IsTorrerenApp = wasTorrerenApp;
			// Reinstalls a logged-in account for the next test, because some tests replace the
			// account or leave it empty.
			fixture.LogIn();
		}

		/// <summary>
		/// Builds an account whose flags come only from the given string, with no server round
		/// trip, through AppFixture.Call.
		/// </summary>
		static AppAccountSettingsClass WithFlags(string flags)
		{
			var account = new AppAccountSettingsClass();
			AppFixture.Call(account, "SetFlags", flags);
			return account;
		}

		/// <summary>The account as App.Login makes it at start: a new object with the last saved user.</summary>
		static AppAccountSettingsClass Loaded()
		{
			var account = new AppAccountSettingsClass();
			account.LoadLastUser();
			return account;
		}

		/// <summary>
		/// Rewrites a saved user's cached AEK date directly in SystemSettings. The offline test
		/// uses it to age the cache: 10 days is still accepted and 31 days is refused.
		/// </summary>
		static void SetCacheDate(string user, long ticks)
		{
			var settings = new AppAccountSettingsClass().SystemSettings;
			settings.Users[user].AEKDate = ticks;
			settings.Save();
		}

		/// <summary>
		/// Points the auth URL at a free port, so requests fail to connect and Authenticate has to
		/// use the offline cache.
		/// </summary>
		static void ServerUnreachable() => MTSettings.AuthAPIURL = $"http://127.0.0.1:{AppFixture.FreePort()}/";

		/// <summary>
		/// Skips the first count entries of the stub's request log and so returns only the requests
		/// made after that snapshot.
		/// </summary>
		string[] RequestsSince(int count) => fixture.Auth.Requests.Skip(count).ToArray();

		#region Flags
		[Fact]
		public void SetFlagsReadsEachTokensNameValueAndOtherData()
		{
			// COLLECT_LOGS:TRAILING is appended so the test also sees SetFlags write
			// MTSettings.LogBackupsAutoUpload.
			var a = WithFlags(Full + " COLLECT_LOGS:TRAILING");

			Assert.Equal(LoginFlags.DEV | LoginFlags.API_SERV | LoginFlags.RESTRICT_Charts | LoginFlags.OPTRISK | LoginFlags.RESTRICT_Sites | LoginFlags.AUTHIND | LoginFlags.COLLECT_LOGS, a.Flags);
			Assert.True(a.IsDeveloper);
			Assert.Equal("KEY", a.APIPermittedTYPE);
			// APIPermittedTYPE is copied into the static ScriptPrompt value as well as the
			// account.
			Assert.Equal("KEY", ScriptPrompt.APIPermittedTYPE);
			Assert.Equal(3, a.RESTRICT_Charts);
			Assert.Equal(2, a.RESTRICT_OptRisk);
			Assert.Equal("SPY|QQQ", a.RESTRICT_OptRiskSymbols);
			Assert.Equal("|DEFAULT|", a.RESTRICT_Sites);
			// A single AUTHIND id is wrapped in pipes, so "X1" becomes "|X1|", while the multi-id
			// value "A|B" in the next test stays as written.
			Assert.Equal("|X1|", a.AUTHIND_IDs);
			Assert.Equal(LOGSEND_Type.TRAILING, MTSettings.LogBackupsAutoUpload);
			// No plan flag is present, so hotkeys, saved orders and conditional orders all report
			// restricted.
			Assert.True(a.RESTRICT_Hotkeys);
			Assert.True(a.RESTRICT_SavedOrders);
			Assert.True(a.RESTRICT_ConditionalOrders);
		}

		[Fact]
		public void SetFlagsDropsSitesRestrictionWithoutDefaultKeepsBarredIDsAndIgnoresUnknownNames()
		{
			var a = WithFlags("RESTRICT_Sites:|ALARICL| AUTHIND:A|B API_SERV DOM:4:ES RESTRICT_CONDORD BOGUS:5");

			// RESTRICT_Sites is left out of Flags because its value lacks |DEFAULT|, yet the value
			// is still kept; the unknown BOGUS:5 adds nothing.
			Assert.Equal(LoginFlags.AUTHIND | LoginFlags.API_SERV | LoginFlags.DOM | LoginFlags.RESTRICT_CONDORD, a.Flags);
			Assert.Equal("|ALARICL|", a.RESTRICT_Sites);
			Assert.Equal("A|B", a.AUTHIND_IDs);
			// API_SERV without a value turns on APIPermittedHTTP and leaves APIPermittedTYPE null.
			Assert.True(a.APIPermittedHTTP);
			Assert.Null(a.APIPermittedTYPE);
			Assert.Equal(4, a.RESTRICT_DOM);
			Assert.Equal("ES", a.RESTRICT_DOMSymbols);
			Assert.False(a.RESTRICT_ConditionalOrders);
		}

		[Fact]
		public void FullSubscriptionAndProPlanUnlockChartsHotkeysSavedAndConditionalOrdersAndAllSites()
		{
			// Both plans are checked the same way, with a fresh account built on each pass.
			foreach (var plan in new[] { LoginFlags.FULLSUB, LoginFlags.PROPLAN })
			{
				var a = WithFlags(plan + " RESTRICT_Sites:|DEFAULT|");

				// Either plan adds the three chart intervals and both NORESTRICT flags. It also
				// drops RESTRICT_Sites, even though that value holds |DEFAULT|.
				Assert.Equal(plan | LoginFlags.CHART_30MIN | LoginFlags.CHART_1HOUR | LoginFlags.CHART_4HOUR | LoginFlags.NORESTRICT_HOTKEYS | LoginFlags.NORESTRICT_SAVORD, a.Flags);
				Assert.False(a.RESTRICT_Hotkeys);
				Assert.False(a.RESTRICT_SavedOrders);
				Assert.False(a.RESTRICT_ConditionalOrders);
			}
		}

		[Fact]
		public void ANewSetFlagsResetsThePreviousValuesAndAddFlagsIsIgnoredOutsideTheDevEnvironment()
		{
			var a = WithFlags(Full + " DOM:4:ES");
			// The second call replaces everything the first one set rather than merging with it,
			// and this includes the static ScriptPrompt.APIPermittedTYPE.
			AppFixture.Call(a, "SetFlags", "ADMIN");

			Assert.Equal(LoginFlags.ADMIN, a.Flags);
			Assert.Equal("ADMIN", a.FlagsRaw);
			Assert.Null(a.APIPermittedTYPE);
			Assert.Null(ScriptPrompt.APIPermittedTYPE);
			Assert.Equal(0, a.RESTRICT_Charts);
			Assert.Equal(0, a.RESTRICT_OptRisk);
			Assert.Null(a.RESTRICT_OptRiskSymbols);
			Assert.Equal(0, a.RESTRICT_DOM);
			Assert.Null(a.RESTRICT_DOMSymbols);
			Assert.Null(a.RESTRICT_Sites);
			Assert.Null(a.AUTHIND_IDs);

			// A null string gives NONE. AddFlags then changes nothing, because CurrentEnvPrefix
			// was cleared and this is not the dev environment.
			AppFixture.Call(a, "SetFlags", (string)null);
			Assert.Equal(LoginFlags.NONE, a.Flags);
			AppFixture.Call(a, "AddFlags", LoginFlags.FULLSUB);
			Assert.Equal(LoginFlags.NONE, a.Flags);
		}
		#endregion

		#region Authenticate
		[Fact]
		public void AuthenticateRefusedByTheServerFailsWithItsMessageAndTakesNothingFromTheCache()
		{
			// Saves a cached AEK along with FULLSUB flags, so the test can show that a login the
			// server refuses takes neither of them.
			var saved = fixture.LogIn(flags: "FULLSUB");
			saved.AEK = "AEK-CACHED";
			saved.Save();
			// A marker key that must come through the failed login unchanged.
			MTSettings.AccountCryptObj.CryptKey = "AEK-BEFORE";
			var a = Loaded();
			int before = fixture.Auth.Requests.Length;

			Assert.False(a.Authenticate());

			Assert.Equal("Invalid username or password.", a.LastLoginErrorMessage);
			Assert.Null(a.AEK);
			Assert.Equal(LoginFlags.NONE, a.Flags);
			Assert.Equal("AEK-BEFORE", MTSettings.AccountCryptObj.CryptKey);
			var requests = RequestsSince(before);
			var login = Assert.Single(requests, r => r.Contains("cmd=STREAMLOGIN"));
			// The request carries the URL-encoded user and MTUtil's hash of the password, never
			// the password in plain text.
			Assert.StartsWith($"POST {fixture.AuthURL} cmd=STREAMLOGIN&site=TORREREN&uid=joe%40example.com&pwd={MTUtil.GetPasswordHash("secret1")}&", login);
			Assert.DoesNotContain("secret1", login);
			// Only STREAMLOGIN is sent; no LOGIN command follows the refusal.
			Assert.DoesNotContain(requests, r => r.Contains("cmd=LOGIN"));
		}

		[Fact]
		public void AuthenticateWithoutAPasswordReportsMissingCredentialsWithoutAskingTheServer()
		{
			var a = new AppAccountSettingsClass { Username = "joe@example.com", Password = "" };
			int before = fixture.Auth.Requests.Length;

			// An empty password short-circuits to MissingCredentials before any request is made.
			Assert.Equal(AuthResult.MissingCredentials, a.AuthenticateAgain());
			Assert.DoesNotContain(RequestsSince(before), r => r.Contains("cmd=STREAMLOGIN"));
		}

		[Fact]
		public void AuthenticateHandsTheServersLogRequestOnOnce()
		{
			var a = fixture.LogIn(flags: "COLLECT_LOGS:PRIORITY_AL");

			// The first Authenticate copies the server's COLLECT_LOGS:PRIORITY_AL request into
			// LOGGING_SendLogsAL. After the flag is cleared, a second Authenticate leaves it
			// false, so the request is acted on only once.
			a.Authenticate();
			Assert.True(ScriptPrompt.LOGGING_SendLogsAL);
			ScriptPrompt.LOGGING_SendLogsAL = false;
			a.Authenticate();
			Assert.False(ScriptPrompt.LOGGING_SendLogsAL);
		}
		#endregion

		#region Login cache
		[Fact]
		public void SaveThenLoadLastUserGivesBackTheLoginAndThePasswordOnlyWhenRemembered()
		{
			var a = fixture.LogIn("saved@example.com");
			// Save stores this account as the last user, and Loaded reads it back the way
			// App.Login does at start.
			a.Save();
			var loaded = Loaded();
			Assert.Equal("saved@example.com", loaded.Username);
			Assert.True(loaded.RememberPassword);
			Assert.True(loaded.ValidateCurrentPassword("secret1"));

			// With RememberPassword off, the user name still comes back but the password does not,
			// so the loaded account is not logged in.
			a.RememberPassword = false;
			a.Save();
			loaded = Loaded();
			Assert.Equal("saved@example.com", loaded.Username);
			Assert.False(loaded.RememberPassword);
			Assert.False(loaded.IsLoggedIn);

			// an account without an AEK (no successful login) saves nothing
			new AppAccountSettingsClass { Username = "other@example.com", Password = "pw" }.Save();
			Assert.Equal("saved@example.com", Loaded().Username);
		}

		[Fact]
		public void OfflineLoginTakesTheCachedAEKAndFlagsOnlyWithTheRightPasswordAndWithin30Days()
		{
			// The demo: prefix on the user name is what sets CurrentEnvPrefix to DEMO after the
			// offline login.
			const string user = "demo:offline@example.com";
			var saved = fixture.LogIn(user, "FULLSUB API_SERV:KEY");
			saved.AEK = "AEK-OFFLINE";
			saved.Save();
			// Clears the live crypt key so the test can show that the offline login restores it
			// from the cache.
			MTSettings.AccountCryptObj.CryptKey = null;
			ServerUnreachable();

			var a = Loaded();
			Assert.True(a.Authenticate());
			Assert.Equal("AEK-OFFLINE", a.AEK);
			Assert.Equal("AEK-OFFLINE", MTSettings.AccountCryptObj.CryptKey);
			Assert.True(a.Flags.HasFlag(LoginFlags.FULLSUB));
			Assert.Equal("KEY", a.APIPermittedTYPE);
			Assert.Equal("DEMO", TORREREN_SharedData.CurrentEnvPrefix);

			// A wrong password against the same cache fails and receives no AEK.
			var wrong = new AppAccountSettingsClass { Username = user, Password = "wrong" };
			Assert.False(wrong.Authenticate());
			Assert.Null(wrong.AEK);

			// saving after an offline login does not renew the cache
			long tenDaysAgo = DateTime.UtcNow.AddDays(-10).Ticks;
			SetCacheDate(user, tenDaysAgo);
			a = Loaded();
			Assert.True(a.Authenticate());
			a.Save();
			// The date stays ten days old, so the 30-day window keeps counting from the last
			// online login, not from this save.
			Assert.Equal(tenDaysAgo, new AppAccountSettingsClass().SystemSettings.Users[user].AEKDate);

			// At 31 days the cache is outside the window: the login fails and no flags are taken
			// from it.
			SetCacheDate(user, DateTime.UtcNow.AddDays(-31).Ticks);
			a = Loaded();
			Assert.False(a.Authenticate());
			Assert.Null(a.AEK);
			Assert.Equal(LoginFlags.NONE, a.Flags);
		}

		[Fact]
		public void ClearUserCacheDataEndsTheOfflineLoginButKeepsTheSavedUser()
		{
			const string user = "cleared@example.com";
			fixture.LogIn(user).Save();
			ServerUnreachable();
			Assert.True(Loaded().Authenticate());

			// Clears the user's cached login data. Loaded still returns the user and password
			// afterwards, but offline authentication now fails.
			new AppAccountSettingsClass().ClearUserCacheData(user);

			var a = Loaded();
			Assert.Equal(user, a.Username);
			Assert.True(a.IsLoggedIn);
			Assert.False(a.Authenticate());
			Assert.Null(a.AEK);
		}
		#endregion

		#region Password
		[Fact]
		public void ValidateCurrentPasswordComparesTrimmedAndFilterMasksThePassword()
		{
			// The password is stored with a trailing space and compared against a leading one, so
			// both sides are trimmed. Case still counts, and a blank or null value never matches.
			var a = new AppAccountSettingsClass { Username = "joe@example.com", Password = "secret1 " };
			Assert.True(a.ValidateCurrentPassword(" secret1"));
			Assert.False(a.ValidateCurrentPassword("SECRET1"));
			Assert.False(a.ValidateCurrentPassword(" "));
			Assert.False(a.ValidateCurrentPassword(null));

			a.Password = "secret1";
			// Every occurrence of the password is replaced by the mask; blank and null inputs come
			// back unchanged.
			Assert.Equal("uid=joe&pwd=<**********>&again=<**********>", a.FilterCurrentPassword("uid=joe&pwd=secret1&again=secret1"));
			Assert.Equal(" ", a.FilterCurrentPassword(" "));
			Assert.Null(a.FilterCurrentPassword(null));
		}
		#endregion

		#region Server calls
		[Fact]
		public void MTServerAPICallSendsTheCommandWithUserAndHashNotThePassword()
		{
			var a = fixture.LogIn();
			int before = fixture.Auth.Requests.Length;

			// The stub answers GETUSERPREF with its refusal text, and the call returns that text
			// as it is.
			Assert.Equal(AuthServerStub.Refusal, a.MTServerAPICallAsync("GETUSERPREF", "key=LoginCache").Result);
			var request = RequestsSince(before).Last(r => r.Contains("cmd=GETUSERPREF"));
			// The query order is cmd, uid, the password hash and AppID, with the caller's data
			// last.
			Assert.StartsWith($"POST {fixture.AuthURL} cmd=GETUSERPREF&uid=joe%40example.com&pwd={a.PasswordHash}&AppID=CYVAVEX&", request);
			Assert.EndsWith("&key=LoginCache", request);
			Assert.DoesNotContain("secret1", request);

			a.MTServerAPICallAsync("CHECKUPDATE", null).Wait();
			// With null data, CHECKUPDATE still ends in an ExeID parameter.
			Assert.Matches("&ExeID=[^&]*$", RequestsSince(before).Last(r => r.Contains("cmd=CHECKUPDATE")));
		}

		[Fact]
		public void GetAOathKeysIsRefusedByTheServerUnknownWhenUnreachableAndNeedsAPassword()
		{
			var a = fixture.LogIn();
			int before = fixture.Auth.Requests.Length;

			// A refusal gives InvalidCredentials, null keys and "Login Failed". The site id is
			// sent joined to the sub-id with a colon.
			Assert.Equal(AuthResult.InvalidCredentials, a.GetAOathKeys("TORREREN", "S1", out string ck, out string cs));
			Assert.Null(ck);
			Assert.Null(cs);
			Assert.Equal("Login Failed", a.LastLoginErrorMessage);
			var request = RequestsSince(before).Last(r => r.Contains("cmd=OATHKEYS"));
			Assert.Contains($"uid=joe%40example.com&pwd={a.PasswordHash}&", request);
			Assert.Contains("&SiteID=TORREREN:S1", request);
			Assert.DoesNotContain("secret1", request);

			ServerUnreachable();
			// An unreachable server gives UnknownResponse, while an account with no password gives
			// MissingCredentials.
			Assert.Equal(AuthResult.UnknownResponse, a.GetAOathKeys("TORREREN", null, out ck, out cs));
			Assert.Equal(AuthResult.MissingCredentials, new AppAccountSettingsClass { Username = "joe@example.com" }.GetAOathKeys("TORREREN", null, out ck, out cs));
		}
		#endregion

		#region Reload
		/// <summary>
		/// Returns a new account whose handlers record the value of each Before/AfterAuthenticated
		/// event in order, so tests can check the sequence.
		/// </summary>
		static (AppAccountSettingsClass, List<string>) Recorded()
		{
			var a = new AppAccountSettingsClass();
			var seen = new List<string>();
			a.BeforeAuthenticated += (s, e) => seen.Add("before:" + e.Value);
			a.AfterAuthenticated += (s, e) => seen.Add("after:" + e.Value);
			return (a, seen);
		}

		[Fact]
		public void ReloadWithActionRunsTheActionOffThisThreadBetweenTheReloadEvents()
		{
			var (a, seen) = Recorded();
			int actionThread = Thread.CurrentThread.ManagedThreadId;

			// The action returns false and ReloadWithAction passes that on. The recorded thread id
			// shows the action ran on another thread.
			Assert.False(a.ReloadWithAction(() => { seen.Add("action"); actionThread = Thread.CurrentThread.ManagedThreadId; return false; }));
			Assert.Equal(new[] { "before:RELOAD", "action", "after:RELOAD" }, seen);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, actionThread);

			seen.Clear();
			// A null action raises no events at all.
			Assert.False(a.ReloadWithAction(null));
			Assert.Empty(seen);
		}

		[Fact]
		public void ReloadWithActionStillRaisesAfterWhenTheActionOrBeforeFailsAndSkipsTheActionAfterAFailedBefore()
		{
			var (a, seen) = Recorded();
			// The action's exception arrives wrapped in an AggregateException, and
			// AfterAuthenticated is still raised.
			Assert.Throws<AggregateException>(() => a.ReloadWithAction(() => throw new InvalidOperationException("action failed")));
			Assert.Equal(new[] { "before:RELOAD", "after:RELOAD" }, seen);

			seen.Clear();
			// A second Before handler that throws makes the action be skipped; the first handler
			// still records its event and After still fires.
			a.BeforeAuthenticated += (s, e) => throw new InvalidOperationException("before failed");
			Assert.Throws<AggregateException>(() => a.ReloadWithAction(() => { seen.Add("action"); return true; }));
			Assert.Equal(new[] { "before:RELOAD", "after:RELOAD" }, seen);
		}
		#endregion
	}
}
