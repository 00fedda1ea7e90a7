using System.Threading;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// The number of the request running in the current async flow (0 when none), for tagging
    /// network traces.
    /// </summary>
    public static class RequestContext {
        public static readonly AsyncLocal<long> CurrentRequestId = new AsyncLocal<long>();
    }
}
