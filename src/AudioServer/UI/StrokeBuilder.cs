/*
 * Keeps Direct2D stroke settings with round caps and bevel joins, lets callers change only the
 * dash style, and builds a new StrokeStyle from them on each ToStroke call.
 */
using System;
using SlimDX.Direct2D;

namespace Com.VelneLia.AudioServer.UI
{
	//---------------------------------------------------------------------
	//	class StrokeBuilder
	//---------------------------------------------------------------------

	internal class StrokeBuilder
	{
		/// <summary>
		/// Only DashStyle can be changed after construction; the other values stay fixed for every
		/// stroke this builder makes.
		/// </summary>
		private StrokeStyleProperties strokeStyleProperties = new StrokeStyleProperties
		{
			DashCap = CapStyle.Round,
			DashOffset = 0f,
			DashStyle = DashStyle.Solid,
			EndCap = CapStyle.Round,
			LineJoin = LineJoin.Bevel,
			MiterLimit = 0f,
			StartCap = CapStyle.Round,
		};

		// Properties

		public DashStyle DashStyle { set { this.strokeStyleProperties.DashStyle = value; } }

		// Methods

		public StrokeStyle ToStroke( RenderTarget target )
		{
			if ( target == null ) throw new ArgumentNullException( "target" );
			// The stroke is made from the target's own factory, because Direct2D resources must
			// come from the same factory as the target that draws them.
			return ToStroke( target.Factory );
		}

		public StrokeStyle ToStroke( Factory factory )
		{
			if ( factory == null ) throw new ArgumentNullException( "factory" );
			try
			{
				return new StrokeStyle( factory, this.strokeStyleProperties );
			}
			catch ( Exception e )
			{
				// Any failure while creating the stroke is wrapped so callers see
				// AudioServerException.
				throw new AudioServerException( e.Message, e );
			}
		}
	}
}
