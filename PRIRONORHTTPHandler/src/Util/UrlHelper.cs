using System.Net;
using System.Text;

namespace PRIRONOR.Util {
    public static class UrlHelper {
        /// <summary>
        /// Bytes as text for a log: printable ASCII as itself, any other byte as its hex in angle
        /// brackets, e.g. "OK<0D><0A>".
        /// </summary>
        public static string BinToMixedDisplay(byte[] buffer, int offset, int count) {
            var sb = new StringBuilder(count);
            for (int i = offset; i < offset + count; i++) {
                byte b = buffer[i];
                if (b >= 0x20 && b < 0x7F) sb.Append((char)b);
                else sb.Append('<').Append(b.ToString("X2")).Append('>');
            }
            return sb.ToString();
        }

        public static string UrlEncode(this string value) {
            return WebUtility.UrlEncode(value);
        }

        public static string UrlDecode(this string value) {
            return WebUtility.UrlDecode(value);
        }

        /// <summary>
        /// The base URL with the query appended; the query may start with "?", "&amp;" or neither,
        /// and is joined with "?" or, when the base already has a query, "&amp;".
        /// </summary>
        public static string BuildURL(string baseUrl, string query) {
            query = query?.TrimStart('?', '&');
            if (string.IsNullOrEmpty(query)) return baseUrl;
            if (!baseUrl.Contains("?")) return baseUrl + "?" + query;
            if (baseUrl.EndsWith("?") || baseUrl.EndsWith("&")) return baseUrl + query;
            return baseUrl + "&" + query;
        }
    }
}
