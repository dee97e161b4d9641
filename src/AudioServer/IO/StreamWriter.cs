using System;
using System.IO;
using System.Text;

namespace Com.VelneLia.AudioServer.IO
{
    /// <summary>
    /// Defines a wrapper for arbitrary streams to ease the burden of writing
    /// application specific formatted data of interest to the <see
    /// cref="AudioServer"/>. Examples of such data are the headers and datum
    /// for bulk data transfers and track meta-data.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is basically a <see cref="BinaryWriter"/> that knows the
    /// big-endian integer format and uses ASCII encoding for writing <see
    /// langword="string"/> data.
    /// </remarks>
    /// 
    internal sealed class StreamWriter : Disposable
    {
        #region Constants

        /// <summary>
        /// This must equal StreamReader.BytesPerHeaderName so that headers written here can be read
        /// back.
        /// </summary>
        private const int BytesPerHeaderName = 4;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Constructs a writer for writing format data to a specified stream.
        /// </summary>
        /// 
        /// <param name="stream">
        /// The stream used to receive written data.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if the specified stream is <see langword="null"/>.
        /// </exception>
        /// 
        public StreamWriter(Stream stream)
        {
            // A failed check disposes the partly built writer. Stream is still null at that point,
            // so Dispose flushes nothing.
            try
            {
                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }

                // This is checked up front so a read-only stream fails here rather than on the
                // first write.
                if (!stream.CanWrite)
                {
                    throw new AudioServerException(
                        "The specified stream does not support writing.");
                }

                this.Stream = stream;
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the wrapped <see cref="Stream"/>.
        /// </summary>
        /// 
        /// <value>
        /// The wrapped <see cref="Stream"/>.
        /// </value>
        /// 
        public Stream Stream
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes bytes from the specified buffer to the wrapped stream.
        /// </summary>
        /// 
        /// <param name="buffer">
        /// An array of bytes. This method copies all bytes from <paramref
        /// name="buffer"/> to the wrapped stream.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="buffer"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        public void Write(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // An empty array is passed through as a zero-length write.
            this.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes a sub-array of bytes to the wrapped stream.
        /// </summary>
        /// 
        /// <param name="buffer">
        /// The buffer to write data from. 
        /// </param>
        /// 
        /// <param name="offset">
        /// The start position in buffer at which to begin writing. 
        /// </param>
        /// 
        /// <param name="length">
        /// The maximum number of bytes to write. 
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="buffer"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="offset"/> or if the sum of
        /// <paramref name="offset"/> and <paramref name="length"/> are not
        /// valid in <paramref name="buffer"/>. Additionally an exception is
        /// thrown if there is an I/O error, a read only stream has been set, or
        /// the wrapped stream has been closed prior to this call.
        /// </exception>
        /// 
        public void Write(byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // All range checks run before any byte is written, so a rejected call leaves the
            // stream untouched. An offset equal to buffer.Length is allowed together with a length
            // of 0.
            if (offset < 0)
            {
                throw new AudioServerException(
                    "The specified offset (" + offset + ") is invalid.");
            }

            if (offset > buffer.Length)
            {
                throw new AudioServerException(
                    "The specified offset (" + offset +
                    ") is invalid because the buffer is only " +
                    buffer.Length + " bytes in length.");
            }

            if (length < 0)
            {
                throw new AudioServerException(
                    "The specified length (" + length + ") is invalid.");
            }

            if (offset + length > buffer.Length)
            {
                throw new AudioServerException(
                    "The specified offset (" + offset + ") and length (" +
                    length + ") are invalid because the buffer is only " +
                    buffer.Length + " bytes in length.");
            }

            try
            {
                this.Stream.Write(buffer, offset, length);
            }
            catch (Exception e)
            {
                // Stream failures are wrapped so callers only need to handle AudioServerException.
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Writes a null-terminated, ASCII encoded string to the current stream.
        /// </summary>
        /// 
        /// <param name="value">
        /// The value to write.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="value"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the string contains invalid ASCII characters or
        /// there is an I/O error, a read only stream has been set, or the
        /// wrapped stream has been closed prior to this call.
        /// </exception>
        /// 
        public void Write(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            try
            {
                int byteCount = Encoding.ASCII.GetByteCount(value);
                // The extra byte stays 0 from array initialisation and forms the terminator. For
                // example, "abc" is written as 61 62 63 00.
                byte[] buffer = new byte[byteCount + 1];
                // Encoding.ASCII writes '?' for each character outside ASCII, so such text is
                // changed rather than rejected.
                Encoding.ASCII.GetBytes(value, 0, value.Length, buffer, 0);

                // Write(byte[]) throws AudioServerException for stream errors, and buffer is never
                // null here.
                this.Write(buffer);
            }
            catch (AudioServerException)
            {
                // Since StreamWriter.Write(byte[]) throws exceptions derived
                // from AudioServerException, re-throw the exception to avoid
                // further wrapping.
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Writes a 32-bit big endian integer to the current stream.
        /// </summary>
        /// 
        /// <param name="value">
        /// The value to write.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an I/O error, a read only stream has
        /// been set, or the wrapped stream has been closed prior to this call.
        /// </exception>
        /// 
        public void Write(int value)
        {
            // For example, 258 is written as 00 00 01 02.
            byte[] buffer = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                // The array returned by BitConverter.GetBytes(int32) is in
                // little-endian order but we need it in big-endian order.
                // Essentially we need to reverse the byte ordering.
                buffer = new byte[]
                {
                    buffer[3],
                    buffer[2],
                    buffer[1],
                    buffer[0],
                };
            }

            this.Write(buffer);
        }

        /// <summary>
        /// Write a header for a chunk specifed by name and length.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name of the chunk for which to write the header. The name must
        /// consist of four, printable ASCII characters.
        /// </param>
        /// 
        /// <param name="length">
        /// The length of the chunk for which to write the header.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="name"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="name"/> or <paramref
        /// name="length"/> are invalid or if there is an error writing the
        /// header to the wrapped stream.
        /// </exception>
        /// 
        public void WriteHeader(string name, int length)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // A name of the wrong encoded width is reported as AudioServerException here, while
            // StreamReader throws ArgumentOutOfRangeException for the same case.
            if (BytesPerHeaderName != Encoding.ASCII.GetByteCount(name))
            {
                throw new AudioServerException(
                    "The chunk name '" + name + "' is invalid.");
            }

            // Negative lengths are refused because StreamReader.ReadHeader(string, int) rejects
            // them.
            if (length < 0)
            {
                throw new AudioServerException(
                    "The chunk length (" + length + ") is invalid.");
            }

            // The order of name then length, 8 bytes in total, matches
            // StreamReader.BytesPerHeader.
            this.Write(Encoding.ASCII.GetBytes(name));
            this.Write(length);
        }

        /// <summary>
        /// Releases the managed resources used by <see cref="StreamWriter"/>.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <see langword="true"/> if managed resources should be disposed;
        /// otherwise, <see langword="false"/>.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            // Stream is null after a failed constructor or an earlier dispose, so repeated calls
            // skip the flush.
            if (disposing && this.Stream != null)
            {
                try
                {
                    // Flush the wrapped stream before releasing it. Note that
                    // many Stream-derived classes, such as MemoryStream and
                    // System.Net.Sockets.NetworkStream, simply ignore the call.
                    // The wrapped stream itself is not closed here.
                    this.Stream.Flush();
                    // The reference is cleared only after a successful flush. If Flush throws
                    // IOException, the reference remains.
                    this.Stream = null;
                }
                catch (IOException)
                {
                    // We just swallow any I/O exceptions that occur when we
                    // flush the stream.
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
