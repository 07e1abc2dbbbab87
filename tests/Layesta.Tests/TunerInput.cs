// Test helpers for play: .layesta levels of either version, and input lines that touch the tuner at a chart
// degree and time. The example's screen is 1920x1080: the tuner's centre at (960, 540), degree 0 at the bottom
// (y grows upwards), 90 at the right; chart time is frame / 60 after LytGameplayManager.Play.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using static System.FormattableString;

namespace Layesta.Tests
{
    public class TunerInput
    {
        public static readonly string[] Enter = { "wait 3", "touch 500 500", "wait-scene LytMain", "call LytSongSelecting.EnterGameplay", "wait-scene LytTuner" };
        public readonly List<string> Lines = new List<string> { "call LytGameplayManager.Play" };
        public float CenterX = 960, CenterY = 540, Rotation;
        int frame;

        /// <summary>A level with chart files named as its version names them (none for a null chart, chart.txt unnamed in the info
        /// for ""); newer files list first.</summary>
        public static void Level(Game g, string file, string name, int version, int minutesAgo, params (string difficulty, string chart)[] charts)
        {
            var path = Path.Combine(g.Levels, file);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Entry(string n, byte[] data) { using (var s = zip.CreateEntry(n).Open()) s.Write(data, 0, data.Length); }
                var info = new MemoryStream();
                using (var w = new BinaryWriter(info, Encoding.UTF8, true))
                {
                    w.Write(name); w.Write("Me"); w.Write(charts.Count(c => c.difficulty != ""));
                    foreach (var c in charts.Where(c => c.difficulty != "")) w.Write(c.difficulty);
                    w.Write(1920); w.Write(1080); w.Write("Artist"); w.Write(version);
                }
                Entry("info.bytes", info.ToArray());
                foreach (var c in charts.Where(c => c.chart != null))
                    Entry(version == 2 ? "chart_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(c.difficulty)) + ".txt"
                        : c.difficulty == "MasterDefault" || c.difficulty == "" ? "chart.txt" : "chart_" + c.difficulty + ".txt", Encoding.UTF8.GetBytes(c.chart));
                foreach (var (entry, source) in new[] { ("music.mp3", "music.mp3"), ("background.jpg", "background.png") })
                    Entry(entry, File.ReadAllBytes(Path.Combine(Game.Bin, "Resources", "BuiltInSongs", "FirstLight", source)));
            }
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesAgo));
        }

        public static string Event(int type, float time, float degree, string more = "") =>
            Invariant($"{{\"Type\":{type},\"Timing\":{time},\"Degree\":{degree},\"Size\":1{more}}}");

        /// <summary>Game.Chart's taps and holds after more events.</summary>
        public static string Chart((int, float, float)[] taps, params string[] more) =>
            Game.Chart(taps).Replace("\"events\":[", "\"events\":[" + string.Concat(more.Select(e => e + ",")));

        string At(float degree, float r)
        {
            double a = (degree + Rotation) * Math.PI / 180;
            return Invariant($"{CenterX + r * Math.Sin(a):F1} {CenterY - r * Math.Cos(a):F1}");
        }

        /// <summary>Runs frames until the next one is at chart time t.</summary>
        public TunerInput Until(float t)
        {
            int n = (int)Math.Round(t * 60) - 1 - frame;
            if (n > 0) { Lines.Add("frames " + n); frame += n; }
            return this;
        }

        TunerInput Step(float t, string line) { Until(t); Lines.Add(line); Lines.Add("frames 1"); frame++; return this; }
        public TunerInput Down(float t, float degree, float r = 400) => Step(t, "touch-down 1 " + At(degree, r));
        public TunerInput Move(float t, float degree, float r = 400) => Step(t, "touch-move 1 " + At(degree, r));
        public TunerInput Up(float t) => Step(t, "touch-up 1");
        public TunerInput Tap(float t, float degree) => Down(t, degree).Up(t + 1 / 60f);
        /// <summary>A finger put down a frame before t and moved 100 px along the radius at t.</summary>
        public TunerInput Flick(float t, float degree, bool outwards) =>
            Down(t - 1 / 60f, degree, outwards ? 300 : 400).Move(t, degree, outwards ? 400 : 300).Up(t + 1 / 60f);
        /// <summary>Input lines joined by ';'.</summary>
        public TunerInput Then(string lines) { Lines.AddRange(lines.Split(';')); return this; }
    }
}
