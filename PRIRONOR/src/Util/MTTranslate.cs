using System.Collections.Generic;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Translation of the user interface: Enabled shows translations, BuilderEnabled lets a
	/// translator edit them (/TRANSLATEBUILDER).
	/// </summary>
	public class MTTranslate
	{
		public static bool Enabled;
		public static bool BuilderEnabled;

		/// <summary>
		/// The program's texts.
		/// </summary>
		public static readonly MTTranslate Main = new MTTranslate();

		private readonly Dictionary<string, MTTranslateItem> _items = new Dictionary<string, MTTranslateItem>();

		/// <summary>
		/// The text of a key: its translation when translations are on and it has one, else the
		/// English text given. With add, a key not known yet is kept (with its English text) for
		/// the translator.
		/// </summary>
		public string GetMiscString(string key, string defaultText, bool add)
		{
			lock (_items)
			{
				if (!_items.TryGetValue(key, out MTTranslateItem item))
				{
					if (!add) return defaultText;
					_items[key] = item = new MTTranslateItem(key);
					item.Translation[0] = defaultText;
				}
				return Enabled && !string.IsNullOrEmpty(item.Translation[1]) ? item.Translation[1] : defaultText;
			}
		}
	}
}
