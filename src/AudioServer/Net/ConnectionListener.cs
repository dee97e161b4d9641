/*
 * Accepts TCP connections on port 50177 on a BackgroundWorker thread and raises Connect for each
 * accepted socket. Each socket is handed from the worker through ReportProgress to
 * Worker_ProgressChanged, which then raises the event. If binding or listening fails, the outer
 * loop waits a second and rebuilds the listener, until cancellation is requested. Dispose unhooks
 * progress and requests cancellation. The worker then disposes itself under the same lock once its
 * loop notices.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Com.VelneLia.AudioServer.Net
{
    internal sealed class ConnectionListener : Disposable
    {
        private BackgroundWorker worker;

        public ConnectionListener()
        {
            try
            {
                worker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};

                worker.DoWork += Worker_DoWork;
                worker.ProgressChanged += Worker_ProgressChanged;

                worker.RunWorkerAsync();
            }
            catch
            {
                // Releases whatever was set up before the failure, then rethrows.
                Dispose();
                throw;
            }
        }

        public event EventHandler<SocketEventArgs> Connect;

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                lock (this)
                {
                    if (null != worker)
                    {
                        // Unhooked before cancelling, so sockets accepted after disposal no longer
                        // raise Connect.
                        worker.ProgressChanged -= Worker_ProgressChanged;
                        worker.CancelAsync();
                    }
                }
            }

            base.Dispose(disposing);
        }

        private void OnConnect(Socket socket)
        {
            SocketEventArgs e = new SocketEventArgs(socket);

            Program.Dispatch(Connect, this, e);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs args)
        {
            // Each failure comes out as an AudioServerException, for example when the port is
            // already bound. The loop then waits 1000 ms and tries again rather than ending the
            // worker.
            while (!worker.CancellationPending)
            {
                try
                {
                    Worker_DoWork();
                }
                catch (AudioServerException)
                {
                    Thread.Sleep(1000);
                }
            }

            lock (this)
            {
                // Taken under the lock that Dispose uses, so Dispose never touches a worker that
                // is being disposed here.
                SafeDispose(ref worker);
            }
        }

        private void Worker_DoWork()
        {
            try
            {
                Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    listener.Bind(new IPEndPoint(IPAddress.Any, 50177));
                    // Backlog of 3 pending connections.
                    listener.Listen(3);

                    while (true)
                    {
                        // Poll waits at most 1,000,000 microseconds, one second, so cancellation
                        // is noticed within about a second even when no client connects.
                        bool pending = listener.Poll(1000000, SelectMode.SelectRead);

                        if (worker.CancellationPending)
                        {
                            break;
                        }

                        if (pending)
                        {
                            Socket socket = listener.Accept();
                            worker.ReportProgress(0, socket);
                        }
                    }
                }
                finally
                {
                    listener.Close();
                    SafeDispose(ref listener);
                }
            }
            catch (AudioServerException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Every other failure is wrapped so the outer loop catches it and retries.
                throw new AudioServerException(e.Message, e);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnConnect((Socket)e.UserState);
        }
    }
}
