using System;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The longer explanation of an enum member, beside its short Description.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class LongDescriptionAttribute : Attribute
	{
		public LongDescriptionAttribute(string longDescription) { LongDescription = longDescription; }
		public string LongDescription { get; private set; }
	}
}
