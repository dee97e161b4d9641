/*
 * Builds and parses protocol chunks as a device does: a four-character ASCII name, a four-byte
 * big-endian data length, then the fields. Read takes one whole chunk off a stream and hands its
 * data to Reader, which decodes the fields in order.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>The chunks of shared/PROTOCOL.md, as a device writes and reads them.</summary>
    internal static class Wire
    {
        public static byte[] Chunk(string name, params object[] fields)
        {
            var data = new MemoryStream();
            foreach (var field in fields)
            {
                // Ints become four big-endian bytes and strings become ASCII plus a zero
                // terminator, so "t1" gives three bytes; any other field must be a byte array,
                // written as is.
                var bytes = field is int i ? Int(i) : field is string s ? Encoding.ASCII.GetBytes(s + "\0") : (byte[])field;
                data.Write(bytes, 0, bytes.Length);
            }
            var chunk = new MemoryStream();
            // Exactly four bytes of the name are written, so the name needs at least four
            // characters.
            chunk.Write(Encoding.ASCII.GetBytes(name), 0, 4);
            chunk.Write(Int((int)data.Length), 0, 4);
            data.WriteTo(chunk);
            return chunk.ToArray();
        }

        public static byte[] Int(int value)
        {
            var bytes = BitConverter.GetBytes(value);
            // Reversing BitConverter's bytes gives network order on little-endian machines, so 105
            // becomes 00 00 00 69.
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>Reads one chunk; null when the other end closed the connection.</summary>
        public static Reader Read(Stream stream)
        {
            var header = Exactly(stream, 8);
            if (header == null) return null;
            // The length sits in bytes 4 to 7 of the header.
            var length = new Reader(header) { Position = 4 }.Int();
            return new Reader(Exactly(stream, length)) { Name = Encoding.ASCII.GetString(header, 0, 4) };
        }

        private static byte[] Exactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                try { n = stream.Read(buffer, read, count - read); }
                catch (IOException) { return null; }
                // A zero-byte read means the stream ended before count bytes arrived.
                if (n == 0) return null;
            }
            return buffer;
        }

        /// <summary>The data of a chunk, read field by field.</summary>
        internal sealed class Reader
        {
            public Reader(byte[] data) { Data = data; }
            public byte[] Data { get; }
            public string Name { get; set; }
            public int Position { get; set; }
            public bool AtEnd => Position == Data.Length;

            public int Int()
            {
                var bytes = new byte[4];
                Array.Copy(Data, Position, bytes, 0, 4);
                Array.Reverse(bytes);
                Position += 4;
                return BitConverter.ToInt32(bytes, 0);
            }

            public string String()
            {
                // The string runs to the next zero byte, and Position then moves past that
                // terminator.
                var end = Array.IndexOf(Data, (byte)0, Position);
                var value = Encoding.ASCII.GetString(Data, Position, end - Position);
                Position = end + 1;
                return value;
            }
        }
    }
}
