using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Runs work after a delay.
	/// </summary>
	public class MTDelayedAction
	{
		/// <summary>
		/// Runs the action after delayMs, on the context getContext gives (the UI thread of a
		/// window) or else on a pool thread. It does not run once the token is cancelled, nor
		/// when owner is a control that has been disposed by then. An error is reported under name.
		/// </summary>
		public static Task DelayedAction(int delayMs, Action action, string name = null, object owner = null, Func<SynchronizationContext> getContext = null, CancellationToken token = default(CancellationToken))
		{
			return Task.Delay(delayMs, token).ContinueWith(t =>
			{
				void Run(object state)
				{
					if (token.IsCancellationRequested || (owner as Control)?.IsDisposed == true) return;
					try
					{
						action();
					}
					catch (Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning, MTErrorObj.Actions.Logged, null, null, ex, name);
					}
				}
				SynchronizationContext context = getContext?.Invoke();
				if (context != null) context.Post(Run, null);
				else Run(null);
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
		}
	}
}
