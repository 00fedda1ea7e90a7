using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Collects the errors of this run (the last 1000) and writes each one to the log.
	/// </summary>
	public static class MTError
	{
		private static readonly List<MTErrorObj> _errors = new List<MTErrorObj>();

		public static void AddError(MTErrorObj error)
		{
			lock (_errors)
			{
				_errors.Add(error);
				if (_errors.Count > 1000) _errors.RemoveAt(0);
			}
			Trace.WriteLine(error.ToString(), "~ERR~");
		}

		public static void AddError(MTErrorObj.ErrorTypes type, MTErrorObj.Severities severity, MTErrorObj.Actions action, string message = null, string details = null, Exception exception = null, string source = null)
		{
			AddError(new MTErrorObj(type, severity, action, message, details, exception, source));
		}

		public static void AddError(MTErrorObj.ErrorTypes type, MTErrorObj.Severities severity, MTErrorObj.Actions action, Exception exc, string source = null)
		{
			AddError(new MTErrorObj(type, severity, action, null, null, exc, source));
		}

		/// <summary>
		/// Writes a status line to the log without recording an error.
		/// </summary>
		public static void WriteLine(MTErrorObj.ErrorTypes type, string message, string source = null)
		{
			Trace.WriteLine($"{type} {source}: {message}", "~INF~");
		}

		public static MTErrorObj[] GetErrors()
		{
			lock (_errors) return _errors.ToArray();
		}
	}
}
