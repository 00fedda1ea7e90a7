using System.Collections.Generic;

namespace PRIRONOR.Threaded
{
	/// <summary>
	/// A queue that may be added to and searched from several threads.
	/// </summary>
	public class TQueue<T>
	{
		private readonly Queue<T> _queue = new Queue<T>();

		public void Enqueue(T item)
		{
			lock (_queue) _queue.Enqueue(item);
		}

		public bool Contains(T item)
		{
			lock (_queue) return _queue.Contains(item);
		}
	}
}
