namespace PRIRONOR.Shared
{
	/// <summary>
	/// What the scripts see of the program: the account's switches and limits, and the channel
	/// through which a script asks the program to show a notification.
	/// </summary>
	public class ScriptPrompt
	{
		public static bool IsDeveloper;
		public static bool IsCoreDeveloper;
		public static bool IsPremium;
		public static bool IsAlphaRelease;
		public static bool IsFenmeno;
		public static int MaxDaysOnCharts;
		public static string Username;
		public static string APIPermittedTYPE;
		public static bool MaxBFDaysOverride;
		public static bool MaxSymbolsOverride;
		public static bool ShortInactivityKeepAlive;
		public static bool DEBUG_Flag1;
		public static bool LOG_VWAP;
		/// <summary>
		/// Asks the program to send its AL logs; the program clears it when it sends them.
		/// </summary>
		public static bool LOGGING_SendLogsAL;

		public delegate void NotifyEventHandler(NotificationEventRec notificationRec);
		public static event NotifyEventHandler NotifyEvent;

		/// <summary>
		/// Hands a script's notification to the program.
		/// </summary>
		public static void Notify(NotificationEventRec notificationRec)
		{
			NotifyEvent?.Invoke(notificationRec);
		}

		public class NotificationEventRec
		{
			public string StreamerID { get; set; }
			public string EventID { get; set; }
			public string Title { get; set; }
			public string Message { get; set; }
			public string ClickURL { get; set; }
			/// <summary>
			/// How long the notification stays, in milliseconds; 0 keeps the notifier's default.
			/// </summary>
			public int DelayStaying { get; set; }
			/// <summary>
			/// Replace a shown notification with the same StreamerID and EventID.
			/// </summary>
			public bool CloseExisting { get; set; }
		}
	}
}
