/*
 * Collects gradient stops and turns them into a Direct2D linear gradient brush for a given render
 * target. The defaults are standard RGB gamma, clamp extend mode, opacity 1, an identity transform
 * and a gradient line from (0,0) to (1,1). Callers move the brush's start and end points later.
 * Each ToBrush call builds a new brush from a copy of the current stops, so one builder can be
 * used more than once.
 */
using System.Collections.Generic;
using System.Drawing;

using SlimDX;
using SlimDX.Direct2D;

namespace Com.VelneLia.AudioServer.UI
{
    internal class BrushBuilder
    {
        private readonly List<GradientStop> stopList = new List<GradientStop>();
        private readonly BrushProperties brushProperties;
        private readonly LinearGradientBrushProperties linearGradientBrushProperties;

        public BrushBuilder()
        {
            Gamma = Gamma.StandardRgb;
            ExtendMode = ExtendMode.Clamp;

            brushProperties.Opacity = 1;
            brushProperties.Transform = Matrix3x2.Identity;

            linearGradientBrushProperties.StartPoint = PointF.Empty;
            linearGradientBrushProperties.EndPoint = new PointF(1, 1);
        }

        #region Properties

        public ExtendMode ExtendMode { get; set; }

        public Gamma Gamma { get; set; }

        #endregion

        public void Add(float position, Color4 color)
        {
            stopList.Add(new GradientStop {Color = color, Position = position});
        }

        /// <summary>
        /// Color.FromArgb gives full opacity and throws for components outside 0 to 255.
        /// </summary>
        public void Add(float position, int red, int green, int blue)
        {
            Add(position, Color.FromArgb(red, green, blue));
        }

        public LinearGradientBrush ToBrush(RenderTarget target)
        {
            if(null==target)
            {
                throw new System.ArgumentNullException("target");
            }

            // Copied into an array so the stop collection is built from the stops as they are at
            // this moment.
            GradientStop[] stops = stopList.ToArray();

            try
            {
                // The stop collection is disposed once the brush has been created. The returned
                // brush belongs to the caller.
                using (GradientStopCollection stopCollection = new GradientStopCollection(target, stops, Gamma, ExtendMode))
                {
                    return new LinearGradientBrush(target, stopCollection, linearGradientBrushProperties,brushProperties);
                }
            }
            catch(System.Exception e)
            {
                // Direct2D failures surface as AudioServerException.
                throw new AudioServerException(e.Message,e);
            }
        }
    }
}
