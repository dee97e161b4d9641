/*
 * Runs the server as a single-instance Windows Forms process. Main takes a named mutex, then
 * either shows the settings form for "/setup" or starts a message loop whose first idle tick runs
 * Initialize. Initialize loads Settings, checks the screen size, and creates the connection list,
 * both listeners and the main form. Each socket the connection listener accepts becomes a
 * Connection whose events repaint the form and which is removed once it closes. The device methods
 * and Invoke rely on Initialize having set this shared static state, and Terminate unhooks and
 * disposes it after the loop ends.
 */
namespace Com.VelneLia.AudioServer {
    using System;
    using IO;
    using Data;
    using UI;
    using System.IO;
    using System.Windows.Forms;
    using System.Threading;
    using System.Reflection;
    using Com.VelneLia.AudioServer.Net;



    static class Program {
        #region Static Fields
        private static ConnectionListener connectionListener;
        private static DiscoveryListener discoveryListener;
        private static MainForm mainForm;
        #endregion Static Fields


        #region Static Properties

        public static Connections Connections { get; private set; }
        public static Settings Settings { get; private set; }
        #endregion Static Properties
        #region Static Methods

        /// <summary>
        /// Validates the ID, records the device in Settings, shows it on the form, and saves last.
        /// A failure in the earlier steps therefore never reaches the saved settings. Needs
        /// Initialize to have created mainForm.
        /// </summary>
        public static void AddDevice(string deviceId) {
            if (deviceId == null) {
                throw new ArgumentNullException("deviceId");
            }
            if (!Device.IsValidId(deviceId)) {
                throw new AudioServerException(string.Empty +
                "The specified device ID '" + deviceId + "' is invalid.");
            }
            Settings.Devices.Add(new Device(deviceId));
            mainForm.AddDevice(deviceId);
            Settings.Save();
        }

        public static bool Dispatch(EventHandler handler, object sender) {
            return Dispatch(handler, sender, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false when no handler is subscribed. Otherwise it runs every subscriber in order
        /// and wraps an exception from any of them in AudioServerException, keeping its message and
        /// setting it as the inner exception.
        /// </summary>
        public static bool Dispatch(EventHandler handler, object sender,
        EventArgs args) {
            try {
                if (handler != null) {
                    handler(sender, args);
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception e) {
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Same contract as the non-generic overload, for handlers with typed event arguments.
        /// </summary>
        public static bool Dispatch<T>(EventHandler<T> handler, object sender,
        T args) where T : EventArgs {
            try {
                if (handler != null) {
                    handler(sender, args);
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception e) {
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Runs the delegate on the main form's thread through Control.Invoke, which blocks until
        /// the call returns. Exceptions are wrapped like those in Dispatch.
        /// </summary>
        public static void Invoke(Delegate method, params object[] args) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            try {
                mainForm.Invoke(method, args);
            }
            catch (Exception e) {
                throw new AudioServerException(e.Message, e);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Log(Exception exception) {
            if (exception == null) {
                throw new ArgumentNullException("exception");
            }
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are dropped, arguments included,
        /// from builds without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Log(object text) {
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            // Each entry is a timestamp line in brackets followed by the text on its own line.
            string log = string.Empty +
                "["    + DateTime.Now + "]" + Environment.NewLine +
                text                        + Environment.NewLine;
            // The inner block turns any file error into AudioServerException and the outer block
            // swallows it, so logging fails silently. The only exception it throws is for null
            // text.
            try {
                try {
                    // The file sits on the desktop and is named from the assembly's full name,
                    // with the extension set to .txt by Path.ChangeExtension.
                    string path = Environment.GetFolderPath(
                        Environment.SpecialFolder.Desktop);
                    path = Path.Combine(path,
                        typeof(Program).Assembly.GetName().FullName);
                    path = Path.ChangeExtension(path, ".txt");
                    File.AppendAllText(path, log);
                }
                catch (Exception e) {
                    throw new AudioServerException(e.Message, e);
                }
            }
            catch (AudioServerException) {
                // Ignored
            }
        }

        /// <summary>
        /// Throws if the ID is malformed or not present in Settings.Devices. Otherwise it removes
        /// the device, updates the form and saves.
        /// </summary>
        public static void RemoveDevice(string deviceId) {
            if (deviceId == null) {
                throw new ArgumentNullException("deviceId");
            }
            if (!Device.IsValidId(deviceId)) {
                throw new AudioServerException(string.Empty +
                "The specified device ID '" + deviceId + "' is invalid.");
            }
            Device device = Settings.Devices.Find(deviceId);
            if (device == null) {
                throw new AudioServerException(string.Empty +
                "The specified device ID '" + deviceId +
                "' was not found in the device collection.");
            }
            Settings.Devices.Remove(device);
            mainForm.RemoveDevice(deviceId);
            Settings.Save();
        }

        /// <summary>
        /// Records whether the last idle tick animated, so that one more Animate call runs after
        /// all spinning stops.
        /// </summary>
        private static bool isTransactionSpinning;
        /// <summary>
        /// Application.Exit does not halt the caller, so every caller returns right after calling
        /// this.
        /// </summary>
        private static void Die(string message) {

            MessageBox.Show(
                message, "Initialization Error",
                MessageBoxButtons.OK, MessageBoxIcon.Error
            );
            Application.Exit();
        }

        /// <summary>
        /// Detaches the three handlers that OnConnectionListenerConnect attached. A new delegate
        /// removes the old one because delegates to the same static method compare equal.
        /// </summary>
        private static void FreezeConnection(Connection connection) {
            connection.StateChanged     -= new EventHandler(OnConnectionStateChanged);
            connection.StatusChanged    -= new EventHandler(OnConnectionStatusChanged);
            connection.Transfer         -= new
                EventHandler<ProgressEventArgs>(OnConnectionTransfer);
        }

        /// <summary>
        /// Stops at the first failed check. Later fields then stay null, which is why
        /// OnApplicationIdle and Terminate test them for null.
        /// </summary>
        private static void Initialize() {
            try {
                Settings = new Settings();
            }
            catch (AudioServerException err) {
                Die(err.Message);
                return;
            }
            System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
            if ((screen.Width < 1024) || (screen.Height < 768)) {
                Die("This application requires at least 1024x768 resolution.");
                return;
            }
            // The working area leaves out the taskbar and docked bars, so its minimum is lower
            // than the full-screen minimum.
            screen = Screen.PrimaryScreen.WorkingArea;
            if ((screen.Width < 950) || (screen.Height < 728)) {
                Die("This application requires at working screen area of at least 950x728 pixels.");
                return;
            }
            // Mono's Application.Run doesn't install the context .NET's does: the listeners' events belong on this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Connections must exist before the Connect handler is attached, because that handler
            // adds to it.
            Connections = new Connections();
            connectionListener = new ConnectionListener();
            connectionListener.Connect += new EventHandler<SocketEventArgs>(OnConnectionListenerConnect);
            discoveryListener = new DiscoveryListener();
            mainForm = new MainForm();
            mainForm.FormClosed += new FormClosedEventHandler(OnMainFormClosed);
            // The form is shown on the loop that is already running rather than passed to
            // Application.Run, so closing it ends the loop only through OnMainFormClosed.
            mainForm.Show();
            Application.Idle += new EventHandler(OnApplicationIdle);
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            // The mutex is requested with initial ownership. If createdNew is false, another
            // instance already holds it, and this process skips all work and exits.
            bool createdNew;
            using (Mutex mutex = new Mutex(true,
                "{CEA379BB-97E2-4b6b-8A5D-2F7FE448851F}", out createdNew)
            ) {
                if (createdNew) {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Thread.CurrentThread.Name = "Main Thread";
                    // Setup mode needs exactly one argument equal to "/setup".
                    if ((args.Length == 1) && (args[0] == "/setup")) {
                        Application.Run(new SettingsForm());
                    }
                    else {
                        // Initialize is deferred to the first idle tick so that it runs inside the
                        // live message loop, where Die's Application.Exit can end it.
                        Application.Idle += new
                            EventHandler(OnApplicationIdleInitialize);
                        Application.Run();
                        Terminate();
                    }
                }
                mutex.Close();
            }
        }
        /// <summary>
        /// Animates on every idle tick while any connection is spinning, then once more after
        /// spinning stops. For example, across the ticks spinning, spinning, idle, Animate runs
        /// three times and then the flag is false.
        /// </summary>
        private static void OnApplicationIdle(object sender, EventArgs e) {
            if (mainForm == null) {
                return;
            }
            foreach (Connection connection in Connections) {
                if (connection.IsTransactionSpinning) {
                    mainForm.Animate();
                    isTransactionSpinning = true;
                    return;
                }
            }
            if (isTransactionSpinning) {
                mainForm.Animate();
                isTransactionSpinning = false;
            }
        }

        private static void OnApplicationIdleInitialize(object sender, EventArgs e) {
            // Unsubscribing first ensures Initialize runs once, even though Idle fires repeatedly.
            Application.Idle -= new EventHandler(OnApplicationIdleInitialize);
            Initialize();
        }

        private static void OnConnectionListenerConnect(object sender,
            SocketEventArgs e) {
            // Each accepted socket is wrapped together with the settings manifest, and the new
            // connection's events are hooked before it is added to the list.
            Connection connection = new Connection(Settings.Manifest, e.Socket);
            connection.StateChanged += new EventHandler(OnConnectionStateChanged);
            connection.StatusChanged += new EventHandler(OnConnectionStatusChanged);
            connection.Transfer += new EventHandler<ProgressEventArgs>(OnConnectionTransfer);
            Connections.Add(connection);
        }
       

        private static void OnConnectionStateChanged(object sender, EventArgs e) {
            Connection connection = (Connection) sender;
            // A closed connection is detached before removal so it cannot raise further callbacks.
            // Every state change, closed or not, repaints the form.
            if (connection.State == ConnectionState.Closed) {
                FreezeConnection(connection);
                Connections.Remove(connection);
            }
            mainForm.Invalidate();
        }

        private static void OnConnectionStatusChanged(object sender, EventArgs e) {
            mainForm.Invalidate();
        }

        private static void OnConnectionTransfer(object sender, ProgressEventArgs e) {
            mainForm.Invalidate();
        }

        private static void OnMainFormClosed(object sender, EventArgs e) {
            Application.Exit();
        }

        /// <summary>
        /// Each object is unhooked before it is disposed, so no handler runs against something
        /// being torn down.
        /// </summary>
        private static void Terminate() {
            if (mainForm != null) {
                mainForm.FormClosed -= new FormClosedEventHandler(OnMainFormClosed);
                Disposable.SafeDispose(ref mainForm);
            }
            Disposable.SafeDispose(ref discoveryListener);
            if (connectionListener != null) {
                connectionListener.Connect -= new EventHandler<SocketEventArgs>(OnConnectionListenerConnect);
                Disposable.SafeDispose(ref connectionListener);
            }
            if (Connections != null) {
                // Every connection is frozen before the collection is disposed. A close raised
                // during disposal therefore cannot reach OnConnectionStateChanged, remove items
                // from the list, or touch the disposed form.
                Connections.ForEach(new Action<Connection>(FreezeConnection));
                Connections.Dispose();
                Connections = null;
            }
            Settings = null;
            Application.Idle -= new EventHandler(OnApplicationIdle);
        }
        #endregion Static Methods
    }
}
