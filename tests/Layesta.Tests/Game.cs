// Runs the game through the example host in its own process (a fresh start each time, as a player
// starts the app), with its own home folder, and gives back what it printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Layesta.Tests
{
    /// <summary>
    /// Each instance owns one home folder, deleted on Dispose. All runs of that instance share the
    /// folder and the Env entries, so files written by one run are seen by the next.
    /// </summary>
    public class Game : IDisposable
    {
        /// <summary>
        /// The Guid gives each instance its own folder under the temp path, so tests running at the
        /// same time do not share files.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "layesta-test-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        public string Levels => Path.Combine(Home, "sdcard", "Layesta", "Lanotalium");
        /// <summary>
        /// Read when accessed, not cached. It throws if the game has not written error_log.txt yet.
        /// </summary>
        public string ErrorLog => File.ReadAllText(Path.Combine(Home, "sdcard", "Layesta", "error_log.txt"));
        public static string Bin => AppContext.BaseDirectory;

        public Game()
        {
            // The levels folder and its parents exist before any run, so tests can write levels
            // into it or list it straight away.
            Directory.CreateDirectory(Levels);
            // LAYESTA_HOME tells the game to keep its files under this folder.
            Env["LAYESTA_HOME"] = Home;
        }

        /// <summary>Runs the input lines in a new game process and returns its output.</summary>
        public string Run(params string[] lines) => RunProcess(Path.Combine(Bin, "LayestaExample.dll"), lines);

        public string RunProcess(string dll, string[] lines, string args = "")
        {
            // Each run gets its own input file, whose path is the game's first argument.
            var script = Path.Combine(Home, "input-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(script, lines);
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" \"" + script + "\" " + args)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            // Env is copied when each run starts, so keys added or removed between runs apply to
            // the next process only.
            foreach (var e in Env) info.Environment[e.Key] = e.Value;
            using (var p = Process.Start(info))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                // After 300 s the process tree is killed, and a TimeoutException carries what was
                // printed so far. LastLog then keeps the previous run's standard error.
                if (!p.WaitForExit(300000)) { p.Kill(true); throw new TimeoutException(output); }
                LastLog = err.Result;
                return output;
            }
        }

        /// <summary>
        /// Holds the standard error of the latest finished run, and is null before the first one.
        /// </summary>
        public string LastLog { get; private set; }

        static byte[] BuiltIn(string file) => File.ReadAllBytes(Path.Combine(Bin, "Resources", "BuiltInSongs", "FirstLight", file));

        /// <summary>
        /// The invariant culture keeps a decimal point in the JSON, for example "1.5".
        /// </summary>
        static string F(float f) => f.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A chart in the level's JSON: taps (type, timing, degree) and holds (timing, degree, duration: one joint).</summary>
        public static string Chart((int type, float timing, float degree)[] taps, (float timing, float degree, float duration)[] holds = null, float eos = 8f)
        {
            // Taps and holds share one running id. ToList numbers every tap before the holds loop
            // starts, so 3 taps and 1 hold get ids 0, 1, 2 and 3.
            int id = 0;
            var events = taps.Select(t => "{\"Id\":" + id++ + ",\"Type\":" + t.type + ",\"Timing\":" + F(t.timing) + ",\"Degree\":" + F(t.degree) + ",\"Size\":1,\"Bpm\":120}").ToList();
            foreach (var h in holds ?? new (float, float, float)[0])
                events.Add("{\"Id\":" + id++ + ",\"Type\":5,\"Timing\":" + F(h.timing) + ",\"Duration\":" + F(h.duration) + ",\"Degree\":" + F(h.degree) +
                    ",\"Size\":1,\"Bpm\":120,\"joints\":{\"j_count\":1,\"j\":[{\"idx\":0,\"d_deg\":0,\"d_time\":" + F(h.duration) + ",\"d_e\":0}]}}");
            // Every chart has one tempo of 120 from time 0 and one scroll speed of 1. The end time
            // defaults to 8 s.
            return "{\"events\":[" + string.Join(",", events) + "],\"eos\":" + F(eos) +
                ",\"bpm\":[{\"Id\":0,\"Type\":0,\"Timing\":0,\"Bpm\":120}],\"scroll\":[{\"speed\":1.0,\"timing\":0}]}";
        }

        /// <summary>Writes a .layesta level (version 1: chart_DIFFICULTY.txt, or chart.txt for "", which names no difficulty) into the levels folder.</summary>
        public string Level(string file, string name, string designer, string artist, Dictionary<string, string> charts, string folder = null)
        {
            var path = Path.Combine(folder ?? Levels, file);
            // Create mode makes a new archive, so the file must not exist yet.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Entry(string n, byte[] data) { using (var s = zip.CreateEntry(n).Open()) s.Write(data, 0, data.Length); }
                var info = new MemoryStream();
                // leaveOpen keeps the MemoryStream usable after the writer is disposed. Strings
                // are written length-prefixed in UTF-8, and the two numbers as 4-byte ints.
                using (var w = new BinaryWriter(info, Encoding.UTF8, true))
                {
                    w.Write(name);
                    w.Write(designer);
                    // Only named difficulties are counted and listed. For example, charts { "": c
                    // } writes a count of 0 and no names, and stores c as chart.txt.
                    w.Write(charts.Keys.Count(c => c != ""));
                    foreach (var c in charts.Keys.Where(c => c != "")) w.Write(c);
                    w.Write(1920);
                    w.Write(1080);
                    // The artist is optional and is written last only when it is given.
                    if (artist != null) w.Write(artist);
                }
                Entry("info.bytes", info.ToArray());
                foreach (var c in charts) Entry(c.Key == "" ? "chart.txt" : "chart_" + c.Key + ".txt", Encoding.UTF8.GetBytes(c.Value));
                // Music and background are copied from the built-in song's files.
                Entry("music.mp3", BuiltIn("music.mp3"));
                Entry("background.jpg", BuiltIn("background.png"));
            }
            return path;
        }

        public void Dispose()
        {
            // An IOException, such as a file still held open, leaves the folder in place. Other
            // exceptions propagate.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
