using System.Collections.Generic;
using System.Net;
using System.Net.Security;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Lets requests that were sent to an IP address in place of the host name accept that host's
    /// certificate: for a remembered IP, a name mismatch is the one error forgiven.
    /// </summary>
    public static class PermissiveCertificatePolicy {
        private static readonly HashSet<IPAddress> _ips = new HashSet<IPAddress>();
        private static bool _installed = false;

        /// <summary>
        /// Remembers the IP (or forgets it when remove is set), and installs the check once.
        /// </summary>
        public static void IgnoreIPHost(IPAddress ip, bool remove) {
            lock (_ips) {
                if (remove) _ips.Remove(ip);
                else _ips.Add(ip);
                if (_installed) return;
                _installed = true;
            }
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => {
                if (errors == SslPolicyErrors.None) return true;
                if (errors != SslPolicyErrors.RemoteCertificateNameMismatch) return false;
                if (!(sender is HttpWebRequest request) || !IPAddress.TryParse(request.RequestUri.Host, out var requestIp)) return false;
                lock (_ips) return _ips.Contains(requestIp);
            };
        }
    }
}
