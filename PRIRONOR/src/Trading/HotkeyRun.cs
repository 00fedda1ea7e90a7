using System;
using System.Linq;
using System.Text.RegularExpressions;
using DynamicExpresso;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// Reading a hotkey's lines ("name = expression") and evaluating their expressions.
	/// </summary>
	public static class HotkeyRun
	{
		private static readonly Regex VarLine = new Regex(@"^\s*([^=<>!()""]+?)\s*=(?!=)\s*(.*)$", RegexOptions.Singleline);

		/// <summary>
		/// The values a hotkey has only when it changes an order.
		/// </summary>
		private static readonly string[] OrderVars = { "OrderQty", "OrderPrice", "OrderIsBuy", "OrderIsSell", "OrderIsUnsent", "CurrentAction", "CurrentTIF", "CurrentSpInst" };

		/// <summary>
		/// The name of a "name = expression" line, as typed; asTyped false drops the spaces inside
		/// it, as the name is kept.
		/// </summary>
		public static string GetVarName(string text, bool asTyped)
		{
			Match m = VarLine.Match(text ?? "");
			string name = m.Success ? m.Groups[1].Value : (text ?? "").Trim();
			return asTyped ? name : name.Replace(" ", "");
		}

		/// <summary>
		/// The expression of a "name = expression" line (a line without a name, a condition, is all
		/// expression); lower gives it in lower case.
		/// </summary>
		public static string GetExpression(string text, bool lower = false)
		{
			Match m = VarLine.Match(text ?? "");
			string exp = (m.Success ? m.Groups[2].Value : text ?? "").Trim();
			return lower ? exp.ToLowerInvariant() : exp;
		}

		/// <summary>
		/// The value of the expression; on failure null, with the reason in error.
		/// </summary>
		public static object EvalExpression(Interpreter eval, string exp, out string error)
		{
			return EvalExpression(eval, exp, out error, out JSONPasteOffset offset, null, false, false);
		}

		/// <summary>
		/// The value of the expression, "default" for the word default; on failure fallback, with the
		/// reason in error (or the exception thrown, with throwOnError). In offset mode, offset tells
		/// whether the value is a price offset rather than a fixed number.
		/// </summary>
		public static object EvalExpression(Interpreter eval, string exp, out string error, out JSONPasteOffset offset, object fallback, bool offsetMode, bool throwOnError)
		{
			error = null;
			offset = new JSONPasteOffset();
			try
			{
				if ("default".EqualsInvariantIgnoreCase(exp?.Trim())) return "default";
				Lambda lambda = eval.Parse(exp);
				if (offsetMode)
					offset.IsOffset = exp.TrimStart().StartsWith("+") || exp.TrimStart().StartsWith("-")
						|| lambda.Identifiers.Any(id => !new[] { "true", "false", "null" }.Concat(MTInterpreter.FieldNames).Contains(id.Name, StringComparer.OrdinalIgnoreCase));
				return lambda.Invoke();
			}
			catch (Exception ex)
			{
				if (throwOnError) throw;
				error = ex.Message;
				return fallback;
			}
		}

		/// <summary>
		/// Whether the price expression is one the hotkey works out itself: anything but a
		/// peg(...)/pegpct(...) call, which is sent as a pegged order.
		/// </summary>
		public static bool CommandExpression(string exp)
		{
			string e = exp.TrimStart();
			return !e.StartsWith("peg(") && !e.StartsWith("pegpct(");
		}

		/// <summary>
		/// A warning when the expression uses a value the action does not have (the order's values
		/// outside a ChangeOrder); null when there is none or no action is named.
		/// </summary>
		public static string CheckForVarsThatMayNotWork(string exp, string action)
		{
			if (string.IsNullOrEmpty(action) || action == "ChangeOrder") return null;
			string used = OrderVars.FirstOrDefault(v => Regex.IsMatch(exp, @"\b" + v + @"\b", RegexOptions.IgnoreCase));
			return used == null ? null : used + " has a value only when the hotkey changes an order, not in " + action;
		}
	}
}
