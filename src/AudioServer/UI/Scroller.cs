using System;
using System.Drawing;
using SlimDX.Direct2D;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines a vertical scroll bar of a fixed width: a track and a thumb that
    /// is dragged to scroll.
    /// </summary>
    /// 
    internal sealed class Scroller : Widget
    {
        #region Constants

        /// <summary>
        /// Defines the width of every scroller.
        /// </summary>
        /// 
        public const float DefaultWidth = 20f;

        #endregion

        #region Fields

        /// <summary>
        /// Defines the brushes of the thumb and the track.
        /// </summary>
        /// 
        private readonly SolidColorBrush brushThumb, brushTrack;

        /// <summary>
        /// Defines the scrolled fraction, from 0 to 1.
        /// </summary>
        /// 
        private readonly Subject<float> percent;

        /// <summary>
        /// Defines the visible fraction of the content, from 0 to 1.
        /// </summary>
        /// 
        private readonly Subject<float> range;

        /// <summary>
        /// Defines where the thumb was touched, from its top, while it is
        /// dragged; otherwise <see cref="float.NaN"/>.
        /// </summary>
        /// 
        private float grip = float.NaN;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a scroller at the top of its range.
        /// </summary>
        /// 
        /// <param name="target">
        /// The target for the rendering operations.
        /// </param>
        /// 
        public Scroller(RenderTarget target) : base(target)
        {
            try
            {
                this.percent = new Subject<float>(0f, this.Invalidator);
                this.range = new Subject<float>(1f, this.Invalidator);
                this.IsTouchEnabled = true;
                this.Size = new SizeF(DefaultWidth, 0f);
                this.brushThumb = this.ManageBrush(136, 136, 136);
                this.brushTrack = this.ManageBrush(224, 224, 224);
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
        /// Gets or sets the scrolled fraction, kept from 0 to 1.
        /// </summary>
        /// 
        public float Percent
        {
            get { return this.percent.Value; }
            set { this.percent.Value = Math.Max(0f, Math.Min(1f, value)); }
        }

        /// <summary>
        /// Gets or sets the visible fraction of the content, which is the
        /// thumb's length in the track, kept from 0 to 1.
        /// </summary>
        /// 
        public float Range
        {
            get { return this.range.Value; }
            set { this.range.Value = Math.Max(0f, Math.Min(1f, value)); }
        }

        /// <summary>
        /// Gets the bounds of the thumb, no shorter than it is wide.
        /// </summary>
        /// 
        private RectangleF ThumbBounds
        {
            get
            {
                float length = Math.Min(this.Height, Math.Max(this.Width, this.Range * this.Height));
                return new RectangleF(3f, this.Percent * (this.Height - length), this.Width - 6f, length);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Grips the thumb; a touch beside it first brings the thumb's middle
        /// there.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public override void OnTouchDown(PointF location)
        {
            base.OnTouchDown(location);
            RectangleF thumb = this.ThumbBounds;

            if (location.Y < thumb.Top || location.Y >= thumb.Bottom)
            {
                this.ScrollTo(location.Y - 0.5f * thumb.Height);
                thumb = this.ThumbBounds;
            }

            this.grip = location.Y - thumb.Top;
        }

        /// <summary>
        /// Drags the thumb.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public override void OnTouchMove(PointF location)
        {
            base.OnTouchMove(location);

            if (!float.IsNaN(this.grip))
            {
                this.ScrollTo(location.Y - this.grip);
            }
        }

        /// <summary>
        /// Lets go of the thumb.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public override void OnTouchUp(PointF location)
        {
            base.OnTouchUp(location);
            this.grip = float.NaN;
        }

        /// <summary>
        /// Draws the track and the thumb.
        /// </summary>
        /// 
        protected override void OnRender()
        {
            base.OnRender();
            float radius = 0.5f * this.Width - 3f;

            this.Graphics.Brush = this.brushTrack;
            this.Graphics.FillRoundedRectangle(radius, RectangleF.Inflate(this.ClientBounds, -3f, 0f));

            this.Graphics.Brush = this.brushThumb;
            this.Graphics.FillRoundedRectangle(radius, this.ThumbBounds);
        }

        /// <summary>
        /// Moves the thumb's top to the specified height in the track.
        /// </summary>
        /// 
        private void ScrollTo(float top)
        {
            float travel = this.Height - this.ThumbBounds.Height;

            if (travel > 0f)
            {
                this.Percent = top / travel;
            }
        }

        #endregion
    }
}
