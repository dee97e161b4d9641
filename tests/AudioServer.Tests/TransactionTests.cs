/*
 * Runs each transaction against canned device answers and checks the exact bytes it writes.
 * Answers and expected output are both built with Wire.Chunk, so both sides share one encoding.
 * The status tests parse responses directly, one of them through a stream that gives one byte per
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using Com.VelneLia.AudioServer.Data;
using Com.VelneLia.AudioServer.IO;
using Com.VelneLia.AudioServer.Net;
using Xunit;

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>Each transaction against the bytes a device sends back.</summary>
    public class TransactionTests
    {
        internal static Manifest Manifest(string lessons = Server.Lessons)
        {
            var document = new XmlDocument();
            // The lessons markup goes inside a Manifest root with Id m1, which is why the expected
            // COMA chunk begins with m1.
            document.LoadXml("<Manifest Id='m1'>" + lessons + "</Manifest>");
            return new Manifest(document.DocumentElement);
        }

        /// <summary>Runs the transaction on the device's answer; the bytes it sent.</summary>
        private static byte[] Run(Transaction transaction, byte[] answer)
        {
            var output = new MemoryStream();
            // A new output stream for each call means the returned bytes hold only this run's
            // writes, even when one transaction object is run several times.
            transaction.Run(new MemoryStream(answer), output);
            return output.ToArray();
        }

        [Fact]
        public void Identification_of_a_new_and_a_known_device()
        {
            var transaction = new IdentificationTransaction();
            // An empty id in REID marks a new device, and the transaction answers with a COID
            // chunk that carries no fields.
            Assert.Equal(Wire.Chunk("COID"), Run(transaction, Wire.Chunk("REID", "")));
            Assert.True(transaction.IsNewDevice);
            // The same object is reused here: a non-empty id sets IsNewDevice back to false and is
            // kept as Id.
            Run(transaction, Wire.Chunk("REID", "105"));
            Assert.False(transaction.IsNewDevice);
            Assert.Equal("105", transaction.Id);
        }

        [Fact]
        public void Manifest_is_sent_and_answered_with_RESU_REMI_or_a_bad_code()
        {
            var transaction = new ManifestTransaction(Manifest());
            var sent = Run(transaction, Wire.Chunk("RESU"));
            // Expected COMA layout: manifest id, track count 2, then id, title and extension for
            // each track, then list count 1 with id, title, track count 2 and the track ids.
            Assert.Equal(Wire.Chunk("COMA", "m1", 2, "t1", "Warm Up", ".mp3", "t2", "Cool Down", ".mp3", 1, "l1", "Lesson 1", 2, "t1", "t2"), sent);
            Assert.Empty(transaction.MissingTracks);

            Run(transaction, Wire.Chunk("REMI", 1, "t2"));
            Assert.Equal(new[] { "t2" }, transaction.MissingTracks);

            // A REMI that names a track outside the manifest, and an answer code the transaction
            // does not know, both end in AudioServerException.
            Assert.Throws<AudioServerException>(() => Run(transaction, Wire.Chunk("REMI", 1, "t9")));
            Assert.Throws<AudioServerException>(() => Run(transaction, Wire.Chunk("REXX")));
        }

        [Fact]
        public void Track_upload_sends_the_file_in_pieces_and_reports_progress()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, Server.Audio("t2"));
            try
            {
                var progress = new List<float>();
                var transaction = new TrackTransaction("t2", path) { BufferSize = 30000 };
                transaction.Progress += (o, e) => { Assert.Equal(70000f, e.Total); progress.Add(e.Current); };
                // With BufferSize 30000, the 70000-byte file goes out in pieces of 30000, 30000
                // and 10000, yet the bytes on the wire equal one COTR chunk holding the id and the
                // whole file.
                Assert.Equal(Wire.Chunk("COTR", "t2", Server.Audio("t2")), Run(transaction, Wire.Chunk("RESU")));
                Assert.Equal(new[] { 30000f, 60000f, 70000f }, progress);
                // A REMI answer to a track upload is rejected.
                Assert.Throws<AudioServerException>(() => Run(transaction, Wire.Chunk("REMI", 0)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Status_of_a_playing_paused_stopped_and_unknown_device()
        {
            // The REPL fields are battery, volume, elapsed ms, duration ms, track id and list id;
            // battery 9 sets the battery warning.
            var playing = new StatusResponse(new MemoryStream(Wire.Chunk("REPL", 9, 60, 1000, 4375, "t1", "l1")));
            Assert.True(playing.IsPlaying);
            Assert.True(playing.IsBatteryWarning);
            Assert.Equal(("t1", "l1", 4375.0), (playing.TrackId, playing.TrackListId, playing.Duration.TotalMilliseconds));

            var paused = new StatusResponse(new MemoryStream(Wire.Chunk("REPA", 80, 60, 1000, 4375, "t1", "l1")));
            Assert.Equal((PlaybackState.Paused, "0:04", "0:01"), (paused.State, paused.RemainingText, paused.ElapsedText));

            // A stopped answer carries only battery and volume, and volume 5 sets the volume
            // warning.
            var stopped = new StatusResponse(new MemoryStream(Wire.Chunk("REST", 80, 5)));
            Assert.Equal((PlaybackState.Stopped, 80, true), (stopped.State, stopped.Battery, stopped.IsVolumeWarning));

            var unknown = new StatusResponse(new MemoryStream(Wire.Chunk("REUS", 80, 60, 3)));
            Assert.Equal(PlaybackState.Unknown, unknown.State);

            // A battery level of 101 is rejected.
            Assert.Throws<AudioServerException>(() => new StatusResponse(new MemoryStream(Wire.Chunk("REST", 101, 60))));

            // Parsing must gather each field across many short reads.
            var split = new StatusResponse(new OneByteStream(Wire.Chunk("REPL", 80, 60, 1000, 4375, "t1", "l1")));
            Assert.Equal((PlaybackState.Playing, 4375.0), (split.State, split.Duration.TotalMilliseconds));
        }

        [Fact]
        public void Connection_on_a_socket_that_is_not_connected_fails_with_its_own_error()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                Assert.Throws<AudioServerException>(() => new Connection(Manifest(), socket));
            }
        }

        /// <summary>A stream that hands over one byte a read, as a network stream may.</summary>
        private sealed class OneByteStream : MemoryStream
        {
            public OneByteStream(byte[] data) : base(data) { }
            /// <summary>
            /// Clamping count to 1 keeps MemoryStream's end-of-data handling, so a reader that
            /// expects a full buffer from each Read fails here.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
        }
    }
}
