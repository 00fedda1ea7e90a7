using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The Hot Buttons: a button for each saved order (MTSettings.Hotkeys.ActiveKeys), which runs
	/// it in the window; buy orders in green, sell orders in red.
	/// </summary>
	public class TradeSavedOrdersPanel : UserControl
	{
		private readonly FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };

		public TradeSavedOrdersPanel()
		{
			Height = 28;
			Controls.Add(flow);
			MTSettings.Hotkeys.ActiveKeysChanged += Hotkeys_ActiveKeysChanged;
			Disposed += (s, e) => MTSettings.Hotkeys.ActiveKeysChanged -= Hotkeys_ActiveKeysChanged;
			UpdateButtons();
		}

		/// <summary>
		/// Runs a Hot Button in the window.
		/// </summary>
		public Action<MTHotkeyRec> RunSavedOrder { get; set; }

		private void Hotkeys_ActiveKeysChanged(object sender, EventArgs e)
		{
			if (IsHandleCreated) BeginInvoke((MethodInvoker)UpdateButtons);
		}

		/// <summary>
		/// A button for each Hot Button, named as it is.
		/// </summary>
		public void UpdateButtons()
		{
			flow.Controls.Clear();
			foreach (MTHotkeyRec key in MTSettings.Hotkeys.ActiveKeys)
			{
				var button = new Button { Text = key.ShortDesc ?? key.UniqueID, AutoSize = true, FlatStyle = FlatStyle.Flat, Tag = key };
				button.Click += (s, e) => RunSavedOrder?.Invoke((MTHotkeyRec)((Control)s).Tag);
				flow.Controls.Add(button);
			}
			UpdateButtonColors();
		}

		/// <summary>
		/// Each button in the colour of its order's side.
		/// </summary>
		public void UpdateButtonColors()
		{
			foreach (Button button in flow.Controls.OfType<Button>())
			{
				var order = (((MTHotkeyRec)button.Tag).JSON?["Command"] as JArray)?.Select(c => c["Order"]).OfType<JObject>().FirstOrDefault();
				bool sell = "Sell".Equals((string)order?["Legs"]?.FirstOrDefault()?["Action"], StringComparison.OrdinalIgnoreCase);
				button.BackColor = sell ? Color.Firebrick : Color.SeaGreen;
				button.ForeColor = Color.White;
			}
		}
	}
}
