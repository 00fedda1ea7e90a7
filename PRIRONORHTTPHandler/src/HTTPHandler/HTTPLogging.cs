using System;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Extra logging an HTTPInstance can turn on (at log level 1) to replicate an issue.
    /// </summary>
    [Flags]
    public enum HTTPLogging {
        None = 0,
        ReqHeaders = 1,
        ReqCookies = 2,
        ResponseHeaders = 4
    }
}
