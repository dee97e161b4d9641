namespace Com.VelneLia.AudioServer.IO
{
    /// <summary>
    /// Defines a pause transaction that pauses the playback of a track.
    /// </summary>
    /// 
    internal sealed class PauseTransaction : Transaction,
        IStatusResponseProvider
    {
        /// <summary>
        /// Gets the status response for the transaction.
        /// </summary>
        /// 
        /// <value>
        /// The status response for the transaction.
        /// </value>
        /// 
        public StatusResponse StatusResponse
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs the transaction.
        /// </summary>
        /// 
        protected override void Run()
        {
            // Cleared first so a failed read leaves no stale response from an earlier run of this
            // transaction.
            this.StatusResponse = null;

            // Disposing the writer flushes the header, so the request is sent before the response
            // is read.
            using (StreamWriter writer = this.NewWriter())
            {
                writer.WriteHeader("COPA", 0);
            }

            this.StatusResponse = new StatusResponse(this.StreamIn);
        }
    }
}
