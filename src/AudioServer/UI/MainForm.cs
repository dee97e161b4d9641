using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines the main form for the Cardiac Rehab Audio Server.
    /// </summary>
    /// 
    internal class MainForm : Form
    {
        #region Fields

        /// <summary>
        /// Defines the container for the components in this form.
        /// </summary>
        /// 
        private IContainer components;

        /// <summary>
        /// Defines the device workspace rendered on the form.
        /// </summary>
        /// 
        private Workspace workspace;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Constructs an instance of the <see cref="MainForm"/> class.
        /// </summary>
        /// 
        public MainForm()
        {
            // If construction fails, the form is disposed before the exception is rethrown, so its
            // components are released.
            try
            {
                this.InitializeComponent();

                // Ensure good default behaviors.
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                // Every resize invalidates the whole client area, so the workspace is re-rendered
                // at the new size rather than only on newly exposed edges.
                this.SetStyle(ControlStyles.ResizeRedraw, true);
                this.SetStyle(ControlStyles.UserPaint, true);
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new device.
        /// </summary>
        /// 
        /// <param name="deviceId">
        /// The ID of the device being added.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="deviceId"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the workspace hasn't been created or if the
        /// device ID specified is invalid.
        /// </exception>
        /// 
        public void AddDevice(string deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException("deviceId");
            }

            // The workspace exists only after OnLoad has run, so devices cannot be added before
            // the form loads.
            if (this.workspace == null)
            {
                throw new AudioServerException(
                    "The workspace is not created so device ID '" + deviceId +
                    "' cannot be added.");
            }

            this.workspace.Root.AddDevice(deviceId);
        }

        /// <summary>
        /// Animates the form.
        /// </summary>
        /// 
        public void Animate()
        {
            // No null check: callers must not animate until OnLoad has created the workspace.
            this.workspace.Animate();
        }

        /// <summary>
        /// Removes the specified device.
        /// </summary>
        /// 
        /// <param name="deviceId">
        /// The ID of the device being removed.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Exception thrown if <paramref name="deviceId"/> is <see
        /// langword="null"/>.
        /// </exception>
        /// 
        /// <exception cref="AudioServerException">
        /// Exception thrown if the workspace hasn't been created or if the
        /// device ID specified is invalid.
        /// </exception>
        /// 
        public void RemoveDevice(string deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException("deviceId");
            }

            if (this.workspace == null)
            {
                throw new AudioServerException(
                    "The workspace is not created so device ID '" + deviceId +
                    "' cannot be added.");
            }

            // Same precondition as AddDevice: valid only after OnLoad.
            this.workspace.Root.RemoveDevice(deviceId);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the form and optionally
        /// releases the managed resources.
        /// </summary>
        ///
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposable.SafeDispose(ref this.components);
                // The form owns the workspace, so it is released together with the form.
                Disposable.SafeDispose(ref this.workspace);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises the <see cref="Load"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Set the size of the form before the form is shown. Then ensure the
            // full constraint rectangle is used by the form. Then set the minimum
            // size to a value no greater than 950x728. Finally manually center the
            // form on the screen so that the form doesn't resize when the shown
            // event is fired. Also, specifying a size takes the form out of the
            // default state so it must also be maximized.
            this.ClientSize = new Size(1280, 800);

            // Example: a 1366x728 working area clips the outer size to at most 1366x728, and the
            // minimum becomes 950x728.
            Rectangle constraints = Screen.PrimaryScreen.WorkingArea;
            this.Size = new Size
            {
                Width = Math.Min(this.Width, constraints.Width),
                Height = Math.Min(this.Height, constraints.Height)
            };

            this.MinimumSize = new Size
            {
                Width = Math.Min(950, Math.Min(constraints.Width, this.Width)),
                Height = Math.Min(728, Math.Min(constraints.Height, this.Height))
            };

            this.CenterToScreen();
            this.WindowState = FormWindowState.Maximized;

            // Create the device workspace on the form.
            this.workspace = new Workspace(this.Handle, this.ClientSize);
            // Workspace changes only repaint through this relay; OnPaint is the only place that
            // renders.
            this.workspace.Invalidated += (sender, args) =>
            {
                this.Invalidate();
            };
        }

        /// <summary>
        /// Raises the <see cref="MouseDown"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Mouse input is fed to the workspace as touch input, in client coordinates. This has
            // no null check, so input must not arrive before OnLoad.
            this.workspace.ProcessTouchDown(e.Location);
        }

        /// <summary>
        /// Raises the <see cref="MouseMove"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            this.workspace.ProcessTouchMove(e.Location);
        }

        /// <summary>
        /// Raises the <see cref="MouseUp"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            this.workspace.ProcessTouchUp(e.Location);
        }

        /// <summary>
        /// Raises the <see cref="MouseWheel"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            this.workspace.ProcessMouseWheel(e.Location, e.Delta);
        }

        /// <summary>
        /// Raises the <see cref="Paint"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is never called, so handlers attached to the Paint event are not
            // raised.
            try
            {
                // Paint can arrive before OnLoad has created the workspace.
                if (this.workspace != null)
                {
                    this.workspace.Render();
                }
            }
            catch (SlimDX.SlimDXException)
            {
                // A SlimDX failure while rendering closes the form instead of propagating out of
                // the paint handler; other exception types still propagate.
                this.Close();
            }
        }

        /// <summary>
        /// Raises the <see cref="PaintBackground"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Skip default paint behavior for form.
        }

        /// <summary>
        /// Raises the <see cref="Resize"/> event.
        /// </summary>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Resize fires before the workspace exists, including when InitializeComponent and
            // OnLoad set ClientSize, so the check is required.
            if (this.workspace != null)
            {
                this.workspace.Resize(this.ClientSize);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Required method for Designer support - do not modify the contents of
        /// this method with the code editor.
        /// </summary>
        /// 
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new
                ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(577, 365);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Cardiac Rehab - Audio Server";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
