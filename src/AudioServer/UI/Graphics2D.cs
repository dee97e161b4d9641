/*
 * Stateful drawing on a Direct2D render target: the current bitmap, brush, stroke, text and target
 * live in a Context struct, and the draw methods read them from there instead of taking them as
 * arguments. Because Context is a value type, CreateBookmark copies it whole and the returned
 * object copies it back on dispose, so nested using blocks restore earlier settings. Most draw
 * methods do nothing when the bitmap, brush or target they need is null. DrawStitchBox uses
 * padding to draw a bitmap in nine slices.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;
using Bitmap = SlimDX.Direct2D.Bitmap;
using Brush = SlimDX.Direct2D.Brush;

namespace Com.VelneLia.AudioServer.UI
{
	//---------------------------------------------------------------------
	//	class Graphics2D
	//---------------------------------------------------------------------

	internal sealed class Graphics2D
	{
		// Context is a struct to make it easy to save and restore the context
		private struct Context
		{
			public Bitmap Bitmap { get; set; }
			public float BitmapOpacity { get; set; }
			public Brush Brush { get; set; }
			public DrawTextOptions DrawTextOptions { get; set; }
			public MeasuringMethod MeasuringMethod { get; set; }
			public StrokeStyle StrokeStyle { get; set; }
			public float StrokeWidth { get; set; }
			public RenderTarget RenderTarget { get; set; }
			public string Text { get; set; }
			public TextFormat TextFormat { get; set; }
		}
		/// <summary>
		/// A default struct holds zeros and nulls; the constructor sets the values that must not be
		/// zero.
		/// </summary>
		private Context context = new Context();

		// Object returned from CreateBookmark, saves Graphics2D context and restores it upon disposal
		private sealed class Bookmark : Disposable
		{
			private readonly Context context;
			private Graphics2D graphics;

			public Bookmark( Graphics2D graphics )
			{
				this.graphics = graphics;
				// Only the struct is copied: Brush, Bitmap and the other objects are shared.
				// Restoring brings back the same references but does not undo changes made inside
				// those objects.
				this.context = graphics.context;
			}

			protected override void Dispose( bool disposing )
			{
				if ( disposing && this.graphics != null )
				{
					// graphics is cleared after restoring, so a second Dispose cannot overwrite
					// settings made later.
					this.graphics.context = this.context;
					this.graphics = null;
				}
				base.Dispose( disposing );
			}
		}

		// Constructor

		public Graphics2D( RenderTarget target )
		{
			if ( target == null ) throw new ArgumentNullException( "target" );

			// Without this the struct default of 0 would draw every bitmap fully transparent.
			BitmapOpacity = 1f;
			DrawTextOptions = DrawTextOptions.Clip;
			MeasuringMethod = MeasuringMethod.Natural;
			StrokeWidth = 1f;

			Target = target;
		}

		// Properties

		public Bitmap Bitmap { get { return this.context.Bitmap; } set { this.context.Bitmap = value; } }

		public float BitmapOpacity { get { return this.context.BitmapOpacity; } set { this.context.BitmapOpacity = value; } }

		public Brush Brush { get { return this.context.Brush; } set { this.context.Brush = value; } }

		public DrawTextOptions DrawTextOptions { get { return this.context.DrawTextOptions; } set { this.context.DrawTextOptions = value; } }

		public MeasuringMethod MeasuringMethod { get { return this.context.MeasuringMethod; } set { this.context.MeasuringMethod = value; } }

		public StrokeStyle StrokeStyle { get { return this.context.StrokeStyle; } set { this.context.StrokeStyle = value; } }

		public float StrokeWidth { get { return this.context.StrokeWidth; } set { this.context.StrokeWidth = value; } }

		public RenderTarget Target { get { return this.context.RenderTarget; } set { this.context.RenderTarget = value; } }

		public string Text { get { return this.context.Text; } set { this.context.Text = value; } }

		public TextFormat TextFormat { get { return this.context.TextFormat; } set { this.context.TextFormat = value; } }

		// Methods

		public IDisposable CreateBookmark() { return new Bookmark( this ); }

		public void DrawBitmap( PointF location )
		{
			if ( Bitmap == null ) return;
			DrawBitmap( new RectangleF( location, Bitmap.Size ) );
		}

		public void DrawBitmap( float x, float y )
		{
			if ( Bitmap == null ) return;
			SizeF size = Bitmap.Size;
			DrawBitmap( new RectangleF( x, y, size.Width, size.Height ) );
		}

		public void DrawBitmap( RectangleF rectangle )
		{
			if ( Bitmap == null || Target == null ) return;
			Target.DrawBitmap( Bitmap, rectangle, BitmapOpacity, InterpolationMode.Linear );
		}

		public void DrawBitmap( RectangleF destination, RectangleF source )
		{
			if ( Bitmap == null || Target == null ) return;
			// RectangleF.IsEmpty is true when width or height is zero or less, so zero-size
			// slices, such as those from zero padding, draw nothing.
			if ( destination.IsEmpty ) return;
			if ( source.IsEmpty ) return;
			Target.DrawBitmap( Bitmap, destination, BitmapOpacity, InterpolationMode.Linear, source );
		}

		public void DrawBitmap( float dx1, float dy1, float dx2, float dy2, float sx1, float sy1, float sx2, float sy2 )
		{
			// FromLTRB turns edges into rectangles: edges 10, 20, 30, 50 give x 10, y 20, width
			// 20, height 30.
			DrawBitmap
				( RectangleF.FromLTRB( dx1, dy1, dx2, dy2 )
				, RectangleF.FromLTRB( sx1, sy1, sx2, sy2 ) );
		}

		public void DrawLine( float x1, float y1, float x2, float y2 )
		{
			if ( Brush == null || Target == null ) return;
			Target.DrawLine( Brush, x1, y1, x2, y2, StrokeWidth, StrokeStyle );
		}

		public void DrawRectangle( RectangleF rectangle )
		{
			if ( Brush == null || Target == null ) return;
			Target.DrawRectangle( Brush, rectangle, StrokeWidth, StrokeStyle );
		}

		public void DrawRoundedRectangle( float radius, RectangleF rectangle )
		{
			if ( Brush == null || Target == null ) return;
			RoundedRectangle roundedRectangle = new RoundedRectangle
			{
				Left = rectangle.Left,
				Top = rectangle.Top,
				Right = rectangle.Right,
				Bottom = rectangle.Bottom,
				RadiusX = radius,
				RadiusY = radius,
			};
			Target.DrawRoundedRectangle( Brush, roundedRectangle, StrokeWidth, StrokeStyle );
		}

		public void DrawStitchBox( RectangleF rectangle, PaddingF padding )
		{
			// The target check happens inside the DrawBitmap calls below.
			if ( Bitmap == null ) return;

			SizeF sourceSize = Bitmap.Size;

			// Padding is measured the same way in destination and source, so corners are drawn at
			// their source size while edges and centre stretch. For example, a 100 by 40 box with
			// a 20 by 20 bitmap and padding 5 maps source x 5 to 15 onto destination x 5 to 95 for
			// the top edge.
			float left = rectangle.Left;
			float innerLeft = left + padding.Left;
			float right = rectangle.Right;
			float innerRight = right - padding.Right;
			float top = rectangle.Top;
			float innerTop = top + padding.Top;
			float bottom = rectangle.Bottom;
			float innerBottom = bottom - padding.Bottom;

			float sourceInnerLeft = padding.Left;
			float sourceRight = sourceSize.Width;
			float sourceInnerRight = sourceRight - padding.Right;
			float sourceInnerTop = padding.Top;
			float sourceBottom = sourceSize.Height;
			float sourceInnerBottom = sourceBottom - padding.Bottom;

			// Slices go row by row, top to bottom, each row left corner, edge, right corner.
			DrawBitmap( left, top, innerLeft, innerTop, 0f, 0f, sourceInnerLeft, sourceInnerTop );
			DrawBitmap( innerLeft, top, innerRight, innerTop, sourceInnerLeft, 0f, sourceInnerRight, sourceInnerTop );
			DrawBitmap( innerRight, top, right, innerTop, sourceInnerRight, 0f, sourceRight, sourceInnerTop );
			DrawBitmap( left, innerTop, innerLeft, innerBottom, 0f, sourceInnerTop, sourceInnerLeft, sourceInnerBottom );
			DrawBitmap( innerLeft, innerTop, innerRight, innerBottom, sourceInnerLeft, sourceInnerTop, sourceInnerRight, sourceInnerBottom );
			DrawBitmap( innerRight, innerTop, right, innerBottom, sourceInnerRight, sourceInnerTop, sourceRight, sourceInnerBottom );
			DrawBitmap( left, innerBottom, innerLeft, bottom, 0f, sourceInnerBottom, sourceInnerLeft, sourceBottom );
			DrawBitmap( innerLeft, innerBottom, innerRight, bottom, sourceInnerLeft, sourceInnerBottom, sourceInnerRight, sourceBottom );
			DrawBitmap( innerRight, innerBottom, right, bottom, sourceInnerRight, sourceInnerBottom, sourceRight, sourceBottom );
		}
		public void DrawText( RectangleF rectangle )
		{
			if ( Brush == null || Text == null || TextFormat == null ) return;
			// The text is laid out inside rectangle; the default Clip option cuts off anything
			// that overflows it.
			Target.DrawText( Text, TextFormat, rectangle, Brush, DrawTextOptions, MeasuringMethod );
		}

		public void DrawText( float x, float y, float width, float height )
		{
			DrawText( new RectangleF( x, y, width, height ) );
		}

		public void FillRectangle( RectangleF rectangle )
		{
			if ( Brush == null || Target == null ) return;
			Target.FillRectangle( Brush, rectangle );
		}

		public void FillRectangle( float x, float y, float width, float height )
		{
			FillRectangle( new RectangleF( x, y, width, height ) );
		}

		public void FillRoundedRectangle( float radius, RectangleF rectangle )
		{
			if ( Brush == null || Target == null ) return;
			RoundedRectangle roundedRectangle = new RoundedRectangle
			{
				Left = rectangle.Left,
				Top = rectangle.Top,
				Right = rectangle.Right,
				Bottom = rectangle.Bottom,
				RadiusX = radius,
				RadiusY = radius,
			};
			Target.FillRoundedRectangle( Brush, roundedRectangle );
		}

		public TextMetrics MeasureText()
		{
			// Each call creates and disposes its own DirectWrite factory, and measures the current
			// Text and TextFormat without drawing them.
			using ( SlimDX.DirectWrite.Factory factory = new SlimDX.DirectWrite.Factory() )
			using ( TextLayout layout = new TextLayout( factory, Text, TextFormat ) )
			{
				return layout.Metrics;
			}
		}
	}
}
