using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using PRIRONOR.Stubs;
using PRIRONOR.Trading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The App created as Program creates it, with its data in a temporary folder, the sign-in
	/// stand-in and the log receiver on local ports, and an account as a successful login leaves it.
	/// </summary>
	public class AppFixture : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "PRIRONOR.Tests." + Guid.NewGuid().ToString("N"));
		public readonly AuthServerStub Auth;
		public readonly LogReceiverStub Receiver;
		public readonly App App;
		public readonly string AuthURL = $"http://127.0.0.1:{FreePort()}/";
		public readonly string ReceiverURL = $"http://127.0.0.1:{FreePort()}/";
		/// <summary>
		/// Where the streamers look for the market-data server; tests start a MarketServerStub there.
		/// </summary>
		public readonly string FeedURL = $"tcp://127.0.0.1:{FreePort()}/";

		public AppFixture()
		{
			MTSettings.UserLocalDataPath = Path.Combine(Root, "local");
			MTSettings.UserRoamingDataPath = Path.Combine(Root, "roaming");
			MTSettings.AppDataPath = Path.Combine(Root, "app");
			MTSettings.DocumentsPath = Path.Combine(Root, "documents");
			Auth = new AuthServerStub(AuthURL);
			Auth.Start();
			Receiver = new LogReceiverStub(ReceiverURL, Path.Combine(Root, "received"));
			Receiver.Start();
			App = new App(new[] { "/AUTHAPI=" + AuthURL, "/SHAREURL=" + ReceiverURL, "/FEEDURL=" + FeedURL });
			MTSettings.CurrentApp = App;
			App.Start();
			LogIn();
		}

		/// <summary>
		/// Sets the account as AppAccountSettingsClass.Prompt leaves it after a successful login.
		/// </summary>
		public AppAccountSettingsClass LogIn(string username = "joe@example.com", string flags = null)
		{
			var account = new AppAccountSettingsClass { Username = username, Password = "secret1", AEK = "AEK-FROM-SERVER" };
			Call(account, "SetFlags", flags);
			MTSettings.AppAccount = account;
			MTSettings.AccountCryptObj.CryptKey = account.AEK;
			return account;
		}

		/// <summary>
		/// Calls a private or internal method, as the program's own code does.
		/// </summary>
		public static object Call(object target, string method, params object[] args)
		{
			var type = target as Type ?? target.GetType();
			try
			{
				return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target is Type ? null : target, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		public static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			Auth.Stop();
			Receiver.Stop();
			App.SDATA.Close();
			App.SNEWS.Close();
		}

		/// <summary>
		/// Runs the window messages until the condition holds or ms have passed; whether it holds.
		/// </summary>
		public static bool Pump(Func<bool> until, int ms = 10000)
		{
			var watch = Stopwatch.StartNew();
			while (!until() && watch.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return until();
		}

		/// <summary>
		/// The text of the window's error toast; null while it is hidden.
		/// </summary>
		public static string Toast(MTContentWindow window)
		{
			var popup = Field<Form>(window.ErrorToolTip, "_popup");
			return popup?.Visible == true ? (string)popup.GetType().GetProperty("PlainText").GetValue(popup) : null;
		}

		/// <summary>
		/// The trading streamer of the broker's account ACC1 (a MarketServerStub on FeedURL) as a
		/// successful login leaves it, once the trade manager has it for ALARICL:ACC1.
		/// </summary>
		public Streamer.Streamer StartTradeStreamer()
		{
			var login = new TradeSettingsUser { NodeID = "ALARICL", SiteID = "ALARICL", Username = "joe@example.com", Password = "secret1" };
			var streamer = App.StreamSys.GetTradeStreamer(login, null, false, false);
			streamer.UpdateTradeSiteInfo(login);
			Call(streamer.StreamerScript, "LoginAccepted", (string)null);
			streamer.Start(false);
			Assert.True(Pump(() => MTTradeManager.Current.GetTradeStreamer("ALARICL:ACC1", false, false) == streamer));
			return streamer;
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
