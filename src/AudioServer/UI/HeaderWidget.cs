/*
 * Draws a 64-pixel-high header: an identity bitmap, a bold title with a subtitle below it, a clock
 * with the date right-aligned, and a separator line along the bottom. Brushes, formats, the bitmap
 * and the timer are all created through the Widget's Manage helpers in the constructor. A
 * one-second timer invalidates the widget, so the clock text is rebuilt on each repaint. Only the
 * height is fixed here; the width comes from whoever sets Bounds.
 */
using System;
using System.Drawing;
using System.Globalization;
using SlimDX;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;

namespace Com.VelneLia.AudioServer.UI
{
    internal sealed class HeaderWidget : Widget
    {
        private readonly SlimDX.Direct2D.Bitmap bitmapIdentity;
        private readonly SolidColorBrush brushClock;
        private readonly SolidColorBrush brushIdentity;
        private readonly SolidColorBrush brushLine;
        private readonly TextFormat textFormatClock;
        private readonly TextFormat textFormatIdentityTitle;
        private readonly TextFormat textFormatIdentitySubtitle;

        public HeaderWidget(RenderTarget target) : base(target)
        {
            try
            {
                bitmapIdentity = ManageBitmap(Properties.Resources.Identity);
                // Width 0 here; the parent's layout supplies the real width.
                Size = new SizeF(0, 64);
                brushClock = ManageBrush(64, 64, 64);
                brushIdentity = ManageBrush(0, 82, 156);
                brushLine = ManageBrush(175, 208, 194);
                textFormatClock = ManageFormat(18);
                textFormatClock.TextAlignment = TextAlignment.Trailing;
                textFormatIdentityTitle = ManageFormat(28, FontWeight.Bold);
                textFormatIdentitySubtitle = ManageFormat(20);
                // Without this 1000 ms invalidation the clock would only advance when something
                // else triggered a repaint.
                ManageTimer(1000, Invalidator);
            }
            catch
            {
                // Releases whatever was managed before the failure, then rethrows.
                Dispose();
                throw;
            }
        }

        private static string TimeText
        {
            get
            {
                // Both lines format one DateTime.Now value. The first line is the culture's long
                // time and the second is abbreviated month, two-digit day and four-digit year, all
                // in the current culture.
                return string.Format(CultureInfo.CurrentCulture, "{0:T}\n{0:MMM} {0:dd}, {0:yyyy}",
                                     DateTime.Now);
            }
        }

        protected override void OnRenderBackground()
        {
            base.OnRenderBackground();

            Graphics.Bitmap = bitmapIdentity;
            Graphics.DrawBitmap(15, 13);

            Graphics.Brush = brushIdentity;

            Graphics.Text = "Riverside Care";
            Graphics.TextFormat = textFormatIdentityTitle;
            // Title and subtitle start at x=60, to the right of the bitmap drawn at x=15.
            Graphics.DrawText(60, 10, Width - 60, 25);

            Graphics.Text = "Lakeview General Clinic";
            Graphics.TextFormat = textFormatIdentitySubtitle;
            Graphics.DrawText(60, 35, Width - 60, 25);

            Graphics.Brush = brushClock;
            Graphics.TextFormat = textFormatClock;
            Graphics.Text = TimeText;
            // The box ends 15 px short of the right edge and uses trailing alignment, so the clock
            // sits 15 px in. Its 60 px height holds both lines.
            Graphics.DrawText(0, 0, Width - 15, 60);

            Graphics.Brush = brushLine;
            // y=63.5 centers a one-pixel line on the last pixel row of the 64-pixel header, so it
            // is not smeared across two rows.
            Graphics.DrawLine(0, 63.5f, Bounds.Width, 63.5f);
        }
    }
}
