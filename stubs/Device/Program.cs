// Stand-in for the clinic's handheld audio player: NOT the real device, only a
// small console program that plays its part for the Audio Server, written from
// shared/PROTOCOL.md. It finds the server (UDP CODI/REDI on port 50177),
// connects over TCP to port 50177 and answers each command from its own state:
// the ID and the tracks it stores in its folder, battery and volume levels given
// on the command line, and a clock for the playback position (no sound).
//
// Usage: mono Device.exe [host] [folder] [battery] [volume]
//   host     the server's address (default 127.0.0.1)
//   folder   where the ID (id.txt) and tracks (tracks/<id><ext>) live (default ./device)
//   battery  battery level in % (default 80)
//   volume   volume level in % (default 60)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    internal static class Program
    {
        private const int Port = 50177;
        private const int BytesPerSecond = 16000;

        private static string folder;
        private static int battery = 80, volume = 60;

        // What the last manifest said: track ID -> extension, track list ID -> track IDs.
        private static readonly Dictionary<string, string> extensions = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<string>> lists = new Dictionary<string, List<string>>();

        // Playback: stopped when trackId is null; elapsed = banked + (running ? clock : 0).
        private static string trackId, listId;
        private static long durationMs, bankedMs;
        private static readonly Stopwatch clock = new Stopwatch();

        private static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            folder = Path.GetFullPath(args.Length > 1 ? args[1] : "device");
            if ((args.Length > 2 && !int.TryParse(args[2], out battery)) ||
                (args.Length > 3 && !int.TryParse(args[3], out volume)) ||
                args.Length > 4 || battery < 0 || battery > 100 || volume < 0 || volume > 100)
            {
                Console.Error.WriteLine("usage: Device.exe [host] [folder] [battery 0-100] [volume 0-100]");
                return 2;
            }
            Directory.CreateDirectory(Path.Combine(folder, "tracks"));
            Say("device stand-in: folder " + folder + ", ID '" + ReadId() + "', battery " + battery + "%, volume " + volume + "%");
            while (true)
            {
                try
                {
                    IPAddress server = Discover(host);
                    using (var client = new TcpClient(server.AddressFamily))
                    {
                        client.NoDelay = true;
                        client.Connect(server, Port);
                        Say("connected to " + server + ":" + Port);
                        Serve(client.GetStream());
                    }
                }
                catch (Exception e)
                {
                    Say("connection lost: " + e.GetType().Name + ": " + e.Message);
                }
                Say("starting again in 3 s");
                Thread.Sleep(3000);
            }
        }

        private static void Say(string line) { Console.WriteLine(line); }

        // Finding the server: CODI to host:50177 until a REDI comes back; its sender is the server.
        private static IPAddress Discover(string host)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            var target = new IPEndPoint(address, Port);
            Say("looking for the server: CODI to " + target + " (UDP), every second");
            using (var udp = new UdpClient(AddressFamily.InterNetwork))
            {
                udp.EnableBroadcast = true;
                udp.Client.ReceiveTimeout = 1000;
                byte[] codi = Chunk("CODI", new byte[0]);
                while (true)
                {
                    udp.Send(codi, codi.Length, target);
                    DateTime until = DateTime.UtcNow.AddSeconds(1);
                    while (DateTime.UtcNow < until)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] data;
                        try { data = udp.Receive(ref from); }
                        catch (SocketException) { break; } // timeout, or "port unreachable" on loopback
                        if (data.Length >= 8 && Encoding.ASCII.GetString(data, 0, 4) == "REDI")
                        {
                            Say("REDI from " + from.Address);
                            return from.Address;
                        }
                    }
                    Thread.Sleep(Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds));
                }
            }
        }

        // One connection: read a chunk, answer it, until the server closes.
        private static void Serve(Stream stream)
        {
            while (true)
            {
                byte[] header = ReadFully(stream, 8);
                if (header == null) { Say("the server closed the connection"); return; }
                string name = Encoding.ASCII.GetString(header, 0, 4);
                int length = (header[4] << 24) | (header[5] << 16) | (header[6] << 8) | header[7];
                if (length < 0) { Say("<- " + name + " with bad length " + length + "; closing"); return; }
                byte[] data = ReadFully(stream, length);
                if (data == null) { Say("the server closed the connection in the middle of " + name); return; }
                byte[] answer;
                try { answer = Answer(name, new Payload(data)); }
                catch (FormatException e) { Say("<- " + name + ": malformed (" + e.Message + "); closing"); return; }
                if (answer == null) { Say("<- " + name + ": unknown command; closing"); return; }
                stream.Write(answer, 0, answer.Length);
                stream.Flush();
            }
        }

        private static byte[] ReadFully(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0) return null;
                done += n;
            }
            return buffer;
        }

        private static byte[] Answer(string name, Payload p)
        {
            switch (name)
            {
                case "COID":
                    Say("<- COID");
                    string id = ReadId();
                    Say("-> REID '" + id + "'");
                    return Chunk("REID", Str(id));
                case "CORD":
                    string newId = p.Str();
                    Say("<- CORD " + newId);
                    File.WriteAllText(Path.Combine(folder, "id.txt"), newId);
                    return Resu();
                case "COMA":
                    return Manifest(p);
                case "COTR":
                    string track = p.Str();
                    byte[] bytes = p.Rest();
                    Say("<- COTR " + track + " (" + bytes.Length + " bytes)");
                    File.WriteAllBytes(TrackPath(track), bytes);
                    return Resu();
                case "COST":
                    Say("<- COST");
                    return Status();
                case "COPL":
                    string list = p.Str(), play = p.Str();
                    Say("<- COPL list " + list + " track " + play);
                    string path = TrackPath(play);
                    trackId = play; listId = list; bankedMs = 0;
                    durationMs = File.Exists(path) ? new FileInfo(path).Length * 1000 / BytesPerSecond : 0;
                    clock.Restart();
                    if (!File.Exists(path)) Say("   (no file for track " + play + ": nothing to play)");
                    return Status();
                case "COPA":
                    Say("<- COPA");
                    Update();
                    if (trackId != null && clock.IsRunning) { bankedMs += clock.ElapsedMilliseconds; clock.Reset(); }
                    else if (trackId != null) clock.Restart();
                    return Status();
                case "COSP":
                    Say("<- COSP");
                    Stop();
                    return Status();
                default:
                    return null;
            }
        }

        private static byte[] Manifest(Payload p)
        {
            string manifestId = p.Str();
            extensions.Clear();
            lists.Clear();
            int tracks = p.Int();
            for (int i = 0; i < tracks; i++)
            {
                string id = p.Str();
                p.Str(); // name
                extensions[id] = p.Str();
            }
            int count = p.Int();
            for (int i = 0; i < count; i++)
            {
                string id = p.Str();
                p.Str(); // name
                int n = p.Int();
                var ids = new List<string>();
                for (int j = 0; j < n; j++) ids.Add(p.Str());
                lists[id] = ids;
            }
            Say("<- COMA manifest " + manifestId + ": " + tracks + " track(s), " + count + " track list(s)");
            var missing = extensions.Keys.Where(id => !File.Exists(TrackPath(id))).ToList();
            if (missing.Count == 0) return Resu();
            Say("-> REMI " + missing.Count + " missing: " + string.Join(" ", missing));
            var data = new MemoryStream();
            data.Write(Int(missing.Count), 0, 4);
            foreach (string id in missing) { byte[] s = Str(id); data.Write(s, 0, s.Length); }
            return Chunk("REMI", data.ToArray());
        }

        private static byte[] Resu()
        {
            Say("-> RESU");
            return Chunk("RESU", new byte[0]);
        }

        private static void Stop()
        {
            trackId = listId = null;
            bankedMs = durationMs = 0;
            clock.Reset();
        }

        private static long Elapsed() { return bankedMs + (clock.IsRunning ? clock.ElapsedMilliseconds : 0); }

        // A track that has reached its end is stopped.
        private static void Update()
        {
            if (trackId != null && Elapsed() >= durationMs) Stop();
        }

        private static byte[] Status()
        {
            Update();
            if (trackId == null)
            {
                Say("-> REST " + battery + "% " + volume + "%");
                return Chunk("REST", Int(battery).Concat(Int(volume)).ToArray());
            }
            string name = clock.IsRunning ? "REPL" : "REPA";
            long elapsed = Math.Min(Elapsed(), durationMs);
            Say("-> " + name + " " + battery + "% " + volume + "% " + elapsed + "/" + durationMs + " ms track " + trackId + " list " + listId);
            return Chunk(name, Int(battery).Concat(Int(volume)).Concat(Int((int)elapsed)).Concat(Int((int)durationMs))
                .Concat(Str(trackId)).Concat(Str(listId)).ToArray());
        }

        private static string ReadId()
        {
            string path = Path.Combine(folder, "id.txt");
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }

        private static string TrackPath(string id)
        {
            string ext;
            if (!extensions.TryGetValue(id, out ext)) ext = string.Empty;
            string file = new string((id + ext).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(folder, "tracks", file);
        }

        // Wire format: chunk = 4 ASCII characters, big-endian 32-bit length, data.
        private static byte[] Chunk(string name, byte[] data)
        {
            return Encoding.ASCII.GetBytes(name).Concat(Int(data.Length)).Concat(data).ToArray();
        }

        private static byte[] Int(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] Str(string value)
        {
            return Encoding.ASCII.GetBytes(value).Concat(new byte[] { 0 }).ToArray();
        }

        // Reads the integers and NUL-terminated strings of a chunk's data.
        private sealed class Payload
        {
            private readonly byte[] data;
            private int at;

            public Payload(byte[] data) { this.data = data; }

            public int Int()
            {
                if (at + 4 > data.Length) throw new FormatException("data ends inside an integer");
                int value = (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
                at += 4;
                return value;
            }

            public string Str()
            {
                int end = Array.IndexOf(data, (byte)0, at);
                if (end < 0) throw new FormatException("data ends inside a string");
                string value = Encoding.ASCII.GetString(data, at, end - at);
                at = end + 1;
                return value;
            }

            public byte[] Rest()
            {
                byte[] rest = new byte[data.Length - at];
                Array.Copy(data, at, rest, 0, rest.Length);
                at = data.Length;
                return rest;
            }
        }
    }
}
