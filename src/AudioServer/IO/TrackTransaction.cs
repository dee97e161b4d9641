using System;
using System.IO;
using System.Text;

namespace Com.VelneLia.AudioServer.IO
{
    /// <summary>
    /// Defines a track transaction that uploads the audio file of a track to
    /// a device (COTR).
    /// </summary>
    /// 
    internal sealed class TrackTransaction : Transaction
    {
        #region Fields

        /// <summary>
        /// Defines the path of the audio file.
        /// </summary>
        /// 
        private readonly string path;

        /// <summary>
        /// Defines the ID of the track.
        /// </summary>
        /// 
        private readonly string trackId;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a transaction uploading the specified track.
        /// </summary>
        /// 
        /// <param name="trackId">
        /// The ID of the track.
        /// </param>
        /// 
        /// <param name="path">
        /// The path of the track's audio file.
        /// </param>
        /// 
        public TrackTransaction(string trackId, string path)
        {
            try
            {
                if (trackId == null)
                {
                    throw new ArgumentNullException("trackId");
                }

                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                if (!Data.Track.IsValidId(trackId))
                {
                    throw new AudioServerException(string.Empty +
                        "The specified track ID '" + trackId + "' is invalid.");
                }

                this.trackId = trackId;
                this.path = path;
                this.BufferSize = 65536;
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs after each piece of the file is sent, with the bytes sent so
        /// far and the file size.
        /// </summary>
        /// 
        public event EventHandler<ProgressEventArgs> Progress;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number of bytes sent at a time.
        /// </summary>
        /// 
        public int BufferSize
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the track ID and the file, then reads the response.
        /// </summary>
        /// 
        protected override void Run()
        {
            using (FileStream file = File.OpenRead(this.path))
            {
                long size = file.Length;

                using (StreamWriter writer = this.NewWriter())
                {
                    writer.WriteHeader("COTR", (int)(
                        Encoding.ASCII.GetByteCount(this.trackId) + 1 + size));
                    writer.Write(this.trackId);

                    byte[] buffer = new byte[Math.Max(1, this.BufferSize)];
                    long sent = 0;
                    int count;

                    while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, count);
                        sent += count;
                        Program.Dispatch(this.Progress, this,
                            new ProgressEventArgs(sent, size));
                    }
                }
            }

            using (StreamReader reader = this.NewReader())
            {
                reader.ReadHeader("RESU");
                reader.VerifyEndOfData();
            }
        }

        #endregion
    }
}
