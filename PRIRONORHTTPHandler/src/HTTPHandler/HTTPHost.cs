using System;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// The HTTP host: owns the one HttpClient (and its cookies) that all of its HTTPInstance objects
    /// send through, and numbers their requests.
    /// </summary>
    public class HTTPHost {
        private readonly object _initLock = new object();
        private long _reqNum = 0;

        /// <summary>
        /// The shared client, created by _init() on first use.
        /// </summary>
        internal volatile HttpClient _httpClient;

        /// <summary>
        /// Send requests to the host's IPv4 address, with the name in the Host header.
        /// </summary>
        public bool ForceIP4 { get; set; }

        /// <summary>
        /// The HTTP version every request asks for.
        /// </summary>
        public Version MaxHTTPVersion { get; set; } = new Version(1, 1);

        /// <summary>
        /// Trace network events of every request of this host.
        /// </summary>
        public bool LogDetails { get; set; }

        /// <summary>
        /// The cookies the handler sends and keeps, shared by all instances of this host.
        /// </summary>
        public CookieContainer HandlerCookieContainer { get; } = new CookieContainer();

        /// <summary>
        /// Counts the bytes received by all instances of this host.
        /// </summary>
        public BandwidthQueue Bandwidth { get; } = new BandwidthQueue();

        /// <summary>
        /// Creates the handler and client once; safe to call from any thread before each request.
        /// </summary>
        internal void _init() {
            if (_httpClient != null) return;
            lock (_initLock) {
                if (_httpClient != null) return;
                var handler = new HttpClientHandler { CookieContainer = HandlerCookieContainer, UseCookies = true };
                _httpClient = new HttpClient(handler);
            }
        }

        internal long GetNextReqNum() {
            return Interlocked.Increment(ref _reqNum);
        }

        /// <summary>
        /// A new instance (its own headers, settings and last result) that sends through this host.
        /// </summary>
        public HTTPInstance GetInstance(object tag) {
            return new HTTPInstance(this) { Tag = tag, Bandwidth = Bandwidth };
        }
    }
}
