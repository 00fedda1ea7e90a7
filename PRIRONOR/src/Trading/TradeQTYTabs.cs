using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// Quantity tabs: a click puts the tab's quantity in the ticket; the last tab shows the
	/// position, in the long or short colours.
	/// </summary>
	public class TradeQTYTabs : UserControl
	{
		public static Color POS_LongForeColor = Color.White;
		public static Color POS_LongBackColor = Color.SeaGreen;
		public static Color POS_ShortForeColor = Color.White;
		public static Color POS_ShortBackColor = Color.Firebrick;

		/// <summary>
		/// The quantities of the tabs.
		/// </summary>
		public static readonly decimal[] Quantities = { 100, 200, 500, 1000, 2500 };

		private readonly FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };

		public TradeQTYTabs()
		{
			Height = 26;
			Controls.Add(flow);
		}

		/// <summary>
		/// The ticket the tabs set the quantity of.
		/// </summary>
		public TradeTicketBaseUC Ticket { get; set; }

		/// <summary>
		/// The window's position in its symbol (negative when short).
		/// </summary>
		public double Position { get; set; }

		/// <summary>
		/// Shows the tabs again, with the position; all makes the quantity tabs again too.
		/// </summary>
		public void UpdateTabs(bool all)
		{
			if (all || flow.Controls.Count == 0)
			{
				flow.Controls.Clear();
				foreach (decimal quantity in Quantities)
				{
					var tab = new Button { Text = quantity.ToString("#,##0", CultureInfo.CurrentCulture), AutoSize = true, FlatStyle = FlatStyle.Flat, Tag = quantity };
					tab.Click += (s, e) => { if (Ticket != null) Ticket.Quantity = (decimal)((Control)s).Tag; };
					flow.Controls.Add(tab);
				}
				flow.Controls.Add(new Label { Name = "position", AutoSize = true, Padding = new Padding(4), Margin = new Padding(6, 3, 3, 3) });
			}
			Control position = flow.Controls["position"];
			position.Text = "Pos " + Position.ToString("#,##0", CultureInfo.CurrentCulture);
			position.ForeColor = Position < 0 ? POS_ShortForeColor : POS_LongForeColor;
			position.BackColor = Position < 0 ? POS_ShortBackColor : POS_LongBackColor;
		}
	}
}
