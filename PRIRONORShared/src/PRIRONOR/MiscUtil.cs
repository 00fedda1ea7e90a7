using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Extension methods on strings, numbers, exceptions and tasks that every part uses.
	/// </summary>
	public static class MiscUtil
	{
		/// <summary>
		/// The text before the first separator, or the whole text when there is none.
		/// </summary>
		public static string SubstringBefore(this string source, string separator, StringComparison comparison = StringComparison.Ordinal)
		{
			int index = source.IndexOf(separator, comparison);
			return index < 0 ? source : source.Substring(0, index);
		}

		/// <summary>
		/// The first count characters, or the whole text when it is shorter.
		/// </summary>
		public static string SubstringBefore(this string source, int count)
		{
			return source.Length <= count ? source : source.Substring(0, count);
		}

		/// <summary>
		/// The text after the first separator, or null when there is none.
		/// </summary>
		public static string SubstringAfter(this string source, string separator, StringComparison comparison = StringComparison.Ordinal)
		{
			int index = source.IndexOf(separator, comparison);
			return index < 0 ? null : source.Substring(index + separator.Length);
		}

		/// <summary>
		/// The text with every occurrence of oldValue replaced, in one pass (ordinal); null stays null.
		/// </summary>
		public static string ReplaceAll(this string source, string oldValue, string newValue)
		{
			return source?.Replace(oldValue, newValue);
		}

		/// <summary>
		/// How many times value occurs in the text, without overlaps.
		/// </summary>
		public static int Count(this string source, string value)
		{
			int count = 0;
			for (int index = source.IndexOf(value, StringComparison.Ordinal); index >= 0; index = source.IndexOf(value, index + value.Length, StringComparison.Ordinal))
				count++;
			return count;
		}

		/// <summary>
		/// The caller's stack, at most depth frames, one per line.
		/// </summary>
		public static string GetStackTrace(int depth)
		{
			return string.Join("\r\n", new StackTrace(1, false).GetFrames().Take(depth).Select(f => f.GetMethod()?.DeclaringType?.Name + "." + f.GetMethod()?.Name));
		}

		public static bool StartsWithInvariantIgnoreCase(this string source, string value)
		{
			return source.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
		}

		public static int TryParse(this string source, int defaultValue)
		{
			return int.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
		}

		public static bool EqualsInvariantIgnoreCase(this string source, string value)
		{
			return string.Equals(source, value, StringComparison.InvariantCultureIgnoreCase);
		}

		public static decimal TryParse(this string source, decimal defaultValue)
		{
			return decimal.TryParse(source, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : defaultValue;
		}

		/// <summary>
		/// The date in the given format, or defaultValue; with trim, spaces around the text are allowed.
		/// </summary>
		public static DateTime TryParse(this string source, DateTime defaultValue, string format, IFormatProvider provider, DateTimeStyles styles, bool trim)
		{
			if (trim) source = source?.Trim();
			return DateTime.TryParseExact(source, format, provider, styles, out DateTime value) ? value : defaultValue;
		}

		public static T GetStringEnum<T>(this string source, T defaultValue, bool ignoreCase) where T : struct
		{
			return Enum.TryParse(source, ignoreCase, out T value) && Enum.IsDefined(typeof(T), value) ? value : defaultValue;
		}

		/// <summary>
		/// Hides a secret for the log, keeping only its length.
		/// </summary>
		public static string CryptUserInfo(this string source)
		{
			return source == null ? null : new string('*', source.Length);
		}

		public static string ToStringInvariant(this double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The double with the float's shortest decimal text, so 1.1f gives 1.1 and not 1.100000023841858.
		/// </summary>
		public static double ToDouble(this float value)
		{
			return double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A price's text with two to four decimals (two to six below 1), so 12.5 gives "12.50"
		/// and 0.000123 gives "0.000123".
		/// </summary>
		public static string NiceFormat(this double value)
		{
			return value.ToString(Math.Abs(value) < 1 ? "0.00####" : "0.00##", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The exception's type, message and stack, without source paths, followed by the inner
		/// exceptions.
		/// </summary>
		public static string CleanStackTrace(this Exception ex)
		{
			if (ex == null) return null;
			string text = ex.GetType().Name + ": " + ex.Message;
			if (ex.StackTrace != null) text += "\r\n" + Regex.Replace(ex.StackTrace, @" in [^\r\n]*:line \d+", "");
			if (ex.InnerException != null) text += "\r\n--- " + ex.InnerException.CleanStackTrace();
			return text;
		}

		public static Exception Unwrap(this AggregateException ex)
		{
			return ex.Flatten().InnerExceptions.FirstOrDefault() ?? ex;
		}

		/// <summary>
		/// Reports the task's exception when it faults (or only traces it when report is false), and
		/// returns the task.
		/// </summary>
		public static Task LogExceptions(this Task task, string source = null, bool report = true)
		{
			task.ContinueWith(t =>
			{
				Exception ex = t.Exception.Unwrap();
				if (report) MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex, source);
				else Trace.WriteLine($"{source}: {ex.CleanStackTrace()}", "~ERR~");
			}, TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}

		/// <summary>
		/// Adds the item unless the collection already holds it.
		/// </summary>
		public static void AddIfNotExist<T>(this ICollection<T> list, T item)
		{
			lock (list)
				if (!list.Contains(item)) list.Add(item);
		}

		/// <summary>
		/// The date the text gives (invariant culture), or defaultValue when it gives none.
		/// </summary>
		public static DateTime TryParse(this string source, DateTime defaultValue)
		{
			return DateTime.TryParse(source, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : defaultValue;
		}

		public static string RemoveWhiteSpace(this string source)
		{
			return source == null ? null : Regex.Replace(source, @"\s+", "");
		}

		/// <summary>
		/// The comma-separated values of the text, without empty ones.
		/// </summary>
		public static string[] SplitCSV(this string source)
		{
			return (source ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
