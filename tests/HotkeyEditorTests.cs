/*
 * Drives the hotkey editor through reflection on its non-public members and checks how it turns a
 * hotkey's JSON into tree nodes, marks bad names and expressions, and stores edits. Each test puts
 * hotkeys in the shared MTSettings.Hotkeys set and opens them from the settings window's hotkeys
 * page with Open. It reads nodes, tags and controls on the editor's own thread through On. Dispose
 * closes every editor a test opened, empties the set and closes the settings window, so each test
 * in the "App" collection starts from an empty set. The last test checks the mouse wheel over the
 * hotkeys page's panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The hotkey editor as CreateInThread opens it (from the settings window's hotkeys page), and
	/// the settings window's input panel.
	/// </summary>
	[Collection("App")]
	public class HotkeyEditorTests : IDisposable
	{
		/// <summary>
		/// Vars holds a plain variable and an IF block whose THEN defines qty. The one OTO order
		/// has two legs that both take qty as their quantity, so an edit to one leg can be told
		/// apart from the other.
		/// </summary>
		private const string KeyJSON = @"{""Vars"": {""off"": ""0.05"", ""IF Pos > 0"": {""THEN"": {""qty"": ""Pos""}}},
			""Command"": [{""Order"": {""Account"": ""default"", ""Symbol"": ""default"", ""ConditionalType"": ""OTO"", ""Legs"": [
				{""Action"": ""Buy"", ""Quantity"": ""qty"", ""LimitPrice"": ""Bid + off"", ""TIF"": ""Day""},
				{""Action"": ""Sell"", ""Quantity"": ""qty"", ""LimitPrice"": ""+0.50"", ""TIF"": ""Day""}]}}]}";

		/// <summary>
		/// Every editor a test opens, so Dispose can close the ones still open.
		/// </summary>
		private readonly List<HotkeyEditor> _editors = new List<HotkeyEditor>();

		public HotkeyEditorTests(AppFixture fixture)
		{
			// As the login does.
			MTSettings.Hotkeys.Load(HotkeysSet.UserFileName);
		}

		public void Dispose()
		{
			foreach (HotkeyEditor editor in _editors)
				if (!editor.IsClosed) editor.Invoke((Action)editor.Close);
			// ToArray copies the items first, because Remove changes the collection being
			// enumerated.
			foreach (MTHotkeyRec key in MTSettings.Hotkeys.Items.ToArray()) MTSettings.Hotkeys.Remove(key.UniqueID);
			// ShowSettingsWindow returns the window, which is closed so it does not stay open into
			// the next test.
			if (MTSettings.IsSettingsWindowOpen) MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys)).Close();
		}

		private static SettingsTradingHotkeys HotkeysPage() => (SettingsTradingHotkeys)MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys)).Page;

		/// <summary>
		/// Stores the hotkey and opens it from the settings window's hotkeys page; returns once the
		/// editor has loaded it.
		/// </summary>
		private HotkeyEditor Open(string json, string id = "k1", params MTHotkeyRec[] others)
		{
			// The other keys go in first, so they are present when the editor checks the new key
			// against them (GLOBALVARS, for example).
			foreach (MTHotkeyRec other in others) MTSettings.Hotkeys.AddItem(other);
			MTSettings.Hotkeys.AddItem(new MTHotkeyRec { UniqueID = id, ShortDesc = "Buy the bid", JSON = JObject.Parse(json) });
			// EditHotkey is private, so it is called by reflection with the id, and it returns the
			// editor it opened.
			var editor = (HotkeyEditor)AppFixture.Call(HotkeysPage(), "EditHotkey", id);
			_editors.Add(editor);
			return editor;
		}

		/// <summary>
		/// Controls belong to the editor's thread, so every read or change of them goes through
		/// here and returns the work's result.
		/// </summary>
		private static T On<T>(HotkeyEditor editor, Func<T> work) => (T)editor.Invoke(work);

		/// <summary>
		/// Flattens a tree in the order Traverse visits it. A panel of -1 reads the Vars tree; any
		/// other value reads the tree of that command panel, one panel for each entry of the
		/// "Command" array in order.
		/// </summary>
		private static List<TreeNode> Nodes(HotkeyEditor editor, int panel = -1) => On(editor, () =>
		{
			var nodes = new List<TreeNode>();
			TreeView tree = panel < 0 ? AppFixture.Field<TreeView>(editor, "Tree") : AppFixture.Field<List<CommandPanel>>(editor, "_commandSections")[panel].Tree;
			AppFixture.Call(editor, "Traverse", tree.Nodes, nodes);
			return nodes;
		});

		/// <summary>
		/// First throws when no node has exactly that text, and that fails the test.
		/// </summary>
		private static HotkeyNodeTag Tag(HotkeyEditor editor, string text, int panel = -1) => (HotkeyNodeTag)Nodes(editor, panel).First(n => n.Text == text).Tag;

		private static bool IsGlobalVars(HotkeyEditor editor) => (bool)typeof(HotkeyEditor).GetProperty("IsGlobalVars", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(editor);

		private static string Status(HotkeyEditor editor) => On(editor, () => AppFixture.Field<Label>(editor, "lbStatus").Text);

		[Fact]
		public void EditorShowsTheHotkeyAndSaveStoresTheEditedOne()
		{
			HotkeyEditor editor = Open(KeyJSON);
			// The key "IF Pos > 0" becomes an IF node followed by its condition node, and the THEN
			// node's variables come after it.
			Assert.Equal(new[] { "off = 0.05", "IF", "Pos > 0", "THEN", "qty = Pos" }, Nodes(editor).Select(n => n.Text));
			Assert.Equal("COND", Tag(editor, "Pos > 0").Tag);
			Assert.True(Tag(editor, "THEN").AddPlus);
			List<TreeNode> order = Nodes(editor, 0);
			Assert.Equal(new[] { "Order", "Account = default", "Symbol = default", "ConditionalType = OTO", "Leg 1" }, order.Take(5).Select(n => n.Text));
			// Leg tags count from zero (LEG0, LEG1), while the text counts from one.
			Assert.Equal(new[] { "LEG0", "LEG1" }, order.Where(n => n.Text.StartsWith("Leg ")).Select(n => ((HotkeyNodeTag)n.Tag).Tag));
			Assert.All(Nodes(editor).Concat(order), n => Assert.True(((HotkeyNodeTag)n.Tag).NameError == null && ((HotkeyNodeTag)n.Tag).ValueError == null, n.Text));
			// GetJSONForVars rebuilds the Vars object from the tree, and it has to match the
			// original exactly.
			Assert.True(JToken.DeepEquals(JObject.Parse(KeyJSON)["Vars"], On(editor, () => (JObject)AppFixture.Call(editor, "GetJSONForVars"))));

			// Both legs read "Quantity = qty", so Last picks the second leg. Changing the node's
			// text is enough to change the value that gets saved.
			On(editor, () => order.Last(n => n.Text == "Quantity = qty").Text = "Quantity = 200");
			On(editor, () => AppFixture.Call(editor, "btSave_Click", null, EventArgs.Empty));
			Assert.True(editor.IsClosed);
			// The save reaches the file: a new set loaded from disk has 200 on the second leg, and
			// the first leg in memory still reads qty.
			var stored = new HotkeysSet();
			stored.Load(HotkeysSet.UserFileName);
			Assert.Equal("200", (string)stored.GetItem("k1").JSON["Command"][0]["Order"]["Legs"][1]["Quantity"]);
			Assert.Equal("qty", (string)MTSettings.Hotkeys.GetItem("k1").JSON["Command"][0]["Order"]["Legs"][0]["Quantity"]);
		}

		[Fact]
		public void VarsWithBadNamesOrExpressionsAreMarkedAndSaveIsOff()
		{
			var globals = new MTHotkeyRec { UniqueID = "GLOBALVARS", JSON = JObject.Parse(@"{""Vars"": {""limit"": ""5""}}") };
			// Each variable trips one check: a name that starts with a digit, an unfinished
			// expression, a division by zero (which is not flagged), a name that differs only in
			// case from the system's Bid, a name that differs only in case from the global
			// "limit", and an IF whose condition is a number.
			HotkeyEditor editor = Open(@"{""Vars"": {""1x"": ""1"", ""y"": ""1 +"", ""z"": ""1/(Pos-Pos)"", ""BID"": ""2"", ""Limit"": ""3"", ""IF Pos"": {""THEN"": {}}}}", "k1", globals);
			Assert.Equal("Invalid variable name 1x", Tag(editor, "1x = 1").NameError);
			Assert.StartsWith("Invalid expression: ", Tag(editor, "y = 1 +").ValueError);
			Assert.Null(Tag(editor, "z = 1/(Pos-Pos)").ValueError);
			Assert.Equal("Overrides system variable 'Bid'", Tag(editor, "BID = 2").NameError);
			// This message starts with "!", and its node is drawn in DarkOrange below.
			Assert.Equal("!Overrides global variable", Tag(editor, "Limit = 3").NameError);
			Assert.Equal("Condition has to be boolean instead of Decimal", Tag(editor, "Pos").ValueError);
			Assert.False(On(editor, () => AppFixture.Field<Button>(editor, "btSave").Enabled));
			// The status line puts the failing node's text in front of its first error.
			Assert.StartsWith("1x = 1: Invalid variable name", Status(editor));
			Assert.Equal(System.Drawing.Color.DarkOrange, Nodes(editor).First(n => n.Text == "Limit = 3").ForeColor);
			// Checked again without a reset, the evaluator keeps "bid" beside the system's "Bid".
			Assert.False(On(editor, () => editor.ValidateVarsNodeList("", Nodes(editor), false, true)));
		}

		[Fact]
		public void ActionFieldsAreCheckedForTheirKind()
		{
			// Replace turns each ' into an escaped quote, so a value such as 'GTC' reaches the
			// editor as the quoted string literal "GTC".
			HotkeyEditor editor = Open(@"{""Command"": [
				{""Order"": {""Symbol"": ""'AAPL,MSFT'"", ""Legs"": [{""TIF"": ""'GTC'"", ""Action"": ""'Hold'"", ""LimitPrice"": ""101.5""}, {""TIF"": ""Day_During""}, {""TIF"": ""'Day_' + 'During'""}]}},
				{""Flatten"": {""Symbol"": ""'AAPL,MSFT'""}},
				{""Order"": {""Symbol"": ""group: Red"", ""Legs"": [{""TIF"": ""default"", ""LimitPrice"": ""peg(bid, 0.05)""}]}},
				{""Order"": {""Symbol"": ""group: Magenta""}},
				{""ChartParameter"": {""Period"": ""5x"", ""Frequency"": ""5q""}},
				{""ChartParameter"": {""Period"": ""NoChange"", ""Frequency"": ""x""}}]}".Replace("'", "\\\""));
			// A quoted list of two symbols is refused in an Order, yet the same value passes in
			// the Flatten on panel 1.
			Assert.Equal("Invalid expression: Symbol is invalid", Tag(editor, "Symbol = \"AAPL,MSFT\"", 0).ValueError);
			Assert.Equal("Has to evaluate to a valid TIF condition", Tag(editor, "TIF = \"GTC\"", 0).ValueError);
			Assert.Equal("Has to evaluate to Buy, Sell or None", Tag(editor, "Action = \"Hold\"", 0).ValueError);
			Assert.StartsWith("Price fields should not usually be absolute numbers", Tag(editor, "LimitPrice = 101.5", 0).ValueError);
			// Day_During written bare and built by concatenation both pass, so TIF is judged by
			// the value it evaluates to.
			Assert.Null(Tag(editor, "TIF = Day_During", 0).ValueError);
			Assert.Null(Tag(editor, "TIF = \"Day_\" + \"During\"", 0).ValueError);
			Assert.Null(Tag(editor, "Symbol = \"AAPL,MSFT\"", 1).ValueError);
			Assert.True(Nodes(editor, 2).All(n => ((HotkeyNodeTag)n.Tag).ValueError == null));
			// "group: Red" sets HasColorSymbol, which is read from the auto-property's backing
			// field.
			Assert.True(AppFixture.Field<bool>(editor, "<HasColorSymbol>k__BackingField"));
			Assert.Equal("Invalid expression: Invalid group color magenta", Tag(editor, "Symbol = group: Magenta", 3).ValueError);
			Assert.Equal("Invalid Chart Period", Tag(editor, "Period = 5x", 4).ValueError);
			Assert.Equal("Unknown chart frequency unit 'q'", Tag(editor, "Frequency = 5q", 4).ValueError);
			Assert.Null(Tag(editor, "Period = NoChange", 5).ValueError);
			Assert.Equal("Invalid Chart Frequency", Tag(editor, "Frequency = x", 5).ValueError);
		}

		[Fact]
		public void GlobalHotkeysWarnOfFieldsLeftAtDefault()
		{
			// Account, Symbol and Quantity are all left at default. The status lists a warning for
			// each one and for TradeQty, but Save stays enabled.
			HotkeyEditor editor = Open(@"{""Command"": [{""Order"": {""Account"": ""default"", ""Symbol"": ""default"", ""Legs"": [{""Quantity"": ""default""}]}}, {""TradeQty"": {}}]}");
			string status = Status(editor);
			Assert.Contains("Order in a global hotkey: Symbol left at default", status);
			Assert.Contains("Order in a global hotkey: Account left at default", status);
			Assert.Contains("Order in a global hotkey: Order Quantity left at default", status);
			Assert.Contains("TradeQty in a global hotkey acts on the active window", status);
			Assert.True(On(editor, () => AppFixture.Field<Button>(editor, "btSave").Enabled));

			// Opened directly through CreateInThread with a copy of the same key, the editor shows
			// none of these warnings.
			var button = HotkeyEditor.CreateInThread(MTSettings.Hotkeys, MTSettings.Hotkeys.GetItem("k1").Copy(), null, (k, r) => k.UniqueID, false, null);
			_editors.Add(button);
			Assert.Equal("", Status(button));
		}

		[Fact]
		public void CheckForPegNormalisesTheOffsetOrRefusesTheExpression()
		{
			// Bid is set so that the expressions have something to evaluate against.
			var eval = new MTInterpreter();
			eval.SetBid(100);
			string[] good = { "peg(bid, -0.5*2)", " pegpct(ask,+0.5 )", "price+1" };
			// The four added expressions must be refused: a peg inside a larger sum, a peg on
			// last, an unknown offset variable and a boolean offset.
			foreach (string exp in good.Concat(new[] { "bid+peg(bid,1)", "peg(last, 1)", "peg(bid, x)", "peg(bid, true)" }))
			{
				string s = exp;
				// CheckForPeg returns whether the expression is accepted and rewrites it through
				// ref.
				Assert.Equal(good.Contains(exp), HotkeyEditor.CheckForPeg(eval, ref s));
				// The offset is replaced by its value, so -0.5*2 becomes -1 and +0.5 becomes 0.5.
				// The leading space stays, and "price+1" is left as it was. Replace ignores any
				// space after the comma.
				if (good.Contains(exp)) Assert.Equal(new[] { "peg(bid,-1)", " pegpct(ask,0.5)", "price+1" }[Array.IndexOf(good, exp)], s.Replace(", ", ","));
			}
		}

		[Fact]
		public void GlobalVarsCountTheirNamesAndOverrideNothing()
		{
			// "a" and "A" count as two names, so three are defined, and under the id GLOBALVARS
			// "a" overrides nothing.
			HotkeyEditor editor = Open(@"{""Vars"": {""a"": ""1"", ""A"": ""2"", ""b"": ""a""}}", "GLOBALVARS");
			Assert.True(IsGlobalVars(editor));
			Assert.Equal("Variables (3 defined)", On(editor, () => AppFixture.Field<HotkeySection>(editor, "sectionVars").CaptionClosed));
			Assert.Null(Tag(editor, "a = 1").NameError);
			// Any other id, such as k2, is not treated as global vars.
			Assert.False(IsGlobalVars(Open("{}", "k2")));
		}

		/// <summary>
		/// Counts WM_PARENTNOTIFY messages, so the test can check that the panel sends none outside
		/// the settings window.
		/// </summary>
		private class NotifyForm : Form
		{
			public int Notifies;

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == (int)Util.WinAPI.WM_.PARENTNOTIFY) Notifies++;
				base.WndProc(ref m);
			}
		}

		private static void Wheel(Control panel)
		{
			// The high word of wParam holds the wheel delta, so -120 << 16 is one notch rolled
			// toward the user, which scrolls down.
			var m = Message.Create(panel.Handle, (int)Util.WinAPI.WM_.MOUSEWHEEL, (IntPtr)(-120 << 16), IntPtr.Zero);
			// WndProc is protected, so it is called directly with the message instead of going
			// through the queue.
			AppFixture.Call(panel, "WndProc", m);
		}

		[Fact]
		public void WheelOverTheHotkeysPanelTellsTheSettingsWindowAndScrolls()
		{
			// Sixty hotkeys make the panel's content taller than the panel, so it has room to
			// scroll.
			for (int i = 0; i < 60; i++) MTSettings.Hotkeys.AddItem(new MTHotkeyRec { ShortDesc = "Hotkey " + i });
			SettingsTradingHotkeys page = HotkeysPage();
			var combo = new ComboBox { Items = { "a", "b" } };
			page.Controls.Add(combo);
			page.FindForm().Refresh();
			// The combo is dropped down so the test can check that a wheel over the panel closes
			// it.
			combo.DroppedDown = true;
			var panel = AppFixture.Field<ScrollableControl>(page, "panel");
			Assert.True(combo.DroppedDown);
			Wheel(panel);
			// Lets the messages the wheel caused be handled before the asserts.
			Application.DoEvents();
			Assert.False(combo.DroppedDown);
			Assert.True(panel.VerticalScroll.Value > 0);

			var outside = new NotifyForm();
			// The nonPublic flag lets Activator build the same panel type even if its constructor
			// is not public.
			var other = (Control)Activator.CreateInstance(panel.GetType(), true);
			outside.Controls.Add(other);
			outside.Show();
			int notifies = outside.Notifies;
			Wheel(other);
			// An unchanged count shows that this panel, in a form other than the settings window,
			// sent its parent no notification.
			Assert.Equal(notifies, outside.Notifies);
			outside.Close();
		}
	}
}
