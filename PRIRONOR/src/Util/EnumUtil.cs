using System;
using System.Linq;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Reads enum members from their names as the servers and settings write them.
	/// </summary>
	public static class EnumUtil
	{
		/// <summary>
		/// The member of enumType whose name matches, ignoring case, spaces and commas around it
		/// ("DEV," from a [Flags] enum's "DEV, FULLSUB" maps to DEV); null when no name matches.
		/// </summary>
		public static object GetStringEnum(Type enumType, string name)
		{
			string trimmed = name?.Trim(' ', ',');
			string match = Enum.GetNames(enumType).FirstOrDefault(n => n.Equals(trimmed, StringComparison.OrdinalIgnoreCase));
			return match == null ? null : Enum.Parse(enumType, match);
		}
	}
}
