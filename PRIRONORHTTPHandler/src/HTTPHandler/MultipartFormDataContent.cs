using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// A multipart/form-data body built from MultipartContent parts; send ToBinary() with
    /// ContentType as the request's content type.
    /// </summary>
    public class MultipartFormDataContent {
        private readonly List<MultipartContent> _parts = new List<MultipartContent>();
        private readonly string _boundary = "----PRIRONOR" + Guid.NewGuid().ToString("N");

        public string ContentType => $"multipart/form-data; boundary={_boundary}";

        public void AddRange(IEnumerable<MultipartContent> parts) {
            _parts.AddRange(parts);
        }

        /// <summary>
        /// The body (RFC 7578): each part as its boundary line, headers, a blank line and its
        /// bytes, then the closing boundary.
        /// </summary>
        public byte[] ToBinary() {
            using (var body = new MemoryStream()) {
                foreach (var part in _parts) {
                    var head = new StringBuilder();
                    head.Append($"--{_boundary}\r\nContent-Disposition: form-data; name=\"{part.Name}\"");
                    if (part.FileName != null) head.Append($"; filename=\"{part.FileName}\"");
                    head.Append("\r\n");
                    if (!string.IsNullOrEmpty(part.ContentType)) head.Append($"Content-Type: {part.ContentType}\r\n");
                    head.Append("\r\n");
                    Write(body, head.ToString());
                    if (part.Data != null) body.Write(part.Data, 0, part.Data.Length);
                    Write(body, "\r\n");
                }
                Write(body, $"--{_boundary}--\r\n");
                return body.ToArray();
            }
        }

        private static void Write(Stream stream, string text) {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
