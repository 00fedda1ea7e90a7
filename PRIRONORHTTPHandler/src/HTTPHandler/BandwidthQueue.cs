using System.Threading;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Counts the bytes received; DeQueue() hands out the count since its last call.
    /// </summary>
    public class BandwidthQueue {
        private long _bytes = 0;

        public void Add(int bytes) {
            Interlocked.Add(ref _bytes, bytes);
        }

        /// <summary>
        /// The bytes counted since the last call, and starts counting from zero again.
        /// </summary>
        public long DeQueue() {
            return Interlocked.Exchange(ref _bytes, 0);
        }
    }
}
