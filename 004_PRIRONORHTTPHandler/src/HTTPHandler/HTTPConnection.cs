namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// Settings shared by all HTTP connections.
    /// </summary>
    public class HTTPConnection {
        /// <summary>
        /// Set by the program for developer accounts.
        /// </summary>
        public static bool IsDev { get; set; }
    }
}
