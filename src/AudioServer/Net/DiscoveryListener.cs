/*
 * Runs a background listener that answers discovery datagrams until it is disposed. The
 * constructor starts a BackgroundWorker whose outer loop opens a UDP socket bound to port 50177 on
 * every local IPv4 address. An inner loop polls it, passes each datagram to Answer and sends any
 * reply back to the sender. A failure closes the socket, waits one second and opens a new one.
 * Dispose only requests cancellation under a lock, and the worker disposes itself under the same
 * lock once its loops see the request.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StreamReader = Com.VelneLia.AudioServer.IO.StreamReader;
using StreamWriter = Com.VelneLia.AudioServer.IO.StreamWriter;

namespace Com.VelneLia.AudioServer.Net
{
    /// <summary>
    /// Defines the listener that answers the devices looking for the server:
    /// a CODI datagram on UDP port 50177 is answered with REDI.
    /// </summary>
    /// 
    internal sealed class DiscoveryListener : Disposable
    {
        #region Fields

        /// <summary>
        /// Defines the worker that receives the datagrams.
        /// </summary>
        /// 
        private BackgroundWorker worker;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the listener and starts listening.
        /// </summary>
        /// 
        public DiscoveryListener()
        {
            try
            {
                this.worker = new BackgroundWorker { WorkerSupportsCancellation = true };
                this.worker.DoWork += this.Worker_DoWork;
                this.worker.RunWorkerAsync();
            }
            catch
            {
                // If starting the worker fails, Dispose cancels whatever was already set up before
                // the exception is rethrown.
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops listening.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <see langword="true"/> if managed resources should be disposed;
        /// otherwise, <see langword="false"/>.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                // This lock pairs with the one around SafeDispose in the worker, so CancelAsync
                // never runs on a worker that is being disposed. The field is null once the worker
                // has finished.
                lock (this)
                {
                    if (this.worker != null)
                    {
                        this.worker.CancelAsync();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the response to the specified datagram: REDI for CODI,
        /// otherwise <see langword="null"/>.
        /// </summary>
        /// 
        private static byte[] Answer(byte[] datagram, int length)
        {
            try
            {
                using (StreamReader reader = new StreamReader(
                    new MemoryStream(datagram, 0, length)))
                {
                    // Only a rejection that surfaces as AudioServerException means no reply. Any
                    // other exception escapes to the socket loop, which closes and reopens the
                    // socket.
                    reader.ReadHeader("CODI", 0);
                }
            }
            catch (AudioServerException)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteHeader("REDI", 0);
                }

                return stream.ToArray();
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs args)
        {
            // Each pass opens a fresh socket, so a failed bind or receive is retried until
            // cancellation is requested.
            while (!this.worker.CancellationPending)
            {
                try
                {
                    this.Worker_DoWork();
                }
                catch (AudioServerException)
                {
                    // The one-second pause keeps a lasting failure, such as the port being taken,
                    // from spinning the loop.
                    Thread.Sleep(1000);
                }
            }

            lock (this)
            {
                // The worker disposes itself from its own DoWork handler and sets the field to
                // null.
                SafeDispose(ref this.worker);
            }
        }

        private void Worker_DoWork()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 50177));
                    byte[] buffer = new byte[512];

                    while (!this.worker.CancellationPending)
                    {
                        // The timeout is 1,000,000 microseconds, which is one second. With no
                        // traffic, the cancellation flag is still checked at least once a second.
                        if (!socket.Poll(1000000, SelectMode.SelectRead))
                        {
                            continue;
                        }

                        // ReceiveFrom fills in the sender's address, and the reply is sent to that
                        // address.
                        EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                        int length = socket.ReceiveFrom(buffer, ref remote);
                        byte[] answer = Answer(buffer, length);

                        if (answer != null)
                        {
                            socket.SendTo(answer, remote);
                        }
                    }
                }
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

        #endregion
    }
}
