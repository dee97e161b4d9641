using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;
using Bitmap = SlimDX.Direct2D.Bitmap;
using FontStyle = SlimDX.DirectWrite.FontStyle;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines a rectangle of the screen that draws itself and its children
    /// and takes the touches and the wheel turns on it.
    /// </summary>
    /// 
    internal class Widget : Disposable
    {
        #region Fields

        /// <summary>
        /// Defines the children, drawn in order, the last one on top.
        /// </summary>
        /// 
        private readonly List<Widget> children = new List<Widget>();

        /// <summary>
        /// Defines the brush of the shadow, made when first needed.
        /// </summary>
        /// 
        private SolidColorBrush brushShadow;

        /// <summary>
        /// Defines the widget holding this one, or <see langword="null"/>.
        /// </summary>
        /// 
        private Widget parent;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a visible widget drawing on the specified target.
        /// </summary>
        /// 
        /// <param name="target">
        /// The target for the rendering operations.
        /// </param>
        /// 
        public Widget(RenderTarget target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            this.Target = target;
            this.Graphics = new Graphics2D(target);
            this.Invalidator = this.Invalidate;
            this.IsVisible = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the widget draws its content.
        /// </summary>
        /// 
        public event EventHandler Render;

        /// <summary>
        /// Occurs when the widget is touched.
        /// </summary>
        /// 
        public event EventHandler TouchDown;

        /// <summary>
        /// Occurs, on a widget without parent, when the tree asks for a repaint.
        /// </summary>
        /// 
        internal event EventHandler Invalidated;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bounds in the coordinates of the window.
        /// </summary>
        /// 
        public RectangleF AbsoluteBounds
        {
            get
            {
                PointF location = this.parent == null ? this.Location :
                    this.parent.AbsoluteBounds.Location + new SizeF(this.Location);
                return new RectangleF(location, this.Size);
            }
        }

        /// <summary>
        /// Gets or sets the bounds in the coordinates of the parent.
        /// </summary>
        /// 
        public RectangleF Bounds
        {
            get
            {
                return new RectangleF(this.Location, this.Size);
            }

            set
            {
                this.Location = value.Location;
                this.Size = value.Size;
            }
        }

        /// <summary>
        /// Gets the bottom left corner in the widget's own coordinates.
        /// </summary>
        /// 
        public PointF ClientBottomLeft
        {
            get { return new PointF(0f, this.Height); }
        }

        /// <summary>
        /// Gets the bounds in the widget's own coordinates.
        /// </summary>
        /// 
        public RectangleF ClientBounds
        {
            get { return new RectangleF(PointF.Empty, this.Size); }
        }

        /// <summary>
        /// Gets the graphics the widget draws with.
        /// </summary>
        /// 
        public Graphics2D Graphics { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// 
        public float Height
        {
            get { return this.Size.Height; }
        }

        /// <summary>
        /// Gets the handler that asks for a repaint.
        /// </summary>
        /// 
        public EventHandler Invalidator { get; private set; }

        /// <summary>
        /// Gets or sets whether drawing is clipped to the bounds.
        /// </summary>
        /// 
        public bool IsClipped { get; set; }

        /// <summary>
        /// Gets whether the widget is the root of the tree.
        /// </summary>
        /// 
        public bool IsRoot { get; protected set; }

        /// <summary>
        /// Gets or sets whether the widget casts a shadow.
        /// </summary>
        /// 
        public bool IsShadowCasted { get; set; }

        /// <summary>
        /// Gets or sets whether the widget takes touches.
        /// </summary>
        /// 
        public bool IsTouchEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the widget and its children are drawn.
        /// </summary>
        /// 
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets whether the widget takes wheel turns.
        /// </summary>
        /// 
        public bool IsWheelEnabled { get; set; }

        /// <summary>
        /// Gets or sets the location in the coordinates of the parent.
        /// </summary>
        /// 
        public PointF Location { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// 
        public SizeF Size { get; set; }

        /// <summary>
        /// Gets the target for the rendering operations.
        /// </summary>
        /// 
        public RenderTarget Target { get; private set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// 
        public float Width
        {
            get { return this.Size.Width; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified child on top of the others.
        /// </summary>
        /// 
        /// <returns>
        /// The child.
        /// </returns>
        /// 
        public T Add<T>(T child) where T : Widget
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            child.parent = this;
            this.children.Add(child);
            this.Invalidate(this, EventArgs.Empty);
            return child;
        }

        /// <summary>
        /// Takes a turn of the wheel over the widget.
        /// </summary>
        /// 
        /// <param name="delta">
        /// A signed count of the number of detents the wheel has rotated.
        /// </param>
        /// 
        public virtual void OnMouseWheel(int delta)
        {
        }

        /// <summary>
        /// Raises the <see cref="TouchDown"/> event.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public virtual void OnTouchDown(PointF location)
        {
            Program.Dispatch(this.TouchDown, this);
        }

        /// <summary>
        /// Follows the touch that went down on this widget as it moves.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public virtual void OnTouchMove(PointF location)
        {
        }

        /// <summary>
        /// Ends the touch that went down on this widget.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public virtual void OnTouchUp(PointF location)
        {
        }

        /// <summary>
        /// Removes the specified child; it is not disposed.
        /// </summary>
        /// 
        public void Remove(Widget child)
        {
            if (this.children.Remove(child))
            {
                child.parent = null;
            }

            this.Invalidate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lays out and draws the widget and its visible children, when it is
        /// visible.
        /// </summary>
        /// 
        internal void Draw()
        {
            if (!this.IsVisible)
            {
                return;
            }

            this.OnLayout();
            PointF location = this.AbsoluteBounds.Location;
            Matrix3x2 place = Matrix3x2.Translation(location.X, location.Y);

            if (this.IsShadowCasted)
            {
                this.brushShadow = this.brushShadow ?? this.ManageBrush(0, 0, 0);
                this.brushShadow.Opacity = 0.2f;
                this.Target.Transform = Matrix3x2.Translation(location.X + 4f, location.Y + 4f);
                this.Target.FillRoundedRectangle(this.brushShadow, new RoundedRectangle
                {
                    Right = this.Width, Bottom = this.Height, RadiusX = 10f, RadiusY = 10f,
                });
            }

            this.Target.Transform = place;

            if (this.IsClipped)
            {
                this.Target.PushAxisAlignedClip(this.ClientBounds);
            }

            try
            {
                this.OnRenderBackground();
                this.Target.Transform = place;
                this.OnRender();
                Array.ForEach(this.children.ToArray(), i => i.Draw());
                this.Target.Transform = place;
                this.OnRenderForeground();
            }
            finally
            {
                if (this.IsClipped)
                {
                    this.Target.PopAxisAlignedClip();
                }
            }
        }

        /// <summary>
        /// Finds the deepest visible widget under the specified location that
        /// takes touches, or wheel turns.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location in this widget's own coordinates.
        /// </param>
        /// 
        /// <param name="wheel">
        /// <see langword="true"/> to find a widget that takes wheel turns;
        /// <see langword="false"/> for one that takes touches.
        /// </param>
        /// 
        /// <returns>
        /// The widget found, or <see langword="null"/>.
        /// </returns>
        /// 
        internal Widget FindTarget(PointF location, bool wheel)
        {
            if (!this.IsVisible || !this.ClientBounds.Contains(location))
            {
                return null;
            }

            for (int index = this.children.Count - 1; index >= 0; index--)
            {
                Widget child = this.children[index];
                Widget found = child.FindTarget(location - new SizeF(child.Location), wheel);

                if (found != null)
                {
                    return found;
                }
            }

            return (wheel ? this.IsWheelEnabled : this.IsTouchEnabled) ? this : null;
        }

        /// <summary>
        /// Releases the resources used by the widget and its children.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <see langword="true"/> if managed resources should be disposed.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.children.ForEach(i => i.Dispose());
                this.children.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Makes a bitmap from the specified picture, disposed with the widget.
        /// </summary>
        /// 
        protected Bitmap ManageBitmap(System.Drawing.Bitmap bitmap)
        {
            return this.ManageNew(() => new Bitmap(this.Target, bitmap));
        }

        /// <summary>
        /// Makes a solid brush of the specified colour, disposed with the widget.
        /// </summary>
        /// 
        protected SolidColorBrush ManageBrush(int red, int green, int blue)
        {
            return this.ManageBrush(Color.FromArgb(red, green, blue));
        }

        /// <summary>
        /// Makes a solid brush of the specified colour, disposed with the widget.
        /// </summary>
        /// 
        protected SolidColorBrush ManageBrush(Color4 color)
        {
            return this.ManageNew(() => new SolidColorBrush(this.Target, color));
        }

        /// <summary>
        /// Makes a text format of the specified size in pixels, disposed with
        /// the widget.
        /// </summary>
        /// 
        protected TextFormat ManageFormat(float size, FontWeight weight = FontWeight.Normal,
            FontStyle style = FontStyle.Normal)
        {
            return this.ManageNew(() =>
            {
                using (SlimDX.DirectWrite.Factory factory = new SlimDX.DirectWrite.Factory())
                {
                    return new TextFormat(factory, "Calibri", weight, style, size);
                }
            });
        }

        /// <summary>
        /// Starts a timer calling the specified handler every interval in
        /// milliseconds, disposed with the widget.
        /// </summary>
        /// 
        protected Timer ManageTimer(int interval, EventHandler handler)
        {
            Timer timer = this.ManageNew(() => new Timer { Interval = interval });
            timer.Tick += handler;
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Lays out the children before the widget is drawn.
        /// </summary>
        /// 
        protected virtual void OnLayout()
        {
        }

        /// <summary>
        /// Raises the <see cref="Render"/> event.
        /// </summary>
        /// 
        protected virtual void OnRender()
        {
            Program.Dispatch(this.Render, this);
        }

        /// <summary>
        /// Draws beneath the content.
        /// </summary>
        /// 
        protected virtual void OnRenderBackground()
        {
        }

        /// <summary>
        /// Draws over the content and the children.
        /// </summary>
        /// 
        protected virtual void OnRenderForeground()
        {
        }

        /// <summary>
        /// Asks the workspace for a repaint, through the root.
        /// </summary>
        /// 
        private void Invalidate(object sender, EventArgs e)
        {
            if (this.parent != null)
            {
                this.parent.Invalidate(sender, e);
            }
            else
            {
                Program.Dispatch(this.Invalidated, sender, e);
            }
        }

        /// <summary>
        /// Makes a resource disposed with the widget.
        /// </summary>
        /// 
        private T ManageNew<T>(Func<T> create) where T : IDisposable
        {
            try
            {
                return this.Manage(create());
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        #endregion
    }
}
