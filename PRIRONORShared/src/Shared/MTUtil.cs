using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Small helpers for the clock, password hashes, user names, the vendor servers' reply pages and
	/// exchange codes.
	/// </summary>
	public static class MTUtil
	{
		/// <summary>
		/// How far the server's clock is ahead of this machine's.
		/// </summary>
		public static TimeSpan ServerTimeOffset = TimeSpan.Zero;

		/// <summary>
		/// The IDs of the streamers the program runs without showing them to the user.
		/// </summary>
		public static readonly HashSet<string> HiddenStreamers = new HashSet<string>();

		/// <summary>
		/// The current UTC time on the server's clock.
		/// </summary>
		public static DateTime UtcNowSynced
		{
			get { return DateTime.UtcNow + ServerTimeOffset; }
		}

		/// <summary>
		/// The price step of a crypto currency quoted around price: five significant digits, so
		/// 50000 gives 1 and 2000 gives 0.1.
		/// </summary>
		public static double CryptoTradeIncrement(double price)
		{
			if (price <= 0) return 0.00000001;
			return Math.Pow(10, Math.Floor(Math.Log10(price)) - 4);
		}

		/// <summary>
		/// The lowercase hex SHA-256 of the password's UTF-8 text, as the servers expect it; null for null.
		/// </summary>
		public static string GetPasswordHash(string password)
		{
			if (password == null) return null;
			using (SHA256 sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// The texts of the &lt;tag time="..."&gt;text&lt;/tag&gt; events of a page ("Event" when tag is null)
		/// that happened after since; events without a readable time are included when includeUndated is true.
		/// </summary>
		public static List<string> GetHistEvents(string source, string tag, DateTime since, bool includeUndated)
		{
			List<string> events = new List<string>();
			if (string.IsNullOrEmpty(source)) return events;
			string name = Regex.Escape(tag ?? "Event");
			foreach (Match match in Regex.Matches(source, "<" + name + @"(\s[^>]*)?>(.*?)</" + name + @"\s*>", RegexOptions.Singleline))
			{
				Match time = Regex.Match(match.Groups[1].Value, "time\\s*=\\s*\"([^\"]*)\"");
				if (time.Success && DateTime.TryParse(time.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime when))
				{
					if (when > since) events.Add(match.Groups[2].Value);
				}
				else if (includeUndated) events.Add(match.Groups[2].Value);
			}
			return events;
		}

		/// <summary>
		/// The environment prefix of a user name ("DEMO" for "DEMO:joe"), upper-cased when asked; null when there is none.
		/// </summary>
		public static string GetUsernamePrefixEnv(string username, bool upperCase)
		{
			int index = username?.IndexOf(':') ?? -1;
			if (index < 0) return null;
			string prefix = username.Substring(0, index);
			return upperCase ? prefix.ToUpperInvariant() : prefix;
		}

		private static readonly Dictionary<char, string> ExchangeCodes = new Dictionary<char, string>
		{
			{ 'A', "AMEX" }, { 'B', "BX" }, { 'C', "NSX" }, { 'D', "ADF" }, { 'I', "ISE" }, { 'J', "EDGA" }, { 'K', "EDGX" },
			{ 'M', "CHX" }, { 'N', "NYSE" }, { 'P', "ARCA" }, { 'Q', "NSDQ" }, { 'V', "IEX" }, { 'X', "PSX" }, { 'Y', "BYX" }, { 'Z', "BZX" }
		};

		/// <summary>
		/// The short name of a quote's exchange from its one-letter code ("NSDQ" for 'Q'): empty for
		/// no code, the letter itself for one not in the list.
		/// </summary>
		public static string ExchangeGetCode(char exchange)
		{
			if (exchange == '\0') return "";
			return ExchangeCodes.TryGetValue(exchange, out string code) ? code : exchange.ToString();
		}

		/// <summary>
		/// A new random ID of eight letters and digits; it may repeat one given before.
		/// </summary>
		public static string GenerateShortID()
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			byte[] bytes = Guid.NewGuid().ToByteArray();
			return new string(bytes.Take(8).Select(b => chars[b % chars.Length]).ToArray());
		}

		/// <summary>
		/// The symbols of a list separated by commas, semicolons, spaces or lines, upper-cased; empty
		/// for an empty list, null when one of them is not a symbol.
		/// </summary>
		public static string[] ParseSymbolsToArray(string symbols)
		{
			string[] list = (symbols ?? "").ToUpperInvariant().Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			return list.All(symbol => Regex.IsMatch(symbol, @"^[A-Z0-9.\-/^$=:]+$")) ? list : null;
		}

		/// <summary>
		/// Whether a typed character can begin a symbol: a letter, or '$', '.', '/' and '^' (indices,
		/// options, futures); a digit only when allowDigits.
		/// </summary>
		public static bool IsValidSymbolStart(string keyStr, bool allowDigits)
		{
			if (string.IsNullOrEmpty(keyStr) || keyStr.Length != 1) return false;
			char c = keyStr[0];
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || "$./^".IndexOf(c) >= 0 || (allowDigits && char.IsDigit(c));
		}

		/// <summary>
		/// The round lot of a symbol: 100 for a US stock or ETF name (letters, with an optional class
		/// such as BRK.B), 1 for anything else.
		/// </summary>
		public static int GetLotSize(string symbol)
		{
			return Regex.IsMatch(symbol ?? "", @"^[A-Z]+(\.[A-Z])?$") ? 100 : 1;
		}
	}
}
