using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Util
{
	/// <summary>
	/// A list whose items each expire after their own time; Items holds only the live ones.
	/// </summary>
	public class ExpiringList<T>
	{
		private readonly List<KeyValuePair<T, DateTime>> _items = new List<KeyValuePair<T, DateTime>>();

		public void Add(T item, int durationMs)
		{
			lock (_items) _items.Add(new KeyValuePair<T, DateTime>(item, DateTime.UtcNow.AddMilliseconds(durationMs)));
		}

		/// <summary>
		/// The live items, in the order they were added; the expired ones are dropped.
		/// </summary>
		public List<T> Items
		{
			get
			{
				lock (_items)
				{
					_items.RemoveAll(i => i.Value <= DateTime.UtcNow);
					return _items.Select(i => i.Key).ToList();
				}
			}
		}

		public void Clear()
		{
			lock (_items) _items.Clear();
		}
	}
}
