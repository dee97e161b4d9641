using System.Drawing;
using System.Resources;

namespace Com.VelneLia.AudioServer.Properties
{
    /// <summary>
    /// Defines the pictures embedded in the program, from Resources.resx.
    /// </summary>
    /// 
    internal static class Resources
    {
        #region Fields

        /// <summary>
        /// Defines the manager of the embedded resources.
        /// </summary>
        /// 
        private static readonly ResourceManager resourceManager = new ResourceManager(
            "Com.VelneLia.AudioServer.Properties.Resources", typeof(Resources).Assembly);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ActivityIndicatorBlack picture.
        /// </summary>
        /// 
        internal static Bitmap ActivityIndicatorBlack
        {
            get { return (Bitmap)resourceManager.GetObject("ActivityIndicatorBlack"); }
        }

        /// <summary>
        /// Gets the Identity picture.
        /// </summary>
        /// 
        internal static Bitmap Identity
        {
            get { return (Bitmap)resourceManager.GetObject("Identity"); }
        }

        /// <summary>
        /// Gets the Pause picture.
        /// </summary>
        /// 
        internal static Bitmap Pause
        {
            get { return (Bitmap)resourceManager.GetObject("Pause"); }
        }

        /// <summary>
        /// Gets the ResizeIndicator picture.
        /// </summary>
        /// 
        internal static Bitmap ResizeIndicator
        {
            get { return (Bitmap)resourceManager.GetObject("ResizeIndicator"); }
        }

        /// <summary>
        /// Gets the Resume picture.
        /// </summary>
        /// 
        internal static Bitmap Resume
        {
            get { return (Bitmap)resourceManager.GetObject("Resume"); }
        }

        /// <summary>
        /// Gets the Stop picture.
        /// </summary>
        /// 
        internal static Bitmap Stop
        {
            get { return (Bitmap)resourceManager.GetObject("Stop"); }
        }

        /// <summary>
        /// Gets the Warning picture.
        /// </summary>
        /// 
        internal static Bitmap Warning
        {
            get { return (Bitmap)resourceManager.GetObject("Warning"); }
        }

        #endregion
    }
}
