/*
 * Each test starts the real program with its own settings, drives its window with xdotool clicks
 * and keys, and plays a device with FakeDevice. It then checks the chunks the server sends and the
 * devices saved in Settings.xml. Clicks are aimed by fixed offsets from the window's current
 * geometry, so they depend on the screen layout. Most tests register the device, wait for its
 * first COST poll and answer with a status before they click anything.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>The jobs of shared/JOBS.md, each through AudioServer.exe as a person and a device use it.</summary>
    public class ServerTests
    {
        /// <summary>Clicks a point of the device panel; a negative x counts from the panel's right.</summary>
        private static void ClickPanel(float x, float y, string button = "1")
        {
            // The panel's left edge is 25 px right of the window's middle, and its width is half
            // the window less 75. y starts 113 px down, and a negative y counts up from 163 px
            // above the bottom. For a 1280 × 800 window, x = -189 gives 665 + 565 - 189 = 1041,
            // and y = -28 gives 113 + 637 - 28 = 722.
            var window = Server.Geometry();
            var panelWidth = 0.5f * window.Width - 75;
            Server.Click(0.5f * window.Width + 25 + (x < 0 ? panelWidth + x : x), 113 + (y < 0 ? window.Height - 163 + y : y), button);
        }

        private static void ClickTitle() => ClickPanel(60, 30);
        /// <summary>
        /// x is a quarter of the window less 37, measured from the panel's left edge: 283 for a
        /// 1280 px window.
        /// </summary>
        private static void ClickForget() => ClickPanel(0.25f * Server.Geometry().Width - 37, -28);
        private static void ClickStop() => ClickPanel(-189, 280);
        private static void ClickPause() => ClickPanel(-120, 280);
        private static void ClickResume() => ClickPanel(-52, 280);
        /// <summary>
        /// Lesson lines are 25 px apart, starting at y = 347. button lets the wheel buttons scroll
        /// while pointing at a line.
        /// </summary>
        private static void ClickLesson(int line, string button = "1") => ClickPanel(80, 347 + 25 * line, button);

        [Fact]
        public void Job2_start_without_settings_shows_the_error_then_ends()
        {
            // Passing null writes no Settings.xml, which the program reports in the Initialization
            // Error box.
            using (var server = new Server(null))
            {
                var box = Server.Window("Initialization Error");
                Assert.NotNull(box);
                Server.Xdotool("windowfocus " + box);
                // Return closes the box, after which the process must exit within 10 s.
                Server.Xdotool("key Return");
                Assert.True(server.HasExited);
            }
        }

        [Fact]
        public void Job4_discovery_is_answered()
        {
            using (new Server(""))
            {
                Assert.Equal(IPAddress.Loopback, FakeDevice.Discover());
            }
        }

        [Fact]
        public void Job5_registration_of_new_and_known_devices_and_refusal_of_a_connected_ID()
        {
            using (var server = new Server(""))
            {
                using (var first = new FakeDevice())
                using (var second = new FakeDevice())
                {
                    // New devices register with an empty ID and are given 101 and then 102 through
                    // CORD.
                    Assert.Equal("101", first.Register(""));
                    Assert.Equal("102", second.Register(""));
                }
                using (var known = new FakeDevice())
                {
                    // A known ID is kept without any CORD, and a COST poll follows the
                    // registration.
                    Assert.Equal("150", known.Register("150"));
                    known.Expect("COST");
                    using (var twin = new FakeDevice())
                    {
                        twin.Expect("COID");
                        // A second connection that offers 150 while the first one holds it is
                        // closed, so Read yields null.
                        twin.Send("REID", "150");
                        Assert.Null(twin.Read());
                    }
                }
                // All three IDs are saved, and the refused twin adds none.
                Assert.Equal(new[] { "101", "102", "150" }, server.Devices().OrderBy(id => id));
            }
        }

        [Fact]
        public void Job6_missing_tracks_are_uploaded_then_the_device_is_ready()
        {
            using (new Server("101"))
            using (var device = new FakeDevice())
            {
                // Reporting t2 as missing makes the server send COTR, carrying the track ID and
                // then the stored file's bytes.
                device.Register("101", "t2");
                var upload = device.Expect("COTR");
                Assert.Equal("t2", upload.String());
                // Position is where the string field ended, so the rest of Data is the whole file.
                Assert.Equal(Server.Audio("t2"), upload.Data.Skip(upload.Position));
                device.Send("RESU");
                device.Expect("COST");
            }
        }

        [Fact]
        public void Job7_status_is_polled_every_5_s_and_sooner_when_the_track_ends()
        {
            using (new Server("101"))
            using (var device = new FakeDevice())
            {
                device.Register("101");
                device.Expect("COST");
                var clock = Stopwatch.StartNew();
                device.Stopped();
                device.Expect("COST");
                // While the device is stopped, polls come about 5 s apart. The range leaves slack
                // for scheduling.
                Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 5.8);
                clock.Restart();
                device.Playing();
                device.Expect("COST");
                // After a playing status, the next poll is expected sooner, within 3.3 to 4.6 s.
                Assert.InRange(clock.Elapsed.TotalSeconds, 3.3, 4.6);
                device.Playing("t1", "l9"); // a lesson the server does not know
                ClickPause();
                // Pause still reaches the device while it plays a lesson the server does not know.
                Assert.Equal("COPA", device.Next(() => device.Playing("t1", "l9"))?.Name);
            }
        }

        [Fact]
        public void Job8_touching_a_track_or_a_lesson_plays_it()
        {
            using (new Server("101"))
            using (var device = new FakeDevice())
            {
                device.Register("101");
                device.Expect("COST");
                device.Stopped();
                // Clicking the lesson line at index 2 plays lesson l1 from t2. Next answers each
                // poll as stopped until the COPL arrives.
                ClickLesson(2);
                var play = device.Next(device.Stopped);
                Assert.Equal(("COPL", "l1", "t2"), (play.Name, play.String(), play.String()));
                device.Playing("t2");
                ClickLesson(0);
                play = device.Next(() => device.Playing("t2"));
                Assert.Equal(("COPL", "l1", "t1"), (play.Name, play.String(), play.String()));
                device.Playing();
            }
        }

        [Fact]
        public void Job9_pause_resume_and_stop_each_where_it_applies()
        {
            using (new Server("101"))
            using (var device = new FakeDevice())
            {
                device.Register("101");
                device.Expect("COST");
                device.Playing();
                // Resume while the device is playing sends no command, so the next chunk is a
                // plain COST poll.
                ClickResume();
                device.Expect("COST");
                device.Playing();
                ClickPause();
                Assert.Equal("COPA", device.Next(() => device.Playing())?.Name);
                device.Playing(state: "REPA");
                ClickResume();
                // Resume while the device is paused is also sent as COPA, the same code as pause.
                Assert.Equal("COPA", device.Next(() => device.Playing(state: "REPA"))?.Name);
                device.Playing();
                ClickStop();
                Assert.Equal("COSP", device.Next(() => device.Playing())?.Name);
                device.Stopped();
                // Stop while the device is already stopped sends nothing, so only a poll follows.
                ClickStop();
                device.Expect("COST");
                device.Stopped();
            }
        }

        [Fact]
        public void Job10_change_device_ID_cancel_then_OK()
        {
            using (var server = new Server("101"))
            {
                using (var device = new FakeDevice())
                {
                    device.Register("101");
                    device.Expect("COST");
                    device.Stopped();
                    ClickTitle();
                    Server.Xdotool("windowfocus " + Server.Window("Change Device ID"));
                    // Escape cancels the dialog: no CORD follows, only the next poll.
                    Server.Xdotool("key Escape");
                    device.Expect("COST");
                    device.Stopped();
                    ClickTitle();
                    Server.Xdotool("windowfocus " + Server.Window("Change Device ID"));
                    // ctrl+a selects the old ID, so typing replaces it with 120.
                    Server.Xdotool("key ctrl+a type 120");
                    Server.Xdotool("key Return");
                    var reset = device.Next(device.Stopped);
                    Assert.Equal(("CORD", "120"), (reset.Name, reset.String()));
                    device.Send("RESU");
                    // After the device confirms its new ID, the server closes the connection.
                    Assert.Null(device.Read());
                }
                using (var device = new FakeDevice())
                {
                    // Reconnecting with 120 brings no CORD, so Register returns the ID it offered.
                    Assert.Equal("120", device.Register("120"));
                    device.Expect("COST");
                }
                // The old ID 101 is gone from the saved devices.
                Assert.Equal(new[] { "120" }, server.Devices());
            }
        }

        [Fact]
        public void Job11_forget_a_device_that_is_not_connected()
        {
            using (var server = new Server("101 102"))
            {
                // 101, the first device, is selected at start and isn't connected, so Forget
                // removes it.
                ClickForget();
                Assert.Equal(new[] { "102" }, server.Devices());
            }
        }

        [Fact]
        public void Job12_touching_an_icon_selects_its_device()
        {
            using (var server = new Server("101 102"))
            {
                // The click assumes icons 100 px wide starting at x = 50, with the row's leftover
                // width spread between them. For a 1280 px window the width is 565, five icons fit
                // per row, the gap is 16.25 and the click lands at x = 216.25, on the second icon.
                var width = 0.5f * Server.Geometry().Width - 75;
                var perRow = (int)(width / 100);
                Server.Click(150 + (width - perRow * 100) / (perRow - 1) + 50, 163);
                ClickForget();
                // Forget removing 102 shows that the click selected it.
                Assert.Equal(new[] { "101" }, server.Devices());
            }
        }

        [Fact]
        public void Job13_wheel_and_scroller_move_the_lessons()
        {
            var lessons = string.Concat(Enumerable.Range(1, 15).Select(i => "<TrackList Id='l" + i + "' Name='Lesson " + i + "'><Track Id='t1' /><Track Id='t2' /></TrackList>"));
            // Keeps the Track elements of Lessons and replaces its one lesson with l1 to l15, more
            // lessons than the panel shows at once.
            using (new Server("101", Server.Lessons.Substring(0, Server.Lessons.IndexOf("<TrackList")) + lessons))
            using (var device = new FakeDevice())
            {
                device.Register("101");
                device.Expect("COST");
                device.Stopped();
                ClickPanel(-30, 345);
                Server.Xdotool("mousedown 1 mousemove_relative 0 600 mouseup 1");
                ClickPanel(80, -32);
                var play = device.Next(device.Stopped);
                Assert.Equal(("COPL", "l15", "t2"), (play.Name, play.String(), play.String()));
                device.Stopped();
                ClickLesson(1, "--repeat 12 --delay 50 4");
                ClickLesson(1);
                play = device.Next(device.Stopped);
                Assert.Equal(("COPL", "l1", "t1"), (play.Name, play.String(), play.String()));
                device.Stopped();
                ClickLesson(1, "5");
                ClickLesson(1);
                play = device.Next(device.Stopped);
                Assert.NotEqual("l1", play.String());
                device.Stopped();
            }
        }

        [Fact]
        public void Job14_a_device_that_leaves_is_not_connected()
        {
            using (var server = new Server("101"))
            {
                using (var device = new FakeDevice())
                {
                    device.Register("101");
                    device.Expect("COST");
                    device.Stopped();
                    // Forget leaves a device in place while it is connected.
                    ClickForget();
                    Assert.Equal(new[] { "101" }, server.Devices());
                }
                // After the device disconnects, the pause gives the server time before Forget
                // removes the device.
                Thread.Sleep(1500);
                ClickForget();
                Assert.Empty(server.Devices());
            }
        }
    }
}
