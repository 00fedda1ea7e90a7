using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRONOR.HTTPHandler {
    public partial class HTTPInstance {
        private HTTPHost Host;

        /// <summary>
        /// Stores the last HTTP status code received by this instance.
        /// Use to determine what the status code was.
        /// </summary>
        public HttpStatusCode StatusCode { get; internal set; } = HttpStatusCode.OK;

        /// <summary>
        /// Should we allow a Empty null Content-Type?
        /// </summary>
        public bool AllowNullContentType { get; set; } = false;

        /// <summary>
        /// Token to cancel the webrequest
        /// </summary>
        public CancellationToken CancellationToken = CancellationToken.None;

        /// <summary>
        /// Set the normal logging level for this HTTP connection, anything below this level won't be logged.
        /// Defaults to 10.
        /// </summary>
        public int NormalLogLevel { get; set; } = 10;
        private int? _normalLogLevelPost = null;
        private int? _errorLogLevel = 10;

        /// <summary>
        /// Custom logging to make issue replication easier. Do not turn upper levels on in production.
        /// </summary>
        public HTTPLogging CustomLogging { get; set; } = HTTPLogging.None;

        /// <summary>
        /// Lets you replace the default logging url filter, which removes source_password=...,
        /// with a custom one which gets passed the Http Log, and returns a filtered value.
        /// </summary>
        public Func<string, string> LogURLFilter = null;

        /// <summary>
        /// The HTTP Connection Host, do not call directly.
        /// </summary>
        /// <param name="_host"></param>
        internal HTTPInstance(HTTPHost _host) {
            Host = _host;
        }

        /// <summary>
        /// Bandwidth Queue associated with this instance. Automatic bytes in for network traffic.
        /// Must call Bandwidth.DeQueue() periodically manually.
        /// </summary>
        public BandwidthQueue Bandwidth { get; internal set; }

        /// <summary>
        /// The Last Request Sent by Host, useful for diag tracing.
        /// </summary>
        public long LastReqNum { get; private set; }

        /// <summary>
        /// Async GET Request, use .Result to sync wait
        /// </summary>
        /// <param name="url">URL to GET from</param>
        /// <param name="postData">null</param>
        /// <param name="method">HTTP Verb, GET, POST, OPTIONS, DELETE, PUT, etc</param>
        /// <returns></returns>
        public async Task<string> REQAsync(string url, string postData, HttpMethod method) {
            Host._init();

            // Reset every per-request result first, so that a failed call never leaves the
            // previous reply's status, headers, body or timings visible to the caller.
            LogURL = null;  // Clear out last request data.
            ResponseHeaders = null;
            ResponseString = null;
            StatusCode = HttpStatusCode.OK;
            RequestStartTime = DateTime.MinValue;
            RequestEndTime = DateTime.MinValue;
            RequestURL = url;

            if (Host.ForceIP4) {
                DateTime IP4StartTime = DateTime.UtcNow;
                var uri = new Uri(url);

                var addresses = await Dns.GetHostAddressesAsync(uri.Host);
                var ipv4 = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);

                // The Host header an earlier request left is dropped, so it is never sent to
                // another host.
                Headers.Remove("Host");
                // If Found
                if (ipv4 != null) {
                    // Add a Header for the Host:
                    if (Headers == null) Headers = new NameValueCollection();
                    // Certificate checks are told about this IP, because the certificate names
                    // the host rather than the address the request now goes to.
                    PermissiveCertificatePolicy.IgnoreIPHost(ipv4, false);
                    url = $"{uri.Scheme}://{ipv4}:{uri.Port}{uri.PathAndQuery}";
                    Headers.Add("Host", uri.Authority);
                }

                // Only the DNS lookup is timed here. Anything over 500 ms is traced as slow when
                // NormalLogLevel is enabled.
                DateTime IP4EndTime = DateTime.UtcNow;
                double ip4Time = (IP4EndTime - IP4StartTime).TotalMilliseconds;
                if (ip4Time > 500 && MTLogging.Level(NormalLogLevel))
                    Trace.WriteLine($"HTTP: IP4 DNS Lookup SLOW: {ip4Time.ToStringInvariant()} ms for {RequestURL}", "~INF~");
            }

            // Set up our HTTP Request and Log it if necessary.
            var REQ = new HTTPRequest(Host, this, RequestURL);

            // Track, tho this code will never be called concurrently.
            HttpResponseMessage response = null;
            try {
                using (var request = new HttpRequestMessage()) {
                    request.Version = Host.MaxHTTPVersion;
                    request.RequestUri = new Uri(url);
                    // A body is attached only for non-GET verbs with non-blank text. START later
                    // gives bodiless non-GET requests an empty StringContent so that a
                    // Content-Type can still be set.
                    if (method != HttpMethod.Get)
                        if (!string.IsNullOrWhiteSpace(postData))
                            // Set Default Type in the Content so that is can get overridden.
                            request.Content = new StringContent(postData);
                    // The method must be set before START, because START branches on GET versus
                    // other verbs for content type and logging.
                    request.Method = method;

                    // Log Request
                    REQ.START(request, postData);

                    // Copied out so callers can match this instance to the "Rq#" lines in the
                    // trace.
                    LastReqNum = REQ.ReqNum;

                    RequestStartTime = DateTime.UtcNow;
                    // ResponseContentRead makes SendAsync return only after the whole body is
                    // buffered, so the measured time covers the full download.
                    response = await Host._httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken).ConfigureAwait(false);
                    RequestEndTime = DateTime.UtcNow;

                    double sendTime = (RequestEndTime - RequestStartTime).TotalMilliseconds;
                    if (sendTime > 3000 && MTLogging.Level(NormalLogLevel))
                        Trace.WriteLine($"Rq# {REQ.ReqNum}: HTTP: SendAsync SLOW: {sendTime.ToStringInvariant()} ms", "~INF~");
                }

                // Track Failures and save away response error messages.
                if (!response.IsSuccessStatusCode) {
                    try {
                        StatusCode = response.StatusCode;
                        ResponseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        ResponseHeaders = response.Headers;
                        ResponseVersion = response.Version;
                    } catch (Exception ex) {
                        string _errormsg = $"ERROR: Rq# {REQ.ReqNum}: {LogURL} \tUnable to get Response Error info. {ex.Message}\r\n{ex.CleanStackTrace()}";
                        // Failing to read the error details is only logged as a warning. The
                        // request still goes on to the throw below.
                        if (MTLogging.Level(ErrorLogLevel)) MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.None, _errormsg, null, ex, "HTTP");
                    }
                }
                // This throws HttpRequestException for non-2xx statuses. That exception is caught
                // below, so the method returns null and does not throw.
                response.EnsureSuccessStatusCode();
                REQ.RequestFinished();

                ResponseHeaders = response.Headers;
                ResponseVersion = response.Version;
                string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Bandwidth is counted in characters of the decoded string, not in bytes received.
                if (responseBody != null) Bandwidth?.Add(responseBody.Length);
                var stream = await response.Content.ReadAsStreamAsync();
                // The body was already buffered above, so draining the stream here reads nothing
                // new from the network.
                await stream.CopyToAsync(Stream.Null);
                REQ.ResponseFinished(response);
                return responseBody;
            } catch (HttpRequestException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            } catch (ArgumentException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            }
            finally {
                // This always runs, so the stopwatch stops, the per-request id is cleared and the
                // response is released on success, error or cancellation.
                REQ.STOP();
                response?.Dispose();
            }

            // Error wrapped in response.
            return null;
        }

        /// <summary>
        /// Async GET Request, use .Result to sync wait
        /// </summary>
        /// <param name="url">URL to GET from</param>
        /// <param name="postData">null</param>
        /// <param name="method">HTTP Verb, GET, POST, OPTIONS, DELETE, PUT, etc</param>
        /// <returns></returns>
        public string REQ(string url, string postData, HttpMethod method) {
            // This blocks the calling thread until the request completes. Any exception that is
            // not caught inside arrives wrapped in an AggregateException.
            return REQAsync(url, postData, method).Result;
        }


        public Task<string> GETAsync(string url) {
            return REQAsync(url, (string)null, HttpMethod.Get);
        }
        public string GET(string url) {
            return REQAsync(url, (string)null, HttpMethod.Get).Result;
        }
        /// <summary>
        /// The returned task completes only after the whole body has been queued, and it yields
        /// false on error or cancellation.
        /// </summary>
        public Task<bool> GETStreaming(string url, ByteBufferQueue byteBuffer) {
            return GETStreamingAsync(url, byteBuffer);
        }

        /// <summary>
        /// Async GET Request, use .Result to sync wait
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GETStreamingAsync(string url, ByteBufferQueue byteBuffer) {
            Host._init();

            LogURL = null;  // Clear out last request data.
            ResponseHeaders = null;
            ResponseString = null;
            StatusCode = HttpStatusCode.OK;
            RequestStartTime = DateTime.MinValue;
            RequestEndTime = DateTime.MinValue;
            RequestURL = url;

            // Need the Actual URL attempted in case of error...
            string initURL = url;

            // Set up our HTTP Request and Log it if necessary.
            var REQ = new HTTPRequest(Host, this, initURL);

            // Track, tho this code will never be called concurrently.
            HttpResponseMessage response = null;
            try {
                using (var request = new HttpRequestMessage()) {
                    request.Version = Host.MaxHTTPVersion;
                    request.RequestUri = new Uri(url);
                    request.Method = HttpMethod.Get;

                    // Log Request
                    REQ.START(request, null);

                    LastReqNum = REQ.ReqNum;

                    RequestStartTime = DateTime.UtcNow;
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body below
                    // is streamed chunk by chunk instead of being buffered.
                    response = await Host._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, CancellationToken).ConfigureAwait(false);
                    RequestEndTime = DateTime.UtcNow;
                }

                // Track Failures and save away response error messages.
                if (!response.IsSuccessStatusCode) {
                    try {
                        StatusCode = response.StatusCode;
                        ResponseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        ResponseHeaders = response.Headers;
                        ResponseVersion = response.Version;
                    } catch (Exception ex) {
                        string _errormsg = $"ERROR: Rq# {REQ.ReqNum}: {LogURL} \tUnable to get Response Error info. {ex.Message}\r\n{ex.CleanStackTrace()}";
                        if (MTLogging.Level(ErrorLogLevel)) MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.None, _errormsg, null, ex, "HTTP");
                    }
                }
                response.EnsureSuccessStatusCode();
                REQ.RequestFinished();

                ResponseHeaders = response.Headers;
                ResponseVersion = response.Version;
                using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false)) {
                    byte[] buffer = new byte[4096];

                    // Fill Buffer
                    int bytesRead;
                    // ReadAsync returns 0 at the end of the body, which ends the loop. The same
                    // token also cancels reads that are in progress.
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, CancellationToken).ConfigureAwait(false)) > 0) {
                        // At log level 200 every chunk is traced in full, which can be very large
                        // for long streams.
                        if (MTLogging.Level(200)) Trace.WriteLine($"Rq# {REQ.ReqNum}: HTTP: {bytesRead:D5} STREAMING IN: {UrlHelper.BinToMixedDisplay(buffer, 0, bytesRead)}", "~INF~");
                        // Bytes are queued one at a time, in arrival order. Only the first
                        // bytesRead entries of the reused 4096-byte buffer are valid.
                        for (int i = 0; i < bytesRead; i++) byteBuffer.Enqueue(buffer[i]);
                        Bandwidth?.Add(bytesRead);
                    }
                }
                REQ.ResponseFinished(response);
                return true;
            } catch (OperationCanceledException) {
                return false;
            } catch (HttpRequestException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            } catch (ArgumentException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            } finally {
                REQ.STOP();
                response?.Dispose();
            }

            // Error wrapped in response.
            return false;
        }

        /// <summary>
        /// Get Objects from a GifTraceFile in a Thread
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<bool> GETStreamingFromFile(string fileName, ByteBufferQueue byteBuffer) {
            // LongRunning gives the file copy its own thread, because the loop below blocks until
            // the whole file is queued.
            return Task.Factory.StartNew(() => _GetDataFromFile(fileName, byteBuffer, CancellationToken), TaskCreationOptions.LongRunning);
        }

        private bool _GetDataFromFile(string fileName, ByteBufferQueue byteBuffer, CancellationToken cancelToken) {
            if (!System.IO.File.Exists(fileName)) return false;
            int length = 0;
            byte[] buffer;
            using (var f = System.IO.File.OpenRead(fileName)) {
                // A single byte array is limited to int.MaxValue entries, so larger files return
                // false instead of being read.
                if (f.Length > int.MaxValue) return false;
                length = Convert.ToInt32(f.Length);
                buffer = new byte[length];
                f.Read(buffer, 0, length);
            }
            // The whole file is read first and only then queued, so peak memory is the file size
            // plus whatever the queue holds.
            for (int i = 0; i < length; i++) {
                byteBuffer.Enqueue(buffer[i]);
                // Cancellation is checked once every 100 bytes, at i = 99, 199, 299 and so on. It
                // throws OperationCanceledException, which faults the returned task.
                if (i % 100 == 99) cancelToken.ThrowIfCancellationRequested();
            }
            return true;
        }




        public Task<string> POSTAsync(string url, string postData) {
            return REQAsync(url, postData, HttpMethod.Post);
        }
        public string POST(string url, string postData) {
            return REQAsync(url, postData, HttpMethod.Post).Result;
        }
        /// <summary>
        /// Binary bodies use the byte[] overload of REQAsync, which sends them as ByteArrayContent.
        /// </summary>
        public Task<string> POSTAsync(string url, byte[] postData) {
            return REQAsync(url, postData, HttpMethod.Post);
        }
        public string POST(string url, byte[] postData) {
            return REQAsync(url, postData, HttpMethod.Post).Result;
        }


        /// <summary>
        /// Async GET Request, use .Result to sync wait
        /// </summary>
        /// <param name="url">URL to GET from</param>
        /// <param name="postData">null</param>
        /// <param name="method">HTTP Verb, GET, POST, OPTIONS, DELETE, PUT, etc</param>
        /// <returns></returns>
        public async Task<string> REQAsync(string url, byte[] postData, HttpMethod method) {

            Host._init();

            LogURL = null;  // Clear out last request data.
            ResponseHeaders = null;
            ResponseString = null;
            StatusCode = HttpStatusCode.OK;
            RequestStartTime = DateTime.MinValue;
            RequestEndTime = DateTime.MinValue;
            RequestURL = url;

            // Need the Actual URL attempted in case of error...
            string initURL = url;

            // Set up our HTTP Request and Log it if necessary.
            var REQ = new HTTPRequest(Host, this, initURL);

            // Track, tho this code will never be called concurrently.
            HttpResponseMessage response = null;
            try {
                using (var request = new HttpRequestMessage()) {
                    request.Version = Host.MaxHTTPVersion;
                    request.RequestUri = new Uri(url);
                    if (method != HttpMethod.Get)
                        if (postData != null)
                            // Set Default Type in the Content so that is can get overridden.
                            request.Content = new ByteArrayContent(postData);
                    request.Method = method;

                    // Log Request
                    REQ.START(request, (postData != null) ? $"<binary {postData.Length} bytes>" : null);

                    LastReqNum = REQ.ReqNum;

                    RequestStartTime = DateTime.UtcNow;
                    // With no body this waits only for the headers. The body is still read in full
                    // by ReadAsStringAsync further down.
                    var completionOption = (postData != null) ? HttpCompletionOption.ResponseContentRead : HttpCompletionOption.ResponseHeadersRead;
                    response = await Host._httpClient.SendAsync(request, completionOption, CancellationToken).ConfigureAwait(false);
                    RequestEndTime = DateTime.UtcNow;

                    double sendTime = (RequestEndTime - RequestStartTime).TotalMilliseconds;
                    if (sendTime > 3000 && MTLogging.Level(NormalLogLevel))
                        Trace.WriteLine($"Rq# {REQ.ReqNum}: HTTP: SendAsync SLOW: {sendTime.ToStringInvariant()} ms", "~INF~");
                }

                // Track Failures and save away response error messages.
                if (!response.IsSuccessStatusCode) {
                    try {
                        StatusCode = response.StatusCode;
                        ResponseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        ResponseHeaders = response.Headers;
                        ResponseVersion = response.Version;
                    } catch (Exception ex) {
                        string _errormsg = $"ERROR: Rq# {REQ.ReqNum}: {LogURL} \tUnable to get Response Error info. {ex.Message}\r\n{ex.CleanStackTrace()}";
                        if (MTLogging.Level(ErrorLogLevel)) MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.None, _errormsg, null, ex, "HTTP");
                    }
                }

                // A non-success status throws here, and the catch blocks below turn that into a
                // null return.
                response.EnsureSuccessStatusCode();
                REQ.RequestFinished();

                ResponseHeaders = response.Headers;
                ResponseVersion = response.Version;
                string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (responseBody != null) Bandwidth?.Add(responseBody.Length);

                REQ.ResponseFinished(response);
                return responseBody;
            } catch (HttpRequestException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            } catch (ArgumentException ex) {
                // Track Actual Errors; Distinct from failures where we get an actual response.
                REQ.ERRORHandler(ex, false);
            } finally {
                REQ.STOP();
                response?.Dispose();
            }

            // Error wrapped in response.
            return null;
        }

        public string UserAgent { get; set; }
        public string Referrer { get; set; }
        /// <summary>
        /// Typo Resiliency,
        /// </summary>
        public string Referer { get { return Referrer; } set { Referrer = value; } }
        public string ContentType { get; set; }
        /// <summary>
        /// If ContentType is NULL, we set a type here, which gets passed to the response so we know what we sent.
        /// </summary>
        public string ActualContentType { get; set; }
        public string BasicAuthUsername { get; set; }
        public string BasicAuthPassword { get; set; }
        public string Accept { get; set; }

        private NameValueCollection _headers = null;
        public NameValueCollection Headers {
            // The collection is created on first read, so Headers never returns null to callers.
            get { if (_headers == null) _headers = new NameValueCollection(); return _headers; }
            set { _headers = value; }
        }

        public DateTime RequestStartTime { get; set; }
        public DateTime RequestEndTime { get; set; }
        public HttpResponseHeaders ResponseHeaders { get; internal set; }
        public Version ResponseVersion { get; internal set; }

        public string ResponseString { get; internal set; }
        /// <summary>
        /// Response URL When Request is completed.
        /// </summary>
        public string ResponseURL { get; internal set; }
        public int ResultTimeout { get; set; }

        /// <summary>
        /// If no POST level is set, this falls back to NormalLogLevel.
        /// </summary>
        public int NormalLogLevelPost { get { return _normalLogLevelPost ?? NormalLogLevel; } set { _normalLogLevelPost = value; } }
        /// <summary>
        /// ErrorLogLevel starts at 10 on its own and does not follow later changes to
        /// NormalLogLevel.
        /// </summary>
        public int ErrorLogLevel { get { return _errorLogLevel ?? NormalLogLevel; } set { _errorLogLevel = value; } }

        /// <summary>
        /// Only the first "Authorization: Basic" line is masked, up to its CRLF. For example,
        /// "A\r\nAuthorization: Basic dXM6cHc=\r\nB: 1\r\n" becomes "A\r\nAuthorization: Basic
        /// &lt;removed&gt;\r\nB: 1\r\n".
        /// </summary>
        public static string LogFilterRemoveBasicAuth(string source) {
            if (source == null || !source.Contains("Authorization: Basic")) return source;
            return source.SubstringBefore($"Authorization: Basic ") + "Authorization: Basic <removed>\r\n" + source.SubstringAfter("Authorization: Basic ").SubstringAfter("\r\n");
        }

        /// <summary>
        /// The Logged URL
        /// </summary>
        public string LogURL { get; set; }

        /// <summary>
        /// The URL the Request was sent to.
        /// </summary>
        public string RequestURL { get; private set; }

        /// <summary>
        /// Tag the instance with an object to pass around on async requests.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Output request headers and cookies
        /// </summary>
        public bool LogDetails { get; set; }

        private partial class HTTPRequest {
            private Stopwatch _stopwatch;
            public HTTPInstance Instance { get; private set; }
            private HTTPHost Host;
            public string URL { get; set; }
            public long ReqNum { get; private set; }

            public HTTPRequest(HTTPHost _host, HTTPInstance _inst, string url) {
                Host = _host;
                Instance = _inst;
                URL = url;
            }

            private long startElapsedMs = 0;

            public void START(HttpRequestMessage httpReqMsg, string postData) {
                // Every request gets the next number from the shared host, and that number ties
                // together all of its log lines.
                ReqNum = Host.GetNextReqNum();

                // Initialize fresh instance of NetworkEventListener
                if (Host.LogDetails || Instance.LogDetails) {
                    RequestContext.CurrentRequestId.Value = ReqNum;
                    NetworkEventListener.Init();
                }

                _stopwatch = Stopwatch.StartNew();
                startElapsedMs = _stopwatch.ElapsedMilliseconds;
                Instance.LogURL = _logURLFilter(URL);

                // Instance headers are reapplied on every request. Add validates them, so a header
                // name that belongs on content or a value that is malformed makes Add throw here.
                NameValueCollection col = Instance.Headers;
                foreach (string key in col.AllKeys)
                    httpReqMsg.Headers.Add(key, col[key]);

                if (!string.IsNullOrWhiteSpace(Instance.UserAgent)) httpReqMsg.Headers.TryAddWithoutValidation("User-Agent", Instance.UserAgent);
                if (!string.IsNullOrWhiteSpace(Instance.Referrer)) {
                    try {
                        // if Valid Uri type, set as such, otherwise we'll have to set without validation.
                        if (Uri.TryCreate(Instance.Referrer, UriKind.Absolute, out var referrer)) httpReqMsg.Headers.Referrer = referrer;
                        else httpReqMsg.Headers.TryAddWithoutValidation("Referer", Instance.Referrer);
                    } catch (Exception ex) {
                        string _errormsg = $"ERROR: Rq# {ReqNum}: {Instance.LogURL} \tUnable to get Response Error info. {ex.Message}\r\n{ex.CleanStackTrace()}";
                        if (MTLogging.Level(10)) MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.Delete, _errormsg, null, ex, "HTTP");
                    }
                }
                if (!string.IsNullOrWhiteSpace(Instance.Accept)) httpReqMsg.Headers.Add("Accept", Instance.Accept);
                if (!string.IsNullOrEmpty(Instance.BasicAuthUsername)) {
                    string authinfo = Instance.BasicAuthUsername + ":" + Instance.BasicAuthPassword;
                    // The credentials are encoded with the system's default ANSI code page before
                    // Base64. For example, "user:pw" becomes "dXNlcjpwdw==".
                    authinfo = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(authinfo));
                    httpReqMsg.Headers.Authorization = new AuthenticationHeaderValue("Basic", authinfo);
                }

                // GET requests never get a content type or a body.
                if (httpReqMsg.Method == HttpMethod.Get) {
                } else {
                    Instance.ActualContentType = Instance.ContentType;
                    // When no ContentType is set and a body exists, the type is guessed from the
                    // text. Text starting with "{" or "[" after leading whitespace becomes
                    // application/json, and anything else becomes
                    // application/x-www-form-urlencoded.
                    if (httpReqMsg.Content != null && !Instance.AllowNullContentType && string.IsNullOrWhiteSpace(Instance.ContentType)) {
                        var p = postData?.TrimStart();
                        if (p != null && (p.StartsWith("{") || p.StartsWith("["))) Instance.ActualContentType = "application/json";
                        else Instance.ActualContentType = "application/x-www-form-urlencoded";
                    }

                    // Non-GET requests always carry content, even if it is empty.
                    if (httpReqMsg.Content == null) httpReqMsg.Content = new StringContent("");
                    // Sets headers, or leaves the default if there was a blank/invalid type.
                    if (MediaTypeHeaderValue.TryParse(Instance.ActualContentType, out var medType)) {
                        // ActualContentType is stored in the normalised form that was actually
                        // sent, so it can be compared with the reply.
                        Instance.ActualContentType = medType.ToString();
                        httpReqMsg.Content.Headers.ContentType = medType;
                    }
                }

                // Build Logging Variables
                var sb = new System.Text.StringBuilder();
                if (MTLogging.Level(Instance.NormalLogLevel)) {
                    double requestTime = _stopwatch.Elapsed.TotalMilliseconds;
                    sb.AppendLine($"Rq# {ReqNum}: HTTP.RunGetRequest: ENTERED | {httpReqMsg.Method} {Instance.LogURL} | {requestTime.ToStringInvariant()} ms");
                    if (httpReqMsg.Method != HttpMethod.Get) sb.AppendLine($"\tPOST DATA==>>{postData}<<==");
                }
                // Level 100 logs all request headers. Below that, only the CustomLogging flags
                // that are set apply, and they need at least level 1.
                if (MTLogging.Level(100) || (Instance.CustomLogging != HTTPLogging.None && MTLogging.Level(1))) {
                    bool All = MTLogging.Level(100);
                    if (All || ((Instance.CustomLogging & HTTPLogging.ReqHeaders) != 0 && MTLogging.Level(1))) {
                        if (httpReqMsg.Headers != null && httpReqMsg.Headers.Count() > 0) {
                            sb.AppendLine($"Headers:");
                            foreach (var header in httpReqMsg.Headers) {
                                sb.Append($"\t{header.Key}: ");
                                switch (header.Key) {
                                    // User-Agent and Accept are printed through their parsed
                                    // values, which join multiple entries into one line.
                                    case "User-Agent": sb.Append(httpReqMsg.Headers.UserAgent.ToString()); break;
                                    case "Accept": sb.Append(httpReqMsg.Headers.Accept.ToString()); break;
                                    default:
                                        switch (header.Value.Count()) {
                                            case 0: break;
                                            case 1: sb.Append(header.Value.First()); break;
                                            default:
                                                foreach (string value in header.Value) {
                                                    sb.AppendLine();
                                                    sb.AppendFormat("\t\t{0}", value);
                                                }
                                                break;
                                        }
                                        break;
                                }
                                sb.AppendLine();
                            }
                        }
                        if (httpReqMsg.Content != null && httpReqMsg.Content.Headers != null && httpReqMsg.Content.Headers.Count() > 0) {
                            sb.AppendLine($"Content-Headers:");
                            foreach (var header in httpReqMsg.Content.Headers) {
                                sb.Append($"\t{header.Key}: ");
                                switch (header.Value.Count()) {
                                    case 0: break;
                                    case 1: sb.Append(header.Value.First()); break;
                                    default:
                                        foreach (string value in header.Value) {
                                            sb.AppendLine();
                                            sb.AppendFormat("\t\t{0}", value);
                                        }
                                        break;
                                }
                                sb.AppendLine();
                            }
                        }
                    }
                    if ((Instance.CustomLogging & HTTPLogging.ReqCookies) != 0 && MTLogging.Level(1)) {
                        if (Host.HandlerCookieContainer != null && httpReqMsg.RequestUri != null) sb.Append($"CookieContainer: {Host.HandlerCookieContainer.GetCookieHeader(httpReqMsg.RequestUri)}");
                        sb.AppendLine();
                    }
                    if (All) {
                        sb.Append($"UserAgent: {httpReqMsg.Headers.UserAgent}"); sb.AppendLine();
                        sb.Append($"Method: {httpReqMsg.Method}"); sb.AppendLine();
                        sb.Append($"Referer: {httpReqMsg.Headers.Referrer}"); sb.AppendLine();
                    }
                }

                if (sb.Length > 0) {
                    // The collected log passes through the same filter as the URL, so passwords
                    // and Basic credentials are masked before tracing.
                    string log = _logURLFilter(sb.ToString());
                    Trace.WriteLine(log, "~INF~");
                }
            }

            public void RequestFinished() {
                if (MTLogging.Level(Instance.NormalLogLevel)) {
                    double requestTime = _stopwatch.Elapsed.TotalMilliseconds;
                    Trace.WriteLine($"Rq# {ReqNum}: HTTP: Initial Request finished in : {requestTime.ToStringInvariant()} ms", "~INF~");
                }
            }

            public void ResponseFinished(HttpResponseMessage response) {
                long loadTime = (long)_stopwatch.Elapsed.TotalMilliseconds;
                // This is the URI of the request that was finally sent. That can differ from the
                // requested URL after redirects or IPv4 rewriting.
                Instance.ResponseURL = response.RequestMessage.RequestUri.ToString();
                // At level 50, or with the ResponseHeaders flag at level 1, the full response
                // headers are logged. Otherwise only a one-line summary is written.
                if (MTLogging.Level(50) || (Instance.CustomLogging & HTTPLogging.ResponseHeaders) != 0 && MTLogging.Level(1)) {
                    var log = _logURLFilter($"Rq# {ReqNum}: HTTP.Got Response {response.ReasonPhrase} {response.Version} in {((double)loadTime).ToStringInvariant()} ms: {_logURLFilter(Instance.ResponseURL)}\n\n{response.Headers}");
                    Trace.WriteLine(log, "~INF~");
                } else if (MTLogging.Level(Instance.NormalLogLevel)) {
                    var log = $"Rq# {ReqNum}: HTTP.Got Response {response.ReasonPhrase} {response.Version} for {response.Content?.Headers?.ContentLength}b in {((double)loadTime).ToStringInvariant()} ms: {_logURLFilter(Instance.ResponseURL)}";
                    Trace.WriteLine(log, "~INF~");
                }
            }

            private bool hadError = false;

            /// <summary>
            /// Safe to call before START: the stopwatch is null then, and the null-conditional call
            /// skips it.
            /// </summary>
            public void STOP() {
                _stopwatch?.Stop();
                RequestContext.CurrentRequestId.Value = 0;
            }

            private string _logURLFilter(string value) {
                if (value == null) return null;
                // This masks a password value up to the next "&", white space or the end, without
                // regard to case. For example, "?user=a&Password=xyz&x=1" becomes
                // "?user=a&password=******&x=1".
                value = System.Text.RegularExpressions.Regex.Replace(value, "password=[^&\\s]*", "password=******", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                value = LogFilterRemoveBasicAuth(value);
                // A custom filter runs after the built-in masking, so it receives text that is
                // already masked.
                if (Instance.LogURLFilter != null) value = Instance.LogURLFilter(value);
                return value;
            }
        }
    }

    public static class HttpHeadersExtensions {
        /// <summary>
        /// Returns the first value of the named header, or null when the headers are null, the name
        /// is blank or the header has no values.
        /// </summary>
        public static string GetValue(this HttpHeaders headers, string name) {
            if (headers == null || string.IsNullOrWhiteSpace(name)) return null;
            if (!headers.TryGetValues(name, out var values)) return null;
            if (values == null || values.Count() == 0) return null;
            return values.First();
        }
    }
}
