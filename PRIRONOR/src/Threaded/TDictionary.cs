using System;
using System.Collections.Generic;

namespace PRIRONOR.Threaded
{
	/// <summary>
	/// A dictionary that may be read and changed from several threads; every call takes the lock.
	/// </summary>
	public class TDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

		public TValue this[TKey key]
		{
			set
			{
				lock (_items) _items[key] = value;
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_items) return _items.TryGetValue(key, out value);
		}

		public bool Remove(TKey key)
		{
			lock (_items) return _items.Remove(key);
		}

		public void AddIfNotExistsElseUpdate(TKey key, TValue value)
		{
			lock (_items) _items[key] = value;
		}

		/// <summary>
		/// Stores the value only when the key is there already.
		/// </summary>
		public void UpdateValueIfKeyExists(TKey key, TValue value)
		{
			lock (_items)
				if (_items.ContainsKey(key)) _items[key] = value;
		}

		/// <summary>
		/// The key's value; a missing key is added first with the value create gives.
		/// </summary>
		public TValue GetValueAddIfNotExist(TKey key, Func<TValue> create)
		{
			lock (_items)
			{
				if (!_items.TryGetValue(key, out TValue value))
					_items[key] = value = create();
				return value;
			}
		}
	}
}
