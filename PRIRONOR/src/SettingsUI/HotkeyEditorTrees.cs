using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.Trading;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// A hotkey's JSON as the editor's trees show it, and back. A value is a line "name = expression"
	/// (VAR); "IF condition": {"THEN": {...}, "ELSE": {...}} is an IF node holding the condition
	/// (COND), THEN and ELSE; the items of "Legs" are the legs LEG0, LEG1 ...; any other object is a
	/// node named for it, tagged with its name in capitals (ORDER, FLATTEN).
	/// </summary>
	public static class HotkeyEditorTrees
	{
		/// <summary>
		/// Shows the JSON in the tree, which is named caption; THEN and ELSE are left untagged.
		/// </summary>
		public static void FillFromJSON_Vars(TreeView tree, JObject vars, string caption)
		{
			tree.AccessibleName = caption;
			tree.Nodes.Clear();
			AddNodes(tree.Nodes, vars);
		}

		private static void AddNodes(TreeNodeCollection nodes, JObject json)
		{
			foreach (JProperty p in json.Properties())
			{
				if (p.Value is JObject o && p.Name.StartsWith("IF "))
				{
					TreeNode ifNode = nodes.Add("IF");
					ifNode.Tag = new HotkeyNodeTag("IF");
					ifNode.Nodes.Add(new TreeNode(p.Name.Substring(3)) { Tag = new HotkeyNodeTag("COND") });
					foreach (string branch in new[] { "THEN", "ELSE" })
						if (o[branch] is JObject b)
							AddNodes(ifNode.Nodes.Add(branch).Nodes, b);
				}
				else if (p.Value is JArray legs && p.Name == "Legs")
				{
					for (int i = 0; i < legs.Count; i++)
					{
						TreeNode leg = nodes.Add("Leg " + (i + 1));
						leg.Tag = new HotkeyNodeTag("LEG" + i);
						if (legs[i] is JObject l) AddNodes(leg.Nodes, l);
					}
				}
				else if (p.Value is JObject child)
				{
					TreeNode node = nodes.Add(p.Name);
					node.Tag = new HotkeyNodeTag(p.Name.ToUpperInvariant());
					AddNodes(node.Nodes, child);
				}
				else
					nodes.Add(new TreeNode(p.Name + " = " + p.Value) { Tag = new HotkeyNodeTag("VAR") });
			}
		}

		/// <summary>
		/// Adds what the node shows to the JSON: the reverse of FillFromJSON_Vars.
		/// </summary>
		public static void MakeJSON_Vars(TreeNode node, JObject json)
		{
			string tag = (node.Tag as HotkeyNodeTag)?.Tag;
			if (tag == "VAR")
				json[HotkeyRun.GetVarName(node.Text, true)] = HotkeyRun.GetExpression(node.Text);
			else if (tag == "IF")
			{
				var branches = new JObject();
				foreach (TreeNode branch in node.Nodes)
					if (branch.Text == "THEN" || branch.Text == "ELSE")
						branches[branch.Text] = MakeObject(branch);
				json["IF " + node.Nodes[0].Text] = branches;
			}
			else if (tag != null && tag.StartsWith("LEG"))
			{
				if (!(json["Legs"] is JArray legs)) json["Legs"] = legs = new JArray();
				legs.Add(MakeObject(node));
			}
			else
				json[node.Text] = MakeObject(node);
		}

		private static JObject MakeObject(TreeNode node)
		{
			var json = new JObject();
			foreach (TreeNode child in node.Nodes)
				MakeJSON_Vars(child, json);
			return json;
		}
	}
}
