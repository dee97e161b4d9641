namespace Com.VelneLia.AudioServer.Net
{
    /// <summary>
    /// Initializing is declared first, so it is the default (zero) value of this enum.
    /// </summary>
    internal enum ConnectionState
    {
        /// <summary>
        /// Neither accepted the server command, nor sent its response.
        /// </summary>
        Initializing,

        /// <summary>
        /// During the file transfer.
        /// </summary>
        Transfer,

        /// <summary>
        /// Ready to accept server commands.
        /// </summary>
        Ready,

        /// <summary>
        /// Sent a server response, ready to close its TCP connection.
        /// </summary>
        Closed
    }
}
