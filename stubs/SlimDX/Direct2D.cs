// Stand-in for SlimDX, the Windows-only DirectX wrapper that the Audio Server's
// screen draws with: NOT SlimDX, only the few types and members that the Audio
// Server calls, drawing with System.Drawing so that it runs under Mono. This
// file holds the SlimDX.Direct2D namespace.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using SlimDX.DirectWrite;

namespace SlimDX.Direct2D
{
    public enum CapStyle { Round }

    public enum DashStyle { Solid, Dash }

    public enum DrawTextOptions { None, Clip }

    public enum ExtendMode { Clamp }

    public enum FigureBegin { Filled }

    public enum FigureEnd { Closed }

    public enum Gamma { StandardRgb }

    public enum InterpolationMode { Linear }

    public enum LineJoin { Bevel }

    public struct BezierSegment
    {
        public PointF Point1, Point2, Point3;
    }

    public struct BrushProperties
    {
        public float Opacity;
        public Matrix3x2 Transform;
    }

    public struct GradientStop
    {
        public Color4 Color;
        public float Position;
    }

    public struct LinearGradientBrushProperties
    {
        public PointF StartPoint, EndPoint;
    }

    public struct RoundedRectangle
    {
        public float Left, Top, Right, Bottom, RadiusX, RadiusY;
    }

    public struct StrokeStyleProperties
    {
        public CapStyle StartCap, EndCap, DashCap;
        public DashStyle DashStyle;
        public float DashOffset, MiterLimit;
        public LineJoin LineJoin;
    }

    /// <summary>Makes the drawing resources.</summary>
    public class Factory : ComObject
    {
    }

    /// <summary>A picture, held as a System.Drawing bitmap.</summary>
    public class Bitmap : ComObject
    {
        /// <summary>Constructs the picture from a copy of a System.Drawing bitmap.</summary>
        public Bitmap(RenderTarget target, System.Drawing.Bitmap bitmap)
        {
            Image = new System.Drawing.Bitmap(bitmap);
        }

        public SizeF Size { get { return Image.Size; } }

        internal System.Drawing.Bitmap Image { get; private set; }

        public override void Dispose() { Image.Dispose(); }
    }

    /// <summary>Paint for shapes, lines and text.</summary>
    public abstract class Brush : ComObject
    {
        public float Opacity { get; set; } = 1f;

        /// <summary>A System.Drawing brush in the coordinates it is used in.</summary>
        internal abstract System.Drawing.Brush ToBrush();
    }

    public class SolidColorBrush : Brush
    {
        private readonly Color4 color;

        public SolidColorBrush(RenderTarget target, Color4 color)
        {
            this.color = color;
        }

        internal override System.Drawing.Brush ToBrush() { return new SolidBrush(color.ToColor(Opacity)); }
    }

    public class GradientStopCollection : ComObject
    {
        /// <summary>
        /// The gamma and extendMode arguments are ignored in this stub; Direct2D applies both. The
        /// stops also pass through this stub's own reordering by position.
        /// </summary>
        public GradientStopCollection(RenderTarget target, GradientStop[] stops, Gamma gamma, ExtendMode extendMode)
        {
            Stops = stops.OrderBy(s => s.Position).ToArray();
        }

        internal GradientStop[] Stops { get; private set; }
    }

    public class LinearGradientBrush : Brush
    {
        private readonly GradientStop[] stops;

        public LinearGradientBrush(RenderTarget target, GradientStopCollection stops, LinearGradientBrushProperties properties, BrushProperties brushProperties)
        {
            this.stops = stops.Stops;
            StartPoint = properties.StartPoint;
            EndPoint = properties.EndPoint;
            Opacity = brushProperties.Opacity;
        }

        public PointF StartPoint { get; set; }

        public PointF EndPoint { get; set; }

        internal override System.Drawing.Brush ToBrush()
        {
            float dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y;
            int n = stops.Length;
            if (dx == 0 && dy == 0)
            {
                return new SolidBrush(stops[n - 1].Color.ToColor(Opacity));
            }

            // Clamped: the line runs k times its length on each side, in the end colours.
            const float k = 10f;
            var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                new PointF(StartPoint.X - k * dx, StartPoint.Y - k * dy),
                new PointF(EndPoint.X + k * dx, EndPoint.Y + k * dy), Color.Black, Color.Black);
            var blend = new ColorBlend(n + 2);
            for (int i = 0; i < n + 2; i++)
            {
                GradientStop stop = stops[Math.Max(0, Math.Min(n - 1, i - 1))];
                blend.Colors[i] = stop.Color.ToColor(Opacity);
                blend.Positions[i] = i == 0 ? 0f : i == n + 1 ? 1f : (k + stop.Position) / (2f * k + 1f);
            }

            brush.InterpolationColors = blend;
            return brush;
        }
    }

    public class StrokeStyle : ComObject
    {
        public StrokeStyle(Factory factory, StrokeStyleProperties properties)
        {
            Properties = properties;
        }

        internal StrokeStyleProperties Properties { get; private set; }
    }

    /// <summary>A shape of lines and Bézier curves.</summary>
    public class PathGeometry : ComObject
    {
        internal readonly GraphicsPath Path = new GraphicsPath();

        public PathGeometry(Factory factory)
        {
        }

        public GeometrySink Open() { return new GeometrySink(Path); }

        public override void Dispose() { Path.Dispose(); }
    }

    /// <summary>Adds figures to a <see cref="PathGeometry"/>.</summary>
    public class GeometrySink : ComObject
    {
        private readonly GraphicsPath path;
        private PointF current;

        internal GeometrySink(GraphicsPath path)
        {
            this.path = path;
        }

        /// <summary>
        /// The figureBegin argument is ignored. Figures are filled only when passed to
        /// FillGeometry.
        /// </summary>
        public void BeginFigure(PointF startPoint, FigureBegin figureBegin)
        {
            path.StartFigure();
            current = startPoint;
        }

        public void AddLine(PointF point)
        {
            path.AddLine(current, point);
            current = point;
        }

        public void AddBeziers(BezierSegment[] beziers)
        {
            foreach (BezierSegment b in beziers)
            {
                path.AddBezier(current, b.Point1, b.Point2, b.Point3);
                current = b.Point3;
            }
        }

        public void EndFigure(FigureEnd figureEnd) { path.CloseFigure(); }

        /// <summary>
        /// The body is empty in this stub, and the geometry can be drawn at any time. In Direct2D a
        /// path geometry cannot be used until its sink is closed.
        /// </summary>
        public void Close()
        {
        }
    }

    /// <summary>
    /// Draws into an off-screen System.Drawing bitmap between BeginDraw and
    /// EndDraw, through <see cref="Transform"/> and the pushed clips.
    /// </summary>
    public abstract class RenderTarget : ComObject
    {
        private readonly Stack<Region> clips = new Stack<Region>();
        private System.Drawing.Graphics graphics;
        protected System.Drawing.Bitmap buffer;

        protected RenderTarget(Factory factory, Size pixelSize)
        {
            Factory = factory;
            Transform = Matrix3x2.Identity;
            buffer = new System.Drawing.Bitmap(Math.Max(1, pixelSize.Width), Math.Max(1, pixelSize.Height));
        }

        public Factory Factory { get; private set; }

        public SizeF Size { get { return buffer.Size; } }

        public Matrix3x2 Transform { get; set; }

        public void BeginDraw()
        {
            graphics = System.Drawing.Graphics.FromImage(buffer);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        public virtual void EndDraw()
        {
            while (clips.Count > 0) PopAxisAlignedClip();
            graphics.Dispose();
            graphics = null;
        }

        public void Clear(Color4 color) { Prepare().Clear(color.ToColor(1f)); }

        /// <summary>Clips the drawing to the rectangle, under the transform, till the pop.</summary>
        public void PushAxisAlignedClip(RectangleF rectangle)
        {
            var region = new Region(rectangle);
            using (Matrix matrix = ToMatrix(Transform)) region.Transform(matrix);
            if (clips.Count > 0) region.Intersect(clips.Peek());
            clips.Push(region);
        }

        public void PopAxisAlignedClip() { clips.Pop().Dispose(); }

        public void DrawBitmap(Bitmap bitmap, RectangleF destination, float opacity, InterpolationMode interpolationMode)
        {
            DrawBitmap(bitmap, destination, opacity, interpolationMode, new RectangleF(PointF.Empty, bitmap.Size));
        }

        public void DrawBitmap(Bitmap bitmap, RectangleF destination, float opacity, InterpolationMode interpolationMode, RectangleF source)
        {
            // libgdiplus draws a part of a picture, or into a parallelogram, wrongly under a
            // transform: the part is cut out and drawn whole, the destination put in the transform.
            Rectangle part = Rectangle.Round(source);
            using (var attributes = new ImageAttributes())
            using (System.Drawing.Bitmap image = bitmap.Image.Clone(part, PixelFormat.Format32bppArgb))
            {
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
                System.Drawing.Graphics g = Prepare();
                g.TranslateTransform(destination.X, destination.Y);
                g.ScaleTransform(destination.Width / part.Width, destination.Height / part.Height);
                g.DrawImage(image, new Rectangle(Point.Empty, part.Size), 0, 0, part.Width, part.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        public void DrawLine(Brush brush, float x1, float y1, float x2, float y2, float strokeWidth, StrokeStyle strokeStyle)
        {
            Stroke(brush, strokeWidth, strokeStyle, (g, pen) => g.DrawLine(pen, x1, y1, x2, y2));
        }

        public void DrawRectangle(Brush brush, RectangleF rectangle, float strokeWidth, StrokeStyle strokeStyle)
        {
            Stroke(brush, strokeWidth, strokeStyle, (g, pen) => g.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        }

        public void DrawRoundedRectangle(Brush brush, RoundedRectangle rectangle, float strokeWidth, StrokeStyle strokeStyle)
        {
            using (GraphicsPath path = ToPath(rectangle)) Stroke(brush, strokeWidth, strokeStyle, (g, pen) => g.DrawPath(pen, path));
        }

        public void DrawText(string text, TextFormat textFormat, RectangleF layoutRectangle, Brush brush, DrawTextOptions options, MeasuringMethod measuringMethod)
        {
            using (var format = new StringFormat())
            using (System.Drawing.Brush paint = brush.ToBrush())
            {
                format.Alignment = (StringAlignment)textFormat.TextAlignment;
                format.LineAlignment = (StringAlignment)textFormat.ParagraphAlignment;
                format.FormatFlags = options == DrawTextOptions.Clip ? 0 : StringFormatFlags.NoClip;
                format.Trimming = StringTrimming.None;
                Prepare().DrawString(text, textFormat.Font, paint, layoutRectangle, format);
            }
        }

        public void FillGeometry(PathGeometry geometry, Brush brush)
        {
            using (System.Drawing.Brush paint = brush.ToBrush()) Prepare().FillPath(paint, geometry.Path);
        }

        public void FillRectangle(Brush brush, RectangleF rectangle)
        {
            using (System.Drawing.Brush paint = brush.ToBrush()) Prepare().FillRectangle(paint, rectangle);
        }

        public void FillRoundedRectangle(Brush brush, RoundedRectangle rectangle)
        {
            using (GraphicsPath path = ToPath(rectangle))
            using (System.Drawing.Brush paint = brush.ToBrush()) Prepare().FillPath(paint, path);
        }

        public override void Dispose() { buffer.Dispose(); }

        /// <summary>The graphics of the buffer with the clip and the transform applied.</summary>
        private System.Drawing.Graphics Prepare()
        {
            if (graphics == null) throw new InvalidOperationException("Drawing goes between BeginDraw and EndDraw.");
            graphics.ResetTransform();
            if (clips.Count > 0) graphics.Clip = clips.Peek(); else graphics.ResetClip();
            using (Matrix matrix = ToMatrix(Transform)) graphics.Transform = matrix;
            return graphics;
        }

        private void Stroke(Brush brush, float width, StrokeStyle style, Action<System.Drawing.Graphics, Pen> draw)
        {
            using (System.Drawing.Brush paint = brush.ToBrush())
            using (var pen = new Pen(paint, width))
            {
                // MiterLimit and the cap and join values in the style are not read here. Direct2D
                // applies each of them.
                if (style != null)
                {
                    // Every cap and join the callers ask for is round, or bevelled.
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    pen.DashCap = DashCap.Round;
                    pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;
                    pen.DashStyle = style.Properties.DashStyle == DashStyle.Dash ? System.Drawing.Drawing2D.DashStyle.Dash : System.Drawing.Drawing2D.DashStyle.Solid;
                    pen.DashOffset = style.Properties.DashOffset;
                }

                draw(Prepare(), pen);
            }
        }

        private static Matrix ToMatrix(Matrix3x2 m) { return new Matrix(m.M11, m.M12, m.M21, m.M22, m.M31, m.M32); }

        private static GraphicsPath ToPath(RoundedRectangle r)
        {
            var path = new GraphicsPath();
            float w = Math.Min(2f * r.RadiusX, r.Right - r.Left), h = Math.Min(2f * r.RadiusY, r.Bottom - r.Top);
            // A zero radius leaves the path empty, so a zero-radius rounded rectangle is neither
            // filled nor stroked in this stub. Direct2D draws it as a plain rectangle.
            if (w > 0 && h > 0)
            {
                path.AddArc(r.Left, r.Top, w, h, 180, 90);
                path.AddArc(r.Right - w, r.Top, w, h, 270, 90);
                path.AddArc(r.Right - w, r.Bottom - h, w, h, 0, 90);
                path.AddArc(r.Left, r.Bottom - h, w, h, 90, 90);
                path.CloseFigure();
            }

            return path;
        }
    }

    /// <summary>A render target shown on a window: EndDraw paints the buffer onto it.</summary>
    public class WindowRenderTarget : RenderTarget
    {
        private readonly IntPtr handle;

        public WindowRenderTarget(Factory factory, IntPtr handle, Size pixelSize) : base(factory, pixelSize)
        {
            this.handle = handle;
        }

        public void Resize(Size pixelSize)
        {
            buffer.Dispose();
            buffer = new System.Drawing.Bitmap(Math.Max(1, pixelSize.Width), Math.Max(1, pixelSize.Height));
        }

        public override void EndDraw()
        {
            base.EndDraw();
            try
            {
                using (System.Drawing.Graphics g = Control.FromHandle(handle).CreateGraphics()) g.DrawImageUnscaled(buffer, 0, 0);
            }
            catch (Exception e)
            {
                throw new SlimDXException(e.Message, e);
            }
        }
    }
}
