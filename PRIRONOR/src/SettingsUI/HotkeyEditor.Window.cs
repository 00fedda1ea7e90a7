using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using static PRIRONOR.Shared.LookupSymbols;

namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// The hotkey editor: a hotkey's variables as a tree and each of its actions in a panel, checked
    /// as they are edited; Save hands the edited hotkey to the method that keeps it.
    /// </summary>
    public partial class HotkeyEditor
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// The visual style the editors are drawn in.
        /// </summary>
        public static VisualStyle HotkeyEditorVisualStyle { get; set; } = VisualStyle.Office2016White;

        /// <summary>
        /// The names the expressions can use (values, globals and the user's variables).
        /// </summary>
        private List<SymbolItem> VarNames = new List<SymbolItem>();
        private MTInterpreter _varEvaluator;
        private readonly CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
        private readonly List<CommandPanel> _commandSections = new List<CommandPanel>();
        private readonly List<string> _warnings = new List<string>();
        private readonly SaveHotkeyMethod _saveMethod;
        private string _warningLabel;
        private string sCommand;
        private List<TreeNode> VarsNodeList = new List<TreeNode>();

        public HotkeyEditor(HotkeysSet hotkeys, MTHotkeyRec key, JObject globalVars, SaveHotkeyMethod saveMethod, bool isGlobal)
        {
            InitializeComponent();
            HotkeysBeingEdited = hotkeys;
            CurrentKey = key;
            _saveMethod = saveMethod;
            IsGlobal = isGlobal;
            // The global variables' own editor does not warn that they override themselves.
            GlobalVarsList = IsGlobalVars || globalVars == null ? new List<string>()
                : globalVars.Descendants().OfType<JProperty>().Where(p => p.Value is JValue).Select(p => p.Name).ToList();
            GlobalVarsListLower = new HashSet<string>(GlobalVarsList.Select(n => n.ToLowerInvariant()));
            Text = "Hotkey: " + (key.ShortDesc ?? key.UniqueID);
        }

        /// <summary>
        /// The hotkeys the edited one belongs to.
        /// </summary>
        public HotkeysSet HotkeysBeingEdited { get; }

        public MTHotkeyRec CurrentKey { get; }

        /// <summary>
        /// A global hotkey (not a window's button): its actions act on the active window.
        /// </summary>
        public bool IsGlobal { get; }

        /// <summary>
        /// Set when an action's symbol is a link group ("group: red").
        /// </summary>
        public bool HasColorSymbol { get; private set; }

        private List<string> GlobalVarsList { get; }

        private HashSet<string> GlobalVarsListLower { get; }

        /// <summary>
        /// Opens an editor for the hotkey on a UI thread of its own, placed over the owner, and
        /// returns it once it is shown with the hotkey loaded.
        /// </summary>
        public static HotkeyEditor CreateInThread(HotkeysSet hotkeys, MTHotkeyRec key, JObject globalVars, SaveHotkeyMethod saveMethod, bool isGlobal, Control owner)
        {
            HotkeyEditor editor = null;
            Rectangle? ownerBounds = owner?.Bounds;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    editor = new HotkeyEditor(hotkeys, key, globalVars, saveMethod, isGlobal);
                    if (ownerBounds != null)
                    {
                        editor.StartPosition = FormStartPosition.Manual;
                        editor.Location = new Point(ownerBounds.Value.X + (ownerBounds.Value.Width - editor.Width) / 2, ownerBounds.Value.Y + (ownerBounds.Value.Height - editor.Height) / 2);
                    }
                    editor.Shown += (s, e) => shown.Set();
                    Application.Run(editor);
                }
                finally
                {
                    shown.Set();
                }
            }) { IsBackground = true, Name = "HotkeyEditor" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.Wait();
            return editor;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PopulateVars(CurrentKey.JSON);
            PopulateCommands(CurrentKey.JSON);
            ValidateAll();
        }

        /// <summary>
        /// Checks the variables, then each action's fields with the variables' values; the problems
        /// show on the nodes and at the bottom.
        /// </summary>
        public void ValidateAll()
        {
            _warnings.Clear();
            GetAllNodes();
            ValidateVarsNodeList("", VarsNodeList, true, true);
            foreach (CommandPanel cmdp in _commandSections)
            {
                var nodes = new List<TreeNode>();
                Traverse(cmdp.Tree.Nodes, nodes);
                ValidateVarsNodeList(cmdp.Action, nodes, false, false);
            }
        }

        /// <summary>
        /// Called when a line was edited: checks everything again once the edit is in.
        /// </summary>
        internal void NodesChanged()
        {
            BeginInvoke((Action)ValidateAll);
        }

        /// <summary>
        /// The hotkey as edited: its Vars and its Command.
        /// </summary>
        public JObject GetJSON()
        {
            var json = (JObject)CurrentKey.JSON.DeepClone();
            json.Remove("Vars");
            if (Tree.Nodes.Count > 0) json["Vars"] = GetJSONForVars();
            json["Command"] = new JArray(_commandSections.Select(c => c.GetJSON()));
            return json;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            ValidateAll();
            if (!btSave.Enabled) return;
            CurrentKey.JSON = GetJSON();
            CurrentKey.UniqueID = _saveMethod(CurrentKey, true);
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void butVariables_Click(object sender, EventArgs e)
        {
            PopulateVars(new JObject { ["Vars"] = new JObject { ["NewVar"] = "0" } });
            sectionVars.Visible = true;
            ValidateAll();
        }

        private void sectionVars_Remove(object sender, EventArgs e)
        {
            PopulateVars(new JObject());
            ValidateAll();
        }

        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            btUp.Enabled = e.Node.PrevNode != null;
            btDn.Enabled = e.Node.NextNode != null;
        }

        /// <summary>
        /// A double click on a THEN that has no ELSE yet adds one.
        /// </summary>
        private void Tree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (!(e.Node.Tag is HotkeyNodeTag tag) || !tag.AddPlus) return;
            e.Node.Parent.Nodes.Add(new TreeNode("ELSE") { Tag = new HotkeyNodeTag("ELSE") });
            e.Node.Parent.Expand();
            ValidateAll();
        }

        /// <summary>
        /// Moves the selected line one up (btUp) or down among its neighbours.
        /// </summary>
        private void btUpDn_Click(object sender, EventArgs e)
        {
            TreeNode node = Tree.SelectedNode;
            if (node == null) return;
            TreeNodeCollection nodes = node.Parent?.Nodes ?? Tree.Nodes;
            int index = node.Index + (sender == btUp ? -1 : 1);
            if (index < 0 || index >= nodes.Count) return;
            node.Remove();
            nodes.Insert(index, node);
            Tree.SelectedNode = node;
            ValidateAll();
        }

        private void Tree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            NodesChanged();
        }

        private void mainPan_Resize(object sender, EventArgs e)
        {
            int width = flowPanel.ClientSize.Width - 8;
            foreach (Control section in flowPanel.Controls)
                section.Width = width;
            Tree.Width = width;
            foreach (CommandPanel cmdp in _commandSections)
                cmdp.Tree.Width = width;
        }

        /// <summary>
        /// The evaluator the checks use, made once (until a reset), with the names it knows added to names.
        /// </summary>
        private MTInterpreter MakeVarEvaluator(ref List<SymbolItem> names)
        {
            if (_varEvaluator != null) return _varEvaluator;
            _varEvaluator = new MTInterpreter();
            foreach (string name in MTInterpreter.FieldNames)
                names.Add(new SymbolItem(name, "", "Value"));
            return _varEvaluator;
        }

        /// <summary>
        /// A sample value for a number the hotkey reads from the market or the account.
        /// </summary>
        private static object RandomEvalNumber()
        {
            lock (_random) return (decimal)_random.Next(1, 1000);
        }

        private static string GetTag(TreeNode node)
        {
            return (node.Tag as HotkeyNodeTag)?.Tag ?? node.Tag as string;
        }

        /// <summary>
        /// Adds the nodes and all below them to list, each before its children.
        /// </summary>
        private static void Traverse(TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode node in nodes)
            {
                list.Add(node);
                Traverse(node.Nodes, list);
            }
        }

        /// <summary>
        /// The kind of an action section: the name of its object (Order, Cancel, Flatten ...).
        /// </summary>
        private static string GetNameForAction(JObject section)
        {
            return section.Properties().FirstOrDefault(p => p.Value is JObject)?.Name ?? "";
        }

        /// <summary>
        /// Starts a warning about the action; ApplyLabel names the field it is about.
        /// </summary>
        private void SetWarningLabel(string action)
        {
            _warningLabel = action + " in a global hotkey: ";
        }

        private void ApplyLabel(string field)
        {
            _warnings.Add(_warningLabel + field + " left at default is the active window's");
        }

        private void AddActionWarning(string action)
        {
            _warnings.Add(action + " in a global hotkey acts on the active window");
        }

        /// <summary>
        /// Shows the problems found: red lines (orange for notes) with the problem as their tooltip,
        /// the first problem (or the warnings) at the bottom; Save only when there is no problem.
        /// </summary>
        private void DoBottomButtons()
        {
            var nodes = new List<TreeNode>();
            Traverse(Tree.Nodes, nodes);
            foreach (CommandPanel cmdp in _commandSections)
                Traverse(cmdp.Tree.Nodes, nodes);
            string firstError = null;
            foreach (TreeNode node in nodes)
            {
                var tag = node.Tag as HotkeyNodeTag;
                string error = string.Join("; ", new[] { tag?.NameError, tag?.ValueError }.Where(s => !string.IsNullOrEmpty(s)).Select(s => s.TrimStart('!')));
                bool bad = !string.IsNullOrEmpty(tag?.ValueError) || (!string.IsNullOrEmpty(tag?.NameError) && !tag.NameError.StartsWith("!"));
                node.ForeColor = bad ? Color.Red : error != "" ? Color.DarkOrange : Color.Empty;
                if (error != "") node.ToolTipText = error;
                if (bad && firstError == null) firstError = node.Text + ": " + error;
            }
            btSave.Enabled = firstError == null;
            lbStatus.ForeColor = firstError != null ? Color.Red : Color.DarkOrange;
            lbStatus.Text = firstError ?? string.Join(Environment.NewLine, _warnings.Distinct());
        }
    }
}
