/*
 * Lets the input panel tell its enclosing SettingsWindow about mouse-wheel input by posing it as a
 * left-button-down parent notification, then handles the wheel normally.
 */
using System;
using System.Windows.Forms;

using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
    class SettingsC1InputPanel : C1.Win.C1InputPanel.C1InputPanel
    {
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case (int)WinAPI.WM_.MOUSEWHEEL:
                case (int)WinAPI.WM_.MOUSEHWHEEL:
                    {
                        Control Current = Parent;
                        // Walks up the parent chain; outside any SettingsWindow, Current ends null
                        // and nothing is sent.
                        while (Current != null && !(Current is SettingsWindow))
                            Current = Current.Parent;
                        if (Current != null)
                            WinAPI.SendMessage(Current.Handle, (uint)WinAPI.WM_.PARENTNOTIFY, (IntPtr)WinAPI.WM_.LBUTTONDOWN, IntPtr.Zero);
                        break;
                    }
            }

            // Reached for every message, so wheel scrolling still works.
            base.WndProc(ref m);
        }
    }
}
