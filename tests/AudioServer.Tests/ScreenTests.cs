/*
 * Builds the main window's widget tree inside the test process, on a Form that is never shown, and
 * checks it through reflection on private fields. Open writes Settings.xml, swaps in a new
 * Program.Settings and Program.Connections, then makes the Workspace. It relies on the
 * constructor's Reset having emptied the settings folder first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.VelneLia.AudioServer.Data;
using Com.VelneLia.AudioServer.Net;
using Com.VelneLia.AudioServer.UI;
using Xunit;

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>The main window's widgets, on a window of the test's own.</summary>
    public class ScreenTests
    {
        public ScreenTests() => SettingsTests.Reset();

        private static Workspace Open(Form form, string devices)
        {
            // The devices argument is raw Device XML here, unlike Server's space-separated list of
            // IDs.
            File.WriteAllText(Settings.SettingsPath, "<Settings><Manifest Id='m1'>" + Server.Lessons + "</Manifest><Devices>" + devices + "</Devices></Settings>");
            // Each test gets new statics, so no settings or connections from an earlier test carry
            // over.
            typeof(Program).GetProperty("Settings").SetValue(null, new Settings());
            typeof(Program).GetProperty("Connections").SetValue(null, new Connections());
            return new Workspace(form.Handle, new Size(1280, 800));
        }

        /// <summary>
        /// Records where it was touched, in its own coordinates, so the test can tell which widget
        /// received the touch and at what point.
        /// </summary>
        private sealed class Probe : Widget
        {
            public Probe(SlimDX.Direct2D.RenderTarget target, float x, float y, float size) : base(target)
            {
                Location = new PointF(x, y);
                Size = new SizeF(size, size);
                IsTouchEnabled = true;
            }

            public PointF? Touched { get; private set; }

            public override void OnTouchDown(PointF location) => Touched = location;
        }

        [Fact]
        public void Job3_main_window_shows_an_icon_per_device_the_first_ones_panel_and_a_ticking_clock()
        {
            using (var form = new Form())
            using (var workspace = Open(form, "<Device Id='102' /><Device Id='101' />"))
            {
                // The file lists 102 before 101. The icons come out sorted, only the first is
                // selected, and that device is the one shown in the panel.
                var icons = SettingsTests.Field<List<DeviceIcon>>(SettingsTests.Field<DeviceIcons>(workspace.Root, "deviceIcons"), "list");
                Assert.Equal(new[] { "101", "102" }, icons.Select(icon => icon.DeviceId));
                Assert.Equal(new[] { true, false }, icons.Select(icon => SettingsTests.Field<Subject<bool>>(icon, "isSelected").Value));
                Assert.Equal("101", SettingsTests.Field<DevicePanel>(workspace.Root, "devicePanel").DeviceId);

                var repaints = 0;
                workspace.Invalidated += (o, e) => repaints++;
                workspace.Render();
                // Pumps messages for 1.5 s so that the clock's repaints, counted through
                // Invalidated, have time to arrive.
                for (var end = System.DateTime.Now.AddSeconds(1.5); System.DateTime.Now < end;) Application.DoEvents();
                Assert.True(repaints > 0);
            }
        }

        [Fact]
        public void Touch_goes_to_the_deepest_visible_touch_enabled_widget_in_its_own_coordinates()
        {
            using (var form = new Form())
            using (var workspace = Open(form, ""))
            {
                var target = workspace.Root.Target;
                // outer spans 100 to 400 across and 200 to 500 down. inner sits at (50, 50) within
                // it, which is (150, 250) on the screen. A hidden twin of inner and a
                // touch-disabled child covering inner check that neither of them takes the touch.
                var outer = workspace.Root.Add(new Probe(target, 100, 200, 300));
                var inner = outer.Add(new Probe(target, 50, 50, 100));
                outer.Add(new Probe(target, 50, 50, 100) { IsVisible = false });
                inner.Add(new Probe(target, 0, 0, 100) { IsTouchEnabled = false });

                // (160, 270) is (10, 20) in inner. outer stays untouched, so only the deepest
                // widget receives the touch.
                workspace.ProcessTouchDown(new Point(160, 270));
                Assert.Equal((new PointF(10, 20), (PointF?)null), (inner.Touched, outer.Touched));
                // (110, 210) misses inner, so outer receives it at (10, 10).
                workspace.ProcessTouchDown(new Point(110, 210));
                Assert.Equal(new PointF(10, 10), outer.Touched);
            }
        }

        [Fact]
        public void Scroller_keeps_its_percent_within_0_and_1()
        {
            using (var form = new Form())
            using (var workspace = Open(form, ""))
            using (var scroller = new Scroller(workspace.Root.Target))
            {
                // Values out of range are clamped to the nearer bound, not rejected.
                scroller.Percent = 1.5f;
                Assert.Equal(1f, scroller.Percent);
                scroller.Percent = -0.5f;
                Assert.Equal(0f, scroller.Percent);
            }
        }
    }
}
