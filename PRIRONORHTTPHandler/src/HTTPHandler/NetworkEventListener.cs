using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Traces the runtime's network events (HTTP, sockets, DNS, TLS) that happen inside a request,
    /// each line tagged with the request number from RequestContext.
    /// </summary>
    public sealed class NetworkEventListener : EventListener {
        private static readonly object _lock = new object();
        private static NetworkEventListener _listener;

        /// <summary>
        /// Starts the one listener, on the first call.
        /// </summary>
        public static void Init() {
            lock (_lock) {
                if (_listener == null) _listener = new NetworkEventListener();
            }
        }

        protected override void OnEventSourceCreated(EventSource eventSource) {
            // .NET Framework names its sources Microsoft-System-Net*, newer runtimes System.Net.*.
            if (eventSource.Name.StartsWith("Microsoft-System-Net") || eventSource.Name.StartsWith("System.Net"))
                EnableEvents(eventSource, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData) {
            long reqNum = RequestContext.CurrentRequestId.Value;
            if (reqNum == 0) return;
            string payload = eventData.Payload == null ? "" : string.Join(", ", eventData.Payload);
            Trace.WriteLine($"Rq# {reqNum}: NET {eventData.EventSource.Name} {eventData.EventName}: {payload}", "~INF~");
        }
    }
}
