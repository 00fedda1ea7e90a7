using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// Shows notifications as taskbar-style popups at the bottom right of the screen and keeps the
	/// list of those on show.
	/// </summary>
	public static class NotifyManager
	{
		private static readonly object _lock = new object();
		private static readonly List<TBNotifyEventGeneral> _events = new List<TBNotifyEventGeneral>();
		private static readonly Dictionary<TBNotifyEventGeneral, TaskbarNotifierWindow> _windows = new Dictionary<TBNotifyEventGeneral, TaskbarNotifierWindow>();

		/// <summary>
		/// Shows the notification in a popup that closes itself after its DelayStaying.
		/// </summary>
		public static void AddEvent(TBNotifyEventGeneral ev)
		{
			if (ev == null)
				throw new ArgumentNullException(nameof(ev));
			lock (_lock)
				_events.Add(ev);
			RunOnUIThread(() =>
			{
				lock (_lock)
				{
					// Removed before the UI got to it.
					if (!_events.Contains(ev))
						return;
				}
				var window = new TaskbarNotifierWindow(ev);
				var area = Screen.PrimaryScreen.WorkingArea;
				int stacked = 0;
				lock (_lock)
				{
					// The lowest place that no popup on show holds.
					while (_windows.Values.Any(w => w.Top == area.Bottom - window.Height * (stacked + 1)))
						stacked++;
					_windows[ev] = window;
				}
				window.FormClosed += (s, e) => Remove(ev);
				window.Location = new System.Drawing.Point(area.Right - window.Width, area.Bottom - window.Height * (stacked + 1));
				window.Show();
			});
		}

		/// <summary>
		/// Removes the notifications that match and closes their popups.
		/// </summary>
		public static void RemoveEvent(Predicate<TBNotifyEventGeneral> match)
		{
			List<TaskbarNotifierWindow> toClose = new List<TaskbarNotifierWindow>();
			lock (_lock)
			{
				foreach (var ev in _events.Where(x => match(x)).ToList())
				{
					_events.Remove(ev);
					if (_windows.TryGetValue(ev, out var window))
					{
						_windows.Remove(ev);
						toClose.Add(window);
					}
				}
			}
			foreach (var window in toClose)
				RunOnUIThread(() => { if (!window.IsDisposed) window.Close(); });
		}

		private static void Remove(TBNotifyEventGeneral ev)
		{
			lock (_lock)
			{
				_events.Remove(ev);
				_windows.Remove(ev);
			}
		}

		/// <summary>
		/// Runs the work on the thread of the program's windows when called from another thread.
		/// </summary>
		private static void RunOnUIThread(Action action)
		{
			Form main = Application.OpenForms.Cast<Form>().FirstOrDefault();
			if (main != null && main.InvokeRequired)
				main.BeginInvoke(action);
			else
				action();
		}
	}
}
