using System.Collections.Generic;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// A thread-safe first-in first-out queue of bytes that a download fills.
    /// </summary>
    public class ByteBufferQueue {
        private readonly Queue<byte> _queue = new Queue<byte>();

        public void Enqueue(byte value) {
            lock (_queue) _queue.Enqueue(value);
        }
    }
}
