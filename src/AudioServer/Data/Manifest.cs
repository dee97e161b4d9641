using System;
using System.IO;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
    /// <summary>
    /// Defines the manifest: the tracks and the track lists (lessons) that
    /// every device holds.
    /// </summary>
    /// 
    internal sealed class Manifest
    {
        #region Constructors

        /// <summary>
        /// Constructs the manifest from the specified Manifest element.
        /// </summary>
        /// 
        /// <param name="node">
        /// The Manifest element, holding an Id attribute and the Track and
        /// TrackList elements.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the element is invalid or if a track list names
        /// a track that is not in the manifest.
        /// </exception>
        /// 
        public Manifest(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            this.Id = Xml.GetAttributeValue(node, "Id");
            this.Tracks = new Tracks(node);
            this.TrackLists = new TrackLists(node);
            this.Verify();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the manifest ID.
        /// </summary>
        /// 
        public string Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the track lists.
        /// </summary>
        /// 
        public TrackLists TrackLists
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the tracks.
        /// </summary>
        /// 
        public Tracks Tracks
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the manifest to the specified stream: its ID, the tracks,
        /// then the track lists.
        /// </summary>
        /// 
        /// <param name="stream">
        /// The stream to write to.
        /// </param>
        /// 
        public void WriteTo(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            using (IO.StreamWriter writer = new IO.StreamWriter(stream))
            {
                writer.Write(this.Id);
            }

            this.Tracks.WriteTo(stream);
            this.TrackLists.WriteTo(stream);
        }

        /// <summary>
        /// Writes the manifest to the specified Manifest element.
        /// </summary>
        /// 
        /// <param name="node">
        /// The element to write to.
        /// </param>
        /// 
        public void WriteTo(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            Xml.AppendAttribute(node, "Id", this.Id);
            this.Tracks.WriteTo(node);
            this.TrackLists.WriteTo(node);
        }

        /// <summary>
        /// Verifies that every track list names only tracks of the manifest.
        /// </summary>
        /// 
        private void Verify()
        {
            this.TrackLists.ForEach(trackList => trackList.ForEach(trackId =>
            {
                if (!this.Tracks.Contains(trackId))
                {
                    throw new AudioServerException(string.Empty +
                        "The track ID '" + trackId + "' of the track list '" +
                        trackList.Id + "' is not found in the manifest.");
                }
            }));
        }

        #endregion
    }
}
