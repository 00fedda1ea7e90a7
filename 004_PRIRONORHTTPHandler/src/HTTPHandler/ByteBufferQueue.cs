using System.Collections.Generic;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// A thread-safe first-in first-out queue of bytes: a download fills it while a reader takes
    /// out what has arrived.
    /// </summary>
    public class ByteBufferQueue {
        private readonly Queue<byte> _queue = new Queue<byte>();

        public void Enqueue(byte value) {
            lock (_queue) _queue.Enqueue(value);
        }

        /// <summary>
        /// Takes out all bytes queued so far, in arrival order (empty when there are none).
        /// </summary>
        public byte[] DequeueAll() {
            lock (_queue) {
                byte[] result = _queue.ToArray();
                _queue.Clear();
                return result;
            }
        }
    }
}
