namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines the widths of the four edges of a rectangle, in floating point.
    /// </summary>
    /// 
    internal struct PaddingF
    {
        #region Properties

        /// <summary>
        /// Gets or sets the width of the left edge.
        /// </summary>
        /// 
        public float Left { get; set; }

        /// <summary>
        /// Gets or sets the height of the top edge.
        /// </summary>
        /// 
        public float Top { get; set; }

        /// <summary>
        /// Gets or sets the width of the right edge.
        /// </summary>
        /// 
        public float Right { get; set; }

        /// <summary>
        /// Gets or sets the height of the bottom edge.
        /// </summary>
        /// 
        public float Bottom { get; set; }

        #endregion
    }
}
