using System;
using System.IO;

namespace Com.VelneLia.AudioServer.IO
{
    /// <summary>
    /// Defines a transaction with a device: a command written to the output
    /// stream and the device's response read from the input stream.
    /// </summary>
    /// 
    internal abstract class Transaction : Disposable
    {
        #region Properties

        /// <summary>
        /// Gets the stream the device's responses are read from.
        /// </summary>
        /// 
        protected Stream StreamIn
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the stream the commands are written to.
        /// </summary>
        /// 
        protected Stream StreamOut
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the transaction on the specified streams.
        /// </summary>
        /// 
        /// <param name="streamIn">
        /// The stream the device's responses are read from.
        /// </param>
        /// 
        /// <param name="streamOut">
        /// The stream the commands are written to.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the transaction fails.
        /// </exception>
        /// 
        public void Run(Stream streamIn, Stream streamOut)
        {
            if (streamIn == null)
            {
                throw new ArgumentNullException("streamIn");
            }

            if (streamOut == null)
            {
                throw new ArgumentNullException("streamOut");
            }

            this.StreamIn = streamIn;
            this.StreamOut = streamOut;

            try
            {
                this.Run();
            }
            catch (AudioServerException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Creates a writer on the output stream.
        /// </summary>
        /// 
        protected StreamWriter NewWriter()
        {
            return new StreamWriter(this.StreamOut);
        }

        /// <summary>
        /// Creates a reader on the input stream.
        /// </summary>
        /// 
        protected StreamReader NewReader()
        {
            return new StreamReader(this.StreamIn);
        }

        /// <summary>
        /// Runs the transaction on <see cref="StreamIn"/> and <see
        /// cref="StreamOut"/>.
        /// </summary>
        /// 
        protected abstract void Run();

        #endregion
    }
}
