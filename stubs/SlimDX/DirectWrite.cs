// Stand-in for SlimDX, the Windows-only DirectX wrapper that the Audio Server's
// screen draws with: NOT SlimDX, only the few types and members that the Audio
// Server calls, drawing with System.Drawing so that it runs under Mono. This
// file holds the SlimDX.DirectWrite namespace.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;

namespace SlimDX.DirectWrite
{
    public enum FontStyle { Normal, Italic }

    public enum FontWeight { Normal = 400, Regular = 400, Bold = 700 }

    public enum MeasuringMethod { Natural }

    // Ordered as System.Drawing's StringAlignment, which they are cast to.
    public enum ParagraphAlignment { Near, Center, Far }

    public enum TextAlignment { Leading, Center, Trailing }

    public struct TextMetrics
    {
        public float Width, Height;
    }

    /// <summary>Makes the text resources.</summary>
    public class Factory : ComObject
    {
    }

    /// <summary>A font with the alignment of the text drawn in it.</summary>
    public class TextFormat : ComObject
    {
        /// <summary>
        /// Constructs the format of a font; its size is in pixels. A family that
        /// isn't installed is drawn in Nimbus Sans Narrow, of about Calibri's width.
        /// </summary>
        public TextFormat(Factory factory, string familyName, FontWeight fontWeight, FontStyle fontStyle, float fontSize)
        {
            var style = (fontWeight >= FontWeight.Bold ? System.Drawing.FontStyle.Bold : 0) | (fontStyle == FontStyle.Italic ? System.Drawing.FontStyle.Italic : 0);
            Font = new Font(Installed.Contains(familyName) ? familyName : "Nimbus Sans Narrow", fontSize, style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The installed families, read once: libgdiplus shares a family between
        /// the fonts made in it, so neither a family nor a font is released here.
        /// </summary>
        private static readonly HashSet<string> Installed = new HashSet<string>(
            new InstalledFontCollection().Families.Select(family => family.Name), StringComparer.OrdinalIgnoreCase);

        public TextAlignment TextAlignment { get; set; }

        public ParagraphAlignment ParagraphAlignment { get; set; }

        internal Font Font { get; private set; }

    }

    /// <summary>A text measured in a format.</summary>
    public class TextLayout : ComObject
    {
        public TextLayout(Factory factory, string text, TextFormat textFormat)
        {
            using (var image = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(image))
            {
                SizeF size = g.MeasureString(text, textFormat.Font);
                Metrics = new TextMetrics { Width = size.Width, Height = size.Height };
            }
        }

        public TextMetrics Metrics { get; private set; }
    }
}
