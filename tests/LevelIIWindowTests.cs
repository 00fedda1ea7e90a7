using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.Stubs;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The Level II window as the layout opens it, its streamer behind the login and fed by a
	/// MarketServerStub replaying the CSVs below.
	/// </summary>
	[Collection("App")]
	public class LevelIIWindowTests : IDisposable
	{
		private const string Quotes = @"symbol,time,price,size,bid,ask,bidsize,asksize
AAPL,2024-03-01T14:30:00.000Z,190.10,100,190.05,190.15,300,200
MSFT,2024-03-01T14:30:00.010Z,410.20,50,410.10,410.30,100,100
";
		/// <summary>
		/// The book at the start (sent on subscribing, by participant), then two levels streamed
		/// 3 s later in this order, then an imbalance.
		/// </summary>
		private const string Depth = @"symbol,time,side,price,size,mmid
AAPL,2024-03-01T14:30:00.000Z,B,190.05,300,NSDQ
AAPL,2024-03-01T14:30:00.000Z,B,190.05,500,ARCA
AAPL,2024-03-01T14:30:00.000Z,B,190.05,50,EDGX
AAPL,2024-03-01T14:30:00.000Z,A,190.15,200,NSDQ
AAPL,2024-03-01T14:30:00.000Z,A,190.20,900,NYSE
AAPL,2024-03-01T14:30:03.000Z,B,189.95,200,ZZZZ
AAPL,2024-03-01T14:30:03.000Z,B,189.95,600,AAAA
AAPL,2024-03-01T14:30:03.500Z,I,190.12,-25000,NYSE
";
		private readonly AppFixture _fx;
		private readonly MarketServerStub _market;

		public LevelIIWindowTests(AppFixture fixture)
		{
			_fx = fixture;
			MTSettings.CurrentApp = _fx.App;
			Directory.CreateDirectory(_fx.Root);
			string quotes = Path.Combine(_fx.Root, "l2quotes.csv"), depth = Path.Combine(_fx.Root, "l2depth.csv");
			File.WriteAllText(quotes, Quotes);
			File.WriteAllText(depth, Depth);
			_market = new MarketServerStub(new Uri(_fx.FeedURL).Port, quotes, depth);
			_market.Start();
			// The site's streamer as a successful login leaves it.
			AppFixture.Call(_fx.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test").StreamerScript, "LoginAccepted", (string)null);
		}

		public void Dispose()
		{
			foreach (var window in Application.OpenForms.OfType<LevelIIWindow>().ToArray()) window.Close();
			_fx.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test").Dispose();
			_market.Stop();
		}

		private LevelIIWindow Open(MTLayoutLevelII layout = null) =>
			(LevelIIWindow)_fx.App.OpenContentWindow(layout ?? new MTLayoutLevelII { Symbol = "AAPL", StreamerID = "TORREREN" });

		private static T F<T>(object target, string name) => AppFixture.Field<T>(target, name);

		private static bool Pump(Func<bool> until, int ms = 8000)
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
		/// The grid's rows: each side's cells of the columns named, joined by spaces.
		/// </summary>
		private static string[] Side(LevelIIWindow w, string side, params string[] cols)
		{
			var grid = F<BaseGrid>(w, "Grid");
			return Enumerable.Range(grid.Rows.Fixed, grid.Rows.Count - grid.Rows.Fixed)
				.Select(r => string.Join(" ", cols.Select(c => grid[r, grid.Cols[side + "_" + c].Index])).Trim()).Where(t => t.Length > 0).ToArray();
		}

		[Fact]
		public void GridShowsTheDepthInL2DataSortOrderAndFollowsItsChanges()
		{
			var w = Open();
			Assert.True(Pump(() => Side(w, "B", "MMID").Length == 3), string.Join("|", _market.Requests));
			Assert.Contains("SUB AAPL L1", _market.Requests);
			Assert.Contains("SUB AAPL L2", _market.Requests);
			Assert.Equal(new[] { "ARCA 190.05 500", "EDGX 190.05 50", "NSDQ 190.05 300" }, Side(w, "B", "MMID", "PRICE", "SIZE"));
			Assert.Equal(new[] { "NSDQ 190.15 200", "NYSE 190.2 900" }.Select(s => s.Replace("190.2", "190.20")), Side(w, "A", "MMID", "PRICE", "SIZE"));
			Assert.True(Pump(() => F<Label>(w, "labelValLast").Text == "190.10"));

			// The levels streamed later keep their order at a price; by size the larger comes first.
			Assert.True(Pump(() => Side(w, "B", "MMID").Length == 5));
			Assert.Equal(new[] { "ARCA", "EDGX", "NSDQ", "ZZZZ", "AAAA" }, Side(w, "B", "MMID"));
			w.L2DataSort = L2Sort.PriceSize;
			AppFixture.Call(w, "ribBtTEST_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "ARCA", "NSDQ", "EDGX", "AAAA", "ZZZZ" }, Side(w, "B", "MMID"));
			w.L2DataSort = L2Sort.PriceMMID;
			AppFixture.Call(w, "ribBtTEST_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "ARCA", "EDGX", "NSDQ", "AAAA", "ZZZZ" }, Side(w, "B", "MMID"));
		}
	}
}
