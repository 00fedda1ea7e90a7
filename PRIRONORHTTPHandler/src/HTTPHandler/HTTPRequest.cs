using PRIRONOR.Util;
using System;
using System.Net;

namespace PRIRONOR.HTTPHandler {
    public partial class HTTPInstance {
        private partial class HTTPRequest {
            /// <summary>
            /// Records a request that failed (no reply, or a reply with an error status): marks it,
            /// keeps the status code when one is known, and reports it as an HTTP warning unless
            /// silent is set.
            /// </summary>
            public void ERRORHandler(Exception ex, bool silent) {
                hadError = true;
                // A status from a response that came back with the exception (the WebException the
                // handler wraps); statuses of normal replies were already stored by the caller.
                if (ex.InnerException is WebException wex && wex.Response is HttpWebResponse wres) Instance.StatusCode = wres.StatusCode;

                if (silent || !MTLogging.Level(Instance.ErrorLogLevel)) return;
                // The exception's stack is written by the error object itself.
                string _errormsg = $"ERROR: Rq# {ReqNum}: {Instance.LogURL ?? _logURLFilter(URL)} \t{ex.Message}";
                MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.None, _errormsg, null, ex, "HTTP");
            }
        }
    }
}
