namespace PRIRONOR.Util
{
	/// <summary>
	/// Translation of the user interface: Enabled shows translations, BuilderEnabled lets a
	/// translator edit them (/TRANSLATEBUILDER).
	/// </summary>
	public static class MTTranslate
	{
		public static bool Enabled;
		public static bool BuilderEnabled;
	}
}
