/*
 * Sends a request to play one track from one track list and reads back the server's status reply.
 * The constructor checks both IDs before storing them. Run, the override of the base transaction
 * step, sends one message tagged "COPL" whose payload is the two IDs, then reads a StatusResponse
 * from the incoming stream.
 */
namespace Com.VelneLia.AudioServer.IO {
    using System;
    using System.IO;
    using Data;

    sealed class PlayTransaction : Transaction, IStatusResponseProvider {
        #region Fields

        private readonly string trackId;
        private readonly string trackListId;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Rejects null IDs first, then IDs that fail IsValidId. On any failure it calls Dispose
        /// before rethrowing, because the caller never receives an object it could dispose.
        /// </summary>
        public PlayTransaction(string trackListId, string trackId) {
            try {
                if (trackListId == null) {
                    throw new ArgumentNullException("trackListId");
                }
                if (trackId == null) {
                    throw new ArgumentNullException("trackId");
                }
                if (!TrackList.IsValidId(trackListId)) {
                    throw new AudioServerException(string.Empty +
                    "The specified track list ID '" + trackListId +
                    "' is invalid.");
                }
                if (!Track.IsValidId(trackId)) {
                    throw new AudioServerException(string.Empty +
                    "The specified track ID '" + trackId + "' is invalid.");
                }
                this.trackListId    = trackListId;
                this.trackId        = trackId;
            }
            catch {
                Dispose();
                throw;
            }
        }

        #endregion Constructors
        #region Properties

        /// <summary>
        /// Only Run sets this. It stays null until a reply has been read in full.
        /// </summary>
        public StatusResponse StatusResponse { get; private set; }

        #endregion Properties
        #region Methods

        protected override void Run() {
            // Cleared first so that, if writing or reading throws, a reply from an earlier run is
            // not left visible.
            StatusResponse = null;
            using (StreamWriter writer = NewWriter()) {
                using (MemoryStream stream = new MemoryStream()) {
                    // The payload is built in memory first because the header needs its byte
                    // length before any payload bytes are written. Disposing this writer flushes
                    // the encoded IDs into the stream.
                    using (StreamWriter dataWriter = new StreamWriter(stream)) {
                        dataWriter.Write(trackListId);
                        dataWriter.Write(trackId);
                    }
                    writer.WriteHeader("COPL", (int) stream.Length);
                    writer.Write(stream.ToArray());
                }
            }
            // The reply is read only after the outgoing writer has been disposed and the whole
            // request has been written.
            StatusResponse = new StatusResponse(StreamIn);
        }

        #endregion Methods
    }
}
