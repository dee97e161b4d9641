using System;
using System.IO;
using System.Text;

namespace Com.VelneLia.AudioServer.IO
{
    /// <summary>
    /// Defines a wrapper for arbitrary streams to ease the burden of reading
    /// application specific formatted data of interest to the <see
    /// cref="AudioServer"/>. Examples of such data are the headers and datum
    /// for bulk data transfers and track meta-data.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is basically a <see cref="BinaryReader"/> that knows the
    /// big-endian integer format and uses ASCII encoding for reading <see
    /// langword="string"/> data.
    /// </remarks>
    /// 
    internal sealed class StreamReader : Disposable
    {
        #region Constants

        /// <summary>
        /// Defines the number of bytes per 4CC name in a chunk header.
        /// </summary>
        /// 
        public const int BytesPerHeaderName = 4;

        /// <summary>
        /// Defines the number of bytes per 32-bit integer.
        /// </summary>
        /// 
        private static readonly int BytesPerInt32 = BitConverter.GetBytes(0).Length;

        /// <summary>
        /// Defines the number of bytes per chunk header, that is the name and
        /// the length.
        /// </summary>
        /// 
        private static readonly int BytesPerHeader = BytesPerHeaderName + BytesPerInt32;

        #endregion

        #region Fields

        /// <summary>
        /// Defines the number of bytes remaining to be read in the stream.
        /// </summary>
        /// 
        private int remaining;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Constructs a reader for reading format data from a specified stream.
        /// </summary>
        /// 
        /// <param name="stream">
        /// The stream used to provide source data.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if the specified stream is <see langword="null"/>.
        /// </exception>
        /// 
        public StreamReader(Stream stream)
        {
            // Construction is wrapped so that a failed argument check still disposes the partly
            // built object before the exception reaches the caller.
            try
            {
                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }

                if (!stream.CanRead)
                {
                    throw new AudioServerException(
                        "The specified stream does not support reading.");
                }

                this.Stream = stream;
                // A fresh reader may read exactly one chunk header: 4 name bytes plus 4 length
                // bytes, 8 in all. ReadHeader then replaces this budget with the chunk length. Any
                // other first read is also capped at these 8 bytes.
                this.remaining = StreamReader.BytesPerHeader;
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
        /// Reads the next byte from the stream and advances the stream position
        /// by one byte.
        /// </summary>
        /// 
        /// <returns>
        /// The next byte read from the stream.
        /// </returns>
        /// 
        public byte ReadByte()
        {
            // The budget is checked before the stream is touched, so an over-read consumes nothing
            // from the stream.
            if (this.remaining < 1)
            {
                throw new AudioServerException(
                    "The number of bytes read from the chunk exceeds the " +
                    "remaining bytes in the chunk.");
            }

            int value;

            try
            {
                value = this.Stream.ReadByte();
            }
            catch (Exception e)
            {
                // Stream failures are wrapped so callers only need to handle AudioServerException.
                throw new AudioServerException(e.Message, e);
            }

            // Stream.ReadByte returns -1 at end of stream instead of throwing.
            if (value == -1)
            {
                throw new AudioServerException(
                    "Attempted to read past the end of the stream. This " +
                    "usually indicates a stream or socket has been closed.");
            }

            // The budget shrinks only after a byte was actually obtained.
            this.remaining--;

            return (byte)value;
        }

        /// <summary>
        /// Reads the specified number of bytes from the stream.
        /// </summary>
        /// 
        /// <param name="count">
        /// The number of bytes to read. It cannot be greater than the number of
        /// bytes remaining in the chunk.
        /// </param>
        /// 
        /// <returns>
        /// The bytes read from the stream.
        /// </returns>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="count"/> is invalid, fewer bytes
        /// than requested were read or there is an I/O error, a read only
        /// stream has been set, or the wrapped stream has been closed prior to
        /// this call.
        /// </exception>
        /// 
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new AudioServerException(
                    "The specified number of bytes to read (" + count +
                    ") is invalid.");
            }

            // This is checked before reading, so a request larger than the chunk leaves the stream
            // position unchanged.
            if (this.remaining < count)
            {
                throw new AudioServerException(
                    "The specified number of bytes to read (" + count +
                    ") is greater than the number of remaining bytes in the " +
                    "stream (" + this.remaining + ").");
            }

            byte[] buffer = new byte[count];

            int bytes = 0;
            try
            {
                int read;
                // Stream.Read may return fewer bytes than asked for, for example on a socket, so
                // it is repeated until the buffer is full. A return of 0 means end of stream and
                // ends the loop early.
                while (bytes < count && (read = this.Stream.Read(buffer, bytes, count - bytes)) > 0)
                {
                    bytes += read;
                }
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }

            // The budget is charged for what was really consumed, even on a short read. For
            // example, a request for 8 bytes from a stream that ends after 5 lowers remaining by 5
            // and then throws.
            this.remaining -= bytes;

            if (bytes != count)
            {
                throw new AudioServerException(
                    "The number of bytes read from the stream (" + bytes +
                    ") was less than the expected value (" + count + ").");
            }

            return buffer;
        }

        /// <summary>
        /// Reads the header for the chunk with the specified name and sets the
        /// remaining bytes to the chunk length.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name of the chunk for which to read the header. The name must
        /// consist of four, printable ASCII characters.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="name"/> is invalid or if there
        /// is an error reading the header from the wrapped stream.
        /// </exception>
        /// 
        public void ReadHeader(string name)
        {
            // The name is read under the current budget. The length read next then becomes the
            // budget, so afterwards remaining counts only the chunk payload.
            this.ReadHeaderName(name);
            // A negative length from the stream is stored as is, and every later read then throws
            // until SetRemaining is called.
            this.remaining = this.ReadInt32();
        }

        /// <summary>
        /// Reads the header for the chunk with the specified name and length and
        /// sets the remaining bytes to the chunk length.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name of the chunk for which to read the header. The name must
        /// consist of four, printable ASCII characters.
        /// </param>
        /// 
        /// <param name="length">
        /// The length of the chunk.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="name"/> or <paramref
        /// name="length"/> are invalid or if there is an error reading the
        /// header from the wrapped stream.
        /// </exception>
        /// 
        public void ReadHeader(string name, int length)
        {
            // The argument is rejected before anything is read, so an invalid length consumes no
            // header bytes.
            if (length < 0)
            {
                throw new AudioServerException(
                    "The specified length (" + length + ") is invalid.");
            }

            this.ReadHeader(name);

            // On a mismatch the header has already been consumed, and remaining holds the length
            // found in the stream.
            if (length != this.remaining)
            {
                throw new AudioServerException(
                    "The length of the chunk (" + this.remaining +
                    ") does not match the expected length (" + length + ").");
            }
        }

        /// <summary>
        /// Reads and returns the 4CC chunk name.
        /// </summary>
        /// 
        /// <returns>
        /// The chunk name as a string.
        /// </returns>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an error reading the header from the
        /// wrapped stream.
        /// </exception>
        /// 
        public string ReadHeaderName()
        {
            try
            {
                // Encoding.ASCII decodes any byte above 0x7F as '?', so such a name can never
                // equal a valid expected name.
                return Encoding.ASCII.GetString(this.ReadBytes(
                    StreamReader.BytesPerHeaderName));
            }
            catch (AudioServerException)
            {
                // Since ReadBytes(int) throws exceptions derived from
                // AudioServerException, re-throw the exception to avoid further
                // wrapping.
                throw;
            }
            catch (Exception e)
            {
                // Other failures, such as a decoder error, are wrapped to keep the single
                // exception type.
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Reads a 4CC chunk name and verifies it matches the specified chunk
        /// name.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name of the chunk to expect. The name must consist of four,
        /// printable ASCII characters.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="name"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="ArgumentOutOfRangeException">
        /// Exception thrown if <paramref name="name"/> consists of an invalid
        /// number of characters.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an error reading the header from the
        /// wrapped stream or if the expected chunk name doesn't match.
        /// </exception>
        /// 
        public void ReadHeaderName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // This compares the ASCII-encoded byte count, not the character count, against the
            // 4-byte name width.
            if (StreamReader.BytesPerHeaderName !=
                Encoding.ASCII.GetByteCount(name))
            {
                // Unlike the other checks, this throws ArgumentOutOfRangeException, so a caller
                // catching only AudioServerException will not see it.
                throw new ArgumentOutOfRangeException("name");
            }

            string actualName = this.ReadHeaderName();
            // This is an ordinal, case-sensitive comparison.
            if (name != actualName)
            {
                throw new AudioServerException(
                    "The name of the chunk ('" + actualName +
                    "') does not match the expected name ('" + name + "').");
            }
        }

        /// <summary>
        /// Reads a 32-bit big endian integer from the current stream.
        /// </summary>
        /// 
        /// <returns>
        /// The 32-bit integer read from the current stream.
        /// </returns>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an I/O error or the wrapped stream has
        /// been closed prior to this call.
        /// </exception>
        /// 
        public int ReadInt32()
        {
            // The 4 bytes are charged against the remaining budget like any other read.
            byte[] buffer = this.ReadBytes(StreamReader.BytesPerInt32);

            // For example, bytes 00 00 01 02 in the stream yield 258 on either byte order.
            if (BitConverter.IsLittleEndian)
            {
                // The stream holds the integer in big-endian order but
                // BitConverter.ToInt32(byte[], int) expects little-endian
                // order, reverse the byte order.
                buffer = new byte[]
                {
                    buffer[3],
                    buffer[2],
                    buffer[1],
                    buffer[0],
                };
            }

            // A value with the top bit set comes out negative; for example, FF FF FF FF yields -1.
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Reads a 32-bit big endian integer from the current stream and
        /// verifies it matches the specified value.
        /// </summary>
        /// 
        /// <param name="expected">
        /// The value expected to be read from the current stream.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an I/O error or the wrapped stream has
        /// been closed prior to this call or if the read value is not equal to
        /// <paramref name="expected"/>.
        /// </exception>
        /// 
        public void ReadInt32(int expected)
        {
            // The integer is consumed even when it does not match.
            int actual = this.ReadInt32();
            if (expected != actual)
            {
                throw new AudioServerException(
                    "The integer value " + actual +
                    " does not match the expected value " + expected + ".");
            }
        }

        /// <summary>
        /// Reads a null terminated C-style string from the current stream.
        /// </summary>
        /// 
        /// <returns>
        /// The string being read.
        /// </returns>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there is an I/O error or the wrapped stream has
        /// been closed prior to this call.
        /// </exception>
        /// 
        public string ReadString()
        {
            // Every byte, including the terminator, is charged to the budget, so a string without
            // a 0 byte inside the chunk throws instead of reading past it. A leading 0 returns an
            // empty string.
            StringBuilder builder = new StringBuilder();

            while (true)
            {
                byte result = this.ReadByte();

                if (result == 0)
                {
                    return builder.ToString();
                }

                // Each byte maps to the char of the same code, so bytes 0x80 to 0xFF become
                // Latin-1 characters. ReadHeaderName turns such bytes into '?' instead.
                builder.Append((char)result);
            }
        }

        /// <summary>
        /// Sets the number of bytes remaining to be read in the stream.
        /// </summary>
        /// 
        /// <param name="value">
        /// The new value, must be greater than or equal to zero.
        /// </param>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if <paramref name="value"/> is less than zero.
        /// </exception>
        /// 
        public void SetRemaining(int value)
        {
            if (value < 0)
            {
                throw new AudioServerException(
                    "The specified number of remaining bytes (" + value +
                    ") is invalid.");
            }

            // This overrides the budget regardless of how much of the current chunk has been read.
            this.remaining = value;
        }

        /// <summary>
        /// Verifies that there are no bytes remaining in the stream to be read.
        /// </summary>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if there are bytes remaining to be read in the
        /// stream.
        /// </exception>
        /// 
        public void VerifyEndOfData()
        {
            // Zero means every byte declared by the chunk length was consumed, no more and no
            // fewer.
            if (this.remaining != 0)
            {
                throw new AudioServerException(
                    "The chunk contains unexpected bytes (" + this.remaining +
                    ").");
            }
        }

        #endregion
    }
}
