using System;

namespace PRIRONOR
{
	/// <summary>
	/// Work handed to the app to run on its main (UI) thread.
	/// </summary>
	public interface IActionQueue
	{
		void AddAction(ActionCommand command, string source = null, object data = null);
		void AddAction(Action work, object data, string description);
	}
}
