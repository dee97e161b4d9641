/*
 * Top-level widget that fills the render target. It draws a gradient background, two mirrored wave
 * shapes along the bottom, a header, device icons on the left, a panel for the selected device on
 * the right, and a resize indicator in the bottom-right corner. Devices come from
 * Program.Settings.Devices. The first device is selected at startup and again when the selected
 * one is removed, and an icon click selects that device. Every selection goes through Select,
 * which swaps out the single DevicePanel. OnLayout places the children from the current size on
 * each layout pass.
 */
using System;
using System.Drawing;

using SlimDX;
using SlimDX.Direct2D;
using SlimDX.DirectWrite;

namespace Com.VelneLia.AudioServer.UI
{
    internal class Root : Widget
    {
        private readonly SlimDX.Direct2D.Bitmap bitmapResize;
        private readonly LinearGradientBrush brushBackground;
        private readonly SolidColorBrush brushWave;
        private readonly SolidColorBrush brushText;

        private readonly DeviceIcons deviceIcons;
        private readonly HeaderWidget headerWidget;
        private readonly PathGeometry pathGeometry;
        private readonly TextFormat textFormat;

        /// <summary>
        /// The only child that is replaced. It is disposed on every selection change and is null
        /// while no device is selected.
        /// </summary>
        private DevicePanel devicePanel;

        public Root(RenderTarget target) : base(target)
        {
            try
            {
                IsRoot = true;
                // Takes the target's size so the root covers the whole surface.
                Size = target.Size;

                bitmapResize = ManageBitmap(Properties.Resources.ResizeIndicator);
                BrushBuilder builder = new BrushBuilder();

                // Light grey at the top and bottom edges and white from 20% to 80%, used as a
                // vertical gradient.
                builder.Add(0, Color.FromArgb(224, 224, 224));
                builder.Add(0.2f, Color.FromArgb(255, 255, 255));
                builder.Add(0.8f, Color.FromArgb(255, 255, 255));
                builder.Add(1, Color.FromArgb(224, 224, 224));
                brushBackground = Manage(builder.ToBrush(target));
                brushText = ManageBrush(128, 128, 128);
                textFormat = ManageFormat(14);
                textFormat.TextAlignment = TextAlignment.Center;
                headerWidget = Add(new HeaderWidget(target));
                deviceIcons = Add(new DeviceIcons(target));
                // Icon clicks go through Select, so the icon highlight and the panel always show
                // the same device.
                deviceIcons.UserSelected +=
                    delegate(object o, DeviceEventArgs e)
                        {
                            Select(e.DeviceId);
                        };

                brushWave = ManageBrush(253, 184, 19);
                // Built once against the target's factory and filled twice on every render.
                pathGeometry = Manage(NewPathGeometry(target.Factory));

                // With no devices there is no panel, and OnRenderBackground shows a message
                // instead.
                if (Program.Settings.Devices.Count > 0)
                {
                    Select(Program.Settings.Devices[0].Id);
                }
            }
            catch
            {
                // Releases whatever was managed before the failure, then rethrows.
                Dispose();
                throw;
            }
        }

        private RectangleF HeaderBounds
        {
            get
            {
                return new RectangleF(0, 0, Width, headerWidget.Height);
            }
        }

        /// <summary>
        /// The icons take the left half, from x=50 to 25 px left of center, and y from 113 to 50 px
        /// above the bottom. For 800x600 that is 50..375 by 113..550, and PanelBounds becomes
        /// 425..750 by the same rows.
        /// </summary>
        private RectangleF DeviceIconsBounds
        {
            get { return RectangleF.FromLTRB(50, 113, 0.5f * Width - 25, Height - 50); }
        }

        private RectangleF PanelBounds
        {
            get { return RectangleF.FromLTRB(0.5f * Width + 25, 113, Width - 50, Height - 50); }
        }

        public void AddDevice(string deviceId)
        {
            deviceIcons.AddDevice(deviceId);

            // A panel is created only when none exists, and it shows the first registered device,
            // not necessarily the one just added. This relies on Program.Settings.Devices already
            // holding an entry, since index 0 is read.
            if(null==devicePanel)
            {
                Select(Program.Settings.Devices[0].Id);
            }
        }

        public void RemoveDevice(string deviceId)
        {
            deviceIcons.RemoveDevice(deviceId);

            // The panel is torn down only when it shows the removed device. It leaves the child
            // list before being disposed, so it is never laid out or drawn afterwards.
            if(null!=devicePanel && devicePanel.DeviceId==deviceId)
            {
                Remove(devicePanel);
                SafeDispose(ref devicePanel);

                if(Program.Settings.Devices.Count>0)
                {
                    Select(Program.Settings.Devices[0].Id);
                }
            }
        }

        protected override void OnLayout()
        {
            base.OnLayout();

            headerWidget.Bounds = HeaderBounds;

            deviceIcons.Bounds = DeviceIconsBounds;
            // Hidden when nothing is registered, leaving room for the "No devices" text.
            deviceIcons.IsVisible = Program.Settings.Devices.Count > 0;

            // Null while no device is selected.
            if(null!=devicePanel)
            {
                devicePanel.Bounds = PanelBounds;
            }
        }

        protected override void OnRenderBackground()
        {
            base.OnRenderBackground();

            // A line from (0,0) to the bottom-left corner makes the background gradient vertical
            // over the current height.
            brushBackground.StartPoint = Point.Empty;
            brushBackground.EndPoint = ClientBottomLeft;

            Graphics.Brush = brushBackground;
            Graphics.FillRectangle(ClientBounds);

            // Saved because the wave transforms are stacked onto the current one. Restoring it
            // keeps the later text and bitmap drawing in normal coordinates.
            Matrix3x2 saved = Target.Transform;

            // The path lies at y<=0. Moving its origin to the bottom edge makes the wave rise up
            // to about 93 px above the bottom.
            Target.Transform *= Matrix3x2.Translation(0, Height);
            Target.FillGeometry(pathGeometry,brushWave);

            // Stacked on top of the bottom translation, this flips x and shifts by 2560. Apart
            // from any outer offset, the 1280-wide path reappears mirrored over x from 1280 to
            // 2560.
            Target.Transform *= Matrix3x2.Scale(-1, 1) * Matrix3x2.Translation(2560, 0);
            Target.FillGeometry(pathGeometry, brushWave);

            Target.Transform = saved;

            if (Program.Settings.Devices.Count == 0)
            {
                Graphics.Brush = brushText;
                Graphics.Text = "No devices are registered.";
                Graphics.TextFormat = textFormat;
                Graphics.DrawText(ClientBounds);
            }
            Graphics.Bitmap = bitmapResize;
            // Placed 1 px in from the right and bottom edges, using the bitmap's own size.
            Graphics.DrawBitmap(Width - (bitmapResize.Size.Width + 1), Height - (bitmapResize.Size.Height + 1));
        }

        /// <summary>
        /// Builds one closed, filled wave shape. It starts at the origin, goes up to y=-85, then
        /// follows four Bezier curves across to x=1280 at y=-30. It drops to (1280,0) and closes
        /// back along y=0. Negative y values put the shape above its origin. Any failure is
        /// rethrown as an AudioServerException after the half-built geometry is disposed.
        /// </summary>
        private static PathGeometry NewPathGeometry(SlimDX.Direct2D.Factory factory)
        {
            try
            {
                PathGeometry pathGeometry = new PathGeometry(factory);

                try
                {
                    using (GeometrySink sink = pathGeometry.Open())
                    {
                        sink.BeginFigure(Point.Empty, FigureBegin.Filled);

                        sink.AddLine(new PointF(0, -85));
                        sink.AddBeziers(new[]
                                            {
                                                new BezierSegment
                                                    {
                                                        Point1 = new PointF(57, -90),
                                                        Point2 = new PointF(105, -92),
                                                        Point3 = new PointF(149, -92)
                                                    },
                                                new BezierSegment
                                                    {
                                                        Point1 = new PointF(233, -93),
                                                        Point2 = new PointF(302, -86),
                                                        Point3 = new PointF(386, -80)
                                                    },
                                                new BezierSegment
                                                    {
                                                        Point1 = new PointF(574, -66),
                                                        Point2 = new PointF(757, -12),
                                                        Point3 = new PointF(944, -5)
                                                    },
                                                new BezierSegment
                                                    {
                                                        Point1 = new PointF(1026, -3),
                                                        Point2 = new PointF(1200, -30),
                                                        Point3 = new PointF(1280, -30)
                                                    }
                                            });
                        sink.AddLine(new PointF(1280, 0));

                        sink.EndFigure(FigureEnd.Closed);

                        // The sink must be closed before the geometry is drawn. The using block
                        // then disposes it.
                        sink.Close();
                    }

                    return pathGeometry;
                }
                catch
                {
                    // Disposes the half-built geometry so a failure does not leave it behind.
                    SafeDispose(ref pathGeometry);
                    throw;
                }
            }
            catch (AudioServerException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        /// <summary>
        /// Disposes the current panel first, so only one DevicePanel exists at a time. It then
        /// updates the icon highlight and adds a new panel for the device.
        /// </summary>
        private void Select(string deviceId)
        {
            if(null!=devicePanel)
            {
                Remove(devicePanel);
                SafeDispose(ref devicePanel);
            }

            deviceIcons.Select(deviceId);

            devicePanel=new DevicePanel(Target,deviceId);
            Add(devicePanel);
        }
    }
}
