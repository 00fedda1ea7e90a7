/*
 * Validates the hotkey editor's variable and action-field trees, and loads and saves them as JSON.
 * ValidateVarsNodeList builds or reuses an evaluator seeded with sample market, order and account
 * values. It walks a flat node list in order, evaluates each VAR and COND expression, and records
 * name and value errors on each node's HotkeyNodeTag. Earlier nodes such as LEG, FLATTEN,
 * ordertype and conditionaltype change how later fields are judged. CheckForPeg checks and
 * rewrites a peg(...) or pegpct(...) price expression. PopulateVars and PopulateCommands rebuild
 * the variables tree and the action panels from a hotkey's JSON, GetJSONForVars turns the tree
 * back into JSON, and GetAllNodes refreshes the flat node list and the Variables caption.
 */
#region Using Directives

using C1.Win.C1Input;
using DynamicExpresso;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using static PRIRONOR.Shared.LookupSymbols;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using static PRIRONOR.Shared.MTUtil;
using static PRIRONOR.Trading.HotkeyRun;
using static PRIRONOR.SettingsUI.HotkeyEditorTrees;
using static System.Windows.Forms.DataFormats;
using MessageBox = System.Windows.Forms.MessageBox;
using Timer = System.Timers.Timer;

#endregion

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : MTManagedWindow, PRIRONOR.Config.IContentWin
    {
        #region Other Methods

        /// <summary>
        /// Checks every node in the list against a test evaluator and records problems on each
        /// node's HotkeyNodeTag: NameError for name problems, ValueError for value problems. IsVars is
        /// true for the variables tree and false for action fields. The return value is true only
        /// when some VAR node's ValueError differs from what it was before the call, so callers can
        /// tell whether a redraw is needed.
        /// </summary>
        public bool ValidateVarsNodeList(string Action, List<TreeNode> list, bool resetEvaluator, bool IsVars) //Also gets error strings for tooltips
        {
            // A reset drops the cached _varEvaluator and empties VarNames before MakeVarEvaluator
            // is called. The sample values below are set only on this path, so a call with
            // resetEvaluator false gets none of them set here.
            if (resetEvaluator)
            {
                VarNames.Clear();
                _varEvaluator = null;
            }

            bool ret = false;
            // VarNames is passed by ref. The loops below add a SymbolItem to it for each global
            // and user variable that is not already listed, matched case-insensitively.
            MTInterpreter eval = MakeVarEvaluator(ref VarNames);
            if (resetEvaluator)
            {
                // Every system variable gets a sample value so that expressions naming it can be
                // evaluated during validation. Several use RandomEvalNumber, and the rest are
                // fixed. For example, with Price, Bid and Ask all 100 and a tick size of 0.01, an
                // expression such as Ask + 0.05 evaluates to 100.05 instead of failing as an
                // unknown name.
                eval.SetVariable("DefaultQty", RandomEvalNumber());
                eval.SetPrice(100);
                eval.SetBid(100);
                eval.SetAsk(100);
                eval.SetTickSize(0.01f);
                eval.SetCostMult(1);
                eval.SetVariable("OrderQty", 0m);
                eval.SetVariable("OrderIsBuy", true);
                eval.SetVariable("CurrentAction", "Buy");
                eval.SetVariable("OrderIsSell", false);
                eval.SetVariable("OrderIsUnsent", true);
                eval.SetVariable("OrderPrice", 0m);
                eval.SetVariable("CurrentTIF", "");
                eval.SetVariable("CurrentSpInst", "");
                eval.SetVariable("Mid", 100m);
                eval.SetVariable("PrevClose", 100m);
                eval.SetVariable("TodayOpen", 100m);
                eval.SetVariable("TodayHigh", 100m);
                eval.SetVariable("TodayLow", 110m);

                eval.SetVariable("LastFillPrice", 1m);
                eval.SetVariable("LastFillQty", 1m);
                eval.SetVariable("LastFillPriceBought", 1m);
                eval.SetVariable("LastFillQtyBought", 1m);
                eval.SetVariable("LastFillPriceSold", 1m);
                eval.SetVariable("LastFillQtySold", 1m);

                eval.SetVariable("FirstFillPrice", 1m);
                eval.SetVariable("FirstFillQty", 1m);
                eval.SetVariable("FirstFillPriceBought", 1m);
                eval.SetVariable("FirstFillQtyBought", 1m);
                eval.SetVariable("FirstFillPriceSold", 1m);
                eval.SetVariable("FirstFillQtySold", 1m);

                eval.SetVariable("NumBeads", 1m);


                // Position, bar and account values use RandomEvalNumber rather than a constant, so
                // these names always hold a number when an expression is checked.
                eval.SetVariable("Pos", RandomEvalNumber());
                eval.SetVariable("PosAbs", RandomEvalNumber());
                eval.SetVariable("PosPaid", RandomEvalNumber());

                eval.SetVariable("PriceAtMouse", 101.231m);

                eval.SetVariable("BarOpen", RandomEvalNumber());
                eval.SetVariable("BarHigh", RandomEvalNumber());
                eval.SetVariable("BarLow", RandomEvalNumber());

                eval.SetVariable("BarClose1", RandomEvalNumber());
                eval.SetVariable("BarOpen1", RandomEvalNumber());
                eval.SetVariable("BarHigh1", RandomEvalNumber());
                eval.SetVariable("BarLow1", RandomEvalNumber());
                eval.SetVariable("BarClose2", RandomEvalNumber());
                eval.SetVariable("BarOpen2", RandomEvalNumber());
                eval.SetVariable("BarHigh2", RandomEvalNumber());
                eval.SetVariable("BarLow2", RandomEvalNumber());
                eval.SetVariable("BarClose3", RandomEvalNumber());
                eval.SetVariable("BarOpen3", RandomEvalNumber());
                eval.SetVariable("BarHigh3", RandomEvalNumber());
                eval.SetVariable("BarLow3", RandomEvalNumber());

                eval.SetVariable("TicketLimitPrice", 100m);
                eval.SetVariable("TicketStopPrice", 100m);

                eval.SetVariable("Account", "Acct");
                eval.SetVariable("Broker", "Broker");
                eval.SetVariable("CurrentSpInst", "None");

                eval.SetVariable("Cash", RandomEvalNumber());
                eval.SetVariable("AccountValue", RandomEvalNumber());
                eval.SetVariable("BP", RandomEvalNumber());
            }

            // This runs on every call, not only on reset. Each global variable is set to the int
            // 1234 so that expressions using it evaluate, and it is listed in VarNames at most
            // once.
            foreach (string gname in GlobalVarsList)
            {
                eval.SetVariable(gname, 1234);

                if (VarNames.Find(a => a.Symbol.EqualsInvariantIgnoreCase(gname)) == null)
                    VarNames.Add(new SymbolItem(gname, "", "Global Variable"));
            }

            // The dictionary maps the lower-case form of every identifier the evaluator knows to
            // its own spelling, and it is used to word the "Overrides system variable" message. It
            // is filled before the main loop, so user variables that the loop itself sets are not
            // in it. Globals set just above are in it, which is why the global check below has to
            // come first.
            Dictionary<string, string> usedSysVars = new Dictionary<string, string>();
            foreach (var v in eval.Identifiers)
                usedSysVars.Add(v.Name.ToLowerInvariant(), v.Name);

            #region Main Loop
            // legIndex starts at -1 and is raised by each LEG node, so the first leg is 0. Price
            // checks that apply to secondary legs test legIndex > 0.
            int legIndex = -1;

            // Per-run state filled in as the nodes are visited in list order. A field is checked
            // against values seen earlier in the same list: orderType holds the order type and
            // conditionalType the conditional type.
            string orderType = "";
            string conditionalType = "None";
            string lastOtherTag = "";
            // These four flags are set only from action fields (IsVars false) and are read after
            // the loop to decide which missing-field warnings to show when IsGlobal is true.
            bool SymbolIsGiven = false;
            bool SymbolGroupIsGiven = false;
            bool QuantityIsGiven = false;
            bool AccountIsGiven = false;
            foreach (TreeNode vNode in list)
            {
                // THEN, VAR and COND nodes are expected to carry a HotkeyNodeTag, because those
                // cases use nodeTag directly. Only the tooltip step at the end of the loop allows
                // it to be null.
                string tag = GetTag(vNode);
                var nodeTag = vNode.Tag as HotkeyNodeTag;

                switch (tag)
                {
                    case "LEG0":
                    case "LEG1":
                    case "LEG2":
                        legIndex++;
                        break;

                    case "THEN":
                        // AddPlus is true only while the THEN node's parent has exactly two child
                        // nodes. Once a third child exists, it is set back to false on the next
                        // validation.
                        nodeTag.AddPlus = vNode.Parent.Nodes.Count == 2;
                        nodeTag.Hint = "Add an ELSE";
                        break;

                    case "VAR":
                        {
                            // The old ValueError is kept for the change test at the end of this
                            // case. Both errors are then cleared so that each pass recomputes them
                            // from the node text alone.
                            var oldValueError = nodeTag.ValueError;
                            nodeTag.NameError = null;
                            nodeTag.ValueError = null;

                            var text = vNode.Text;

                            // The original spelling is what goes into VarNames for display. Every
                            // comparison below uses the lower-case varname, so field names match
                            // whatever case the user typed.
                            var VarNameWithCapsAsCome = GetVarName(text, true);
                            var varname = VarNameWithCapsAsCome.ToLowerInvariant();
                            // Only the variables tree gets name checks. Action-field nodes never
                            // receive a NameError from this method.
                            bool isbad = IsVars && !provider.IsValidIdentifier(varname);
                            // A leading "!" in NameError appears to mark a softer problem. Here,
                            // overriding a global variable gets the "!" while overriding a system
                            // variable does not.
                            if (isbad) nodeTag.NameError = "Invalid variable name " + varname;
                            else if (IsVars)
                            {
                                // The global test comes first because globals are also in
                                // usedSysVars. A name that is both gets the "!" message, not the
                                // system-variable one.
                                if (GlobalVarsListLower.Contains(varname))
                                    nodeTag.NameError = "!Overrides global variable";
                                else if (usedSysVars.ContainsKey(varname))
                                    nodeTag.NameError = "Overrides system variable '" + usedSysVars[varname] + "'";

                                // On reset, the user variable is registered with the placeholder
                                // 1234 before its own expression is evaluated, so the expression
                                // can refer to the name. For example, x = x + 1 evaluates as 1235.
                                // After a successful evaluation, the placeholder is replaced with
                                // the real result further down.
                                if (resetEvaluator)
                                {
                                    eval.SetVariable(varname, 1234);

                                    if (VarNames.Find(a => a.Symbol.EqualsInvariantIgnoreCase(varname)) == null)
                                        VarNames.Add(new SymbolItem(VarNameWithCapsAsCome, "", "User Variable"));
                                }
                            }

                            // exp is what gets evaluated and parsed below. lexp is the form
                            // compared against hotkey UniqueIDs in the hotkey branch.
                            string exp = GetExpression(text);
                            string lexp = GetExpression(text, true);
                            try
                            {
                                // conditionalType keeps the raw expression text, and later price
                                // checks compare it with "None" and "OCA". The text "default"
                                // leaves the symbol, quantity and account flags unset, so the
                                // field counts as not given.
                                if (!IsVars && varname == "conditionaltype") conditionalType = GetExpression(text);
                                if (!IsVars && varname == "symbol" && exp != "default") SymbolIsGiven = true;
                                if (!IsVars && varname == "symbol" && exp.StartsWith("group:")) SymbolGroupIsGiven = true;
                                if (!IsVars && varname == "quantity" && exp != "default") QuantityIsGiven = true;
                                if (!IsVars && varname == "account" && exp != "default") AccountIsGiven = true;

                                // Account values are never evaluated here, so an account field
                                // produces no ValueError from this method.
                                if (!IsVars && varname == "account")
                                {
                                    if ("account".EqualsInvariantIgnoreCase(varname))
                                    {
                                        string account = GetExpression(text);
                                    }
                                }
                                else if (!IsVars && varname == "hotkey")
                                {
                                    // The hotkey field passes only when lexp equals, with exact
                                    // case, the UniqueID of one of the HotkeysBeingEdited items.
                                    // The search stops at the first match.
                                    string kvalue = text;
                                    int acti = -1;
                                    for (int i = 0; i < HotkeysBeingEdited.Count; i++)
                                        if (lexp == HotkeysBeingEdited.Items[i].UniqueID)
                                        {
                                            acti = i;
                                            break;
                                        }

                                    if (acti == -1)
                                    {
                                        nodeTag.ValueError = "Need a valid hotkey.";
                                    }
                                }
                                else //not account or hotkey
                                {
                                    // Every other field is evaluated with the sample values. The
                                    // branches below may replace or clear the returned error
                                    // depending on the field name. A null error means the field is
                                    // accepted so far.
                                    object cresult = EvalExpression(eval, exp, out string error);

                                    // Dropping the error for these ChangeOrder fields still lets
                                    // the typed checks further down run on cresult, which may be
                                    // null here. The tif and tifdate cases explicitly accept null
                                    // when Action is ChangeOrder.
                                    if (!IsVars && Action == "ChangeOrder" && varname == "newspinst")
                                    {
                                        error = null; //It's OK for CO to have empty or blank values
                                    }
                                    else if (!IsVars && Action == "ChangeOrder" && varname == "newtif")
                                    {
                                        error = null;
                                    }
                                    else if (!IsVars && Action == "ChangeOrder" && varname == "newtifdate")
                                    {
                                        error = null;
                                    }
                                    else if ("Enabled".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // Enabled, Period, Frequency, Draw, Emails and Sound are
                                        // matched in both trees, because these tests do not check
                                        // IsVars. Enabled must produce a bool whether or not
                                        // evaluation reported an error. For example, Pos > 0
                                        // passes, while a numeric result gets this message.
                                        if (cresult is bool) error = null;
                                        else
                                        {
                                            error = "Enabled has to evaluate to true or false";
                                        }
                                    }
                                    else if ("Period".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // Period is judged by ChartPeriod on the lower-cased raw
                                        // text, not on the evaluated result. The evaluation error
                                        // is always replaced by this outcome.
                                        if ("NoChange".EqualsInvariantIgnoreCase(exp)) error = null; //only for Status Bar code
                                        else
                                        {
                                            var p = new ChartPeriod(exp.ToLowerInvariant());
                                            if (p.IsInvalid)
                                            {
                                                error = "Invalid Chart Period";
                                            }
                                            else error = null;
                                        }
                                    }
                                    else if ("Frequency".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // Frequency works the same way through ChartFrequency. The
                                        // parser's own Err text is preferred over the generic
                                        // message when it has one.
                                        var f = new ChartFrequency(exp.ToLowerInvariant());
                                        if (f.IsInvalid)
                                        {
                                            if (!string.IsNullOrEmpty(f.Err)) error = f.Err;
                                            else error = "Invalid Chart Frequency";
                                        }
                                        else error = null;
                                    }
                                    else if ("Draw".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // Draw, Emails and Sound have their evaluation errors
                                        // discarded, so any text is accepted for them.
                                        error = null;
                                    }
                                    else if ("Emails".EqualsInvariantIgnoreCase(varname))
                                    {
                                        error = null;
                                    }
                                    else if ("Sound".EqualsInvariantIgnoreCase(varname))
                                    {
                                        error = null;
                                    }

                                    else if (!IsVars && "RouteList".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // For action fields, RouteList and Field are accepted as
                                        // typed, whatever the evaluator reported.
                                        error = null;
                                    }
                                    else if (!IsVars && "Field".EqualsInvariantIgnoreCase(varname))
                                    {
                                        error = null;
                                    }
                                    else if (!IsVars && "RouteList".EqualsInvariantIgnoreCase(varname))
                                    {
                                        error = null;
                                    }
                                    else if (!IsVars && "Symbol".EqualsInvariantIgnoreCase(varname))
                                    {
                                        // lastOtherTag holds the tag of the most recent node that was
                                        // not LEG, THEN, VAR or COND. A FLATTEN node earlier in
                                        // the list therefore lets any symbol value pass.
                                        if (lastOtherTag == "FLATTEN")
                                        {
                                            error = null;
                                        }
                                        else
                                        {
                                            // A non-string result is parsed as an empty string.
                                            // The value is rejected when ParseSymbolsToArray
                                            // returns null or more than one symbol, so only a
                                            // single symbol passes.
                                            var symbols = ParseSymbolsToArray(cresult is string ? cresult as string : "");
                                            if (symbols == null || symbols.Length > 1)
                                                error = "Symbol is invalid";
                                            else
                                                error = null;
                                        }
                                        if (error == null)
                                        {
                                            // The group form is read from the raw expression. The
                                            // six-character prefix "group:" is removed, and the
                                            // rest must name an MTLinkColor, ignoring case. For
                                            // example, "Group: Red" becomes "red" before parsing.
                                            // Enum.TryParse also accepts a numeric string here.
                                            var fgrp = exp.ToLowerInvariant().Trim();
                                            if (fgrp.StartsWith("group:"))
                                            {
                                                fgrp = fgrp.Remove(0, 6);
                                                fgrp = fgrp.Trim();
                                                if (!Enum.TryParse(fgrp, true, out MTLinkColor color))
                                                    error = "Invalid group color " + fgrp;
                                            }
                                        }
                                    }

                                    // The order type is recorded in both trees, but only price
                                    // fields that come later in the list see it. The "tstop" test
                                    // below relies on this lower-case copy.
                                    if (varname == "ordertype") orderType = exp.ToLowerInvariant();

                                    // Period and Frequency errors are shown as they are, and other
                                    // errors get the "Invalid expression: " prefix. Errors
                                    // mentioning divide by zero are never reported, since the
                                    // inputs here are sample values.
                                    if (!string.IsNullOrEmpty(error))
                                    {
                                        if ("Period".EqualsInvariantIgnoreCase(varname) || "Frequency".EqualsInvariantIgnoreCase(varname))    //slight bad form, fields named not syntax/logic
                                            nodeTag.ValueError = error;
                                        else
                                        {
                                            // The raw text day_during reaches this point only
                                            // because its evaluation failed. The case-insensitive
                                            // match on exp lets it through for tif and newtif
                                            // without a ValueError.
                                            if (("tif".EqualsInvariantIgnoreCase(varname) || "newtif".EqualsInvariantIgnoreCase(varname)) && "day_during".EqualsInvariantIgnoreCase(exp))   //OK for ordw, not flatten
                                            {
                                                //special OK here
                                            }
                                            else if (!error.Contains("divide by zero"))
                                                nodeTag.ValueError = "Invalid expression: " + error;
                                        }
                                    }
                                    else
                                    {
                                        // For the variables tree on reset, the real result
                                        // replaces the 1234 placeholder. Later VAR nodes that use
                                        // this name then evaluate with its actual value and type.
                                        if (resetEvaluator & IsVars)
                                        {
                                            eval.SetVariable(varname, cresult);
                                            if (VarNames.Find(a => a.Symbol.EqualsInvariantIgnoreCase(varname)) == null)
                                                VarNames.Add(new SymbolItem(VarNameWithCapsAsCome, "", "User Variable"));
                                        }
                                        else if (!IsVars)
                                        {
                                            // The typed checks below run only for action fields
                                            // whose evaluation reported no error, or whose error
                                            // was cleared above.
                                            switch (varname.ToLowerInvariant())
                                            {
                                                case "tifdate":
                                                case "newtifdate": //Datetime value
                                                    {
                                                        // A date field passes as a DateTime, as "default",
                                                        // or, for ChangeOrder only, as null or an empty
                                                        // string. Any other string must parse in one of
                                                        // three formats, tried in order: M/d/yyyy, then
                                                        // M/d/yy, then yyyy-M-d. DateTime.MinValue serves as
                                                        // the failure sentinel between attempts.
                                                        if (cresult is DateTime)
                                                        {
                                                            //ok as evaulting datetime.time
                                                        }
                                                        else if (cresult == null && Action == "ChangeOrder")
                                                        {
                                                            //ok
                                                        }
                                                        else if (cresult is string)
                                                        {
                                                            if ("default".EqualsInvariantIgnoreCase(cresult as string))
                                                            {
                                                                //ok
                                                            }
                                                            else
                                                            {
                                                                //allow '' value for CO, but not general
                                                                if (Action == "ChangeOrder" && (string)cresult == "")
                                                                {
                                                                    //more ok
                                                                }
                                                                else
                                                                {
                                                                    DateTime d =
                                                                        (cresult as string).TryParse(DateTime.MinValue, "M/d/yyyy",
                                                                            CultureInfo.InvariantCulture, DateTimeStyles.None, true);
                                                                    if (d == DateTime.MinValue)
                                                                        d = (cresult as string).TryParse(DateTime.MinValue,
                                                                            "M/d/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, true);
                                                                    if (d == DateTime.MinValue)
                                                                        d = (cresult as string).TryParse(DateTime.MinValue,
                                                                            "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, false);
                                                                    if (d == DateTime.MinValue)
                                                                        nodeTag.ValueError = "Bad expression: should be Date mm/dd/yyyy";
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            nodeTag.ValueError = "Bad expression: should be Date mm/dd/yyyy";
                                                        }
                                                        break;
                                                    }

                                                case "tif":
                                                case "newtif":
                                                    {
                                                        // A non-string TIF result passes only when it is
                                                        // null and Action is ChangeOrder. Any other type
                                                        // gets "Bad expression".
                                                        if (!(cresult is string))
                                                        {
                                                            //probably ok, might not set (all others set "Day")
                                                            if (!(cresult == null && Action == "ChangeOrder"))
                                                                nodeTag.ValueError = "Bad expression";
                                                        }
                                                        else
                                                        {
                                                            string v = null;

                                                            // The accepted set is a comma-framed, lower-case
                                                            // list: ",default," followed by the
                                                            // OrderTimeInForce names, with "day_during" added
                                                            // after "day". The framing commas ensure only whole
                                                            // entries match. For example, "day" matches ",day,"
                                                            // but not "day_during".
                                                            const string initial = ",Default, ";
                                                            string tifs = string.Join(", ", Enum.GetNames(typeof(OrderTimeInForce)));
                                                            // The "Day," replacement runs before the spaces are
                                                            // stripped, which matches the ", " separators
                                                            // produced by string.Join. If the enum has no Day
                                                            // entry, day_during is never added.
                                                            v = (initial + tifs + ",").ReplaceAll("Day,", "Day, Day_During,").ToLowerInvariant();
                                                            v = v.ReplaceAll(" ", "");

                                                            if (cresult == (object)"Day_During")
                                                            {
                                                            }
                                                            else if (!v.Contains("," + (cresult as string).ToLowerInvariant() + ","))
                                                            {
                                                                // The message differs only in wording. ChangeOrder
                                                                // also mentions empty or default values, which the
                                                                // null and date rules above allow for that action.
                                                                if (Action == "ChangeOrder")
                                                                    nodeTag.ValueError =
                                                                        "Has to evaluate to a valid TIF condition or be empty/default";
                                                                else
                                                                    nodeTag.ValueError = "Has to evaluate to a valid TIF condition";
                                                            }
                                                        }

                                                        break;
                                                    }

                                                // Action must be a string naming buy, sell or none,
                                                // ignoring case. The pipes work like the commas in
                                                // the TIF list. For example, "Sell" becomes "|sell|"
                                                // and matches, while an empty string becomes "||"
                                                // and fails.
                                                case "action":
                                                    {
                                                        if (!(cresult is string))
                                                        {
                                                            nodeTag.ValueError = "Bad expression";
                                                        }
                                                        else if (!"|buy|sell|none|".Contains("|" + (cresult as string).ToLowerInvariant() + "|"))
                                                        {
                                                            nodeTag.ValueError = "Has to evaluate to Buy, Sell or None";
                                                        }

                                                        break;
                                                    }

                                                // A string result is evaluated again through the
                                                // overload that reports a JSONPasteOffset, and it
                                                // passes only when that reports an offset. A
                                                // non-string result goes straight to
                                                // CheckForVarsThatMayNotWork with the current
                                                // Action.
                                                case "newprice":
                                                    {
                                                        if (cresult is string)
                                                        {
                                                            object r = EvalExpression(eval, cresult as string, out error, out JSONPasteOffset mod, null, true, false);
                                                            if (!mod.IsOffset)
                                                                nodeTag.ValueError = "Bad expression: evaluates to a string, should be a decimal price offset or a value";
                                                        }
                                                        else
                                                        {
                                                            var msg = CheckForVarsThatMayNotWork(exp, Action);
                                                            if (!string.IsNullOrEmpty(msg))
                                                            {
                                                                nodeTag.ValueError = msg;
                                                            }
                                                        }

                                                        break;
                                                    }

                                                // newqty follows the same two paths as newprice,
                                                // except that CheckForVarsThatMayNotWork is given an
                                                // empty action instead of Action.
                                                case "newqty":
                                                    {
                                                        if (cresult is string)
                                                        {
                                                            object r = EvalExpression(eval, cresult as string, out error, out JSONPasteOffset mod, null, true, false);
                                                            if (!mod.IsOffset)
                                                                nodeTag.ValueError = "Bad expression: evaluates to a string, should be a decimal price offset or a value";
                                                        }
                                                        else
                                                        {
                                                            var msg = CheckForVarsThatMayNotWork(exp, "");
                                                            if (!string.IsNullOrEmpty(msg))
                                                            {
                                                                nodeTag.ValueError = msg;
                                                            }
                                                        }

                                                        break;
                                                    }

                                                // Price fields with a non-null result first get
                                                // offset checks. A break inside them leaves the
                                                // switch, which skips the type, peg and variable
                                                // checks below for that field. For example,
                                                // limitprice = 101.5 on the second leg, with
                                                // conditionalType not None or OCA, gets the
                                                // secondary-leg warning. On the first leg with
                                                // ordertype limit it gets the absolute-number
                                                // warning, and with an ordertype starting "tstop" it
                                                // passes this check.
                                                case "limitprice":
                                                case "stopprice":
                                                case "quantity":
                                                case "tradeqty":
                                                case "displaysize":
                                                case "xonchart":
                                                    {
                                                        if (cresult != null && ("limitprice".EqualsInvariantIgnoreCase(varname)
                                                            || "stopprice".EqualsInvariantIgnoreCase(varname)))
                                                        {
                                                            if (CommandExpression(exp))
                                                            {
                                                                object r = EvalExpression(eval, exp, out error, out JSONPasteOffset mod, null, true, false);
                                                                if (conditionalType != "None" && conditionalType != "OCA" && legIndex > 0)
                                                                    if (error == null && !mod.IsOffset)
                                                                    {
                                                                        nodeTag.ValueError = "Price fields for secondary legs should be offsets. Make sure this field as entered makes sense. (W)";
                                                                        break;
                                                                    }

                                                                if (error == null && !mod.IsOffset && (!orderType.StartsWith("tstop")))
                                                                {
                                                                    nodeTag.ValueError = "Price fields should not usually be absolute numbers. Try Bid or Ask or Price, with an offset if needed.";
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // When CommandExpression(exp) is false, only the
                                                                // secondary-leg test applies, so an absolute price
                                                                // on the first leg passes here.
                                                                object r = EvalExpression(eval, exp, out error, out JSONPasteOffset mod, null, true, false);
                                                                if (conditionalType != "none" && legIndex > 0)
                                                                    if (error == null && !mod.IsOffset)
                                                                    {
                                                                        nodeTag.ValueError = "Price fields for secondary legs should be offsets. Make sure this field as entered makes sense. (W)";
                                                                        break;
                                                                    }
                                                            }
                                                        }

                                                        // A null result is allowed only for a price written
                                                        // as a signed percentage. The trailing % is removed
                                                        // and the rest must parse as a decimal: "+0.5%"
                                                        // becomes "+0.5" and passes on to the variable
                                                        // check, while "+abc%" is reported. Any other field
                                                        // with a null result cannot be evaluated.
                                                        if (cresult == null)
                                                        {
                                                            if ("limitprice".EqualsInvariantIgnoreCase(varname) || "stopprice".EqualsInvariantIgnoreCase(varname))
                                                            {
                                                                if (exp.EndsWith("%") && (exp.StartsWith("+") || exp.StartsWith("-")))
                                                                {
                                                                    var n = exp.Remove(exp.Length - 1);
                                                                    var d = n.TryParse(decimal.MinValue);
                                                                    if (d == decimal.MinValue)
                                                                        nodeTag.ValueError = "Bad expression: " + exp;
                                                                    else
                                                                    {
                                                                        var msg = CheckForVarsThatMayNotWork(exp, Action);
                                                                        if (!string.IsNullOrEmpty(msg))
                                                                        {
                                                                            nodeTag.ValueError = msg;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                                nodeTag.ValueError = "Can't evaluate " + exp;
                                                        }
                                                        else
                                                        {
                                                            // For a decimal price that contains "peg(",
                                                            // CheckForPeg may rewrite exp through ref. The
                                                            // variable check at the end of this case then sees
                                                            // the rewritten text.
                                                            if (cresult is decimal)
                                                            {
                                                                if (exp.Contains("peg(") && ("limitprice".EqualsInvariantIgnoreCase(varname)
                                                                                             || "stopprice".EqualsInvariantIgnoreCase(varname)))
                                                                {
                                                                    if (!CheckForPeg(eval, ref exp))
                                                                        nodeTag.ValueError = "Bad peg expression - it has to be a simple peg(Base, offset) or pegpct(Base, offset) call.";
                                                                }
                                                            }
                                                            else if (cresult is string)
                                                            {
                                                                // "default" is accepted for these five fields, but
                                                                // not for tradeqty, which falls through to the
                                                                // decimal parse. Any other string must parse as a
                                                                // decimal, with decimal.MinValue as the failure
                                                                // sentinel.
                                                                if (("limitprice".EqualsInvariantIgnoreCase(varname)
                                                                     || "stopprice".EqualsInvariantIgnoreCase(varname)
                                                                     || "quantity".EqualsInvariantIgnoreCase(varname)
                                                                     || "displaysize".EqualsInvariantIgnoreCase(varname)
                                                                     || "xonchart".EqualsInvariantIgnoreCase(varname))
                                                                    && "default".EqualsInvariantIgnoreCase(cresult as string))
                                                                    // Default is a valid value for order MLM command for a field in a bracketed order
                                                                {
                                                                    //ok
                                                                }
                                                                else
                                                                {
                                                                    decimal d = (cresult as string).TryParse(decimal.MinValue);
                                                                    if (d == decimal.MinValue)
                                                                        nodeTag.ValueError = "Bad expression: evaluates to a string, should be a decimal";
                                                                    else
                                                                    {
                                                                        var msg = CheckForVarsThatMayNotWork(exp, Action);
                                                                        if (!string.IsNullOrEmpty(msg))
                                                                        {
                                                                            nodeTag.ValueError = msg;
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                            else
                                                                nodeTag.ValueError = "Bad type: is " + cresult.GetType().ToString().Replace("System.", "") + ", should be a decimal";
                                                            // The variable check runs only when no earlier
                                                            // problem was recorded, so its message never hides a
                                                            // type or peg error.
                                                            if (string.IsNullOrEmpty(nodeTag.ValueError))
                                                            {
                                                                var msg = CheckForVarsThatMayNotWork(exp, Action);
                                                                if (!string.IsNullOrEmpty(msg))
                                                                {
                                                                    nodeTag.ValueError = msg;
                                                                }
                                                            }
                                                        }

                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // Exceptions thrown while evaluating or parsing become the node's
                                // ValueError, with divide-by-zero failures ignored as elsewhere.
                                if (!exc.Message.Contains("divide by zero"))
                                    nodeTag.ValueError = "Invalid expression: " + exc.Message;
                            }

                            // Only changes to ValueError are reported. NameError, the name problems, is
                            // not compared.
                            if (oldValueError != nodeTag.ValueError) ret = true;
                        }
                        break;


                    // A condition must evaluate without error to a bool, and any other result type
                    // is named in the message. COND results never change the return value.
                    case "COND":
                        {
                            nodeTag.NameError = null;
                            nodeTag.ValueError = null;

                            var text = vNode.Text;
                            string exp = GetExpression(text);

                            try
                            {
                                var v = EvalExpression(eval, exp, out var error);
                                if (!string.IsNullOrEmpty(error))
                                {
                                    if (!error.Contains("divide by zero"))
                                        nodeTag.ValueError = "Invalid expression: " + error;
                                }
                                else
                                {
                                    if (!(v is bool))
                                    {
                                        nodeTag.ValueError = "Condition has to be boolean instead of " + v.GetType().ToString().Replace("System.", "");
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                if (!exc.Message.Contains("divide by zero"))
                                    nodeTag.ValueError = "Invalid expression: " + exc.Message;
                            }
                        }
                        break;

                    default:
                        // Any other tag is remembered as lastOtherTag. This is how a FLATTEN node turns
                        // off the symbol check on the fields after it.
                        lastOtherTag = tag;
                        break;
                }

                // Tooltips are cleared only for nodes with no errors. Nodes that have errors keep
                // whatever tooltip they already had.
                if (nodeTag == null || (string.IsNullOrEmpty(nodeTag.NameError) && string.IsNullOrEmpty(nodeTag.ValueError)))
                {
                    vNode.ToolTipText = null;
                }
            }
            #endregion

            // The missing-field warnings run only when IsGlobal is true. Order, Cancel and Flatten
            // warn when no symbol or account was given, and Order also warns when no quantity was
            // given. HasColorSymbol is set here but never cleared by this method.
            if (IsGlobal)
            {
                if (Action == "Order" || Action == "Cancel" || Action == "Flatten")
                {
                    if (!SymbolIsGiven)
                    {
                        SetWarningLabel(Action);
                        ApplyLabel("Symbol");
                    }


                    if (SymbolGroupIsGiven)
                    {
                        HasColorSymbol = true;
                    }

                    if (!AccountIsGiven)
                    {
                        SetWarningLabel(Action);
                        ApplyLabel("Account");
                    }

                    if (Action == "Order" && !QuantityIsGiven)
                    {
                        SetWarningLabel(Action);
                        ApplyLabel("Order Quantity");
                    }
                }
                else if (Action == "ChangeOrder" || Action == "TradeQty" || Action == "Account" || Action == "ChartParameter")
                {
                    // These actions get a single AddActionWarning instead of the per-field labels.
                    AddActionWarning(Action);
                }
            }

            // The bottom buttons are refreshed after every validation, whatever its result.
            DoBottomButtons();

            return ret;
        }

        /// <summary>
        /// Returns true and leaves sExp unchanged (apart from trimmed spaces) when the text has no
        /// peg call. It returns false when a peg call does not start the expression, when the base
        /// is not bid, ask, price or mid (matched lower-case and exactly), or when the offset does
        /// not evaluate to a decimal without error. On success, sExp becomes the original text with
        /// everything between its first comma and last ")" replaced by the evaluated offset.
        /// </summary>
        public static bool CheckForPeg(Interpreter eval, ref string sExp)
        {
            var original = sExp;
            sExp = sExp.Trim(' ');
            if ((sExp.Contains("peg(") || sExp.Contains("pegpct(")))
                if (!sExp.StartsWith("peg(") && !sExp.StartsWith("pegpct("))
                    return false;

            if (!(sExp.Contains("peg(") || sExp.Contains("pegpct("))) return true;

            // Substring(3) for "peg" and Substring(6) for "pegpct" keep the opening parenthesis.
            // The Trim calls then strip the outer parentheses, and all spaces are removed. For
            // example, "peg(ask, -0.05)" becomes "ask,-0.05".
            if (sExp.StartsWith("peg("))
                sExp = sExp.Substring(3).Trim('(').Trim(')').ReplaceAll(" ", "");
            else if (sExp.StartsWith("pegpct("))
                sExp = sExp.Substring(6).Trim('(').Trim(')').ReplaceAll(" ", "");

            var field = sExp.SubstringBefore(",");
            switch (field)
            {
                case "bid":
                case "ask":
                case "price":
                case "mid":
                {
                        break;
                    }
                default: return false;
                }

            sExp = sExp.SubstringAfter(",");

            // A leading sign gets a "0" in front, so "-0.05" is evaluated as "0-0.05".
            if (sExp.StartsWith("-") || sExp.StartsWith("+"))
                sExp = "0" + sExp;

            object result = EvalExpression(eval, sExp, out string error);

            if (!string.IsNullOrEmpty(error))
                return false;

            if (!(result is decimal offset))
                return false;

            // The text is replaced in the original, untrimmed string. For "peg(ask, -0.05)", the
            // comma is at 7 and ")" is at 14, so six characters from index 8 are removed, leaving
            // "peg(ask,)", and the offset is inserted to give "peg(ask,-0.05)". The "0.####"
            // format keeps at most four decimals, so 0.123456 would be written as 0.1235.
            int start = original.IndexOf(",");
            int end = original.LastIndexOf(")");
            original = original.Remove(start + 1, end - start - 1);
            original = original.Insert(start+1, offset.ToString("0.####", CultureInfo.InvariantCulture));

            sExp = original;

            return true;
        }

        /// <summary>
        /// When the JSON has a "Vars" object, the tree is filled from it and butVariables is
        /// hidden. Otherwise the tree is cleared, the section is hidden and butVariables is shown.
        /// </summary>
        void PopulateVars(JObject JSON)
        {
            var vars = JSON["Vars"];
            if (vars != null && vars is JObject)
            {
                HotkeyEditorTrees.FillFromJSON_Vars(Tree, vars as JObject, "Variables");
                butVariables.Visible = false;
            }
            else
            {
                Tree.Nodes.Clear();
                sectionVars.Visible = false;
                butVariables.Visible = true;
            }

            List<TreeNode> nodes = new List<TreeNode>();
            Traverse(Tree.Nodes, nodes);
            // Every node ends up with a HotkeyNodeTag. A string tag is wrapped in one, THEN and
            // ELSE nodes get one by their text, and any node still without a tag gets one built
            // from its own text.
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is string) node.Tag = new HotkeyNodeTag(node.Tag as string);
                else if (node.Text == "THEN")
                {
                    node.Tag = new HotkeyNodeTag("THEN");
                }
                else if (node.Text == "ELSE")
                {
                    node.Tag = new HotkeyNodeTag("ELSE");
                }

                if (node.Tag == null) node.Tag = new HotkeyNodeTag(node.Text);
            }

            Tree.GetNodeCount(true);
            Tree.Location = new Point(0, Tree.Top);
            // GetNodeCount(true) counts every node in every subtree, expanded or not, so the
            // height fits all rows once ExpandAll runs. For example, 5 nodes at an ItemHeight of
            // 16 give 83 pixels. The section's opened height is set to match.
            Tree.Size = new Size(sectionVars.Width, Tree.GetNodeCount(true) * Tree.ItemHeight + 3); //tiny margin
            sectionVars.OpenedHeight = Tree.Height;

            // ExpandAll is queued through UIPost instead of being called directly, so the tree
            // expands later on the UI side.
            UIPost((object a) => { Tree.ExpandAll(); }, "PopVars");

            // The up and down buttons start disabled each time the tree is rebuilt.
            btUp.Enabled = false;
            btDn.Enabled = false;

            mainPan_Resize(null, EventArgs.Empty);
        }

        void PopulateCommands(JObject JSON)
        {
            #region  Commands

            // Panels from the previous hotkey are removed from flowPanel and forgotten before the
            // new ones are added.
            foreach (CommandPanel cpanel in _commandSections)
            {
                flowPanel.Controls.Remove(cpanel);
            }

            _commandSections.Clear();

            string json = JSON.ToString();

            var comm = JSON["Command"];
            List<JObject> sections = new List<JObject>();
            // Command may be an array or a single object. Array entries that are not objects are
            // skipped, and any other shape produces no panels.
            if (comm is JArray)
            {
                foreach (var section in comm)
                    if (section is JObject)
                        sections.Add(section as JObject);
            }
            else if (comm is JObject)
                sections.Add(comm as JObject);

            foreach (JObject section in sections)
            {
                var cmdp = new CommandPanel();
                cmdp.btRemoveVars.Tag = "DONT";
                cmdp.Populate(this, section);
                flowPanel.Controls.Add(cmdp);

                cmdp.panTop.BackColor = sectionVars.panTop.BackColor;

                cmdp.CaptionOpened = "Action";
                cmdp.CaptionClosed = "Action";

                var type = GetNameForAction(section);

                // sCommand is overwritten for each section, so it ends up holding the name of the
                // last action.
                sCommand = type;

                // The closed caption shows the action name, with " (Disabled)" added when
                // cbDisable is checked at this point. For example, it might read "Action: Order
                // (Disabled)".
                cmdp.CaptionClosed = "Action: " + type + (cmdp.cbDisable.Checked ? " (Disabled)" : "");
                cmdp.Action = type;

                _commandSections.Add(cmdp);
                SetTheme(cmdp, true);

                // Expanding each panel is queued through UIPost, like the tree expansion in
                // PopulateVars.
                UIPost((object a) => { cmdp.ExpandIt(); }, "PopVars");

                cmdp.RolledUp = false;
            }
            #endregion

            // The visual style is applied again once, after all panels have been added and themed.
            ForceReapplyVisualStyleOrTheme(HotkeyEditorVisualStyle);
        }

        /// <summary>
        /// Each top-level node is written into the same JObject through MakeJSON_Vars, so an empty
        /// tree gives an empty object.
        /// </summary>
        JObject GetJSONForVars()
        {
            var JSON = new JObject();

            foreach (TreeNode node in Tree.Nodes)
            {
                MakeJSON_Vars(node, JSON);
            }

            return JSON;
        }

        /// <summary>
        /// VarsNodeList is rebuilt in traversal order. The caption counts distinct VAR names as
        /// GetVarName returns them with the false argument, compared exactly, so two VAR nodes that
        /// assign the same name count once.
        /// </summary>
        void GetAllNodes()
        {
            VarsNodeList = new List<TreeNode>();

            List<string> uniquevars = new List<string>();

            Traverse(Tree.Nodes, VarsNodeList);

            foreach (TreeNode node in VarsNodeList)
                if (GetTag(node) == "VAR")
                {
                    string node_item = GetVarName(node.Text, false);
                    if (!uniquevars.Contains(node_item))
                        uniquevars.Add(node_item);
                }

            sectionVars.CaptionClosed = uniquevars.Count == 0 ? "Variables"
                : $"Variables ({uniquevars.Count} defined)";
        }

        /// <summary>
        /// True only while the key being edited has the UniqueID "GLOBALVARS".
        /// </summary>
        bool IsGlobalVars => CurrentKey.UniqueID == "GLOBALVARS";
        #endregion
    }
}
