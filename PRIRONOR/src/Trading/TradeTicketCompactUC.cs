using System;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The trade ticket of a narrow window: its fields wrap into rows, and the ticket (with the
	/// panel it is in) takes the height of its rows.
	/// </summary>
	public class TradeTicketCompactUC : TradeTicketBaseUC
	{
		/// <summary>
		/// Takes the height of the rows its fields wrap into at its width.
		/// </summary>
		public void ForceResize()
		{
			flow.PerformLayout();
			int height = flow.GetPreferredSize(new System.Drawing.Size(Math.Max(1, Width), 0)).Height;
			if (Dock == System.Windows.Forms.DockStyle.Fill && Parent != null) Parent.Height = height;
			else Height = height;
		}
	}
}
