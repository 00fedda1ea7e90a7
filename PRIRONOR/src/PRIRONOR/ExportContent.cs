using System;

namespace PRIRONOR
{
	/// <summary>
	/// The kinds of content that go into an exported bundle (a log upload or a settings export).
	/// </summary>
	[Flags]
	public enum ExportContent
	{
		UserSettings = 1 << 0,
		Portfolios = 1 << 1,
		CurrentLayout = 1 << 2,
		ChartColorSets = 1 << 3,
		TimeframesHolidays = 1 << 4,
		Logs = 1 << 5,
		Alerts = 1 << 6,
		Paintbars = 1 << 7,
		KeyboardShortcuts = 1 << 8,
		Hotkeys = 1 << 9,
		UserLogs = 1 << 10,
		Errors = 1 << 11,
		LogBackup = 1 << 12,
		Layouts = 1 << 13,
		ColumnLayouts = 1 << 14,
		ChartTemplates = 1 << 15,
		OptionRiskSettings = 1 << 16,
	}
}
