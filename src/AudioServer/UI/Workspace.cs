using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct2D;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines the widget tree drawn on a window, and hands the window's mouse
    /// to its widgets.
    /// </summary>
    /// 
    internal sealed class Workspace : Disposable
    {
        #region Fields

        /// <summary>
        /// Defines the render target on the window.
        /// </summary>
        /// 
        private readonly WindowRenderTarget target;

        /// <summary>
        /// Defines the widget that got the touch down, while the touch lasts.
        /// </summary>
        /// 
        private Widget touched;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the workspace drawn on the specified window.
        /// </summary>
        /// 
        /// <param name="handle">
        /// The handle of the window.
        /// </param>
        /// 
        /// <param name="clientSize">
        /// The size of the window's client area.
        /// </param>
        /// 
        public Workspace(IntPtr handle, Size clientSize)
        {
            try
            {
                try
                {
                    Factory factory = this.Manage(new Factory());
                    this.target = this.Manage(new WindowRenderTarget(factory, handle, clientSize));
                    this.Root = this.Manage(new Root(this.target));
                    this.Root.Invalidated += (sender, e) => this.Invalidate();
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
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the workspace asks for a repaint.
        /// </summary>
        /// 
        public event EventHandler Invalidated;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the root of the widget tree.
        /// </summary>
        /// 
        public Root Root { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Asks for a repaint, so that the animations move on.
        /// </summary>
        /// 
        public void Animate()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Hands a wheel turn to the widget under the specified location.
        /// </summary>
        /// 
        public void ProcessMouseWheel(Point location, int delta)
        {
            Widget widget = this.Root.FindTarget(location, true);

            if (widget != null)
            {
                widget.OnMouseWheel(delta);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Hands a touch down to the widget under the specified location.
        /// </summary>
        /// 
        public void ProcessTouchDown(Point location)
        {
            this.touched = this.Root.FindTarget(location, false);

            if (this.touched != null)
            {
                this.touched.OnTouchDown(ToClient(this.touched, location));
                this.Invalidate();
            }
        }

        /// <summary>
        /// Hands a touch move to the widget that got the touch down.
        /// </summary>
        /// 
        public void ProcessTouchMove(Point location)
        {
            if (this.touched != null)
            {
                this.touched.OnTouchMove(ToClient(this.touched, location));
            }
        }

        /// <summary>
        /// Hands a touch up to the widget that got the touch down.
        /// </summary>
        /// 
        public void ProcessTouchUp(Point location)
        {
            Widget widget = this.touched;
            this.touched = null;

            if (widget != null)
            {
                widget.OnTouchUp(ToClient(widget, location));
                this.Invalidate();
            }
        }

        /// <summary>
        /// Draws the widget tree on the window.
        /// </summary>
        /// 
        public void Render()
        {
            this.VerifyNotDisposed();
            this.target.BeginDraw();

            try
            {
                this.target.Transform = Matrix3x2.Identity;
                this.target.Clear(Color.White);
                this.Root.Draw();
            }
            finally
            {
                this.target.EndDraw();
            }
        }

        /// <summary>
        /// Follows a new size of the window's client area.
        /// </summary>
        /// 
        public void Resize(Size clientSize)
        {
            this.target.Resize(clientSize);
            this.Root.Size = clientSize;
        }

        /// <summary>
        /// Converts a location on the window to the specified widget's own
        /// coordinates.
        /// </summary>
        /// 
        private static PointF ToClient(Widget widget, PointF location)
        {
            return location - new SizeF(widget.AbsoluteBounds.Location);
        }

        /// <summary>
        /// Raises the <see cref="Invalidated"/> event.
        /// </summary>
        /// 
        private void Invalidate()
        {
            Program.Dispatch(this.Invalidated, this);
        }

        #endregion
    }
}
