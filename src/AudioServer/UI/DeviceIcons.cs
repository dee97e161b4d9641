/*
 * Shows one DeviceIcon per device id, filled from the saved device settings and kept current
 * through AddDevice and RemoveDevice. Icons are held in a map by id for lookup and in a list kept
 * in ordinal id order for layout. Each icon's selection is forwarded as this widget's UserSelected
 * event, and Select highlights the matching icon while clearing all others.
 */
namespace Com.VelneLia.AudioServer.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using SlimDX.Direct2D;
    using Data;

    internal sealed class DeviceIcons : Widget
    {
        private readonly Devices devices;
        private readonly Dictionary<string, DeviceIcon> map;
        private readonly List<DeviceIcon> list;

        public event EventHandler<DeviceEventArgs> UserSelected;

        public DeviceIcons(RenderTarget target) : base(target)
        {
            try
            {
                this.map = new Dictionary<string, DeviceIcon>();
                this.list = new List<DeviceIcon>();
                this.devices = Program.Settings.Devices;
                this.devices.ForEach(device => this.AddDevice(device.Id));
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The list is re-sorted after every add, so layout order follows ordinal id order; for
        /// example, "101" comes before "99".
        /// </summary>
        public void AddDevice(string deviceId)
        {
            if (deviceId == null) { throw new ArgumentNullException("deviceId"); }
            if (!Device.IsValidId(deviceId)) { throw new AudioServerException(string.Empty + "The specified device ID '" + deviceId + "' is invalid."); }
            var deviceIcon = new DeviceIcon(this.Target, deviceId);
            deviceIcon.UserSelected += this.DeviceIcon_UserSelected;
            this.map[deviceId] = deviceIcon;
            this.list.Add(deviceIcon);
            this.list.Sort((a, b) => string.CompareOrdinal(a.DeviceId, b.DeviceId));
            this.Add(deviceIcon);
        }

        /// <summary>
        /// Unknown ids throw rather than being ignored; a known icon is unsubscribed and removed
        /// from the map, the list and the widget.
        /// </summary>
        public void RemoveDevice(string deviceId)
        {
            if (deviceId == null) { throw new ArgumentNullException("deviceId"); }
            if (!Device.IsValidId(deviceId)) { throw new AudioServerException(string.Empty + "The specified device ID '" + deviceId + "' is invalid."); }
            DeviceIcon deviceIcon;
            if (!this.map.TryGetValue(deviceId, out deviceIcon)) { throw new AudioServerException(string.Empty + "The specified device ID '" + deviceId + "' was not found."); }
            deviceIcon.UserSelected -= this.DeviceIcon_UserSelected;
            this.map.Remove(deviceId);
            this.list.Remove(deviceIcon);
            this.Remove(deviceIcon);
        }

        /// <summary>
        /// An id that matches no icon leaves every icon deselected.
        /// </summary>
        public void Select(string deviceId)
        {
            if (deviceId == null) { throw new ArgumentNullException("deviceId"); }
            if (!Device.IsValidId(deviceId)) { throw new AudioServerException(string.Empty + "The specified device ID '" + deviceId + "' is invalid."); }
            this.list.ForEach(deviceIcon => deviceIcon.Select(deviceIcon.DeviceId == deviceId));
        }

        /// <summary>
        /// Lays icons out in rows of 100-pixel cells, rows 120 pixels apart, spreading the leftover
        /// width evenly between columns. Example: at width 430, four icons fit per row and the 30
        /// spare pixels give 10 between each, so columns start at 0, 110, 220 and 330.
        /// </summary>
        protected override void OnLayout()
        {
            base.OnLayout();
            var location = PointF.Empty;
            var devicesPerRow = (int)Math.Floor(this.Width / 100f);
            var spacing = 0f;
            spacing += this.Width;
            spacing -= devicesPerRow * 100f;
            spacing /= devicesPerRow - 1;
            var column = 0;
            this.list.ForEach(deviceIcon =>
            {
                deviceIcon.Location = location;
                if (++column == devicesPerRow)
                {
                    column = 0;
                    location.X = 0f;
                    location.Y += 120f;
                }
                else
                {
                    location.X += 100f;
                    location.X += spacing;
                }
            });
        }

        private void DeviceIcon_UserSelected(object sender, DeviceEventArgs args)
        {
            Program.Dispatch(this.UserSelected, sender, args);
        }
    }
}
