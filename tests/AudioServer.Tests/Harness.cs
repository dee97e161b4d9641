/*
 * Runs the real program for the end-to-end tests and plays the device's side of its network
 * protocol. Server writes a settings folder under a fresh temporary home, points the child process
 * at it through XDG_CONFIG_HOME, starts AudioServer.exe under mono and deletes the folder on
 * Dispose. Its static helpers find, measure and click the window through the xdotool command.
 * FakeDevice finds the server by UDP discovery, then holds one TCP connection on port 50177 and
 * reads and writes Wire chunks on it. Create the Server first, because FakeDevice's constructor
 * fails its assertion when nothing answers discovery within 40 s.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>AudioServer.exe started under Mono with a settings folder of its own.</summary>
    internal sealed class Server : IDisposable
    {
        /// <summary>
        /// Two tracks and one lesson that plays them in order. Tests that need other lessons keep
        /// the Track elements and replace the TrackList part.
        /// </summary>
        public const string Lessons =
            "<Track Id='t1' Extension='.mp3' Name='Warm Up' /><Track Id='t2' Extension='.mp3' Name='Cool Down' />" +
            "<TrackList Id='l1' Name='Lesson 1'><Track Id='t1' /><Track Id='t2' /></TrackList>";

        private readonly Process process;

        /// <summary>
        /// devices is a space-separated list of IDs, and each becomes a Device element: "101 102"
        /// gives two, "" gives an empty Devices element, and null writes no Settings.xml at all.
        /// The two track files are written in every case.
        /// </summary>
        public Server(string devices, string lessons = Lessons, params string[] args)
        {
            // The GUID in "N" form makes the folder unique to each server, so tests never see each
            // other's settings.
            Home = Path.Combine(Path.GetTempPath(), "audioserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Tracks"));
            if (devices != null)
            {
                File.WriteAllText(SettingsPath, "<Settings><Manifest Id='m1'>" + lessons + "</Manifest><Devices>" +
                    string.Concat(devices.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(id => "<Device Id='" + id + "' />")) +
                    "</Devices></Settings>");
            }
            foreach (var track in new[] { "t1", "t2" }) File.WriteAllBytes(Path.Combine(Folder, "Tracks", track + ".mp3"), Audio(track));
            // The executable is looked for beside the test assembly and its path is quoted. The
            // args follow unquoted, joined by spaces.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AudioServer.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Home;
            process = Process.Start(info);
        }

        public string Home { get; }
        public string Folder => Path.Combine(Home, @"Contoso Care\Northwind Clinic\Audio Server");
        public string SettingsPath => Path.Combine(Folder, "Settings.xml");
        /// <summary>
        /// Blocks for up to 10 s and is false if the process is still running by then.
        /// </summary>
        public bool HasExited => process.WaitForExit(10000);

        /// <summary>The bytes of a track's stored audio file.</summary>
        public static byte[] Audio(string trackId) => Enumerable.Range(0, 70000).Select(i => (byte)(i * trackId[1])).ToArray();

        /// <summary>The IDs of the devices in Settings.xml.</summary>
        public string[] Devices()
        {
            var document = new System.Xml.XmlDocument();
            document.LoadXml(File.ReadAllText(SettingsPath));
            // Reads the file afresh on each call, so it shows what the server has saved by then,
            // in file order.
            return document.SelectNodes("Settings/Devices/Device").Cast<System.Xml.XmlElement>().Select(e => e.GetAttribute("Id")).ToArray();
        }

        /// <summary>Waits until the window with the specified title is shown; its id, or null.</summary>
        public static string Window(string title, int seconds = 30)
        {
            // Polls every 250 ms until the deadline. The title is anchored with ^ and $ so that
            // only an exact title matches, and the first ID printed wins.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            {
                var id = Xdotool("search --onlyvisible --name \"^" + title + "$\"").Split('\n')[0].Trim();
                if (id.Length > 0) return id;
            }
            return null;
        }

        /// <summary>Clicks at the specified point of the main window's client area (button 1; 4 and 5 turn the wheel, "--repeat N 4" N times).</summary>
        public static void Click(float x, float y, string button = "1")
        {
            Thread.Sleep(1200); // as a person would: after the screen shows what the last answer changed
            var window = Geometry();
            // The window-relative coordinates are truncated to whole pixels and offset by the
            // window's screen position. button is pasted after "click", so extra xdotool options
            // such as "--repeat 12 --delay 50 4" pass straight through.
            Xdotool("mousemove " + (window.X + (int)x) + " " + (window.Y + (int)y) + " click " + button);
            Thread.Sleep(300);
        }

        /// <summary>The main window's place and size.</summary>
        public static Rectangle Geometry()
        {
            // Finds the main window by its title on each call, waiting up to 30 s, so a window
            // that has moved or been resized is still hit.
            var geometry = Xdotool("getwindowgeometry --shell " + Window("Cardiac Rehab - Audio Server")).Split('\n');
            // The --shell output has one KEY=value line per value, and a missing key makes First
            // throw.
            int Value(string key) => int.Parse(geometry.First(l => l.StartsWith(key + "=")).Substring(key.Length + 1));
            return new Rectangle(Value("X"), Value("Y"), Value("WIDTH"), Value("HEIGHT"));
        }

        public static string Xdotool(string arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var xdotool = Process.Start(info))
            {
                // Standard output is read to its end before waiting, so a full pipe can't keep
                // xdotool from exiting.
                var output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            // The process is waited for before its folder is deleted, so no file in the folder is
            // still in use.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            Directory.Delete(Home, true);
        }
    }

    /// <summary>The test's side of a device: it finds the server and speaks shared/PROTOCOL.md.</summary>
    internal sealed class FakeDevice : IDisposable
    {
        private readonly TcpClient client = new TcpClient();

        public FakeDevice()
        {
            // Assert.NotNull fails the test here if no REDI came back within 40 s.
            var server = Discover();
            Assert.NotNull(server);
            client.Connect(server, 50177);
            Stream = client.GetStream();
            // A read that waits longer than 15 s throws instead of hanging the test.
            Stream.ReadTimeout = 15000;
        }

        public NetworkStream Stream { get; }

        /// <summary>Sends CODI on UDP 50177 of this machine until REDI comes back; the address it came from.</summary>
        public static IPAddress Discover()
        {
            using (var udp = new UdpClient())
            {
                // The 500 ms receive timeout turns an unanswered CODI into a SocketException,
                // after which the loop waits 250 ms and sends again.
                udp.Client.ReceiveTimeout = 500;
                var request = Wire.Chunk("CODI");
                for (var end = DateTime.Now.AddSeconds(40); DateTime.Now < end;)
                {
                    udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 50177));
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var answer = udp.Receive(ref from);
                        // An answer that isn't exactly the REDI chunk fails the test rather than
                        // being skipped.
                        Assert.Equal(Wire.Chunk("REDI"), answer);
                        return from.Address;
                    }
                    catch (SocketException) { Thread.Sleep(250); }
                }
                return null;
            }
        }

        public Wire.Reader Read() => Wire.Read(Stream);

        public Wire.Reader Expect(string name)
        {
            var chunk = Read();
            // The null-conditional makes a null chunk fail as a mismatch against the name instead
            // of throwing.
            Assert.Equal(name, chunk?.Name);
            return chunk;
        }

        public void Send(string name, params object[] fields)
        {
            var chunk = Wire.Chunk(name, fields);
            Stream.Write(chunk, 0, chunk.Length);
        }

        /// <summary>Answers COID with the specified ID (empty for a new device), CORD and COMA; the device's ID.</summary>
        public string Register(string id, params string[] missing)
        {
            Expect("COID");
            Send("REID", id);
            // When the server answers with CORD, its string field replaces id and RESU
            // acknowledges it. Otherwise the next chunk must already be COMA.
            var next = Read();
            if (next.Name == "CORD")
            {
                id = next.String();
                Send("RESU");
                next = Read();
            }
            Assert.Equal("COMA", next.Name);
            // RESU means no track is missing. Otherwise REMI carries the count and then each track
            // ID, so a missing "t2" sends 1, "t2".
            if (missing.Length == 0) Send("RESU");
            else Send("REMI", new object[] { missing.Length }.Concat(missing).ToArray());
            return id;
        }

        /// <summary>Answers status polls with the specified status until another command comes (for 12 s at most); that command.</summary>
        public Wire.Reader Next(Action answer)
        {
            // answer runs in the loop's step, so it is sent only after each COST that is read,
            // never before the first read. A null read also ends the loop and is returned.
            for (var end = DateTime.Now.AddSeconds(12); DateTime.Now < end; answer())
            {
                var chunk = Read();
                if (chunk?.Name != "COST") return chunk;
            }
            return null;
        }

        /// <summary>
        /// The numeric fields are fixed values. The tests vary only Playing's track, lesson and
        /// state code (REPL or REPA).
        /// </summary>
        public void Stopped() => Send("REST", 80, 60);
        public void Playing(string track = "t1", string list = "l1", string state = "REPL") => Send(state, 80, 60, 1000, 4375, track, list);

        public void Dispose() => client.Close();
    }
}
