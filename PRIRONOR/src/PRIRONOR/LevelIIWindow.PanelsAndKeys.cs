/*
 * Keeps the Level II window's stacked panels in the right dock order, recolours the window when
 * the theme or active state changes, routes keystrokes, and manages saved-order Hot Buttons and
 * their editor. UpdatePanelPositions and IsPanelOrderValid share one expected sequence of child
 * indexes in panelMain, counted upward from panGraph, and the sequence depends on
 * MTSettings.TRADE_L2_TicketOnButtom. Theme and activation changes post their work through UIPost,
 * and the posted callback returns early if the window has since closed. Key handling runs in
 * layers: ProcessCmdKey, then CustProcessCmdKey, then ProcessShortcuts and ProcessShowTypedSymbol.
 * Hot Button actions from the stored-order dropdown go through DoSavedOrders, which either
 * rewrites a stored hotkey's JSON or opens a HotkeyEditor on a copy that is saved back through
 * SaveHotKeyFromEditor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1InputPanel;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using util = PRIRONOR.Shared.MTUtil;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;

namespace PRIRONOR
{
	// The panels' order and colours, the keys, the hotkeys and the Hot Buttons.
	public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
	{
		protected override void OnBeforeChangingVisualStyle(VisualStyle NewStyle)
		{
			// The grid's own style string is captured only once, on the first style change, so
			// later switches back to a non-theme style can always restore it.
			if (OldGridStyles == null)
				OldGridStyles = Grid.Styles.BuildString(true);

			// For a non-theme style the grid is kept out of theming: the style is applied, then
			// the grid is set to Custom and the saved styles are parsed back in over it.
			if (!IsTheme(NewStyle))
			{
				ExcludedFromTheme = new List<string>() { "Grid" };
				Grid.VisualStyle = FlexGridVisualStyle(NewStyle);
				Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;

				Grid.Styles.ParseString(OldGridStyles);
			}
			else
			{
				ExcludedFromTheme = new List<string>();
				Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
			}
			// splitLevel1 is excluded from theming in both branches, because its colours are set
			// by UpdateLevelIColors.
			ExcludedFromTheme.Add("splitLevel1");
		}

		/// <summary>
		/// Walks the control tree depth-first from C. Each TradeTicketBaseUC found gets its trade
		/// buttons recoloured and also triggers UpdatePanelPositions, which returns at once when
		/// the order is already right.
		/// </summary>
		public void RestoreButtonColors(Control C)
		{
			if (C is TradeTicketBaseUC)
				((TradeTicketBaseUC)C).SetColorTradeButtons();

			if (C is TradeTicketBaseUC)
				UpdatePanelPositions();

			foreach (Control c in C.Controls)
			{
				RestoreButtonColors(c);
			}
		}

		/// <summary>
		/// Counts the panels that are visible now and compares the count with the last call. Only a
		/// drop in the count, for example 5 to 4 when a panel was hidden, moves focus to the grid.
		/// Panels that may not have been created are checked through their Created flags before
		/// Visible is read.
		/// </summary>
		private void UpdateFocusAfterPanelChange()
		{
			int ctrlCount = 0;
			if (panTradeTicketUC.Visible)
				ctrlCount++;
			if (qtyPanel.Visible)
				ctrlCount++;
			if (orderTypePanelCreated && orderTypePanel.Visible)
				ctrlCount++;
			if (this.balancesPanel.Visible)
				ctrlCount++;
			if (imbalancesPanelCreated && imbalancesPanel.Visible)
				ctrlCount++;
			if (splitLevel1.Visible)
				ctrlCount++;
			if (useNEWL1Panel && this.quotePanel.Visible)
				ctrlCount++;
			if (panSource.Visible)
				ctrlCount++;
			if (labelTradeNotice.Visible)
				ctrlCount++;
			if (panAgg.Visible)
				ctrlCount++;
			if (panGraph.Visible)
				ctrlCount++;

			if (ctrlCount < lastNumVisiblePanels)
			{
				ActiveControl = Grid;
			}

			lastNumVisiblePanels = ctrlCount;
		}

		/// <summary>
		/// Reorders panelMain's children into the sequence that IsPanelOrderValid expects, starting
		/// just above panGraph's index. WinForms docks children from the highest child index
		/// downward, so the order of these SetChildIndex calls decides which panel sits nearest the
		/// edge.
		/// </summary>
		private void UpdatePanelPositions()
		{
			if (IsPanelOrderValid())
				return;

			// Layout is suspended so the panels are not re-laid out after every SetChildIndex
			// call. The single PerformLayout at the end applies the final order.
			SuspendLayout();

			// With the ticket at the bottom, the ticket, quantity, order-type and balances panels
			// dock to the bottom. They are placed last, so labelTradeNotice, which gets the
			// highest index, comes after the ticket.
			if (MTSettings.TRADE_L2_TicketOnButtom)
			{
				panTradeTicketUC.Dock = DockStyle.Bottom;
				qtyPanel.Dock = DockStyle.Bottom;
				if (orderTypePanelCreated)
					orderTypePanel.Dock = DockStyle.Bottom;
				balancesPanel.Dock = DockStyle.Bottom;

				int pos = panelMain.Controls.GetChildIndex(this.panGraph);
				if (imbalancesPanelCreated)
					panelMain.Controls.SetChildIndex(this.imbalancesPanel, ++pos);

				panelMain.Controls.SetChildIndex(this.splitLevel1, ++pos);

				if (this.useNEWL1Panel)
					panelMain.Controls.SetChildIndex(this.quotePanel, ++pos);

				panelMain.Controls.SetChildIndex(this.panSource, ++pos);

				panelMain.Controls.SetChildIndex(this.balancesPanel, ++pos);
				if (orderTypePanelCreated)
					panelMain.Controls.SetChildIndex(this.orderTypePanel, ++pos);

				panelMain.Controls.SetChildIndex(this.qtyPanel, ++pos);
				panelMain.Controls.SetChildIndex(this.panTradeTicketUC, ++pos);
				panelMain.Controls.SetChildIndex(labelTradeNotice, ++pos);
			}
			else
			{
				// With the ticket on top, the sequence is reversed: labelTradeNotice and the
				// ticket come right after panGraph, and the level-I and source panels come last.
				panTradeTicketUC.Dock = DockStyle.Top;
				balancesPanel.Dock = DockStyle.Top;
				if (orderTypePanelCreated)
					orderTypePanel.Dock = DockStyle.Top;
				qtyPanel.Dock = DockStyle.Top;

				int pos = panelMain.Controls.GetChildIndex(this.panGraph);

				panelMain.Controls.SetChildIndex(labelTradeNotice, ++pos);

				panelMain.Controls.SetChildIndex(this.panTradeTicketUC, ++pos);
				panelMain.Controls.SetChildIndex(this.qtyPanel, ++pos);
				if (orderTypePanelCreated)
					panelMain.Controls.SetChildIndex(this.orderTypePanel, ++pos);
				panelMain.Controls.SetChildIndex(this.balancesPanel, ++pos);

				if (imbalancesPanelCreated)
					panelMain.Controls.SetChildIndex(this.imbalancesPanel, ++pos);

				if (this.useNEWL1Panel)
					panelMain.Controls.SetChildIndex(this.quotePanel, ++pos);

				if (this.useOLDL1Panel)
					panelMain.Controls.SetChildIndex(this.splitLevel1, ++pos);

				panelMain.Controls.SetChildIndex(this.panSource, ++pos);
			}

			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Returns true only when every ticket-related panel has the dock side the setting asks for
		/// and panelMain's children, read upward from panGraph's index, appear in exactly the
		/// expected sequence. Optional panels are skipped in the sequence when they are not created
		/// or not in use.
		/// </summary>
		private bool IsPanelOrderValid()
		{
			DockStyle testDockStyle = MTSettings.TRADE_L2_TicketOnButtom ? DockStyle.Bottom : DockStyle.Top;

			if (this.panTradeTicketUC.Dock != testDockStyle
				|| this.balancesPanel.Dock != testDockStyle
				|| this.qtyPanel.Dock != testDockStyle
				|| (this.orderTypePanelCreated && this.orderTypePanel.Dock != testDockStyle))
			{
				return false;
			}

			if (MTSettings.TRADE_L2_TicketOnButtom)
			{
				int pos = panelMain.Controls.GetChildIndex(this.panGraph);
				if (this.imbalancesPanelCreated)
					if (this.panelMain.Controls[++pos] != this.imbalancesPanel)
						return false;
				if (useOLDL1Panel)
				{
					if (this.panelMain.Controls[++pos] != this.splitLevel1)
						return false;
				}
				if (useNEWL1Panel)
				{
					if (this.panelMain.Controls[++pos] != quotePanel)
						return false;
				}

				if (this.panelMain.Controls[++pos] != this.panSource)
					return false;
				if (this.panelMain.Controls[++pos] != this.balancesPanel)
					return false;
				if (this.orderTypePanelCreated)
					if (this.panelMain.Controls[++pos] != this.orderTypePanel)
						return false;

				if (this.panelMain.Controls[++pos] != this.qtyPanel)
					return false;
				if (this.panelMain.Controls[++pos] != this.panTradeTicketUC)
					return false;
				if (this.panelMain.Controls[++pos] != labelTradeNotice)
					return false;
			}
			else
			{
				int pos = panelMain.Controls.GetChildIndex(this.panGraph);

				if (this.panelMain.Controls[++pos] != labelTradeNotice)
					return false;
				if (this.panelMain.Controls[++pos] != this.panTradeTicketUC)
					return false;
				if (this.panelMain.Controls[++pos] != this.qtyPanel)
					return false;
				if (this.orderTypePanelCreated)
					if (this.panelMain.Controls[++pos] != this.orderTypePanel)
						return false;
				if (this.panelMain.Controls[++pos] != this.balancesPanel)
					return false;
				if (this.imbalancesPanelCreated)
					if (this.panelMain.Controls[++pos] != this.imbalancesPanel)
						return false;
				if (this.useNEWL1Panel)
				{
					if (this.panelMain.Controls[++pos] != quotePanel)
						return false;
				}
				if (this.useOLDL1Panel)
				{
					if (this.panelMain.Controls[++pos] != this.splitLevel1)
						return false;
				}

				if (this.panelMain.Controls[++pos] != this.panSource)
					return false;
			}

			return true;
		}

		private void LogPanels()
		{
			StringBuilder sb = new StringBuilder();

			// Writes each child's collection position, its child index and its name, so the order
			// that IsPanelOrderValid checks can be read from the trace.
			for (int i = 0; i < this.panelMain.Controls.Count; i++)
			{
				Control c = panelMain.Controls[i];
				sb.AppendLine(string.Format("\t#{0}  \tCHILDINDEX={1} \tName={2}", i, panelMain.Controls.GetChildIndex(c), c.Name));
			}

			Trace.WriteLine(string.Format("LEVEL II PANELS:\r\n{0}", sb));
		}

		protected override void OnVisualThemeChanged(VisualStyle NewStyle)
		{
			// The recolouring is posted rather than run inline, and it is skipped if the window
			// has closed or been disposed by the time the callback runs.
			this.UIPost(a =>
			{
				if (IsClosed || this.IsDisposed)
					return;

				ApplyThemeColors(NewStyle);

				UpdateTradeNotice();
				balancesPanel.RecolorPanel();
				qtyPanel.UpdateTabs(true);
				RestoreButtonColors(this.panTradeTicketUC);
				if (orderTypePanelCreated) orderTypePanel.UpdateButtonColors();

				// The border colour follows the account key, so it is recomputed from
				// GetAccountKeyColor after the theme colours change.
				BorderColor = GetAccountKeyColor(AccountKey);

				UpdateRibbonItems(new ShouldFade((theme, item) => item == ribBtAddOption ? 99d : (item == ribBtFontGrow || item == ribBtFontShrink || item == ribMenuPanels) ? 0.99 : item == ribBTTradeReverse ? .7 : 0d), new ShouldFade((theme, item) => item == ribBTTradeReverse ? .7 : 0d));

				// The change label is green only for a positive change. Zero and negative changes
				// both take the negative colour, from the grid style when unthemed or from the
				// theme when themed.
				if (this.lastSymData != null)
					if (!IsThemed)
						labelValChange.ForeColor = lastSymData.Change > 0 ? valueGreenColor : Grid.styleNegativeValue.GetForeColor();
					else
						labelValChange.ForeColor = lastSymData.Change > 0 ? valueGreenColor : MTThemes.GetColor(Theme_Color.VALUE_NEGATIVE);

				this.SetColorScheme(this.ColorSchemeID);
			});
		}

		public override bool IsActive
		{
			get => base.IsActive;
			set
			{
				// The colour update is posted only when the value actually changes and the window
				// has been shown. Otherwise the base value is simply stored.
				if (base.IsActive != value
					&& IsShown)
				{
					base.IsActive = value;
					this.UIPost(a =>
					{
						if (IsClosed || this.IsDisposed)
							return;

						UpdateLevelIColors(false);
					});
				}
				else
					base.IsActive = value;
			}
		}

		/// <summary>
		/// Unless forced, does nothing when the active state is the same as at the last recolour or
		/// when level-I highlighting is off. In the second case the last state is not recorded.
		/// With highlighting on and the window active, the panel is shown light yellow with black
		/// text and a plain green for positive values.
		/// </summary>
		private void UpdateLevelIColors(bool forced)
		{
			if (!forced && (_lastUpdateColorsActiveStatus == IsActive
				|| !MTSettings.LEVELII_HighlightLevelI))
			{
				return;
			}
			_lastUpdateColorsActiveStatus = IsActive;

			bool active = MTSettings.LEVELII_HighlightLevelI && IsActive;

			Color bcol, fcol;
			if (active)
			{
				bcol = Color.LightYellow;
				fcol = Color.Black;
				valueGreenColor = Color.Green;
			}
			else
			{
				if (IsThemed)
				{
					bcol = MTThemes.GetColor(Theme_Color.BACKGROUND);
					fcol = MTThemes.GetColor(Theme_Color.TEXT);
					valueGreenColor = MTThemes.GetColor(Theme_Color.VALUE_POSITIVE_ALT);
				}
				else
				{
					bcol = Grid.Styles.EmptyArea.GetBackColor();
					fcol = Grid.Styles.EmptyArea.GetForeColor();
					valueGreenColor = Grid.stylePositiveValue.GetForeColor();
				}
			}

			// The new quote panel gets its colours through SetColors. The rest of the method
			// applies only to the old splitLevel1 panel, so it returns when that panel is not in
			// use.
			if (this.useNEWL1Panel)
			{
				if (this.quotePanel != null)
				{
					this.quotePanel.SetColors(bcol, fcol, valueGreenColor, Grid.styleNegativeValue.GetForeColor());
				}
			}

			if (!this.useOLDL1Panel)
				return;

			splitLevel1.BackColor = bcol;
			splitLevel1.ForeColor = fcol;
			splitLevel1.Panel1.BackColor = bcol;
			splitLevel1.Panel2.BackColor = bcol;
			splitLevel1.Panel1.ForeColor = fcol;
			splitLevel1.Panel2.ForeColor = fcol;

			foreach (Control c in splitLevel1.Panel1.Controls)
			{
				c.BackColor = bcol;
				c.ForeColor = fcol;
			}

			foreach (Control c in splitLevel1.Panel2.Controls)
			{
				c.BackColor = bcol;
				c.ForeColor = fcol;
			}

			Color forecolor = Color.Empty;
			// The sign is read from the label's text: any "-" selects the negative colour. The
			// same test on labelValPosQTY picks the short or long colours for the position.
			if (!IsThemed)
				forecolor = labelValChange.Text.Contains("-") ? Grid.styleNegativeValue.GetForeColor() : valueGreenColor;
			else
				forecolor = labelValChange.Text.Contains("-") ? MTThemes.GetColor(Theme_Color.VALUE_NEGATIVE) : valueGreenColor;
			labelValChange.ForeColor = forecolor;


			forecolor = labelValPosQTY.Text.Contains("-") ? TradeQTYTabs.POS_ShortForeColor : TradeQTYTabs.POS_LongForeColor;
			Color bckcolor = labelValPosQTY.Text.Contains("-") ? TradeQTYTabs.POS_ShortBackColor : TradeQTYTabs.POS_LongBackColor;
			labelValPosQTY.BackColor = bckcolor;
			labelValPosQTY.ForeColor = forecolor;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape while editing a number leaves the editor by moving focus to the grid, and the
			// key is consumed.
			if (keyData == Keys.Escape && InNumTextEdit)
			{
				ActiveControl = Grid;
				return true;
			}

			if (MTSettings.IsDevEnvironment)
				Trace.WriteLine(string.Format("LEVEL II raw data ProcessCmdKey  key = {0} ActiveControl={1}", keyData, this.ActiveControl?.Name));

			// Up, Down and the cancel-selected shortcut are offered to the order-link handling
			// only when no number is being edited, trading is enabled and the ticket is not shown.
			// If that handling does not claim the key, it falls through to the base handler.
			if (!InNumTextEdit && TradingEnabled && !TradeShowTicket
				&& (keyData == Keys.Up || keyData == Keys.Down || keyData == MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Many_CancelSelected)))
			{
				if (TradeAccountView.ProcessLevelIIOrderLinkKeys(AccountKey, keyData))
					return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// The operator || short-circuits: when ExistingResult is already true, neither handler
		/// runs, and ProcessShowTypedSymbol runs only if ProcessShortcuts returned false.
		/// </summary>
		protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
		{
			bool R = ExistingResult;
			R = R || ProcessShortcuts(keyData);
			R = R || ProcessShowTypedSymbol(keyData);
			return R;
		}

		private bool ProcessShowTypedSymbol(Keys keyData)
		{
			bool R = false;

			// When numeric keys go separately to price and quantity, keys in tradeForwardAllKeys
			// are sent to the visible ticket. This happens only if its last key press was more
			// than 1,000,000 ticks ago (0.1 second), and the ticket's result is returned directly.
			if (MTSettings.TRADE_SepNumKeysForPriceQTY)
			{
				if (TradeUC != null && TradeUC.Visible && (DateTime.Now - TradeUC.LastKeyPress).Ticks > 1000000)
				{
					if (TradeTicketBaseUC.tradeForwardAllKeys.Contains(keyData))
					{
						Message m = new Message();
						return TradeUC.PublicProcessCmdKey(ref m, keyData);
					}
				}
			}

			string KeyStr = WinAPI.VirtualKeyToChar(keyData);

			// A key starts a typed symbol only when no text is being edited, neither Ctrl nor Alt
			// is held, the character is a valid symbol start and the key is not a main action
			// shortcut.
			if (!EditingTextSoNoNewSymbol && ((int)keyData & (int)Keys.Control) == 0 && ((int)keyData & (int)Keys.Alt) == 0 && util.IsValidSymbolStart(KeyStr, !InNumTextEdit) && !ProcessMainActionShortcuts(keyData, true))
			{
				bool letsgo = true;
				// Inside the ticket, keys typed into a combo, or a "." typed into a numeric edit,
				// belong to that control, so no symbol entry is started.
				if (base.ActiveControl == this.TradeUC && TradeUC?.ActiveControl != null)
				{
					if (TradeUC.ActiveControl is C1Combo || TradeUC.ActiveControl?.Parent is C1Combo)
						letsgo = false;
					else if (TradeUC.ActiveControl is MTNumericEdit && KeyStr == ".")
						letsgo = false;
				}

				if (letsgo)
				{
					R = true;
					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("LEVEL II ProcessShowTypedSymbol - Calling ShowTypedSymbol keyStr={0} ShiftPressed={1} ControlPressed={2} AltPressed={3} keyData={4}  | for WinID={5} Text={6}", KeyStr, ShiftPressed, ControlPressed, AltPressed, keyData, base.InstanceID, base.SafeText));

					ShowTypedSymbol(KeyStr);
				}
			}
			return R;
		}

		/// <summary>
		/// Ctrl with plus or minus, from either the main keys or the keypad and with or without
		/// Shift, changes the grid font by half a point. The method returns false in every case, so
		/// the caller still goes on to ProcessShowTypedSymbol.
		/// </summary>
		protected bool ProcessShortcuts(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Control | Keys.Oemplus:       // grow grid font
				case Keys.Control | Keys.Add:
				case Keys.Control | Keys.Shift | Keys.Oemplus:
					GridFontChange(0.5f);
					break;
				case Keys.Control | Keys.OemMinus:      // shrink grid font
				case Keys.Control | Keys.Subtract:
				case Keys.Control | Keys.Shift | Keys.OemMinus:
					GridFontChange(-0.5f);
					break;
			}

			return false;
		}

		public override void RemoveStreamerID(string streamerID, StreamerSymbolSubTypeFlags subType = StreamerSymbolSubTypeFlags.ALL)
		{
			// Only removals that include the LEVELII_BID subtype matter here. The current streamer
			// is cleared only when it matches, but the sources list is repopulated either way.
			if ((subType & StreamerSymbolSubTypeFlags.LEVELII_BID) == 0)
				return;

			if (StreamerID == streamerID) StreamerID = null;
			UIPost(PopulateSources);
		}

		private void ribBtHotkeys_Click(object sender, EventArgs e)
		{
			// The settings window is shown as a single panel unless it is already open with its
			// menu.
			SettingsWindow.ShowOnlyThePanel = !MTSettings.IsSettingsWindowOpen || MTSettings.IsSettingsWindowOpenWithNoMenu;
			MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys));
		}

		/// <summary>
		/// Method called from Hotkey Editor when a new hotkey is saved.
		/// </summary>
		public string SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm)
		{
			// IDs containing ":nosave" are never stored, and the editor entry can still be
			// removed. For IDs starting with "new", the property is set to null and then
			// reassigned from its own getter before the record is added. The resulting ID is what
			// the caller receives.
			if (!key.UniqueID.Contains(":nosave"))
			{
				if (key.UniqueID.StartsWith("new"))
				{
					key.UniqueID = null;
					key.UniqueID = key.UniqueID;
				}

				MTSettings.Hotkeys.AddItem(key);
				MTSettings.Hotkeys.RecalcActiveKeys();
			}

			if (RemoveForm) OpenedEditors.Remove(key.UniqueID);
			return key.UniqueID;
		}

		private void SaveSavedOrder(string orderID, string orderName, bool EditOnly)
		{
			if (TradeUC == null)
				return;

			MTHotkeyRec hotkey;
			// Editing loads the stored record. Otherwise the order is built from the ticket with
			// BuildOrder(true) and turned into a hotkey, then rebuilt with BuildOrder(false) after
			// UpdateSavedOrder has filled the hotkey.
			if (EditOnly)
				hotkey = MTSettings.Hotkeys.GetItem(orderID);
			else
			{
				TradeUC.BuildOrder(true);
				hotkey = MTSettings.Hotkeys.MakeHotkeyFromOrder(orderID, null, CurrentOrder, QuoteLast);

				TradeUC.UpdateSavedOrder(hotkey);

				TradeUC.BuildOrder(false);
			}
			// The editor works on a copy, so the stored record changes only when
			// SaveHotKeyFromEditor adds the edited key.
			hotkey = hotkey.Copy();
			// A new button gets a temporary ID from the running counter, for example "new0" and
			// then "new1", and the ID is tracked in OpenedEditors while the editor is open.
			if (orderID == null)
				hotkey.UniqueID = "new" + newcount++;

			HotkeyEditor.CreateInThread(MTSettings.Hotkeys, hotkey, MTSettings.Hotkeys.GlobalVars, new SaveHotkeyMethod(SaveHotKeyFromEditor), false, this);
			OpenedEditors.AddIfNotExist(hotkey.UniqueID);
		}

		private void DoSavedOrders(StoredOrderDropdownActions action, string ID)
		{
			switch (action)
			{
				case StoredOrderDropdownActions.New:                                // Add new button - popup a save options menu
					SaveSavedOrder(null, null, false);
					break;

				case StoredOrderDropdownActions.Drop:
					{                	// Make this button an upper right drop down button
						var existKey = MTSettings.Hotkeys.GetItem(ID);
						if (existKey != null)
						{
							// Drop is done by text replacement on the serialized JSON: every Send
							// value listed here becomes "false" and Drop becomes "true". A pattern
							// matches only when the text is exactly in the form "Send": "value",
							// with one space after the colon.
							string json = existKey.JSON.ToString();
							json = json.Replace("\"Send\": \"true\"", "\"Send\": \"false\"");
							json = json.Replace("\"Send\": \"CancelThenSend\"", "\"Send\": \"false\"");
							json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"false\"");
							json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"false\"");
							json = json.Replace("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"false\"");
							json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"false\"");
							json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"false\"");
							json = json.Replace("\"Drop\": \"false\"", "\"Drop\": \"true\"");
							existKey.JSON = JSONUtil.JObjectParse(json);

							// Reload our current data since it has changed
							if (existKey != null)
								JSONPaste(existKey.JSON.ToString(), false, true, existKey.UniqueID);
						}
					}
					break;

				case StoredOrderDropdownActions.Default:
					{             // Make this button a default upper left dropdown button
						MTHotkeyRec key = MTSettings.Hotkeys.GetItem(ID);
						// Default does not change the stored record. It only loads the hotkey's
						// JSON into this window.
						if (key != null) JSONPaste(key.JSON.ToString(), false, true, key.UniqueID);
					}
					break;

				case StoredOrderDropdownActions.Send:
					{                  // Make this button an upper right SEND button
						var existKey = MTSettings.Hotkeys.GetItem(ID);
						if (existKey != null)
						{
							// Send is the opposite of Drop: the listed Send values become "true"
							// and Drop becomes "false". The rewritten JSON is then loaded into the
							// window.
							string json = existKey.JSON.ToString();
							json = json.Replace("\"Send\": \"false\"", "\"Send\": \"true\"");
							json = json.Replace("\"Send\": \"CancelThenSend\"", "\"Send\": \"true\"");
							json = json.ReplaceAll("\"Send\": \"CancelBuysThenSend\"", "\"Send\": \"true\"");
							json = json.ReplaceAll("\"Send\": \"CancelSellsThenSend\"", "\"Send\": \"true\"");
							json = json.ReplaceAll("\"Send\": \"CancelStopsThenSend\"", "\"Send\": \"true\"");
							json = json.ReplaceAll("\"Send\": \"CancelBuyStopsThenSend\"", "\"Send\": \"true\"");
							json = json.ReplaceAll("\"Send\": \"CancelSellStopsThenSend\"", "\"Send\": \"true\"");
							json = json.Replace("\"Drop\": \"true\"", "\"Drop\": \"false\"");
							existKey.JSON = JSONUtil.JObjectParse(json);

							// Reload our current data since it has changed
							if (existKey != null)
								JSONPaste(existKey.JSON.ToString(), false, true, existKey.UniqueID);
						}
						break;
					}

				case StoredOrderDropdownActions.Save:                                 // Save existing button
					SaveSavedOrder(ID, null, false);
					break;

				case StoredOrderDropdownActions.Delete:                               // Delete existing button
					var delKey = MTSettings.Hotkeys.GetItem(ID);
					if (delKey != null)
					{
						// The hotkey is removed only when the user confirms with OK. Cancel, or an
						// ID that is not found, leaves the hotkeys unchanged.
						DialogResult result = TaskDialog.TaskDialog.ShowTaskDialogBox(this,
							"Delete Hot Button", $"Delete Hot Button named \"{delKey.ShortDesc}\"?", "", null, null, null, null, null,
							eTaskDialogButtons.OKCancel, eSysIcons.Information, eSysIcons.Shield, 1);

						if (result == DialogResult.OK)
						{
							MTSettings.Hotkeys.Remove(ID);
						}
					}
					break;

				case StoredOrderDropdownActions.Edit:
					SaveSavedOrder(ID, null, true);
					break;
			}
		}

		private void ribBtSavedOrders_Click(object sender, EventArgs e)
		{
			// The dropdown's DialogResult is ignored. Every callback is passed straight to
			// DoSavedOrders with the chosen action and ID.
			StoredOrderDropdown.ShowStoredOrders(this, delegate (DialogResult dltResult, StoredOrderDropdownActions actions, string storedOrderID)
			{
				DoSavedOrders(actions, storedOrderID);
			});
		}

		private void ribCBShowOpenOrders_CheckedChanged(object sender, EventArgs e)
		{
			// The flag is cleared while ShowOpenOrders is set, so a CheckedChanged raised during
			// that assignment does nothing.
			if (Do_ribCBShowOpenedOrdersChecked)
			{
				Do_ribCBShowOpenedOrdersChecked = false;

				ShowOpenOrders = ribCBShowOpenOrders.Checked;

				Do_ribCBShowOpenedOrdersChecked = true;
			}
		}

		private void ribBtTEST_Click(object sender, EventArgs e)
		{
			// Fetches fresh depth data before redrawing it.
			this.GetDepthData();
			this.RedrawDepth();
		}
	}
}
