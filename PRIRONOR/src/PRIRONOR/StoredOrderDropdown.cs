using System;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The Hot Buttons menu: New, then each Hot Button (MTSettings.Hotkeys.ActiveKeys) with what
	/// can be done with it.
	/// </summary>
	public static class StoredOrderDropdown
	{
		/// <summary>
		/// Drops the menu down at the mouse over the owner; the choice is given to chosen, with
		/// DialogResult.OK and the Hot Button's ID.
		/// </summary>
		public static ContextMenuStrip ShowStoredOrders(Control owner, Action<DialogResult, StoredOrderDropdownActions, string> chosen)
		{
			var menu = new MTThemedContextMenu();
			menu.Items.Add("New Hot Button from the Ticket", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.New, null));
			menu.Items.Add(new ToolStripSeparator());
			foreach (MTHotkeyRec key in MTSettings.Hotkeys.ActiveKeys)
			{
				string id = key.UniqueID;
				var item = new ToolStripMenuItem(key.ShortDesc ?? id);
				item.DropDownItems.Add("Put in Ticket", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Default, id));
				item.DropDownItems.Add("Put in Ticket to Send", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Drop, id));
				item.DropDownItems.Add("Send", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Send, id));
				item.DropDownItems.Add("Save the Ticket as It", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Save, id));
				item.DropDownItems.Add("Edit...", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Edit, id));
				item.DropDownItems.Add("Delete", null, (s, e) => chosen(DialogResult.OK, StoredOrderDropdownActions.Delete, id));
				menu.Items.Add(item);
			}
			menu.Show(owner, owner.PointToClient(Control.MousePosition));
			return menu;
		}
	}
}
