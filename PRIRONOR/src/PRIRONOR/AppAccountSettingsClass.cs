/*
 * Holds the signed-in account's username, password, AEK and permission flags, and runs the login
 * flow that fills them. Prompt (dialog) and the parameterless Authenticate (stored credentials)
 * both call the private Authenticate. That method first runs _authenticateTORREREN, which logs a
 * trade streamer in and polls its state, then _authenticateMAIN, which sends a GET to the auth
 * API, and finally _authenticateProcessServerResponse, which reads the AEK, flags and e-mail data
 * from the reply. When the server can't be reached, the AEK, flags and old e-mails are restored
 * from UserSysSettings, decrypted with the password as key; Save writes them back in that
 * encrypted form. The password, AEK, raw flags and the settings object are shared state guarded by
 * accountLock, and SetFlags turns the raw flag string into the LoginFlags bits and RESTRICT_
 * numbers that the boolean properties read.
 */
using PRIRONOR;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;

using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using static PRIRONOR.RScriptBase.TORREREN_SharedData;
using static PRIRONOR.Shared.MTUtil;
using static PRIRONOR.Trading.TradingAuthPrompt;

namespace PRIRONOR {

	/// <summary>
	/// The plain Username, Password, AEK and flag properties are excluded from XML and JSON, so the
	/// AEK and raw flags can only travel through AEKCrypt and FlagsCrypt. Both setters decrypt with
	/// the current _password, so it has to be set before them, or the decrypted value comes out
	/// null.
	/// </summary>
	[Serializable]
	public class AppAccountSettingsClass : MTConfigRecBase {
		#region Members
		/// <summary>
		/// volatile so the unlocked Username property sees the latest value across threads; Save
		/// and LoadLastUser also read it under accountLock.
		/// </summary>
		private volatile string _username = null;
		[XmlIgnore]
		[JsonIgnore]
		public string Username { get { return _username; } set { _username = value; } }
		/// <summary>
		/// Write-only from outside. Inside the class it decides IsLoggedIn, it is the crypto key
		/// for AEKCrypt, FlagsCrypt and the cached login data, and it is compared by
		/// ValidateCurrentPassword.
		/// </summary>
		private string _password = null;
		[XmlIgnore]
		[JsonIgnore]
		public string Password { set { lock (accountLock) { _password = value; } } }
		/// <summary>
		/// Hashes MachineID, not the stored password, so every account on the same machine sends
		/// the same value. _authenticateMAIN hashes MachineID too, because Authenticate swaps it in
		/// as the password before the second stage.
		/// </summary>
		public string PasswordHash {
			get { return MTUtil.GetPasswordHash(MTSettings.MachineID); }

		}
		/// <summary>
		/// Returns the stored password only when it carries an "AEK:" or "AEK2:" prefix, and null
		/// otherwise; GetEncryptedPasswordHash encrypts this value in preference to PasswordHash.
		/// </summary>
		public string AEKPassword {
			get { if (_password != null && (_password.StartsWith("AEK:") || _password.StartsWith("AEK2:"))) return _password; return null; }

		}
		/// <summary>
		/// Both sides are trimmed, so " secret " matches "secret"; blank input returns false before
		/// any comparison.
		/// </summary>
		public bool ValidateCurrentPassword(string checkPassword) {
			if (string.IsNullOrWhiteSpace(checkPassword)) return false;
			return checkPassword.Trim().Equals(_password.Trim());
		}
		/// <summary>
		/// Masks every occurrence of the current password in the text; blank text comes back
		/// unchanged.
		/// </summary>
		public string FilterCurrentPassword(string value) {
			if (string.IsNullOrWhiteSpace(value)) return value;
			return value.Replace(_password, "<**********>");
		}
		/// <summary>
		/// Defaults to true; Save writes SavedPassword only while this is true and writes null
		/// otherwise.
		/// </summary>
		private volatile bool _rememberPassword = true;
		[XmlIgnore]
		[JsonIgnore]
		public bool RememberPassword { get { return _rememberPassword; } set { _rememberPassword = value; } }
		#region FLAGS
		/// <summary>
		/// True when the current AEK came from the local cache rather than from the server. Save
		/// then leaves the stored AEKCrypt, AEKDate, FlagsCrypt and OldEmails untouched, so a
		/// cached login never renews the 30-day window that the GetCached methods check.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		private bool AEKCached = false;
		/// <summary>
		/// Counts consecutive Prompt attempts that hit a connection failure with no usable cache; a
		/// cache hit resets it to 0.
		/// </summary>
		private int CacheAuthFailureCount = 0;
		/// <summary>
		/// Earlier e-mail addresses of the account. The login paths use them to find a roaming
		/// config file saved under an old name, and Save stores them joined with ';'.
		/// </summary>
		public List<string> OldEmails = null;
		/// <summary>
		/// The flag string exactly as last passed to SetFlags; FlagsRaw exposes it and FlagsCrypt
		/// encrypts it.
		/// </summary>
		private string _accountLoginFlagsRaw = null;
		/// <summary>
		/// Parsed bits; SetFlags replaces the whole value, and AddFlags can OR more bits in only in
		/// a dev environment.
		/// </summary>
		private LoginFlags _accountLoginFlags;
		[XmlIgnore]
		[JsonIgnore]
		public bool IsLoggedIn { get { lock (accountLock) { return !string.IsNullOrWhiteSpace(_password); } } }
		/// <summary>
		/// Each of these grants a capability when its bit is set in Flags; since 0 converts to any
		/// enum, &gt; 0 and != 0 give the same test here.
		/// </summary>
		public bool IsDeveloper { get { return (Flags & LoginFlags.DEV) > 0; } }
		public bool IsAdmin { get { return (Flags & LoginFlags.ADMIN) > 0; } }
		public bool ConnectWSServ { get { return (Flags & LoginFlags.WS_SERV) > 0; } }
		/// <summary>
		/// Both HTTP and WS permission read the same API_SERV bit, so they are always equal.
		/// </summary>
		public bool APIPermittedHTTP { get { return (Flags & LoginFlags.API_SERV) != 0; } }
		public bool APIPermittedWS { get { return (Flags & LoginFlags.API_SERV) != 0; } }
		/// <summary>
		/// Null unless API_SERV is set; otherwise the value that followed "API_SERV:" in the flag
		/// string, and null if that value was blank.
		/// </summary>
		public string APIPermittedTYPE { get { if (!APIPermittedWS) return null; return _accountLoginAPISuffix; } }
		/// <summary>
		/// Inverted tests: the restriction applies while the NORESTRICT bit is absent. SetFlags
		/// adds NORESTRICT_HOTKEYS and NORESTRICT_SAVORD for FULLSUB or PROPLAN, so those plans
		/// lift both.
		/// </summary>
		public bool RESTRICT_Hotkeys { get { return (Flags & LoginFlags.NORESTRICT_HOTKEYS) == 0; } }
		public bool RESTRICT_SavedOrders { get { return (Flags & LoginFlags.NORESTRICT_SAVORD) == 0; } }
		/// <summary>
		/// True only when none of RESTRICT_CONDORD, FULLSUB or PROPLAN is set; any one of the three
		/// bits makes it false.
		/// </summary>
		public bool RESTRICT_ConditionalOrders { get { return (Flags & (LoginFlags.RESTRICT_CONDORD | LoginFlags.FULLSUB | LoginFlags.PROPLAN)) == 0; } }
		public bool ClearIndicatorsPermitted { get { return (Flags & LoginFlags.NORESTRICT_CLEARIND) != 0; } }
		public bool ReplayPermitted { get { return (Flags & LoginFlags.NORESTRICT_REPLAY) != 0; } }
		/// <summary>
		/// True when the STREAMERS_HIGHER_PRIORITY bit is absent; 0x00UL is compared against the
		/// masked enum.
		/// </summary>
		public bool StreamersHigherPriority { get { return (Flags & LoginFlags.STREAMERS_HIGHER_PRIORITY) == 0x00UL; } }
		public bool CryptoArbitragePermitted { get { return (Flags & LoginFlags.CRYPTO_ARB) != 0; } }
		public bool MULTILEGOptionsPermitted { get { return (Flags & LoginFlags.KPS_MULTILEG) != 0; } }
		#endregion FLAGS

		#region Private Members
		/// <summary>
		/// Set by a COLLECT_LOGS token in SetFlags. It is used once after the next successful login
		/// in Authenticate or Prompt and reset to NONE there, so each request sends logs a single
		/// time.
		/// </summary>
		private LOGSEND_Type _reqLogSendType = LOGSEND_Type.NONE;
		private bool _saveClear = false;
		/// <summary>
		/// Guards the password, the AEK, the flags and the lazily built SystemSettings. The
		/// FlagsCrypt setter calls SetFlags while already holding it; Monitor locks are reentrant,
		/// so this does not deadlock.
		/// </summary>
		private readonly object accountLock = new object();
		#endregion Private Members
		#endregion Members
		#region Events
		/// <summary>
		/// Raised around an account change with the new user ID; ReloadWithAction and
		/// ShutdownWithAction pass "RELOAD" instead of an ID.
		/// </summary>
		public event ValueChangedEventHandler<string> BeforeAuthenticated;
		public event ValueChangedEventHandler<string> AfterAuthenticated;
		private void OnBeforeAuthenticated(string newUserID) {
			BeforeAuthenticated?.Invoke(this, new ValueChangedEventArgs<string>(ValueChangeType.MainThread, newUserID));
		}
		private void OnAfterAuthenticated(string newUserID) {
			AfterAuthenticated?.Invoke(this, new ValueChangedEventArgs<string>(ValueChangeType.MainThread, newUserID));
		}
		#endregion Events
		#region Auth
		/// <summary>
		/// The order matters: ConnectionFailure aliases BADRESPONSES, and callers test result &gt;=
		/// ConnectionFailure to take the cache fallback for BADRESPONSES, ServerError and
		/// UnknownResponse. ForceUpdate is also &gt;= but is handled before that test in both
		/// callers.
		/// </summary>
		public enum AuthResult {
			SUCCESS,
			MissingCredentials,
			InvalidCredentials,
			BADRESPONSES,
			ConnectionFailure = BADRESPONSES,
			ServerError,
			ForceUpdate,
			UnknownResponse
		}
		/// <summary>
		/// Two-stage login that returns the final AuthResult, with the AEK, replacement username,
		/// old e-mails and whether the first stage passed as out values. The caller decides what to
		/// commit to the fields.
		/// </summary>
		private AuthResult Authenticate(string passedUsername, string passedPassword, out string AEK, out string newUsername, out bool primarySuccess, out List<string> oldEmailList) {
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine("APP LOGIN - Authenticate Starting for " + passedUsername + " : " + passedPassword.CryptUserInfo(), LOGTags.INFO);
			AEK = null;
			newUsername = null;
			oldEmailList = null;
			// Starts true and is cleared only when the first stage fails. Prompt uses it to allow
			// the cache fallback when only the second stage could not connect.
			primarySuccess = true;

			try {
				// Reset on every call so a bypass from an earlier login doesn't carry over.
				MTSettings.IsAEKBypass = false;

				//This is an authorized login bypass
				if (MTSettings.IsDevEnvironment && passedPassword.StartsWith("AEK:")) {
					// In a dev environment a password with this prefix supplies the AEK itself:
					// Substring(4) drops the four characters of "AEK:", and Substring(5) below
					// drops "AEK2:". DEV and FULLSUB flags are set and no server is contacted.
					MTSettings.IsAEKBypass = true;
					AEK = passedPassword.Substring(4);
					SetFlags((LoginFlags.DEV | LoginFlags.FULLSUB).ToString());
					return AuthResult.SUCCESS;
				}
				if (MTSettings.IsDevEnvironment && passedPassword.StartsWith("AEK2:")) {
					MTSettings.IsAEKBypass = MTSettings.MachineID != "379CF4C756D245116CB5D5DF91D56176";
					AEK = passedPassword.Substring(5);
					SetFlags((LoginFlags.DEV | LoginFlags.FULLSUB).ToString());
					return AuthResult.SUCCESS;
				}

				// Blank credentials stop here with MissingCredentials before any network call, and
				// primarySuccess stays true.
				if (string.IsNullOrWhiteSpace(passedUsername) || string.IsNullOrWhiteSpace(passedPassword))
					return AuthResult.MissingCredentials;
				string mtAuthResult = null;
				AuthResult authResult = AuthResult.SUCCESS;
				string apiUsername = null;
				string userEmail = null;

				// First stage. On failure the fourth out value, named apiUsername here, holds the
				// error text from _authenticateTORREREN, which is why it becomes
				// LastLoginErrorMessage.
				authResult = _authenticateTORREREN(passedUsername, passedPassword, out userEmail, out apiUsername);
				if (authResult == AuthResult.SUCCESS) {
					// A social login passes a pseudo username containing "SOCIAL`"; the e-mail
					// returned by the first stage replaces it for the second stage.
					if (passedUsername.Contains("SOCIAL`")) {
						passedUsername = userEmail;
					}
					// The second stage always sends the machine ID as the password;
					// _authenticateMAIN hashes it, giving the same value as PasswordHash.
					passedPassword = MTSettings.MachineID;
					authResult = _authenticateMAIN(passedUsername, passedPassword, ref mtAuthResult);
				} else {
					primarySuccess = false;
					LastLoginErrorMessage = apiUsername ?? "Server Response Error";
					return authResult;
				}

				string errorDetails = null;
				string aekTmp = null;
				// A non-blank CryptKey from the response overrides AEK; a blank one leaves AEK
				// null for the cache lookup in the default branch below.
				authResult = _authenticateProcessServerResponse(mtAuthResult, out aekTmp, out newUsername, out oldEmailList, out errorDetails);
				if (!string.IsNullOrWhiteSpace(aekTmp)) AEK = aekTmp;

				switch (authResult) {
					// On success the e-mail from the first stage replaces the PrimaryEmail read
					// from the response. The AEK and raw flags are then stored as the "LoginCache"
					// user preference, which the default branch restores from when a later reply
					// carries no AEK.
					case AuthResult.SUCCESS:
						newUsername = userEmail;
						JObject jobj = new JObject();
						jobj.Add("AEK", AEK);
						jobj.Add("FLAGS", FlagsRaw);
						TORREREN_SharedData.SetUserPreference(null, null, null, System.Threading.CancellationToken.None, "LoginCache", jobj);
						string jDataCheck = TORREREN_SharedData.GetUserPreference(null, null, null, System.Threading.CancellationToken.None, "LoginCache");
						if (jDataCheck != null) {
							JObject jobjCheck = JSONUtil.JObjectParse(jDataCheck);
						}
						break;
					// Credential and update outcomes keep the AEK as parsed and never fall back to
					// LoginCache.
					case AuthResult.MissingCredentials:
					case AuthResult.InvalidCredentials:
					case AuthResult.ForceUpdate:
						break;
					// Server errors and unknown replies without an AEK restore the AEK and flags
					// from LoginCache. Flags are applied only when the cached AEK is non-blank,
					// and the returned result stays a failure, so callers still run their own
					// cache path.
					default:
						if (string.IsNullOrWhiteSpace(AEK)) {
							string jData = TORREREN_SharedData.GetUserPreference(null, null, null, System.Threading.CancellationToken.None, "LoginCache");
							if (jData != null) {
								JObject jobj2 = JSONUtil.JObjectParse(jData);
								string aek_tmp = JSONUtil.GetJPropertyString(jobj2, "AEK");
								string flags_tmp = JSONUtil.GetJPropertyString(jobj2, "FLAGS");
								if (!string.IsNullOrWhiteSpace(aek_tmp)) {
									AEK = aek_tmp;
									SetFlags(flags_tmp);
								}
							}
						}
						break;
				}
				// Scans are allowed, limited to built-in ones, only for a full subscription; under
				// IsHLDemo both settings are left as they were.
				if (!TORREREN_SharedData.IsHLDemo) {
					if (MTSettings.ACCOUNT_FullSub) {
						MTSettings.AllowScans = true;
						MTSettings.RestrictScansToBuiltIn = true;
					} else {
						MTSettings.AllowScans = false;
					}
				}

				return authResult;

			} catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndContinue, null, null, ex); }
			// Any exception in the flow is logged and mapped to UnknownResponse, which callers
			// treat as a connection failure and answer with the cache.
			return AuthResult.UnknownResponse;

		}

		/// <summary>
		/// Reads the login reply with MTPageReader, which moves forward through the text; every
		/// optional block is checked with Exists first, read with SkipToTag and ReadToTag, then
		/// rewound so the next search starts from the top. ResponseLogin and ResponseStatus are
		/// read first without that check.
		/// </summary>
		private AuthResult _authenticateProcessServerResponse(string MTAuthResultPage, out string AEK, out string newUsername, out List<string> oldEmailList, out string errorDetails) {
			newUsername = null;
			errorDetails = null;
			oldEmailList = null;
			AEK = null;
			// A blank page returns before the try block, so neither the site pruning nor
			// ParseAuthServerResponse in the finally block runs.
			if (string.IsNullOrWhiteSpace(MTAuthResultPage))
				return AuthResult.UnknownResponse;

			AuthResult authResult = AuthResult.UnknownResponse;

			MTPageReader pageReader = new MTPageReader(MTAuthResultPage);
			try {
				MTUtil.GetHistEvents(MTAuthResultPage, null, new DateTime(1972L), true);
				pageReader.SkipToTag("ResponseLogin", true);
				pageReader.SkipToTag("ResponseStatus", true);
				string responseStatus = pageReader.ReadToTag("/ResponseStatus");

				//CryptKey
				if (pageReader.Exists("CryptKey")) {
					// The WSServURL setting is read only inside this block, so a reply without a
					// CryptKey never changes the WS server URL.
					pageReader.SkipToTag("CryptKey", true);
					AEK = pageReader.ReadToTag("/CryptKey");
					pageReader.Rewind();

					//WSServURL
					if (pageReader.Exists("WSServURL")) {
						pageReader.SkipToTag("WSServURL", true);
						string wsServURL = pageReader.ReadToTag("/WSServURL");
						MTSettings.WS_SetServURL(wsServURL);
						pageReader.Rewind();
					}
				}

				// Cleared on every parse so a reply without SourceID leaves it null.
				SourceID = null;
				//SourceID
				if (pageReader.Exists("SourceID")) {
					pageReader.SkipToTag("SourceID", true);
					SourceID = pageReader.ReadToTag("/SourceID");
					pageReader.Rewind();
				}

				//ClientIP
				if (pageReader.Exists("ClientIP")) {
					pageReader.SkipToTag("ClientIP", true);
					MTSettings.ExternalIP = pageReader.ReadToTag("/ClientIP");
					pageReader.Rewind();
				}

				// Error details containing code 26 or 40 return UnknownResponse at once, skipping
				// the AEK check below. The AEK out value read above stays set, so Authenticate
				// still adopts it, and the finally block still runs.
				if (pageReader.Exists("<ErrorDetail")) {
					pageReader.SkipToTag("ErrorDetail", true);
					errorDetails = pageReader.ReadToTag("/ErrorDetail");

					//ignore permission errors 26 was API, 40 was a replay error
					if (errorDetails.Contains("error: 26 ")) return AuthResult.UnknownResponse;
					if (errorDetails.Contains("error: 40 ")) return AuthResult.UnknownResponse;

					pageReader.Rewind();
					var errorAction = MTErrorObj.Actions.LogAndDismiss;
					// Developers and dev environments see the error details in a dialog; everyone
					// else only gets a log entry.
					if (MTSettings.IsDeveloper || MTSettings.IsDevEnvironment) errorAction = MTErrorObj.Actions.ShowDialog;
					MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.WARNING, errorAction, null, string.Format("Login Authentication Recieved Error Details:\r\n{0}", errorDetails));
					MTError.AddError(error);
				}

				//AEK VERIFICATION
				if (!string.IsNullOrWhiteSpace(AEK)) {
					// Any non-blank CryptKey makes the login SUCCESS whatever ResponseStatus said.
					authResult = AuthResult.SUCCESS;

					//FLAGS
					if (pageReader.Exists("<Flags>")) {
						// Without a Flags block SetFlags is not called and the previous flags
						// stay. An HSEARCH substring switches headline search on, and nothing here
						// switches it off.
						pageReader.SkipToTag("Flags", true);
						string flagsRaw = pageReader.ReadToTag("/Flags");
						SetFlags(flagsRaw);
						if (flagsRaw?.Contains("HSEARCH") == true) MTSettings.AllowHeadlineSearch = true;
					}//if no flag block found, will use current data
					pageReader.Rewind();

					//<PrimaryEmail>
					if (pageReader.Exists("<PrimaryEmail>")) {
						pageReader.SkipToTag("PrimaryEmail", true);
						//primaryEmail acts as the new username here if file location migration required.
						newUsername = pageReader.ReadToTag("/PrimaryEmail");
					}
					pageReader.Rewind();

					//<OldEmails>
					if (pageReader.Exists("<OldEmails>")) {
						pageReader.SkipToTag("OldEmails", true);
						// The list is URL-decoded and split on ';' with empty parts kept, so
						// "a;;b" gives three entries, the middle one empty.
						string oldEmails = pageReader.ReadToTag("/OldEmails").UrlDecode();
						if (!string.IsNullOrWhiteSpace(oldEmails))
							oldEmailList = (from email in oldEmails.Split(';') select email).ToList();
					}

					return authResult;
				}

				// Without an AEK the message comes from ErrorDetail, or stays as already set, or
				// falls back to "Login Failed"; _authenticateMAIN cleared it at its start.
				if (!string.IsNullOrWhiteSpace(errorDetails)) LastLoginErrorMessage = errorDetails;

				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage)) { LastLoginErrorMessage = "Login Failed"; }

				// Only "UPGRADE" and "SERVERERROR" map to their own results; every other status
				// without an AEK counts as bad credentials.
				if (responseStatus == "UPGRADE") authResult = AuthResult.ForceUpdate;
				else if (responseStatus == "SERVERERROR") authResult = AuthResult.ServerError;
				else authResult = AuthResult.InvalidCredentials;

				return authResult;

			}
			catch (EndOfStreamException) { /*means we just hit the end without finding the data we wanted, and that's ok*/ }
			finally {
				// Runs on every path once the page is non-blank, including exceptions. When
				// unofficial sites are not allowed, every site except TORREREN and ALARICL is
				// removed.
				if (!MTSettings.ACCOUNT_AllowUnofficialSites) {
					List<SiteSettingsGeneric> sites = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.None);
					foreach (var site in sites) {
						switch (((MTFileInfoHeader)site).ID) {
							case "TORREREN":
							case "ALARICL":
								continue;
							default:
								MTSettings.CurrentApp.RemoveSite(((MTFileInfoHeader)site).ID);
								break;
						}
					}
				}
				// The reader and the success flag go on to the app; on early returns the local
				// authResult is still UnknownResponse, so false is passed.
				MTSettings.CurrentApp.ParseAuthServerResponse(pageReader, authResult == AuthResult.SUCCESS);
			}
			return authResult;

		}

		/// <summary>
		/// Sends the login GET and returns only the raw page through mtAuthResultPage; judging its
		/// content is left to _authenticateProcessServerResponse.
		/// </summary>
		private AuthResult _authenticateMAIN(string passedUsername, string passedPassword, ref string mtAuthResultPage) {
			mtAuthResultPage = null;
			LastLoginErrorMessage = null;

			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			// GetCachedAEK reads the stored Username and _password, not the values passed in. With
			// a cached AEK the wait is set to 20 instead of 50.
			string AEK = GetCachedAEK();
			if (string.IsNullOrWhiteSpace(AEK)) {
				httpInst.ResultTimeout = 50;
			} else httpInst.ResultTimeout = 20;
			string passwordHash = MTUtil.GetPasswordHash(passedPassword);
			// The password hash is masked in logged URLs, since it travels in the query string.
			httpInst.LogURLFilter = (source) => { return source.Replace(passwordHash, "<**********>"); };
			httpInst.LogDetails = true;

			// Only uid is URL-encoded; ExeID is a hash of the running assembly file.
			string param = $"cmd=LOGIN&uid={UrlHelper.UrlEncode(passedUsername)}&pwd={passwordHash}&AppID={MTSettings.ExeID}&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}";

			// The shared e-mail is copied into settings and appended without encoding; planID is
			// "full" for premium and "free" otherwise.
			MTSettings.AppUserEmail = TORREREN_SharedData.AppUserEmail;
			param += "&planID=" + (TORREREN_SharedData.IsHLPremium ? "full" : "free");
			param += "&email=" + MTSettings.AppUserEmail;

			// First tries AuthAPIURL. A non-aggregate exception retries once on the alternate URL,
			// and only while the current UTC ticks are below the fixed cutoff; after that, or on
			// the second failure, it returns.
			bool useAlt = false;
			while (true) {
				try {
					string mainUrl = useAlt ? "http://203.0.113.25/plesk-site-preview/vendor-site.example/Trader/AuthAPI/" : MTSettings.AuthAPIURL;

					mtAuthResultPage = httpInst.GET(UrlHelper.BuildURL(mainUrl, "?" + param));

					// SUCCESS here means only that a page came back.
					return AuthResult.SUCCESS;
				} catch (AggregateException ex) {
					Exception realEx = ex.Unwrap();
					MTErrorObj mtErrAg = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, realEx);
					MTError.AddError(mtErrAg);

					LastLoginErrorMessage = string.Format("Server Error: {0}", realEx.Message);
					// HttpRequestException gives BADRESPONSES and anything else UnknownResponse;
					// both are >= ConnectionFailure, so callers can fall back to the cache.
					if (realEx is HttpRequestException)
						return AuthResult.BADRESPONSES;
					return AuthResult.UnknownResponse;
				} catch (Exception ex) {
					MTErrorObj mtErrEx = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
					MTError.AddError(mtErrEx);

					if (!useAlt && DateTime.UtcNow.Ticks < 635715648000000000L)
					{
						useAlt = true;
					} else {
						LastLoginErrorMessage = string.Format("App Error: {0}", ex.Message);
						if (ex is HttpRequestException)
							return AuthResult.BADRESPONSES;
						return AuthResult.UnknownResponse;
					}
				}
			}
		}

		/// <summary>
		/// First stage: logs the TORREREN trade streamer in with the passed credentials and waits
		/// for its state to settle. The stored Username and password are swapped to the passed
		/// values for the duration and restored in the outer finally, even on exceptions.
		/// </summary>
		private AuthResult _authenticateTORREREN(string passedUsername, string passedPassword, out string emailAddress, out string errorDetails) {
			AuthResult authResult = AuthResult.UnknownResponse;
			errorDetails = null;
			emailAddress = null;

			//temporarily swap out the username/password (if it is not for social, which uses ^** login for the API request)
			string prevUsername = Username;
			string prevPassword = _password;
			Username = passedUsername;
			Password = passedPassword;
			try {
				// Marks the shared data as the TORREREN app before the site records are built.
				TORREREN_SharedData.IsTorrerenApp = true;

				// The trade record is flagged IsTemp and takes its NodeID and SiteID from the site
				// record.
				SiteSettingsUser site = new SiteSettingsUser() { NodeID = "TORREREN", Username = passedUsername, Password = passedPassword };
				TradeSettingsUser trade = new TradeSettingsUser() { NodeID = site.NodeID, SiteID = site.NodeID, Username = passedUsername, Password = passedPassword, IsTemp = true };

				MTSettings.CurrentApp.UpdateSiteGenerics("TORREREN", SiteLoginType.Successful, SiteLoginType.Successful, "ALARICL");
				MTSettings.CurrentApp.UpdateSiteGenerics("ALARICL", SiteLoginType.Successful, SiteLoginType.Successful);

				//We use the streamer to provide the backend support and collect all user information (streamers not yet started provide no value here)
				Streamer.Streamer newStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(trade, null, false, false);
				if (newStreamer != null) {
					newStreamer.UpdateTradeSiteInfo(trade);
					newStreamer.Username = site.Username;
					newStreamer.Password = site.Password;
					newStreamer.ExtraField = site.ExtraField;
					newStreamer.InAppLogin = true;
					try {
						// Relies on the StreamerStates order: any state past IDLE counts as
						// running and is relogged, otherwise the streamer is started.
						if (newStreamer.State > StreamerStates.IDLE) {
							newStreamer.ForceRelogin();
						} else newStreamer.Start(false);

						bool complete = false;
						// Polls every 100 ms for up to 50 seconds, about 500 checks. In a dev
						// environment there is no timeout and only a settled state or shutdown
						// ends the loop.
						DateTime endTime = DateTime.UtcNow.AddSeconds(50);

						while (true) {
							if (MTSettings.CurrentApp.InShutdown) {
								Trace.WriteLine("_authenticateTORREREN ABORTED: APP In Shutdown", LOGTags.WARNING);
								break;
							}
							if (DateTime.UtcNow > endTime && !MTSettings.IsDevEnvironment) {
								Trace.WriteLine("_authenticateTORREREN ABORTED: TIMED OUT!!!\r\n\r\n", LOGTags.WARNING);
								MTErrorObj trcErr = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.CRITICAL, MTErrorObj.Actions.LogAndDismiss, "_authenticateTORREREN ABORTED: TIMED OUT!!!");
								MTError.AddError(trcErr);
								break;
							}
							// INITIALIZED means the streamer came back without logging in, so it
							// maps to InvalidCredentials; ErrorState maps to BADRESPONSES;
							// Connected and both Streaming states map to SUCCESS. Any other state
							// keeps waiting.
							switch (newStreamer.State) {
								case StreamerStates.IDLE:
								case StreamerStates.Connecting:
									break;
								case StreamerStates.INITIALIZED:
									authResult = AuthResult.InvalidCredentials;
									complete = true;
									break;
								case StreamerStates.ErrorState:
									authResult = AuthResult.BADRESPONSES;
									complete = true;
									break;
								case StreamerStates.Connected:
									authResult = AuthResult.SUCCESS;
									complete = true;
									break;
								case StreamerStates.Streaming:
								case StreamerStates.Streaming_Delayed:
									authResult = AuthResult.SUCCESS;
									complete = true;
									break;
							}
							if (complete) break;
							Thread.Sleep(100);
						}
						// Shutdown during the wait forces SUCCESS with the shared AppUserEmail;
						// emailAddress is assigned only in this branch.
						if (MTSettings.CurrentApp.InShutdown) {
							emailAddress = TORREREN_SharedData.AppUserEmail;
							authResult = AuthResult.SUCCESS;
							complete = true;
						} else if (!complete && string.IsNullOrWhiteSpace(newStreamer.LastErrorMessage))
							errorDetails = "Login Timed Out";
						else errorDetails = newStreamer.LastErrorMessage;
					} finally {
						// Whatever the outcome, InAppLogin is cleared and the streamer is handed
						// to the shared data.
						newStreamer.InAppLogin = false;
						TORREREN_SharedData.UpdateLoginStreamer(newStreamer);
					}
				}
			} finally {
				Username = prevUsername;
				Password = prevPassword;
			}
			return authResult;
		}

		/// <summary>
		/// Sends the password hash to a fixed quote-server URL and maps the reply. A blank reply or
		/// one containing the "no API access" text fail at once; otherwise the reply is parsed as
		/// XML.
		/// </summary>
		private AuthResult _authenticateCHOICE(string passedUsername, string passedPassword, out string errorDetails) {
			AuthResult authResult = AuthResult.UnknownResponse;
			errorDetails = null;

			string passHash = MTUtil.GetPasswordHash(passedPassword);

			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.ResultTimeout = 50;

			httpInst.LogURLFilter = (source) => {
				return source.Replace(passHash, "<**********>");
			};

			string result = null;
			try {
				// The username goes into the URL unencoded; the password hash is masked in logs by
				// the filter above.
				string url = $"https://www.mbtrading.com/secure/getquoteserverxml.aspx?username={passedUsername}&password={passHash}";

				result = httpInst.GET(url);
				if (string.IsNullOrWhiteSpace(result)) {
					authResult = AuthResult.UnknownResponse;
					errorDetails = "Login - User does not have API access";
				} else if (result.Contains("User does not have API access")) {
					authResult = AuthResult.InvalidCredentials;
					errorDetails = "Login - User does not have API access";
				} else //<Error>Invalid login credential</Error>	
				{
					//parse the response
					XmlDocument xmlData = new XmlDocument();
					// With XmlResolver null, LoadXml does not fetch external DTDs or entities.
					xmlData.XmlResolver = null;
					xmlData.LoadXml(result);
					XmlElement root = xmlData.DocumentElement;
					XmlNodeList nl = root.SelectNodes("*");

					// A root named Error gives InvalidCredentials with its first child's text; a
					// first child named "logins" gives SUCCESS; any other XML leaves
					// UnknownResponse.
					if (root.Name == "Error") {
						MTError.AddError(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, $"Bad Login - response {nl[0].InnerText}", null, null, "MBT APP LOGIN");
						errorDetails = nl[0].InnerText;
						authResult = AuthResult.InvalidCredentials;
					} else if (nl.Count > 0 && nl[0].Name == "logins") {
						authResult = AuthResult.SUCCESS;
					}
				}
			} catch (AggregateException ex) {
				Exception realEx = ex.Unwrap();

				MTErrorObj mtErrAgg = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, realEx);
				MTError.AddError(mtErrAgg);

				errorDetails = $"Server Error: {realEx.Message}";
				if (realEx is HttpRequestException)
					authResult = AuthResult.BADRESPONSES;
				else authResult = AuthResult.UnknownResponse;
			} catch (Exception ex) {
				MTErrorObj mtErrEx = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(mtErrEx);

				errorDetails = $"App Error: {ex.Message}";
				if (ex is HttpRequestException) {
					authResult = AuthResult.BADRESPONSES;
				} else authResult = AuthResult.UnknownResponse;
			}

			return authResult;
		}

		/// <summary>
		/// Asks the auth API for a key with GETREDIRTOKEN, which sends no uid or pwd, then encrypts
		/// AEKPassword, or PasswordHash if that is null, with CryptoAES keyed by the returned
		/// CryptKey. Every failure path returns null.
		/// </summary>
		public string GetEncryptedPasswordHash() {
			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.ResultTimeout = 30;

			string param = $"cmd=GETREDIRTOKEN&AppID={MTSettings.ExeID}&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}";
			string ret = null;
			try {
				string mainUrl = MTSettings.AuthAPIURL;
				ret = httpInst.POST(mainUrl, param);
				if (string.IsNullOrWhiteSpace(ret)) return null;
				string croppedKey = null;
				MTPageReader pageReader = new MTPageReader(ret);
				try {
					MTUtil.GetHistEvents(pageReader.GetSourceFromPosition(), null, new DateTime(2001L), true);
					// As in the login reply, WSServURL is applied only when a CryptKey is present,
					// so this call can also update the WS server URL.
					if (pageReader.Exists("CryptKey")) {
						pageReader.SkipToTag("CryptKey", true);
						croppedKey = pageReader.ReadToTag("/CryptKey");
						pageReader.Rewind();

						//WSServURL
						if (pageReader.Exists("WSServURL")) {
							pageReader.SkipToTag("WSServURL", true);
							string wsServURL = pageReader.ReadToTag("/WSServURL");
							MTSettings.WS_SetServURL(wsServURL);
							pageReader.Rewind();
						}
					}
					if (!string.IsNullOrWhiteSpace(croppedKey)) {
						string encryptedPass = null;
						CryptoAES crypt = new CryptoAES(croppedKey, null);
						if (AEKPassword != null) encryptedPass = crypt.EncryptStr2Str(AEKPassword);
						else encryptedPass = crypt.EncryptStr2Str(PasswordHash);
						return encryptedPass;
					}
				} catch (EndOfStreamException) { /*means we just hit the end without finding the data we wanted, and that's ok*/ }
			} catch (AggregateException ex) {
				Exception realEx = ex.Unwrap();

				MTErrorObj mtErrAgg = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, realEx);
				MTError.AddError(mtErrAgg);

			} catch (Exception ex) {
				MTErrorObj mtErrEx = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(mtErrEx);
			}

			return null;
		}

		/// <summary>
		/// Needs a stored username and password, else it returns MissingCredentials without a
		/// network call. The pwd sent is PasswordHash and the AppID is the fixed CYVAVEX.
		/// </summary>
		public AuthResult GetAOathKeys(string SiteID, string ServerID, out string CK, out string CS) {
			LastLoginErrorMessage = null;
			CK = null;
			CS = null;
			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password)) return AuthResult.MissingCredentials;
			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.ResultTimeout = 40;
			string passwordHash = PasswordHash;
			string siteIDFull = SiteID;
			// "X" with ServerID "7" becomes "X:7"; a blank ServerID sends the SiteID alone.
			if (!string.IsNullOrWhiteSpace(ServerID)) siteIDFull = SiteID + ":" + ServerID;
			httpInst.LogURLFilter = (source) => { return source.Replace(passwordHash, "<**********>"); };
			string user = Username;
			string param = $"cmd=OATHKEYS&uid={UrlHelper.UrlEncode(user)}&pwd={passwordHash}&AppID=CYVAVEX&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}&SiteID={siteIDFull}";

			string response = null;
			try {
				response = httpInst.GET($"{MTSettings.AuthAPIURL}?{param}");
			} catch (AggregateException ex) {
				Exception realEx = ex.Unwrap();

				MTErrorObj mtErrAg = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, realEx);
				MTError.AddError(mtErrAg);
				if (realEx is HttpRequestException)
					return AuthResult.BADRESPONSES;
				return AuthResult.UnknownResponse;
			} catch (Exception ex) {
				MTErrorObj mtErrEx = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(mtErrEx);
				return AuthResult.UnknownResponse;
			}

			// A blank reply returns before the page reader is built, so ParseAuthServerResponse
			// isn't called; a non-OK reply is logged in full.
			if (string.IsNullOrWhiteSpace(response)) {
				System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT (ERROR): response=NLL", LOGTags.INFO);
				return AuthResult.UnknownResponse;
			} else if (response.Contains("<ResponseStatus>OK</ResponseStatus>")) {
				System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT: response=OK", LOGTags.INFO);
			} else System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT: response=" + response, LOGTags.INFO);
			AuthResult authResult = AuthResult.UnknownResponse;

			MTPageReader pageReader = new MTPageReader(response);
			try {
				MTUtil.GetHistEvents(pageReader.GetSourceFromPosition(), null, new DateTime(2011L), true);
				pageReader.SkipToTag("ResponseLogin", true);
				pageReader.SkipToTag("ResponseStatus", true);
				string responseStatus = pageReader.ReadToTag("/ResponseStatus");

				// On OK, CK and CS are each read up to their closing tag only when that tag
				// exists; a missing one stays null and the result is still SUCCESS.
				if (responseStatus.Equals("OK")) {
					authResult = AuthResult.SUCCESS;

					CK = null;
					CS = null;
					pageReader.Rewind();
					pageReader.SkipToTag("CK", true);
					if (pageReader.ExistsS("</CK")) CK = pageReader.ReadTo("</CK");
					pageReader.Rewind();
					pageReader.SkipToTag("CS", true);
					if (pageReader.ExistsS("</CS")) CS = pageReader.ReadTo("</CS");
					//lets try to keep these confidential-ish
					if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine("GetAOathKeys RESULT: response=OK CK=" + CK?.SubstringBefore(4) + " CS=" + CS?.SubstringBefore(4), LOGTags.INFO);
					return authResult;
				}
				// LastLoginErrorMessage was cleared at the start and nothing sets it in between,
				// so a non-OK status always leaves "Login Failed".
				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage)) { LastLoginErrorMessage = "Login Failed"; }
				return AuthResult.InvalidCredentials;

			}
			catch (EndOfStreamException) { /*means we just hit the end without finding the data we wanted, and that's ok*/ }
			finally {
				// The returned value is taken before this runs, but the local authResult matches
				// it, so success is passed only on the OK path.
				MTSettings.CurrentApp.ParseAuthServerResponse(pageReader, authResult == AuthResult.SUCCESS);
			}
			return AuthResult.UnknownResponse;
		}
		/// <summary>
		/// serverKey is sent to the server and, on OK, overwritten with the ServerKey in the reply;
		/// on every other path it keeps the caller's value and recID stays 0.
		/// </summary>
		public AuthResult GetAOathInit(string SiteID, out long recID, ref string serverKey) {
			LastLoginErrorMessage = null;
			recID = 0;
			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password)) return AuthResult.MissingCredentials;
			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.ResultTimeout = 40;
			string passwordHash = PasswordHash;
			httpInst.LogURLFilter = (source) => { return source.Replace(passwordHash, "<**********>"); };
			string param = $"cmd=OATHINIT&uid={UrlHelper.UrlEncode(Username)}&pwd={passwordHash}&AppID={MTSettings.ExeID}&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}&SiteID={SiteID}&ServerKey={serverKey}";

			string response = null;
			try {
				response = httpInst.GET($"{MTSettings.AuthAPIURL}/?{param}");
			} catch (AggregateException ex) {
				Exception realEx = ex.Unwrap();

				MTErrorObj mtErrAg = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, realEx);

				MTError.AddError(mtErrAg);
				if (realEx is HttpRequestException)
					return AuthResult.BADRESPONSES;
				return AuthResult.UnknownResponse;
			} catch (Exception ex) {
				MTErrorObj mtErrEx = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(mtErrEx);
				return AuthResult.UnknownResponse;
			}

			if (string.IsNullOrWhiteSpace(response)) return AuthResult.UnknownResponse;
			AuthResult authResult = AuthResult.UnknownResponse;

			MTPageReader pageReader = new MTPageReader(response);
			try {
				MTUtil.GetHistEvents(pageReader.GetSourceFromPosition(), null, new DateTime(1962L), true);
				string recIDStr = null;
				pageReader.SkipToTag("ResponseOAUTH", true);
				pageReader.SkipToTag("ResponseStatus", true);
				string responseStatus = pageReader.ReadToTag("/ResponseStatus");

				if (responseStatus.Equals("OK")) {
					authResult = AuthResult.SUCCESS;

					pageReader.Rewind();
					pageReader.SkipToTag("RecID", true);
					recIDStr = pageReader.ReadTo("</RecID");
					// TryParse with 0 as default, so a non-numeric RecID such as "abc" gives 0.
					if (recIDStr != null) recID = recIDStr.TryParse(0);
					pageReader.Rewind();
					pageReader.SkipToTag("ServerKey", true);
					serverKey = pageReader.ReadTo("</ServerKey");
					return authResult;
				}
				if (string.IsNullOrWhiteSpace(LastLoginErrorMessage)) { LastLoginErrorMessage = "Login Failed"; }
				return AuthResult.InvalidCredentials;

			}
			catch (EndOfStreamException) { /*means we just hit the end without finding the data we wanted, and that's ok*/ }
			finally {
				// Failures write the whole reply page to the log when information logging is on.
				if (authResult!=AuthResult.SUCCESS && MTLogging.Level(LogLevelFilter.INFORMATION))
				System.Diagnostics.Trace.WriteLine($"GetAOathInit RESULT (ERROR): response={authResult}, ResultPage=\r\n:{response}", LOGTags.INFO);

				MTSettings.CurrentApp.ParseAuthServerResponse(pageReader, authResult == AuthResult.SUCCESS);
			}
			return AuthResult.UnknownResponse;
		}
		#endregion Auth

		#region Public Methods
		/// <summary>
		/// Gets or sets the last login error message. A succesful login attempt will reset the message to null, and a failed login attempt without a message will set it to the default.
		/// </summary>
		public string LastLoginErrorMessage { get; private set; }

		/// <summary>
		/// Copies the account credentials into the site record unless the password has an AEK
		/// prefix. A null password passes both checks, since each ?? gives false, so null is
		/// copied.
		/// </summary>
		public void SetSitePassword(string siteID) {
			SiteSettingsUser user = MTSettings.Sites[siteID];

			if (!(_password?.StartsWith("AEK:") ?? false) && !(_password?.StartsWith("AEK2:") ?? false)) {
				user.Username = this.Username;
				user.Password = this._password;
			}

		}
		/// <summary>
		/// Tries to Authenticate with the currently stored credentials.
		/// </summary>
		/// <returns>The AuthResult, where only SUCCESS is a true result.</returns>
		public AuthResult AuthenticateAgain() {
			string AEK = null;
			string newUsername = null;
			List<string> oldEmails = null;
			bool primarySuccess = false;
			// The out values are discarded, so only what Authenticate itself changes (flags,
			// LoginCache, scan and site settings) is updated; the AEK, Username and OldEmails
			// fields stay as they were.
			AuthResult res = Authenticate(Username, _password, out AEK, out newUsername, out primarySuccess, out oldEmails);
			return res;
		}

		/// <summary>
		/// Logs in with the stored credentials and commits the result, returning true when an AEK,
		/// username and password are all present afterwards.
		/// </summary>
		public bool Authenticate() {
			string newAEK = null;
			AuthResult result = AuthResult.UnknownResponse;
			string newUsername = null;
			string prevUsername = Username;
			List<string> oldEmails = null;
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine($"APP LOGIN - STARTING AUTH with {Username}", LOGTags.INFO);
			bool primaryLoginSuccess = false;
			result = AuthResult.BADRESPONSES;
			// IsDevRapidStart skips the server and leaves BADRESPONSES, which sends the flow
			// straight to the cache branch.
			if (!MTSettings.IsDevRapidStart) result = Authenticate(Username, _password, out newAEK, out newUsername, out primaryLoginSuccess, out oldEmails);
			// ForceUpdate returns true without any AEK so the app can go on to update.
			if (result == AuthResult.ForceUpdate) {
				MTSettings.ForceAppUpdate = true;
				return true;
			}
			if (result == AuthResult.SUCCESS) {
				if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine($"APP LOGIN - SUCCESSFUL LOGIN with {Username} {(string.IsNullOrWhiteSpace(newUsername) ? "" : $"NEW Username: {newUsername}")}", LOGTags.INFO);
				// newUsername is the first-stage e-mail. When present the account is renamed and
				// its settings moved from prevUsername; otherwise the roaming file
				// "<name>_r.user.config" is looked for and, if missing, the first old e-mail that
				// still has one is moved to the current name.
				if (!string.IsNullOrWhiteSpace(newUsername)) {
					Username = newUsername;
					MTSettings.AppUpdateUsername(prevUsername, newUsername);
				} else //make sure new AEK stored for the file from which we loaded (if migrated we save new email)
				  {
					string sysFilePath = Path.Combine(MTSettings.UserRoamingDataPath, $"{MTSettings.FileNameFromUserName(Username)}_r.user.config");
					if (!File.Exists(sysFilePath)) {
						//we dont have roaming configuration for the new username. check list of previous usernames / emails
						//if any are found, and exist, we want to rename
						if (oldEmails != null)
							foreach (string possibleOldEmail in oldEmails) {
								sysFilePath = Path.Combine(MTSettings.UserRoamingDataPath, $"{MTSettings.FileNameFromUserName(possibleOldEmail)}_r.user.config");
								if (File.Exists(sysFilePath)) {
									MTSettings.AppUpdateUsername(possibleOldEmail, Username); //skip saving data as this runs after roaming is saved and would be overwriten
									break;
								}
							}
					}
				}
				OldEmails = oldEmails;
				AEK = newAEK;
				// AEKCached false lets Save persist this AEK and renew AEKDate; the shared
				// AccountCryptObj is rekeyed with it.
				AEKCached = false;
				MTSettings.AccountCryptObj.CryptKey = AEK;
			} else if (result >= AuthResult.ConnectionFailure) {
				if (MTLogging.Level(LogLevelFilter.INFORMATION))
					System.Diagnostics.Trace.WriteLine($"APP LOGIN - FAILED Connection 1. Retrieving data from cache. authResult={result} primaryLoginSuccess={primaryLoginSuccess}", LOGTags.WARNING);
				// Each cached value is null when older than 30 days or absent, so AEK can end up
				// null here and the method then returns false.
				newAEK = GetCachedAEK();
				AEK = newAEK;
				AEKCached = true;
				SetFlags(GetCachedLoginFlags());
				OldEmails = GetCachedOldEmails();
				MTSettings.AccountCryptObj.CryptKey = AEK;
				TORREREN_SharedData.CurrentEnvPrefix = MTUtil.GetUsernamePrefixEnv(Username, true);
				if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine($"AEK Retrieved from Cache", LOGTags.INFO);
			}

			// A log request parsed from the flags is handled once: PRIORITY_AL only sets a
			// ScriptPrompt flag, any other type sends logs now, and the field is reset first so it
			// can't repeat.
			if (IsLoggedIn && _reqLogSendType != LOGSEND_Type.NONE) {
				LOGSEND_Type currType = _reqLogSendType;
				_reqLogSendType = LOGSEND_Type.NONE;
				if (currType == LOGSEND_Type.PRIORITY_AL) ScriptPrompt.LOGGING_SendLogsAL = true;
				else MTSettings.CurrentApp.LOGGING_SendLogs(currType);
			}

			return !string.IsNullOrWhiteSpace(newAEK) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(_password);
		}

		/// <summary>
		/// Prompt the user to login, and handle the authentication.
		/// </summary>
		/// <returns></returns>
		public bool Prompt(bool Initial = false, IStatusUpdate _status = null, string showError = null) {
			// Shows the login dialog until the user cancels or authSuccessful becomes true; each
			// pass prefills the dialog with the last input and error message.
			bool authSuccessful = false;
			DialogResult tryAgain = DialogResult.OK;
			string usernameInput = Username;
			string passwordInput = _password;
			// Kept to compare with the final input; a changed password is passed on to
			// SetAccountAuth after the loop.
			string origPassword = _password;
			bool rememberPasswordInput = RememberPassword;

			LastLoginErrorMessage = showError;
			do {
				Monitor.Enter(RegWin.MTManagedWindow.WinStartupLock);

				IAppLogin loginWindow = null;
				// The startup dialog and the regular one share the IAppLogin interface, so the
				// rest of the loop doesn't care which one is shown.
				if (Initial) loginWindow = new AppStartupLogin();
				else loginWindow = new AppLogin();
				loginWindow.Username = usernameInput;
				loginWindow.Password = passwordInput;
				loginWindow.RememberPassword = rememberPasswordInput;
				loginWindow.Error = LastLoginErrorMessage;

				if (_status != null) _status.HideDisplay();
				tryAgain = loginWindow.ShowDialog();
				if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine($"APP LOGIN - CLOSED with dlgResult={tryAgain}, Username={loginWindow.Username}, RememberPassword={loginWindow.RememberPassword}", LOGTags.INFO);
				if (tryAgain == DialogResult.OK) {
					LoginType loginType = loginWindow.LoginType;
					string newAEK = null;
					AuthResult result = AuthResult.UnknownResponse;
					string validSourceUsername = null;
					List<string> oldEmails = null;
					bool primaryLoginSuccess = false;
					string prevUsername = null;

					//Switch (password/google/apple)
					if (loginType == LoginType.Password) {
						if (_status != null) _status.ShowDisplay();

						// The typed username becomes prevUsername, the source name if the account
						// has to be moved to a validated e-mail.
						usernameInput = loginWindow.Username;
						passwordInput = loginWindow.Password;
						rememberPasswordInput = loginWindow.RememberPassword;
						prevUsername = usernameInput;

						result = Authenticate(usernameInput, passwordInput, out newAEK, out validSourceUsername, out primaryLoginSuccess, out oldEmails);
					} else {
						// Non-password types become "SOCIAL`" pseudo usernames; a window username
						// with an environment prefix keeps it, so "DEMO:me" with the first social
						// type gives "DEMO:SOCIAL`GOOGLE".
						string verificationType = null;
						switch (loginType) {
							case LoginType.Google: verificationType = "SOCIAL`GOOGLE"; break;
							case LoginType.Apple: verificationType = "SOCIAL`APPLE"; break;
						}
						//keep same environment as currently set
						if (loginWindow.Username != null && loginWindow.Username.Contains(":"))
							verificationType = loginWindow.Username.SubstringBefore(":") + ":" + verificationType;
						// A fixed placeholder password so the blank-credential check in
						// Authenticate passes.
						passwordInput = "**SOCIAL**";
						result = Authenticate(verificationType, passwordInput, out newAEK, out validSourceUsername, out primaryLoginSuccess, out oldEmails);
						//success means the social username is valid, so we replace the username from the UI with the validated one from the API
						if (result == AuthResult.SUCCESS) Username = validSourceUsername;
					}

					// Sets the update flag; authSuccessful is recomputed from the AEK and
					// credentials at the end of the pass.
					if (result == AuthResult.ForceUpdate) {
						MTSettings.ForceAppUpdate = true;
						authSuccessful = true;
					} else if (result == AuthResult.SUCCESS) {
						if (_status != null) _status.ShowDisplay();
						if (!string.IsNullOrWhiteSpace(validSourceUsername)) usernameInput = validSourceUsername;
						// BeforeAuthenticated fires before any field changes and
						// AfterAuthenticated after the settings move, so listeners see the old
						// account first and the new one last.
						OnBeforeAuthenticated(usernameInput);

						// The server result is committed: AEKCached false so Save persists it, and
						// the shared crypt object is keyed with the new AEK.
						OldEmails = oldEmails;
						AEK = newAEK;
						AEKCached = false;
						MTSettings.AccountCryptObj.CryptKey = AEK;
						Username = usernameInput;
						Password = passwordInput;
						RememberPassword = rememberPasswordInput;

						//If migrating account from old email name to new one, we need to save data in new file as well, since itd overwritten by UpdateUsernm
						if (!string.IsNullOrWhiteSpace(validSourceUsername))
							MTSettings.AppUpdateUsername(prevUsername, validSourceUsername);
						else if (oldEmails != null) {
							// No validated name but old e-mails: if the current name has no
							// roaming file, the first old e-mail that still has one is moved to
							// the current name.
							string sysFilePath = Path.Combine(MTSettings.UserRoamingDataPath, $"{MTSettings.FileNameFromUserName(Username)}_r.user.config");
							if (!File.Exists(sysFilePath)) {
								//we have no roaming config for the new login email. First we check to see if it exists in the previous email list
								foreach (string possibleOldEmail in oldEmails) {
									sysFilePath = Path.Combine(MTSettings.UserRoamingDataPath, $"{MTSettings.FileNameFromUserName(possibleOldEmail)}_r.user.config");
									if (File.Exists(sysFilePath)) {
										MTSettings.AppUpdateUsername(possibleOldEmail, Username); //skip saving data as this is on load up before anything has major change in config
										break;
									}
								}
							}
						}
						OnAfterAuthenticated(usernameInput);
						// Same one-shot log request handling as in the parameterless Authenticate.
						if (IsLoggedIn && _reqLogSendType != LOGSEND_Type.NONE) {
							LOGSEND_Type currType = _reqLogSendType;
							_reqLogSendType = LOGSEND_Type.NONE;
							if (currType == LOGSEND_Type.PRIORITY_AL) ScriptPrompt.LOGGING_SendLogsAL = true;
							else MTSettings.CurrentApp.LOGGING_SendLogs(currType);
						}
					} else if (result >= AuthResult.ConnectionFailure && (primaryLoginSuccess || MTSettings.CurrentApp.InStartup)) {
						// The cache fallback is allowed only when the first stage passed or the
						// app is still starting; otherwise a connection failure just reopens the
						// dialog with the error.
						if (MTLogging.Level(LogLevelFilter.INFORMATION))
							System.Diagnostics.Trace.WriteLine($"APP LOGIN - FAILED Connection 2. Retrieving data from cache. authResult={result} primaryLoginSuccess={primaryLoginSuccess}", LOGTags.WARNING);
						OnBeforeAuthenticated(usernameInput);
						Username = usernameInput;
						Password = passwordInput;
						// Username and Password are set first because GetCachedAEK uses them as
						// lookup name and decryption key.
						newAEK = GetCachedAEK();
						if (!string.IsNullOrWhiteSpace(newAEK)) {
							CacheAuthFailureCount = 0;
							AEK = newAEK;
							AEKCached = true;
							SetFlags(GetCachedLoginFlags());
							OldEmails = GetCachedOldEmails();
							MTSettings.AccountCryptObj.CryptKey = AEK;
							TORREREN_SharedData.CurrentEnvPrefix = MTUtil.GetUsernamePrefixEnv(usernameInput, true);
							if (MTLogging.Level(LogLevelFilter.INFORMATION)) System.Diagnostics.Trace.WriteLine($"AEK Retrieved from Cache", LOGTags.INFO);

							OnAfterAuthenticated(usernameInput);
						} else {
							//USER HAS NO CACHE, RESET INPUT FIELDS
							Username = null;
							// The entered credentials are dropped so authSuccessful below is
							// false.
							Password = null;
							OldEmails = null;

							// On the fourth consecutive pass without a cache (count 1, 2, 3, then
							// 4 > 3) the user's cached AEK and flags are cleared.
							CacheAuthFailureCount++;
							if (CacheAuthFailureCount > 3) {
								ClearUserCacheData(usernameInput);
							}
						}
					}

					//If AEK exists (success or cached) and a username is defined (either new or from passed in original) and a password is entered we mark as successfully authenticated.
					authSuccessful = !string.IsNullOrWhiteSpace(newAEK) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(_password);
				}
				// Each pass disposes its dialog; the next pass builds a new one.
				loginWindow.Dispose();
			} while (tryAgain != DialogResult.Cancel && !authSuccessful);
			if (authSuccessful && _status != null) _status.ShowDisplay();

			//if the user entered a different password, update the trading account authorization with it
			if (authSuccessful && origPassword != passwordInput) {
				// Runs only after a success with a different password than the one held on entry.
				SetAccountAuth(passwordInput);
			}

			return authSuccessful;
		}

		/// <summary>
		/// Stores AEK, Flags, and the username/email used into cache, so we can authenticate without contacting the server
		/// </summary>
		public void Save() {
			// Writes the login state to the per-user system settings. It returns without saving
			// when there is no username or AEKCrypt is null, which happens without crypto, AEK or
			// password.
			lock (accountLock) {
				if (string.IsNullOrWhiteSpace(_username) || string.IsNullOrWhiteSpace(AEKCrypt)) return;

				UserSysSettings sysLocal = SystemSettings;
				if (sysLocal != null) {
					//a run that has not read the saved expiry yet (the save at login) keeps it
					if (MTSettings.TRADE_LimitToCloseExpireTime == DateTime.MinValue) MTSettings.TRADE_LimitToCloseExpireTime = sysLocal.TRADE_LimitToCloseExpireTime;
					// The expiry is written back from MTSettings whether or not it was just read.
					sysLocal.TRADE_LimitToCloseExpireTime = MTSettings.TRADE_LimitToCloseExpireTime;

					UserSettingsLocal userLocal = sysLocal.Users[_username];
					userLocal.Username = _username;
					// A cached login keeps the stored AEK data as it is, so its AEKDate isn't
					// renewed.
					if (!AEKCached) {
						if (OldEmails != null && OldEmails.Count > 0) userLocal.OldEmails = string.Join(";", OldEmails);
						else userLocal.OldEmails = null;
						userLocal.AEKCrypt = AEKCrypt;
						userLocal.AEKDate = DateTime.UtcNow.Ticks;
						userLocal.FlagsCrypt = FlagsCrypt;
					}
					sysLocal.SavedUsername = _username;
					// The plain password is stored only while RememberPassword is on.
					sysLocal.SavedPassword = _rememberPassword ? _password : null;

					// The environment is the part of the client secret before '~', so "DEMO~xyz"
					// gives "DEMO".
					string envFromSecret = TORREREN_SharedData.APIClientSecret?.SubstringBefore("~");
					// A DEMO client ID (case-insensitive prefix) with a non-DEMO secret, or the
					// reverse, clears both saved values and logs a critical error; only matching
					// pairs are kept.
					if (envFromSecret != "DEMO" && (TORREREN_SharedData.APIClientID ?? "").StartsWith("DEMO", StringComparison.InvariantCultureIgnoreCase)) {
						sysLocal.SavedAPIClientID = null;
						sysLocal.SavedAPIClientSecret = null;
						MTError.AddError(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.CRITICAL, MTErrorObj.Actions.LogAndDismiss, "AppAccountSettingsClass.SAVE - SETTING DEMO API Client ID for NON-DEMO USER. EnvID=" + envFromSecret);
					} else if (envFromSecret == "DEMO" && !(TORREREN_SharedData.APIClientID ?? "").StartsWith("DEMO", StringComparison.InvariantCultureIgnoreCase)) {
						sysLocal.SavedAPIClientID = null;
						sysLocal.SavedAPIClientSecret = null;
						MTError.AddError(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.CRITICAL, MTErrorObj.Actions.LogAndDismiss, "AppAccountSettingsClass.SAVE - BAD DATA - SETTING NON-DEMO API Client ID for DEMO USER");
					} else {
						sysLocal.SavedAPIClientID = TORREREN_SharedData.APIClientID;
						sysLocal.SavedAPIClientSecret = TORREREN_SharedData.APIClientSecret;
					}
					// Nothing reaches the config file until this Save.
					sysLocal.Save();
				}
			}
		}

		/// <summary>
		/// Loads the last saved login from the local cache.
		/// </summary>
		/// <returns></returns>
		public bool LoadLastUser() {
			// Fills Username, Password and the shared login info from the saved settings; failures
			// are logged and do not throw.
			bool ret = false;
			try {
				lock (accountLock) {

					UserSysSettings sysLocal = SystemSettings;
					if (sysLocal != null) {
						Username = sysLocal.SavedUsername;
						Password = sysLocal.SavedPassword;
						TORREREN_SharedData.SetLoginInfo(null, null, Username, sysLocal.SavedPassword, sysLocal.SavedAPIClientID, sysLocal.SavedAPIClientSecret);
						// True when no user was saved or a password was; a saved user without a
						// password gives false.
						RememberPassword = string.IsNullOrWhiteSpace(Username) || !string.IsNullOrWhiteSpace(_password);
					}
				}

			} catch (Exception ex) {
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(error);
			}
			return ret;
		}

		/// <summary>
		/// Removes the user's encrypted AEK and flags so GetCachedAEK and GetCachedLoginFlags
		/// return null for that user; the settings are saved even if clearing threw.
		/// </summary>
		public void ClearUserCacheData(string _userName) {
			if (string.IsNullOrWhiteSpace(_userName)) return;
			UserSysSettings sysLocal = SystemSettings;
			if (sysLocal != null) {
				try {

					UserSettingsLocal userLocal = sysLocal.Users[_userName];
					userLocal.AEKCrypt = null;
					userLocal.FlagsCrypt = null;
				} catch (Exception ex) {
					MTErrorObj rde = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
					MTError.AddError(rde);
				}
				sysLocal.Save();
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Returns null when the stored username or password is blank, when AEKDate is more than 30
		/// days old (a user never saved has date 0 and fails this too), or when no AEKCrypt is
		/// stored.
		/// </summary>
		private string GetCachedAEK() {
			try {
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password)) {
					return null;
				}
				if (SystemSettings != null) {
					long date = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-30).Ticks > date) return null;

					// A clone of the shared crypto object, keyed with the password, so the shared
					// instance's key is left alone.
					ICrypto crypt = (ICrypto)MTConfigRecBase.CryptoObj.Clone();
					crypt.CryptKey = _password;
					string aek = SystemSettings.Users[Username].AEKCrypt;
					if (string.IsNullOrWhiteSpace(aek)) return null;
					return crypt.DecryptStr2Str(aek);
				}
			} catch (Exception ex) {
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(error);
			}
			return null;
		}

		/// <summary>
		/// DateTime.MinValue means no settings could be read; Save treats MinValue as an expiry not
		/// read yet.
		/// </summary>
		public DateTime TRADE_GetLimitToCloseExpireTime() {
			try {
				if (SystemSettings != null) {
					return SystemSettings.TRADE_LimitToCloseExpireTime;
				}
			} catch (Exception ex) {
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogAndDismiss, null, null, ex);
				MTError.AddError(error);
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Same blank-credential and 30-day rules as GetCachedAEK; the flags are decrypted with the
		/// password, and errors are only logged.
		/// </summary>
		private string GetCachedLoginFlags() {
			try {
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password)) {
					return null;
				}
				if (SystemSettings != null) {
					long date = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-30).Ticks > date) return null;
					ICrypto crypt = (ICrypto)MTConfigRecBase.CryptoObj.Clone();
					crypt.CryptKey = _password;
					string flags = SystemSettings.Users[Username].FlagsCrypt;
					if (!string.IsNullOrWhiteSpace(flags)) {
						return crypt.DecryptStr2Str(flags);
					}
				}
			} catch (Exception ex) {
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogOnly, null, null, ex);
				MTError.AddError(error);
			}
			return null;
		}

		/// <summary>
		/// Old e-mails are stored unencrypted, so only the age check applies; the stored list is
		/// split on ';' again.
		/// </summary>
		private List<string> GetCachedOldEmails() {
			try {
				if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(_password)) {
					return null;
				}
				if (SystemSettings != null) {
					long date = SystemSettings.Users[Username].AEKDate;
					if (DateTime.UtcNow.AddDays(-30).Ticks > date) return null;
					string oldEmails = SystemSettings.Users[Username].OldEmails;
					if (!string.IsNullOrWhiteSpace(oldEmails)) return (from email in oldEmails.Split(';') select email).ToList();
				}
			} catch (Exception ex) {
				MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.LOGIN, MTErrorObj.Severities.ERROR, MTErrorObj.Actions.LogOnly, null, null, ex);
				MTError.AddError(error);
			}
			return null;
		}

		#endregion Private Methods

		/// <summary>
		/// Runs an action on a non-ui thread, raising the before/after authenticated events around it.
		/// </summary>
		/// <param name="mainAction"></param>
		/// <returns></returns>
		public bool ReloadWithAction(Func<bool> mainAction) {
			// Runs the action between BeforeAuthenticated("RELOAD") and
			// AfterAuthenticated("RELOAD") on long-running tasks and blocks until all three
			// finish.
			if (mainAction == null) return false;
			bool result = true;

			var task1 = Task.Factory.StartNew(
				() => { OnBeforeAuthenticated("RELOAD"); },
				System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
				.LogExceptions("AppAccountSettingsClass.ReloadWithAction", false);

			// Skipped when the first task faulted or was canceled; result then keeps its initial
			// true.
			var task2 = task1.ContinueWith(
				(ant) => {
					ant.Wait();
					result = mainAction();
				}, TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
				.LogExceptions();

			// No continuation options, so AfterAuthenticated fires whether or not the action ran
			// or threw; Wait then passes the action task's outcome into this task.
			var task3 = task2.ContinueWith(
				(ant) => {
					OnAfterAuthenticated("RELOAD");

					ant.Wait();
				}, TaskContinuationOptions.LongRunning)
				.LogExceptions();

			// Blocks the calling thread until the After event is done.
			task3.Wait();
			return result;
		}

		/// <summary>
		/// Same chain as ReloadWithAction, but a null action is allowed (result stays true) and the
		/// last step always shuts the app down.
		/// </summary>
		public bool ShutdownWithAction(Func<bool> mainAction) {
			bool result = true;
			var task1 = Task.Factory.StartNew(
				() => { OnBeforeAuthenticated("RELOAD"); },
				System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
				.LogExceptions("AppAccountSettingsClass.ReloadWithAction", false);

			var task2 = task1.ContinueWith(
				(ant) => {
					ant.Wait();
					if (mainAction != null)
						result = mainAction();
				}, TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
				.LogExceptions();

			var task3 = task2.ContinueWith(
				(ant) => {
					MTSettings.CurrentApp.AppShutdown("Export", true, false);
					ant.Wait();
				}, TaskContinuationOptions.LongRunning)
				.LogExceptions();

			task3.Wait();
			return result;
		}
		#region MTServerAPICalls
		/// <summary>
		/// POSTs cmd, uid, PasswordHash and the fixed AppID as the body to the auth API and returns
		/// the pending reply text.
		/// </summary>
		public Task<string> MTServerAPICallAsync(string command, string urlParams) {
			string mainUrl = MTSettings.AuthAPIURL;
			string param = null;
			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.ResultTimeout = 60;
			string passwordHash = PasswordHash;
			httpInst.LogURLFilter = (source) => { return source.Replace(passwordHash, "<**********>"); };

			param = $"cmd={command}&uid={UrlHelper.UrlEncode(Username)}&pwd={passwordHash}&AppID=CYVAVEX&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}";
			// Extra parameters are appended after '&' as given, so the caller must encode them:
			// "a=1" turns the body into "cmd=X&...&a=1".
			if (!string.IsNullOrWhiteSpace(urlParams)) param += "&" + urlParams;

			return httpInst.POSTAsync(mainUrl, param);
		}

		public Task<string> MTServerAPICallAsync(string command, string urlParams, IEnumerable<HTTPHandler.MultipartContent> contentList) {
			string mainUrl = MTSettings.AuthAPIURL;
			// SHARE goes to ShareURL; everything else uses the auth API.
			if (command == "SHARE") mainUrl = MTSettings.ShareURL;
			string param = null;
			HTTPHandler.HTTPInstance httpInst = streamerBase.CommonHTTPHost.GetInstance(null);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.ResultTimeout = 60;
			string passwordHash = PasswordHash;
			httpInst.LogURLFilter = (source) => { return source.Replace(passwordHash, "<**********>"); };

			param = $"cmd={command}&uid={UrlHelper.UrlEncode(Username)}&pwd={passwordHash}&AppID=CYVAVEX&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}&ExeID={Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location).UrlEncode()}";
			if (!string.IsNullOrWhiteSpace(urlParams)) param += "&" + urlParams;

			// The parameters travel in the query string and the parts in the multipart body.
			HTTPHandler.MultipartFormDataContent mpContent = new HTTPHandler.MultipartFormDataContent();
			mpContent.AddRange(contentList);
			//for large files so we have stats during up load
			if (!MTSettings.IsCoreDeveloper) httpInst.NormalLogLevelPost = 999;
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.ContentType = mpContent.ContentType;
			return httpInst.POSTAsync(mainUrl + "?" + param, mpContent.ToBinary());
		}
		#endregion MTServerAPICalls
		#region Encryption
		#region Direct
		/// <summary>
		/// Plain AEK, read under the lock; the setter goes through SetAEK.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public string AEK {
			get { lock (accountLock) { return _accountEncryptionKey; } }
			set { this.SetAEK(value); }
		}

		/// <summary>
		/// Set only by _authenticateProcessServerResponse, which clears it on every parse.
		/// </summary>
		public string SourceID {
			get; private set;
		}
		/// <summary>
		/// Returns early when the value is unchanged, both null included; otherwise it only
		/// assigns.
		/// </summary>
		private void SetAEK(string value) {
			lock (accountLock) {
				if (value == null) {
					if (this._accountEncryptionKey == null) {
						return;
					}
				} else if (value.Equals(this._accountEncryptionKey)) {
					return;
				}
				this._accountEncryptionKey = value;
			}
		}
		#endregion Direct
		#region Crypt
		private string _accountEncryptionKey = null;
		/// <summary>
		/// Encrypts the AEK with the password as key. It is null when crypto, AEK or password is
		/// missing, or when encryption throws, and Save skips saving in that case.
		/// </summary>
		public string AEKCrypt {
			get {
				string ret = null;
				lock (accountLock) {
					if (CryptoObj == null || string.IsNullOrEmpty(_accountEncryptionKey) || string.IsNullOrEmpty(_password)) {
						return null;
					}
					try {
						ICrypto crypt = (ICrypto)CryptoObj.Clone();
						crypt.CryptKey = this._password;
						ret = crypt.EncryptStr2Str(_accountEncryptionKey);
					} catch (Exception) { }
				}
				return ret;
			}
			// Decrypts with the current password; a missing password or a failed decryption stores
			// null, so assigning this clears the AEK unless the password is set first.
			set {
				string dec = null;
				lock (accountLock) {
					if (CryptoObj != null && !string.IsNullOrEmpty(_password)) {
						try {
							ICrypto crypt = (ICrypto)CryptoObj.Clone();
							crypt.CryptKey = this._password;
							dec = crypt.DecryptStr2Str(value);
						} catch (Exception) { }
					}
					this._accountEncryptionKey = dec;
				}
			}
		}
		[XmlIgnore]
		[JsonIgnore]
		public LoginFlags Flags { get { return _accountLoginFlags; } }
		[XmlIgnore]
		[JsonIgnore]
		public string FlagsRaw { get { return _accountLoginFlagsRaw; } }
		/// <summary>
		/// Rebuilds all flag state from one string. Every RESTRICT_ value, AUTHIND_IDs and the API
		/// suffix is reset first, so a token missing from the string leaves 0 or null.
		/// </summary>
		internal void SetFlags(string value) {
			lock (accountLock) {

				_accountLoginAPISuffix = null;
				RESTRICT_Charts = 0;
				RESTRICT_Indicators = 0;
				RESTRICT_CandlePatterns = 0;
				RESTRICT_LevelII = 0;
				RESTRICT_Alerts = 0;
				RESTRICT_Portfolios = 0;
				RESTRICT_TradingAccounts = 0;
				RESTRICT_SymbolsInPorts = 0;
				RESTRICT_DaysOnCharts = 0;
				RESTRICT_OptRisk = 0;
				RESTRICT_OptRiskSymbols = null;
				RESTRICT_DOM = 0;
				RESTRICT_DOMSymbols = null;
				RESTRICT_Sites = null;
				AUTHIND_IDs = null;
				_accountLoginFlagsRaw = value;
				LoginFlags tmp = LoginFlags.NONE;
				if (!string.IsNullOrWhiteSpace(value)) {
					// Tokens are space-separated "KEY:value:extra"; "OPTRISK:5:A|B" gives key
					// OPTRISK, taskNum 5 and otherData "A|B".
					string[] flagTokens = value.Split(' ');

					foreach (string token in flagTokens) {
						string rawValue = token.SubstringAfter(":");
						string keyName = token.SubstringBefore(":");
						string otherData = null;
						//Check for double colons for multiple config values
						if ((rawValue ?? "").Contains(':')) {
							// Only the first extra colon splits, so anything after it, colons
							// included, stays in otherData.
							otherData = rawValue.SubstringAfter(":");
							rawValue = rawValue.SubstringBefore(":");
						}
						// A non-numeric value gives 0, the same as no restriction value.
						int taskNum = rawValue != null ? rawValue.TryParse(0) : 0;
						// A key that doesn't map to a LoginFlags value comes back null and the
						// token is ignored.
						Object objectVal = EnumUtil.GetStringEnum(typeof(LoginFlags), keyName);
						if (objectVal != null) {
							tmp |= (LoginFlags)objectVal;
							switch ((LoginFlags)objectVal) {
								case LoginFlags.RESTRICT_Charts:
									RESTRICT_Charts = taskNum;
									break;
								case LoginFlags.CHARTFEATURES:
									RESTRICT_Indicators = taskNum;
									break;
								case LoginFlags.RESTRICT_CANDLEPATTERNS:
									RESTRICT_CandlePatterns = taskNum;
									break;
								case LoginFlags.RESTRICT_L2:
									RESTRICT_LevelII = taskNum;
									break;
								case LoginFlags.RESTRICT_Alerts:
									RESTRICT_Alerts = taskNum;
									break;
								case LoginFlags.ExpireMTPortfolios:
									RESTRICT_Portfolios = taskNum;
									break;
								case LoginFlags.RESTRICT_TradingAccounts:
									RESTRICT_TradingAccounts = taskNum;
									break;
								case LoginFlags.RESTRICT_SymbolsInPorts:
									RESTRICT_SymbolsInPorts = taskNum;
									break;
								case LoginFlags.RESTRICT_DaysOnCharts:
									RESTRICT_DaysOnCharts = taskNum;
									break;
								case LoginFlags.OPTRISK:
									RESTRICT_OptRisk = taskNum;
									RESTRICT_OptRiskSymbols = otherData;
									break;
								case LoginFlags.DOM:
									RESTRICT_DOM = taskNum;
									RESTRICT_DOMSymbols = otherData;
									break;
								case LoginFlags.RESTRICT_Sites:
									RESTRICT_Sites = rawValue;
									// The site list is always kept, but the bit is dropped unless
									// the list contains "|DEFAULT|": "|A|B|" clears it,
									// "|DEFAULT|A|" keeps it.
									if (!string.IsNullOrWhiteSpace(rawValue) && !rawValue.Contains("|DEFAULT|"))
										tmp &= ~LoginFlags.RESTRICT_Sites;
									break;
								case LoginFlags.AUTHIND:
									AUTHIND_IDs = rawValue;
									// A single ID gets wrapped in pipes, "12" becoming "|12|"; a
									// value that already has pipes is kept as is.
									if (!string.IsNullOrWhiteSpace(AUTHIND_IDs) && !AUTHIND_IDs.Contains("|"))
										AUTHIND_IDs = "|" + AUTHIND_IDs + "|";
									break;
								// A blank value keeps the bit but leaves no suffix, so
								// APIPermittedTYPE returns null.
								case LoginFlags.API_SERV:
									//if NONE passed dont authorize any api permissions
									if (string.IsNullOrWhiteSpace(rawValue)) _accountLoginAPISuffix = null;
									else _accountLoginAPISuffix = rawValue;
									break;

								// Defaults to TAIL20_AUTLOAD. A value is cut at "ONETIME" and
								// parsed as a LOGSEND_Type, keeping the default when it doesn't
								// parse.
								case LoginFlags.COLLECT_LOGS: //status:true|status:...:false
									this._reqLogSendType = LOGSEND_Type.TAIL20_AUTLOAD;
									if (!string.IsNullOrWhiteSpace(rawValue)) {
										_reqLogSendType = rawValue.SubstringBefore("ONETIME").GetStringEnum(_reqLogSendType, true);
										// TRAILING becomes the lasting auto-upload setting instead
										// of a one-shot request, so nothing is sent after login.
										if (_reqLogSendType == LOGSEND_Type.TRAILING) {
											
											MTSettings.LogBackupsAutoUpload = _reqLogSendType;
											_reqLogSendType = LOGSEND_Type.NONE;
										} 

									}
									break;
							}
						}
					}
				}

				// Plan bits come after the tokens, so premium or PROPLAN always adds the chart
				// bits and the hotkey and saved-order bits and clears RESTRICT_Sites, whatever the
				// tokens said.
				if (TORREREN_SharedData.IsHLPremium) tmp |= LoginFlags.FULLSUB;
				if ((tmp & (LoginFlags.FULLSUB | LoginFlags.PROPLAN)) != 0) {
					tmp |= LoginFlags.CHART_30MIN | LoginFlags.CHART_1HOUR | LoginFlags.CHART_4HOUR;
					tmp &= ~LoginFlags.RESTRICT_Sites;
					tmp |= LoginFlags.NORESTRICT_HOTKEYS | LoginFlags.NORESTRICT_SAVORD;
				}
				// Built in tmp and assigned once, so Flags changes in one step rather than bit by
				// bit.
				_accountLoginFlags = tmp;

				// Pushes the API suffix to ScriptPrompt on every flag change.
				ScriptPrompt.APIPermittedTYPE = APIPermittedTYPE;
			}
		}
		/// <summary>
		/// Dev environments only; the bits are ORed into Flags without touching FlagsRaw, so
		/// FlagsCrypt and Save don't include them, and the next SetFlags drops them.
		/// </summary>
		internal void AddFlags(LoginFlags value) {
			if (!MTSettings.IsDevEnvironment) return;
			_accountLoginFlags |= value;
		}
		/// <summary>
		/// Encrypts the raw flag string with the password as key, and only when an AEK is also
		/// present.
		/// </summary>
		public string FlagsCrypt {
			get {
				string ret = null;
				lock (accountLock) {
					if (CryptoObj != null && !string.IsNullOrEmpty(_accountEncryptionKey) && !string.IsNullOrEmpty(_password)) {
						try {
							ICrypto crypt = (ICrypto)CryptoObj.Clone();
							crypt.CryptKey = this._password;
							ret = crypt.EncryptStr2Str(_accountLoginFlagsRaw);
						} catch (Exception) { }
					}
				}
				return ret;
			}
			// Decrypts and reapplies through SetFlags; a failure leaves the current flags
			// unchanged.
			set {
				lock (accountLock) {
					if (CryptoObj != null && !string.IsNullOrEmpty(_password)) {
						try {
							ICrypto crypt = (ICrypto)CryptoObj.Clone();
							crypt.CryptKey = this._password;
							string dec = crypt.DecryptStr2Str(value);
							SetFlags(dec);
						} catch (Exception) { }
					}
				}
			}
		}
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_Charts { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_Indicators { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_LevelII { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_Alerts { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_Portfolios { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_TradingAccounts { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_SymbolsInPorts { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_DaysOnCharts { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_OptRisk { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public string RESTRICT_OptRiskSymbols { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_CandlePatterns { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public int RESTRICT_DOM { get; private set; }
		[XmlIgnore]
		[JsonIgnore]
		public string RESTRICT_DOMSymbols { get; private set; }

		public string RESTRICT_Sites { get; private set; }

		public string AUTHIND_IDs { get; private set; }
		private string _accountLoginAPISuffix = null;

		/// <summary>
		/// Read only when SystemSettings loads for the first time; GetSection receives its inverse,
		/// so changing it later has no effect.
		/// </summary>
		public bool SaveClear {
			get { return _saveClear; }
			set { _saveClear = value; }
		}


		#endregion Crypt

		private UserSysSettings _systemSettings = null;

		/// <summary>
		/// Loaded once per instance from the per-user roaming config section "UserSystemSettings"
		/// and cached in _systemSettings after that.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public UserSysSettings SystemSettings {
			get {
				lock (accountLock) {
					if (_systemSettings == null) {
						SysConfig sysConfig = new SysConfig(System.Configuration.ConfigurationUserLevel.PerUserRoaming);
						_systemSettings = sysConfig.GetSection<UserSysSettings>("UserSystemSettings", !SaveClear);
					}
					return _systemSettings;
				}
			}
		}
		#endregion Encryption
	}
}
