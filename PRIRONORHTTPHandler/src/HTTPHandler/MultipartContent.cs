namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// One part of a multipart/form-data upload: a form field, or a file when FileName is set.
    /// </summary>
    public class MultipartContent {
        public string Name { get; }
        public string FileName { get; }
        public string ContentType { get; }
        public byte[] Data { get; }

        public MultipartContent(string name, string fileName, string contentType, byte[] data) {
            Name = name;
            FileName = fileName;
            ContentType = contentType;
            Data = data;
        }
    }
}
