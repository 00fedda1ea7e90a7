using System;
using System.Collections;
using System.Collections.Generic;

namespace PRIRONOR.Threaded
{
	/// <summary>
	/// A list that may be changed and read from several threads. Every change takes the lock, and
	/// enumeration runs over a copy, so a foreach never sees the list change under it.
	/// </summary>
	public class TList<T> : IEnumerable<T>
	{
		private readonly List<T> _list = new List<T>();
		private readonly object _lock = new object();

		public void Add(T item)
		{
			lock (_lock) _list.Add(item);
		}

		public int RemoveAll(Predicate<T> match)
		{
			lock (_lock) return _list.RemoveAll(match);
		}

		public IEnumerator<T> GetEnumerator()
		{
			T[] copy;
			lock (_lock) copy = _list.ToArray();
			return ((IEnumerable<T>)copy).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
