namespace BELNEZA.Client
{
    /// <summary>
    /// DISCONNECTED = 0, so it is also the enum's default value.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Not connected.
        /// </summary>
        DISCONNECTED,
        /// <summary>
        /// Connecting and authenticating.
        /// </summary>
        CONNECTING,
        /// <summary>
        /// Connected.
        /// </summary>
        CONNECTED
    }
}
