// Stand-in for SlimDX, the Windows-only DirectX wrapper that the Audio Server's
// screen draws with: NOT SlimDX, only the few types and members that the Audio
// Server calls, drawing with System.Drawing so that it runs under Mono. This
// file holds the SlimDX namespace; Direct2D.cs and DirectWrite.cs the others.
using System;
using System.Drawing;

namespace SlimDX
{
    /// <summary>Base of the objects that hold resources.</summary>
    public abstract class ComObject : IDisposable
    {
        /// <summary>Releases the object's resources.</summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>The error of a drawing call.</summary>
    public class SlimDXException : Exception
    {
        /// <summary>Constructs the error with its message and cause.</summary>
        public SlimDXException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>A colour with alpha, red, green and blue from 0 to 1.</summary>
    public struct Color4
    {
        public float Alpha, Red, Green, Blue;

        /// <summary>Converts a System.Drawing colour.</summary>
        public static implicit operator Color4(Color color)
        {
            return new Color4 { Alpha = color.A / 255f, Red = color.R / 255f, Green = color.G / 255f, Blue = color.B / 255f };
        }

        /// <summary>The System.Drawing colour, its alpha times the opacity.</summary>
        internal Color ToColor(float opacity)
        {
            Func<float, int> b = v => Math.Max(0, Math.Min(255, (int)Math.Round(v * 255f)));
            return Color.FromArgb(b(Alpha * opacity), b(Red), b(Green), b(Blue));
        }
    }

    /// <summary>
    /// A 2D affine transform for row vectors: A * B applies A first.
    /// </summary>
    public struct Matrix3x2
    {
        public float M11, M12, M21, M22, M31, M32;

        public static Matrix3x2 Identity { get { return new Matrix3x2 { M11 = 1, M22 = 1 }; } }

        public static Matrix3x2 Translation(float x, float y)
        {
            return new Matrix3x2 { M11 = 1, M22 = 1, M31 = x, M32 = y };
        }

        public static Matrix3x2 Scale(float x, float y)
        {
            return new Matrix3x2 { M11 = x, M22 = y };
        }

        /// <summary>A rotation by the angle in degrees about the centre.</summary>
        public static Matrix3x2 Rotation(float angle, PointF center)
        {
            double r = angle * Math.PI / 180.0;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            return Translation(-center.X, -center.Y) * new Matrix3x2 { M11 = c, M12 = s, M21 = -s, M22 = c } * Translation(center.X, center.Y);
        }

        public static Matrix3x2 operator *(Matrix3x2 a, Matrix3x2 b)
        {
            return new Matrix3x2
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21,
                M12 = a.M11 * b.M12 + a.M12 * b.M22,
                M21 = a.M21 * b.M11 + a.M22 * b.M21,
                M22 = a.M21 * b.M12 + a.M22 * b.M22,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + b.M31,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + b.M32,
            };
        }
    }
}
