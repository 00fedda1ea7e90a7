using System;

namespace PRIRONOR.Util
{
	/// <summary>
	/// One reported error: what kind it is, how bad, what was done about it and what caused it.
	/// </summary>
	public class MTErrorObj
	{
		public enum ErrorTypes { Exception, GENERAL, LOGIN, Software, Program, WebView, Status, DataError, MT, Misc }
		public enum Severities { Warning, WARNING = Warning, Important, ERROR, CRITICAL, Medium, Error = ERROR, High, Prompt, TooMany, Notification, Silent }
		[Flags]
		public enum Actions { None = 0, Delete = 1, Reported = 2, LOG = 4, LogAndContinue = 8, LogAndDismiss = 16, ShowDialog = 32, LogOnly = 64, Continue = 128, Logged = LOG, Warning = 256, Report = 512, Ignore = 1024, Retry = 2048, Rethrow = 4096, Log = LOG, Both = LOG | ShowDialog, ShowError = ShowDialog, NonInvasive = LogOnly }

		public MTErrorObj(ErrorTypes type, Severities severity, Actions action, string message = null, string details = null, Exception ex = null, string source = null)
		{
			Time = DateTime.UtcNow;
			ErrorType = type;
			Severity = severity;
			Action = action;
			Message = message ?? ex?.Message;
			Details = details;
			Exception = ex;
			Source = source;
		}

		public DateTime Time { get; private set; }
		public ErrorTypes ErrorType { get; private set; }
		public Severities Severity { get; private set; }
		public Actions Action { get; private set; }
		public string Message { get; private set; }
		public string Details { get; private set; }
		public Exception Exception { get; private set; }
		public string Source { get; private set; }

		public override string ToString()
		{
			string text = $"{Time:yyyy-MM-dd HH:mm:ss} {ErrorType} {Severity} {Action} {Source}: {Message}";
			if (Details != null) text += "\r\n" + Details;
			if (Exception != null) text += "\r\n" + Exception.CleanStackTrace();
			return text;
		}
	}
}
