using System;
using System.Diagnostics;
using System.IO;

namespace PRIRONOR.Util
{
	public enum LogLevelFilter
	{
		INFORMATION = 10,
	}

	/// <summary>
	/// The log level switch and the log file. A message of level n is written when n is at or
	/// below CurrentLevel, so higher numbers are more detailed. Once the log file grows past
	/// MaxFileSize it is moved aside as a backup and LogRollover is raised.
	/// </summary>
	public static class MTLogging
	{
		public static int CurrentLevel = 10;
		public static int MaxFileSize = 10000000;
		public static int BufferQueLogLevel = 0;
		public static string LogFileName { get; private set; }
		public static event EventHandler<LogRolloverEventArgs> LogRollover;

		public static bool Level(int level) => level <= CurrentLevel;
		public static bool Level(LogLevelFilter level) => Level((int)level);

		/// <summary>
		/// Starts writing every Trace line to PRIRONOR.log in the given folder.
		/// </summary>
		public static void Start(string logFolder)
		{
			Directory.CreateDirectory(logFolder);
			LogFileName = Path.Combine(logFolder, "PRIRONOR.log");
			Trace.Listeners.Add(new LogFileListener());
		}

		/// <summary>
		/// The backups left by earlier rollovers, oldest first.
		/// </summary>
		public static string[] GetBackupFiles()
		{
			if (LogFileName == null) return new string[0];
			var files = Directory.GetFiles(Path.GetDirectoryName(LogFileName), "PRIRONOR_*.log");
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		private class LogFileListener : TraceListener
		{
			private readonly object _lock = new object();

			public override void Write(string message) => WriteLine(message, null);
			public override void WriteLine(string message) => WriteLine(message, null);

			public override void WriteLine(string message, string category)
			{
				string backup = null;
				lock (_lock)
				{
					File.AppendAllText(LogFileName, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {category} {message}\r\n");
					if (new FileInfo(LogFileName).Length > MaxFileSize)
					{
						backup = Path.Combine(Path.GetDirectoryName(LogFileName), $"PRIRONOR_{DateTime.UtcNow:yyyyMMdd_HHmmss_fff}.log");
						File.Move(LogFileName, backup);
					}
				}
				// Raised outside the lock, because the handlers write to the log themselves.
				if (backup != null) LogRollover?.Invoke(null, new LogRolloverEventArgs(backup));
			}
		}
	}

	public class LogRolloverEventArgs : EventArgs
	{
		public LogRolloverEventArgs(string backupFileName) { BackupFileName = backupFileName; }
		public string BackupFileName { get; private set; }
	}
}
