using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// One action of a hotkey in the editor ("Order", "Cancel", "Flatten" ...): its fields in a tree,
	/// and whether it is disabled.
	/// </summary>
	public class CommandPanel : HotkeySection
	{
		public readonly TreeView Tree = new TreeView { BorderStyle = BorderStyle.None, LabelEdit = true, ShowNodeToolTips = true, Top = 22 };
		public readonly CheckBox cbDisable = new CheckBox { Dock = DockStyle.Right, Width = 70, Text = "Disable" };

		public CommandPanel()
		{
			Controls.Add(Tree);
			panTop.Controls.Add(cbDisable);
			cbDisable.CheckedChanged += (s, e) => CaptionClosed = "Action: " + Action + (cbDisable.Checked ? " (Disabled)" : "");
		}

		/// <summary>
		/// The kind of the action (the name of its object: Order, Cancel, Flatten ...).
		/// </summary>
		public string Action { get; set; }

		/// <summary>
		/// Shows the action section of a hotkey's "Command"; the editor checks the fields again
		/// when one is edited.
		/// </summary>
		public void Populate(HotkeyEditor editor, JObject section)
		{
			cbDisable.Checked = (bool?)section["Disabled"] == true;
			var fields = (JObject)section.DeepClone();
			fields.Remove("Disabled");
			HotkeyEditorTrees.FillFromJSON_Vars(Tree, fields, "Action");
			Tree.ExpandAll();
			Tree.Size = new Size(Width, Tree.GetNodeCount(true) * Tree.ItemHeight + 3);
			OpenedHeight = Tree.Height;
			btRemoveVars.Visible = btRemoveVars.Tag as string != "DONT";
			Tree.AfterLabelEdit += (s, e) => editor.NodesChanged();
		}

		/// <summary>
		/// The action section as the tree now shows it.
		/// </summary>
		public JObject GetJSON()
		{
			var json = new JObject();
			foreach (TreeNode node in Tree.Nodes)
				HotkeyEditorTrees.MakeJSON_Vars(node, json);
			if (cbDisable.Checked) json["Disabled"] = true;
			return json;
		}
	}
}
