/*
 * Draws a horizontal progress bar as a rounded "well" with a filled "elevator" inside it whose
 * width follows Percent. Percent, Radius and StrokeWidth are each held in a Subject built with
 * Invalidator, so changing them goes through the widget's invalidation. Both fills are vertical
 * gradients with a hard color step at the middle. OnRender re-aims their gradient lines every
 * frame so they span the current height. The default size is 100 by 8.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct2D;

namespace Com.VelneLia.AudioServer.UI
{
    internal class ProgressBar : Widget
    {
        public const float DefaultHeight = 8;
        public const float DefaultRadius = 3;
        public const float DefaultStrokeWidth = 1;

        private readonly SolidColorBrush brushElevatorBorder;
        private readonly LinearGradientBrush brushElevatorFill;
        private readonly SolidColorBrush brushWellBorder;
        private readonly LinearGradientBrush brushWellFill;
        /// <summary>
        /// Used as a fraction rather than a percentage: 1 fills the whole well.
        /// </summary>
        private readonly Subject<float> percent;
        private readonly Subject<float> radius;
        private readonly Subject<float> strokeWidth;

        public ProgressBar(RenderTarget target) 
            : base(target)
        {
            try
            {
                percent=new Subject<float>(0,Invalidator);
                radius=new Subject<float>(DefaultRadius,Invalidator);
                strokeWidth = new Subject<float>(DefaultStrokeWidth, Invalidator);

                brushElevatorBorder = ManageBrush(95,107,183);
                brushWellBorder = ManageBrush(136,136,136);
                BrushBuilder builder = new BrushBuilder();

                builder.Add(0, 195, 217, 247);
                builder.Add(0.5f, 118, 164, 228);
                // Two stops at the same 0.5 position give a sharp color change at mid-height
                // instead of a blend.
                builder.Add(0.5f, 36, 114, 210);
                builder.Add(1, 57, 142, 244);
                brushElevatorFill = Manage(builder.ToBrush(target));

                builder = new BrushBuilder();

                builder.Add(0, 157, 157, 157);
                builder.Add(0.5f, 208, 208, 208);
                builder.Add(0.5f, 255, 255, 255);
                builder.Add(1, 255, 255, 255);
                brushWellFill = Manage(builder.ToBrush(target));

                Size=new SizeF(100,DefaultHeight);
            }
            catch
            {
                // Releases whatever was managed before the failure, then rethrows.
                Dispose();
                throw;
            }
        }

        public float Percent
        {
            set { percent.Value=value; }
            get { return percent.Value; }
        }

        public float Radius
        {
            set { radius.Value = value; }
            get { return radius.Value; }
        }

        public float StrokeWidth
        {
            set
            {
                strokeWidth.Value = value;
            }
            get { return strokeWidth.Value; }
        }

        private RectangleF ElevatorBounds
        {
            get
            {
                // The width is clamped between twice the radius and the inner width. With Width
                // 100, StrokeWidth 1 and Radius 3, minWidth is 6 and maxWidth is 99. Percent 0.5
                // gives 49.5. Percent 0.02 gives 1.98, raised to 6. Percent 1.5 gives 148.5, cut
                // to 99.
                float minWidth = 2 * Radius;
                float maxWidth = Width - StrokeWidth;
                float tryWidth = maxWidth * Percent;
                float curWidth = Math.Min(Math.Max(minWidth, tryWidth), maxWidth);

                // Inset by half the stroke so a border stroke centered on the rectangle edge stays
                // inside the widget.
                return new RectangleF(0.5f * StrokeWidth, 0.5f * StrokeWidth, curWidth,Height - StrokeWidth);
            }
        }

        private RectangleF WellBounds
        {
            get
            {
                return new RectangleF(0.5f * StrokeWidth, 0.5f * StrokeWidth, Width - StrokeWidth,
                                      Height - StrokeWidth);
            }
        }

        protected override void OnRender()
        {
            base.OnRender();

            // A line from (0,0) to the bottom-left corner makes the gradients run top to bottom
            // over the current height. It is set on each render because the size can change.
            brushElevatorFill.StartPoint=brushWellFill.StartPoint = Point.Empty;
            brushElevatorFill.EndPoint=brushWellFill.EndPoint = ClientBottomLeft;

            Graphics.Brush = brushWellFill;
            Graphics.FillRoundedRectangle(Radius, WellBounds);

            // Set once and used by both the well border and the elevator border.
            Graphics.StrokeWidth = StrokeWidth;

            Graphics.Brush = brushWellBorder;
            Graphics.DrawRoundedRectangle(Radius, WellBounds);

            // Skipped at zero, so an empty bar shows no elevator instead of the 2*Radius minimum
            // stub.
            if (Percent > 0)
            {
                Graphics.Brush = brushElevatorFill;
                Graphics.FillRoundedRectangle(Radius, ElevatorBounds);

                Graphics.Brush = brushElevatorBorder;
                Graphics.DrawRoundedRectangle(Radius, ElevatorBounds);
            }
        }
    }
}
