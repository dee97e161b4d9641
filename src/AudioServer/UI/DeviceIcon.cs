using System;
using System.Drawing;
using Com.VelneLia.AudioServer.Data;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines the icon of a registered device, marked while the device is
    /// selected; touching it selects the device.
    /// </summary>
    /// 
    internal sealed class DeviceIcon : Widget
    {
        #region Fields

        /// <summary>
        /// Defines the brushes of the device's body, its screen, the selection
        /// mark and the name.
        /// </summary>
        /// 
        private readonly SolidColorBrush brushBody, brushScreen, brushSelection, brushText;

        /// <summary>
        /// Defines whether the device is selected.
        /// </summary>
        /// 
        private readonly Subject<bool> isSelected;

        /// <summary>
        /// Defines the format of the name.
        /// </summary>
        /// 
        private readonly TextFormat textFormat;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the icon of the specified device.
        /// </summary>
        /// 
        /// <param name="target">
        /// The target for the rendering operations.
        /// </param>
        /// 
        /// <param name="deviceId">
        /// The ID of the device.
        /// </param>
        /// 
        public DeviceIcon(RenderTarget target, string deviceId) : base(target)
        {
            try
            {
                if (deviceId == null)
                {
                    throw new ArgumentNullException("deviceId");
                }

                if (!Device.IsValidId(deviceId))
                {
                    throw new AudioServerException(string.Empty +
                        "The specified device ID '" + deviceId + "' is invalid.");
                }

                this.DeviceId = deviceId;
                this.IsTouchEnabled = true;
                this.Size = new SizeF(100f, 110f);
                this.isSelected = new Subject<bool>(false, this.Invalidator);
                this.brushBody = this.ManageBrush(64, 64, 64);
                this.brushScreen = this.ManageBrush(175, 208, 194);
                this.brushSelection = this.ManageBrush(0, 82, 156);
                this.brushText = this.ManageBrush(32, 32, 32);
                this.textFormat = this.ManageFormat(16f);
                this.textFormat.TextAlignment = TextAlignment.Center;
                this.textFormat.ParagraphAlignment = ParagraphAlignment.Center;
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the user touches the icon.
        /// </summary>
        /// 
        public event EventHandler<DeviceEventArgs> UserSelected;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ID of the device.
        /// </summary>
        /// 
        public string DeviceId { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the <see cref="UserSelected"/> event.
        /// </summary>
        /// 
        /// <param name="location">
        /// The location of the touch in client coordinates.
        /// </param>
        /// 
        public override void OnTouchDown(PointF location)
        {
            base.OnTouchDown(location);
            Program.Dispatch(this.UserSelected, this, new DeviceEventArgs(this.DeviceId));
        }

        /// <summary>
        /// Marks the icon as selected, or not.
        /// </summary>
        /// 
        public void Select(bool selected)
        {
            this.isSelected.Value = selected;
        }

        /// <summary>
        /// Draws the device, its name and the selection mark.
        /// </summary>
        /// 
        protected override void OnRender()
        {
            base.OnRender();

            if (this.isSelected.Value)
            {
                this.Graphics.Brush = this.brushSelection;
                this.Graphics.Brush.Opacity = 0.15f;
                this.Graphics.FillRoundedRectangle(8f, this.ClientBounds);
                this.Graphics.Brush.Opacity = 1f;
                this.Graphics.StrokeWidth = 2f;
                this.Graphics.DrawRoundedRectangle(8f, RectangleF.Inflate(this.ClientBounds, -1f, -1f));
            }

            this.Graphics.Brush = this.brushBody;
            this.Graphics.FillRoundedRectangle(6f, new RectangleF(30f, 8f, 40f, 66f));
            this.Graphics.Brush = this.brushScreen;
            this.Graphics.FillRectangle(35f, 14f, 30f, 40f);

            this.Graphics.Brush = this.brushText;
            this.Graphics.Text = "Device " + this.DeviceId;
            this.Graphics.TextFormat = this.textFormat;
            this.Graphics.DrawText(0f, 78f, this.Width, 28f);
        }

        #endregion
    }
}
