namespace PRIRONOR.HTTPHandler {
    /// <summary>
    /// An HTTP host of its own (its own cookies, e.g. for a site login), and the settings shared
    /// by all HTTP connections.
    /// </summary>
    public class HTTPConnection : HTTPHost {
        /// <summary>
        /// Set by the program for developer accounts.
        /// </summary>
        public static bool IsDev { get; set; }
    }
}
