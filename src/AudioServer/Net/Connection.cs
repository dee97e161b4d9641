/*
 * Drives one socket-connected audio device from a background worker. The worker identifies the
 * device, syncs the manifest and uploads any missing tracks, then loops: it polls status on a
 * five-second schedule and runs queued transactions in between. Callers queue work with
 * BeginTransaction, which appends to the pending list under lock(this) and sets the wake event.
 * The worker takes jobs oldest first and hands finished ones back through the completed list. It
 * reports typed progress objects rather than setting State and Status itself, and
 * OnWorkerReportedProgress applies them to the Subject-backed values whose changes raise the
 * public events.
 */
namespace Com.VelneLia.AudioServer.Net
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.ComponentModel;
    using Data;
    using IO;

    internal sealed class Connection : Disposable
    {
        /// <summary>
        /// How long IsTransactionSpinning stays true after the latest queued transaction, so even a
        /// brief job keeps the spinner for at least this long.
        /// </summary>
        private readonly static TimeSpan SpinnerTimeout = TimeSpan.FromSeconds(1.0);
        private readonly Manifest manifest;
        /// <summary>
        /// Jobs the worker has run but not yet handed back; Worker_ProcessJob fills it and
        /// ProcessJobProgress drains it, both under lock(this).
        /// </summary>
        private readonly List<ConnectionJob> completed = new List<ConnectionJob>();
        private readonly Subject<string> id = new Subject<string>(null);
        /// <summary>
        /// Queue of jobs waiting for the worker; BeginTransaction appends to the end and
        /// Worker_PollJob removes from the front.
        /// </summary>
        private readonly List<ConnectionJob> pending = new List<ConnectionJob>();
        private readonly Subject<ConnectionState> state = new Subject<ConnectionState>(ConnectionState.Initializing);
        private readonly Subject<StatusResponse> status = new Subject<StatusResponse>(null);
        /// <summary>
        /// Set by the worker when it finishes, and Join waits on it. Worker_DoWork and
        /// Worker_ProcessJob test it for null before relying on it.
        /// </summary>
        private ManualResetEvent joinEvent = new ManualResetEvent(false);
        /// <summary>
        /// Shared with the worker context; setting it ends the ready loop's wait early, so a new
        /// job or a cancellation is noticed without waiting out the timeout.
        /// </summary>
        private AutoResetEvent wakeEvent;
        private readonly BackgroundWorker worker;
        /// <summary>
        /// Count of queued jobs not yet handed back. BeginTransaction increments it and
        /// ProcessJobProgress subtracts the number drained; in Ready it decides
        /// IsTransactionProcessing.
        /// </summary>
        private int jobCount;

        public event EventHandler IdChanged;

        public event EventHandler StateChanged;

        public event EventHandler StatusChanged;

        public event EventHandler<ProgressEventArgs> Transfer;

        /// <summary>
        /// Starts the worker at once, so the connection begins in Initializing and runs until it is
        /// cancelled or the socket closes. If any step throws, the partly built object is disposed
        /// and the exception rethrown.
        /// </summary>
        public Connection(Manifest manifest, Socket socket)
        {
            try
            {
                if (manifest == null) { throw new ArgumentNullException("manifest"); }
                if (socket == null) { throw new ArgumentNullException("socket"); }
                // Each Subject change is raised as the matching public event through
                // Program.Dispatch, with this connection as sender.
                this.id.ValueChanged += (o, e) => Program.Dispatch(this.IdChanged, this);
                this.state.ValueChanged += (o, e) => Program.Dispatch(this.StateChanged, this);
                this.status.ValueChanged += (o, e) => Program.Dispatch(this.StatusChanged, this);
                this.manifest = manifest;
                // The context holds the socket, its streams, the worker and the wake event; when
                // the worker ends, its finally block passes the context to SafeDispose.
                var context = new WorkerContext(socket);
                context.Worker.DoWork += this.Worker_DoWork;
                context.Worker.ProgressChanged += this.OnWorkerReportedProgress;
                context.Worker.RunWorkerCompleted += this.OnWorkerCompleted;
                context.Worker.RunWorkerAsync(context);
                this.worker = context.Worker;
                this.wakeEvent = context.WakeEvent;
                // Opens the first spinner window; BeginTransaction extends it with each new job.
                this.TransactionTime = DateTime.Now;
                this.TransactionSpinnerTimeout = this.TransactionTime + Connection.SpinnerTimeout;
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        public string ElapsedText
        {
            get
            {
                // Empty unless a status is available and the device is paused or playing;
                // RemainingText returns null in the same case instead.
                if (!this.IsPausedOrPlaying) { return string.Empty; }
                return this.Status.ElapsedText;
            }
        }

        public string Id
        {
            get { return this.id.Value; }
            private set { this.id.Value = value; }
        }

        public bool IsBatteryWarning
        {
            get { return this.IsStatusAvailable && this.Status.IsBatteryWarning; }
        }

        public bool IsPaused
        {
            get { return this.IsStatusAvailable && this.Status.IsPaused; }
        }

        public bool IsPausedOrPlaying
        {
            get { return this.IsStatusAvailable && this.Status.IsPausedOrPlaying; }
        }

        public bool IsPlaying
        {
            get { return this.IsStatusAvailable && this.Status.IsPlaying; }
        }

        public bool IsStatusAvailable
        {
            // Both checks are needed: Status is cleared whenever the state leaves Ready, but it is
            // still null in Ready until the first status response arrives.
            get { return (this.State == ConnectionState.Ready) && (this.Status != null); }
        }

        public bool IsTransactionProcessing
        {
            // Initializing and Transfer always count as busy and Closed never does; in any other
            // state the result depends on whether queued jobs are still outstanding.
            get
            {
                switch (this.State)
                {
                    case ConnectionState.Initializing:
                    case ConnectionState.Transfer:
                        return true;

                    case ConnectionState.Closed:
                        return false;

                    default:
                        return this.jobCount > 0;
                }
            }
        }

        public bool IsTransactionSpinning
        {
            // True while busy or until SpinnerTimeout has passed since the last queued
            // transaction.
            get { return this.IsTransactionProcessing || (DateTime.Now < this.TransactionSpinnerTimeout); }
        }

        public bool IsVolumeWarning
        {
            get { return this.IsStatusAvailable && this.Status.IsVolumeWarning; }
        }

        public string RemainingText
        {
            get
            {
                if (!this.IsPausedOrPlaying) { return null; }
                return this.Status.RemainingText;
            }
        }

        public ConnectionState State
        {
            get { return this.state.Value; }
            private set { this.state.Value = value; }
        }

        public StatusResponse Status
        {
            get { return this.status.Value; }
            private set { this.status.Value = value; }
        }

        public string TrackListName
        {
            get
            {
                // Empty when nothing is paused or playing, when the status has no track list id,
                // or when the manifest does not know that id; TrackName returns null in the
                // matching cases.
                if (!this.IsPausedOrPlaying || (this.Status.TrackListId == null) || !this.manifest.TrackLists.Contains(this.Status.TrackListId)) { return string.Empty; }
                return this.manifest.TrackLists.Find(this.Status.TrackListId).Name;
            }
        }

        public string TrackName
        {
            get
            {
                if (!this.IsPausedOrPlaying || (this.Status.TrackId == null) || !this.manifest.Tracks.Contains(this.Status.TrackId)) { return null; }
                return this.manifest.Tracks.Find(this.Status.TrackId).Name;
            }
        }

        public float TrackProgress
        {
            get
            {
                if (!this.IsPausedOrPlaying) { return 0f; }
                return this.Status.TrackProgress;
            }
        }

        public DateTime TransactionSpinnerTimeout { get; private set; }

        public DateTime TransactionTime { get; private set; }

        public float TransferProgress { get; private set; }

        public static bool IsValidId(string connectionId)
        {
            // Connection ids use the device id format, so validation is delegated to Device.
            return Device.IsValidId(connectionId);
        }

        public void BeginTransaction(Transaction transaction)
        {
            this.BeginTransaction(transaction, null);
        }

        /// <summary>
        /// A transaction handed to a closed connection is disposed and dropped, and its callback is
        /// never run. Otherwise it is wrapped with the optional callback and queued. The wake event
        /// is then set, so the ready loop picks the job up on its next pass.
        /// </summary>
        public void BeginTransaction(Transaction transaction, Action<Transaction> action)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            this.VerifyNotDisposed();
            if (this.State == ConnectionState.Closed)
            {
                Disposable.SafeDispose(ref transaction);
                return;
            }
            lock (this)
            {
                var job = new ConnectionJob(transaction, action);
                this.jobCount++;
                var now = DateTime.Now;
                // TransactionTime marks the start of a run of back-to-back transactions and resets
                // only after the previous window has lapsed. Example: with the window ending at
                // 10:00:01, a call at 10:00:00.5 keeps TransactionTime and moves the end to
                // 10:00:01.5; a call at 10:00:03 resets TransactionTime to 10:00:03.
                if (now > this.TransactionSpinnerTimeout) { this.TransactionTime = now; }
                this.TransactionSpinnerTimeout = now + Connection.SpinnerTimeout;
                this.pending.Add(job);
                this.wakeEvent.Set();
            }
        }

        public void Close()
        {
            // The progress and completion handlers are detached before cancelling, so reports the
            // worker makes afterwards no longer reach this object. The worker still runs its own
            // cleanup and sets joinEvent. Setting the wake event lets a waiting ready loop see the
            // cancellation at once.
            this.VerifyNotDisposed();
            if ((this.State == ConnectionState.Closed) || (this.worker == null)) { return; }
            lock (this)
            {
                this.worker.ProgressChanged -= this.OnWorkerReportedProgress;
                this.worker.RunWorkerCompleted -= this.OnWorkerCompleted;
                this.worker.CancelAsync();
                this.wakeEvent.Set();
            }
            // Set here because the completion handler that would otherwise set Closed has just
            // been detached.
            this.State = ConnectionState.Closed;
        }

        public void Join()
        {
            this.VerifyNotDisposed();
            // Waits at most 250 ms for the worker to finish and does not report whether it did.
            this.joinEvent.WaitOne(250, false);
        }

        /// <summary>
        /// Closes first so the worker is cancelled, then disposes pending and completed jobs that
        /// were never handed back, then both events. Holding the lock keeps this cleanup from
        /// interleaving with the worker's job hand-off and its final cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                lock (this)
                {
                    this.Close();
                    this.pending.ForEach(job => Disposable.SafeDispose(ref job));
                    this.pending.Clear();
                    this.completed.ForEach(job => Disposable.SafeDispose(ref job));
                    this.completed.Clear();
                    Disposable.SafeDispose(ref this.joinEvent);
                    Disposable.SafeDispose(ref this.wakeEvent);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs only while Close has not detached this handler, that is, when the worker ends on
        /// its own.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.State = ConnectionState.Closed;
        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context captured by
        /// RunWorkerAsync. Each report carries one of the four progress types; the other casts
        /// yield null, and each handler returns on null, so only one of them acts.
        /// </summary>
        private void OnWorkerReportedProgress(object sender, ProgressChangedEventArgs e)
        {
            this.ProcessJobProgress(e.UserState as JobProgress);
            this.ProcessUploadProgress(e.UserState as UploadProgress);
            this.ProcessStateProgress(e.UserState as StateProgress);
            this.ProcessStatusProgress(e.UserState as StatusProgress);
        }

        /// <summary>
        /// Drains every completed job at once, so one JobProgress can cover several jobs, and a
        /// later report may find the list empty and do nothing. Each job's callback runs with
        /// AudioServerException ignored. Its status response is taken if it provides one, and the
        /// job is then disposed. jobCount drops by the number drained.
        /// </summary>
        private void ProcessJobProgress(JobProgress progress)
        {
            if (progress == null) { return; }
            lock (this)
            {
                this.jobCount -= this.completed.Count;
                this.completed.ForEach(job =>
                {
                    try { job.Notify(); }
                    catch (AudioServerException) { }
                    var statusResponseProvider = job.Transaction as IStatusResponseProvider;
                    if (statusResponseProvider != null) { this.Status = statusResponseProvider.StatusResponse; }
                    job.Dispose();
                });
                this.completed.Clear();
            }
        }

        private void ProcessUploadProgress(UploadProgress progress)
        {
            if (progress == null) { return; }
            // TransferProgress is the overall fraction from 0 to 1 of all bytes being uploaded.
            this.TransferProgress = progress.Progress.Percent;
            // With cancellation pending, the progress object is marked cancelled and Transfer is
            // not raised.
            if (this.worker.CancellationPending)
            {
                progress.Progress.Cancel();
                return;
            }
            Program.Dispatch(this.Transfer, this, progress.Progress);
        }

        private void ProcessStateProgress(StateProgress progress)
        {
            // Leaving Transfer zeroes upload progress and leaving Ready clears the status, both
            // before State changes, so handlers of StateChanged already see the reset values.
            if (progress == null) { return; }
            if (progress.State != ConnectionState.Transfer) { this.TransferProgress = 0f; }
            if (progress.State != ConnectionState.Ready) { this.Status = null; }
            this.State = progress.State;
        }

        private void ProcessStatusProgress(StatusProgress progress)
        {
            if (progress != null) { this.Status = progress.Status; }
        }

        /// <summary>
        /// Runs identification, an optional reset and manifest sync in that order. It returns false
        /// if any transaction is skipped or cancelled, which ends the worker without entering
        /// Ready. When the manifest reports missing tracks, the result is that of the upload
        /// instead.
        /// </summary>
        private bool Worker_DoInitializingState(WorkerContext context)
        {
            context.ReportProgress(new StateProgress(ConnectionState.Initializing));
            using (var transaction = new IdentificationTransaction())
            {
                if (!context.RunTransaction(transaction))
                {
                    return false;
                }
                ResetDeviceTransaction resetDeviceTransaction = null;
                AudioServerException error = null;
                // Resolves the device id against Program's connection and device lists and runs
                // through Program.Invoke. Errors are captured here and rethrown after the call, so
                // they end this worker.
                EventHandler identifyDevice = (o, e) =>
                {
                    try
                    {
                        var id = transaction.Id;
                        var connections = Program.Connections;
                        var devices = Program.Settings.Devices;
                        // A new or invalid id gets the lowest free number from 101 upward. For
                        // example, with 101 and 102 already in settings the device becomes 103. A
                        // ResetDeviceTransaction with that id is built and then run after the
                        // invoke.
                        if (transaction.IsNewDevice || !Device.IsValidId(id))
                        {
                            var number = 101;
                            do
                            {
                                id = string.Empty + number++;
                            }
                            while (devices.Contains(id));
                            Program.AddDevice(id);
                            resetDeviceTransaction = new ResetDeviceTransaction(id);
                        }
                        else
                        {
                            // A valid id already held by another connection is refused, which ends
                            // this connection; a valid id not yet in settings is added.
                            if (connections.Contains(id)) { throw new AudioServerException(string.Empty + "The device " + id + " is already connected."); }
                            if (!devices.Contains(id))
                            {
                                Program.AddDevice(id);
                            }
                        }
                        this.Id = id;
                    }
                    catch (AudioServerException ex)
                    {
                        Thread.Sleep(500);
                        error = new AudioServerException(ex.Message, ex);
                    }
                };
                Program.Invoke(identifyDevice, this, EventArgs.Empty);
                if (error != null) { throw error; }
                if ((resetDeviceTransaction != null) && !context.RunTransaction(resetDeviceTransaction))
                {
                    return false;
                }
            }
            using (var transaction = new ManifestTransaction(this.manifest))
            {
                if (!context.RunTransaction(transaction))
                {
                    return false;
                }
                // Missing ids are checked against the local manifest before any upload, so an id
                // this side cannot supply ends the connection with an error first.
                if (transaction.MissingTracks.Count > 0)
                {
                    this.Worker_VerifyMissingTracks(transaction.MissingTracks);
                    return this.Worker_DoTransferState(context, transaction.MissingTracks);
                }
            }
            return true;
        }

        /// <summary>
        /// Polls status on a fixed five-second schedule. Between polls it waits on the wake event
        /// for at most 500 ms at a time, then takes at most one queued job per pass. It returns on
        /// cancellation, on socket closure, or when a transaction run reports false.
        /// </summary>
        private void Worker_DoReadyState(WorkerContext context)
        {
            context.ReportProgress(new StateProgress(ConnectionState.Ready));
            var nextStatusTime = DateTime.Now;
            while (!context.Worker.CancellationPending)
            {
                var now = DateTime.Now;
                if (now >= nextStatusTime)
                {
                    // Advances along the fixed schedule and skips missed slots: with the next poll
                    // due at 10:00:05 and now 10:00:17, it moves to 10:00:20 rather than 10:00:10.
                    do
                    {
                        nextStatusTime += TimeSpan.FromSeconds(5.0);
                    }
                    while (now >= nextStatusTime);
                    using (var transaction = new StatusTransaction())
                    {
                        if (!context.RunTransaction(transaction))
                        {
                            break;
                        }
                        var status = transaction.StatusResponse;
                        context.ReportProgress(new StatusProgress(status));
                        // While playing, the next poll is moved forward to half a second after the
                        // track should end. Example: with 2 s left and the next poll 5 s away, the
                        // poll comes in 2.5 s.
                        if (status.IsPlaying)
                        {
                            var remaining = status.Duration - status.Elapsed;
                            if (now + remaining < nextStatusTime)
                            {
                                nextStatusTime = now + remaining + TimeSpan.FromSeconds(0.5);
                            }
                        }
                    }
                }
                // Capped at 500 ms, so socket closure and new jobs are checked at least twice a
                // second even when no poll is due.
                var milliseconds = Math.Min((nextStatusTime - now).TotalMilliseconds, 500.0);
                context.WakeEvent.WaitOne((int)milliseconds, false);
                if (context.IsSocketClosed)
                {
                    break;
                }
                // Goes back to the loop condition, which then exits without taking another job.
                if (context.Worker.CancellationPending)
                {
                    continue;
                }
                ConnectionJob job;
                if (!this.Worker_PollJob(out job))
                {
                    continue;
                }
                // False means the socket closed or a cancellation was seen, so the ready loop
                // ends.
                if (!this.Worker_ProcessJob(context, job))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Measures every missing file first to get the total byte count, then uploads the files in
        /// order and reports progress over the whole set. Example: with files of 100 and 300 bytes,
        /// 50 bytes into the second reports 150 of 400. Returns false as soon as one upload is
        /// skipped or cancelled.
        /// </summary>
        private bool Worker_DoTransferState(WorkerContext context, ICollection<string> missingTracks)
        {
            context.ReportProgress(new StateProgress(ConnectionState.Transfer));
            var count = missingTracks.Count;
            var sizes = new List<float>(count);
            var paths = new List<string>(count);
            var ids = new List<string>(count);
            var current = 0.0f;
            var total = 0.0f;
            foreach (var id in missingTracks)
            {
                var track = this.manifest.Tracks.Find(id);
                var path = Settings.GetTrackPath(id, track.Extension);
                var file = new FileInfo(path);
                sizes.Add(file.Length);
                paths.Add(path);
                ids.Add(track.Id);
                total += file.Length;
            }
            for (var i = 0; i < count; ++i)
            {
                var path = paths[i];
                var id = ids[i];
                using (var transaction = new TrackTransaction(id, path) { BufferSize = context.SendBufferSize })
                {
                    // Copied per iteration, so the handler keeps this file's start offset while
                    // current moves on.
                    var currentStart = current;
                    EventHandler<ProgressEventArgs> updateProgress = (o, e) =>
                      context.ReportProgress(new UploadProgress(currentStart + e.Current, total));
                    transaction.Progress += updateProgress;
                    if (!context.RunTransaction(transaction))
                    {
                        return false;
                    }
                }
                current += sizes[i];
                context.ReportProgress(new UploadProgress(current, total));
            }
            return true;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs args)
        {
            // However the work ends, the finally block reports Closed, disposes the context and
            // signals joinEvent, all under the same lock Dispose takes. AudioServerException is
            // swallowed here because the inner overload wraps every other exception in it.
            var context = (WorkerContext)args.Argument;
            try
            {
                this.Worker_DoWork(context);
            }
            catch (AudioServerException)
            {
            }
            finally
            {
                lock (this)
                {
                    context.ReportProgress(new StateProgress(ConnectionState.Closed));
                    Disposable.SafeDispose(ref context);
                    if (this.joinEvent != null) { this.joinEvent.Set(); }
                }
            }
        }

        /// <summary>
        /// Converts any other exception into AudioServerException, so the outer handler ends the
        /// worker quietly whatever went wrong.
        /// </summary>
        private void Worker_DoWork(WorkerContext context)
        {
            try
            {
                if (this.Worker_DoInitializingState(context))
                {
                    this.Worker_DoReadyState(context);
                }
            }
            catch (AudioServerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AudioServerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Takes the oldest pending job under the lock; returns false when the queue is empty.
        /// </summary>
        private bool Worker_PollJob(out ConnectionJob job)
        {
            job = null;
            lock (this)
            {
                if (this.pending.Count > 0)
                {
                    job = this.pending[0];
                    this.pending.RemoveAt(0);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether RunTransaction returns or throws, the job ends up with exactly one owner. It is
        /// either handed back through the completed list and a JobProgress report, or disposed here
        /// when the connection is closed or being disposed. An exception still propagates and ends
        /// the worker.
        /// </summary>
        private bool Worker_ProcessJob(WorkerContext context, ConnectionJob job)
        {
            try
            {
                return context.RunTransaction(job.Transaction);
            }
            finally
            {
                lock (this)
                {
                    if ((this.state.Value == ConnectionState.Closed) || (this.joinEvent == null))
                    {
                        Disposable.SafeDispose(ref job);
                    }
                    else
                    {
                        this.completed.Add(job);
                        context.ReportProgress(new JobProgress());
                    }
                }
            }
        }

        /// <summary>
        /// Throws on the first id the manifest lacks; Worker_DoTransferState looks up every id with
        /// Find afterwards.
        /// </summary>
        private void Worker_VerifyMissingTracks(IEnumerable<string> missingTrackIds)
        {
            foreach (var id in missingTrackIds)
            {
                if (!this.manifest.Tracks.Contains(id))
                {
                    throw new AudioServerException(string.Empty + "The requested track id '" + id + "' was not found in the manifest.");
                }
            }
        }

        /// <summary>
        /// Carries no data; it only signals that the completed list has jobs to hand back.
        /// </summary>
        private sealed class JobProgress
        {
        }

        private sealed class StateProgress
        {
            public StateProgress(ConnectionState state)
            {
                this.State = state;
            }

            public ConnectionState State { get; private set; }
        }

        private sealed class StatusProgress
        {
            public StatusProgress(StatusResponse status)
            {
                this.Status = status;
            }

            public StatusResponse Status { get; private set; }
        }

        private sealed class UploadProgress
        {
            public UploadProgress(float current, float total)
            {
                this.Progress = new ProgressEventArgs(current, total);
            }

            public ProgressEventArgs Progress { get; private set; }
        }

        /// <summary>
        /// Holds what the worker needs: the socket, an unbuffered input stream, a buffered output
        /// stream, the worker and the wake event. Any construction failure disposes what was built
        /// and surfaces as AudioServerException.
        /// </summary>
        private sealed class WorkerContext : Disposable
        {
            /// <summary>
            /// Read and write timeout of the network stream, in milliseconds.
            /// </summary>
            private const int NetworkTimeout = 5000;
            private readonly Socket socket;
            private readonly NetworkStream streamIn;
            private readonly BufferedStream streamOut;

            public WorkerContext(Socket socket)
            {
                try
                {
                    try
                    {
                        this.socket = this.Manage(socket);
                        // Output is buffered to the socket's send buffer size over the same
                        // NetworkStream that input reads directly.
                        var networkStream = new NetworkStream(socket, false) { ReadTimeout = NetworkTimeout, WriteTimeout = NetworkTimeout };
                        this.streamIn = this.Manage(networkStream);
                        this.streamOut = this.Manage(new BufferedStream(networkStream, socket.SendBufferSize));
                        this.Worker = this.Manage(new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true });
                        this.WakeEvent = new AutoResetEvent(false);
                    }
                    catch (AudioServerException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new AudioServerException(ex.Message, ex);
                    }
                }
                catch
                {
                    this.Dispose();
                    throw;
                }
            }

            public bool IsSocketClosed
            {
                get
                {
                    try
                    {
                        try
                        {
                            // A socket that is readable with no bytes available has been closed by
                            // the peer; an error state also counts as closed.
                            return ((this.socket.Poll(0, SelectMode.SelectRead) && (this.socket.Available == 0)) || this.socket.Poll(0, SelectMode.SelectError));
                        }
                        catch (Exception ex)
                        {
                            throw new AudioServerException(ex.Message, ex);
                        }
                    }
                    catch (AudioServerException)
                    {
                        // Any failure while polling is reported as closed.
                        return true;
                    }
                }
            }

            public int SendBufferSize
            {
                get { return this.socket.SendBufferSize; }
            }

            public AutoResetEvent WakeEvent { get; private set; }

            public BackgroundWorker Worker { get; private set; }

            public void ReportProgress(object userState)
            {
                this.Worker.ReportProgress(0, userState);
            }

            /// <summary>
            /// Returns false without running when cancellation is pending or the socket is closed.
            /// After a run, a cancellation that arrived meanwhile also yields false, so callers
            /// stop at their next step.
            /// </summary>
            public bool RunTransaction(Transaction transaction)
            {
                if (this.Worker.CancellationPending || this.IsSocketClosed)
                {
                    return false;
                }
                transaction.Run(this.streamIn, this.streamOut);
                return !this.Worker.CancellationPending;
            }
        }
    }
}
