/*
 * Defines the account's permissions as a 64-bit flags enum in which every name owns a single bit.
 * Any set of names combines with | into one value and is tested with & or HasFlag.
 */
using System;

namespace PRIRONOR.Util.ServerShared
{
	/// <summary>
	/// The account's permissions and restrictions, sent by the sign-in server as space-separated
	/// names (some with ":value").
	/// </summary>
	[Flags]
	public enum LoginFlags : ulong
	{
		/// <summary>
		/// HasFlag(NONE) is true for every value, so test for no flags with == NONE.
		/// </summary>
		NONE = 0,
		DEV = 1UL << 0,
		ADMIN = 1UL << 1,
		WS_SERV = 1UL << 2,
		API_SERV = 1UL << 3,
		NORESTRICT_HOTKEYS = 1UL << 4,
		NORESTRICT_SAVORD = 1UL << 5,
		RESTRICT_CONDORD = 1UL << 6,
		FULLSUB = 1UL << 7,
		PROPLAN = 1UL << 8,
		TRIALSUB = 1UL << 9,
		NORESTRICT_CLEARIND = 1UL << 10,
		NORESTRICT_REPLAY = 1UL << 11,
		STREAMERS_HIGHER_PRIORITY = 1UL << 12,
		CRYPTO_ARB = 1UL << 13,
		KPS_MULTILEG = 1UL << 14,
		RESTRICT_Charts = 1UL << 15,
		CHARTFEATURES = 1UL << 16,
		RESTRICT_CANDLEPATTERNS = 1UL << 17,
		RESTRICT_L2 = 1UL << 18,
		RESTRICT_Alerts = 1UL << 19,
		ExpireMTPortfolios = 1UL << 20,
		RESTRICT_TradingAccounts = 1UL << 21,
		RESTRICT_SymbolsInPorts = 1UL << 22,
		RESTRICT_DaysOnCharts = 1UL << 23,
		OPTRISK = 1UL << 24,
		DOM = 1UL << 25,
		RESTRICT_Sites = 1UL << 26,
		AUTHIND = 1UL << 27,
		COLLECT_LOGS = 1UL << 28,
		CHART_30MIN = 1UL << 29,
		CHART_1HOUR = 1UL << 30,
		CHART_4HOUR = 1UL << 31,
		/// <summary>
		/// Bit 32 lies beyond a 32-bit range, which is why the enum's base type is ulong.
		/// </summary>
		AllowCustomSite = 1UL << 32,
	}
}
