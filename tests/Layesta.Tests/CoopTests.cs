// The chart editor's live preview (LanotaliumMode): the tuner's client against the editor stand-in
// (stubs/EditorSender) on 127.0.0.1. The ports are fixed by the code (udp 11451, tcp 41919), so every
// test that uses them is in this one class, whose tests run one after another.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Layesta.Tests
{
    public class CoopTests
    {
        /// <summary>
        /// These input lines take the game from its title screen to the tuner in LanotaliumMode.
        /// Each test appends its own lines to them.
        /// </summary>
        static readonly string[] ToTuner = { "wait-text 触摸以开始", "touch 10 10", "wait-scene LytMain", "call LytSongSelecting.LanotaliumMode", "wait-scene LytTuner" };
        /// <summary>
        /// These are prefixes of "get" lines. The game prints each read value as "Class.member =
        /// value", which Value and the assertions look for.
        /// </summary>
        const string Coop = "get LayestaCoopClient.", Gm = "get LytGameplayManager.", Lim = "get LimTunerManager.";

        static Game NewGame()
        {
            var g = new Game();
            g.Env["LAYESTA_MULTICAST_ADDRESS"] = "127.0.0.1";
            return g;
        }

        /// <summary>A level in the editor's folder; padding (random, stored) makes it span several 32 KiB blocks.</summary>
        static string EditorLevel(Game g, string file, string name, int padding)
        {
            // The level is written under Home/editor, outside the levels folder.
            // Directory.GetFiles(g.Levels) therefore sees only what the game received, and the
            // source can be compared byte for byte with the saved copy.
            var folder = Directory.CreateDirectory(Path.Combine(g.Home, "editor")).FullName;
            // Three type-0 notes at 1.5, 3 and 5 s, at 0, 90 and 180 degrees, in a chart named
            // Master.
            var chart = Game.Chart(new[] { (0, 1.5f, 0f), (0, 3f, 90f), (0, 5f, 180f) });
            var path = g.Level(file, name, "Des", "Art", new Dictionary<string, string> { ["Master"] = chart }, folder);
            // Padding adds an uncompressed entry of random bytes, which grows the archive by about
            // that many bytes. For example, 140000 bytes exceed four blocks of 32768 (131072), so
            // the file needs at least five blocks.
            if (padding > 0)
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                using (var s = zip.CreateEntry("pad.bin", CompressionLevel.NoCompression).Open())
                {
                    var bytes = new byte[padding];
                    // The fixed seed 1 gives the same bytes in every run, and NoCompression keeps
                    // them from shrinking.
                    new Random(1).NextBytes(bytes);
                    s.Write(bytes, 0, bytes.Length);
                }
            return path;
        }

        /// <summary>Runs the editor stand-in once (it waits for the game's announcement) and gives its exit code and output.</summary>
        static (int code, string output) Send(string level, string name, string timing, int blockDelayMs)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "EditorSender"))) dir = dir.Parent;
            var dll = Path.Combine(dir.FullName, "stubs", "EditorSender", "bin", "Debug", "net10.0", "EditorSender.dll");
            // The arguments are the level to send, the file name to save it as, and the start time
            // in seconds, which is passed unquoted.
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" \"{level}\" \"{name}\" {timing}") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.Environment["LAYESTA_MULTICAST_ADDRESS"] = "127.0.0.1";
            // Tests that read the receiving panel mid-transfer pass 1500 here. The others pass 300
            // or 0.
            info.Environment["LAYESTA_EDITOR_BLOCK_DELAY_MS"] = blockDelayMs.ToString();
            info.Environment["LAYESTA_EDITOR_WAIT_SECONDS"] = "60";
            using (var p = Process.Start(info))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end. This keeps either pipe from filling and stalling the child.
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                // After 120 s the whole process tree is killed, and the exit code and the output
                // gathered so far are still returned.
                if (!p.WaitForExit(120000)) p.Kill(true);
                return (p.ExitCode, output + err.Result);
            }
        }

        /// <summary>
        /// Parses the nth (0-based) printed value of a member, using the invariant culture. For
        /// example, "LimTunerManager.ChartTime = 2.016" yields 2.016, because Substring skips the
        /// name plus " = ". It throws if fewer than nth + 1 such lines were printed.
        /// </summary>
        static float Value(string output, string line, int nth = 0)
        {
            var values = output.Split('\n').Where(l => l.StartsWith(line + " = ")).ToList();
            return float.Parse(values[nth].Substring(line.Length + 3), CultureInfo.InvariantCulture);
        }

        [Fact]
        public async Task LanotaliumModeOpensTunerInAutoPlayAnnouncingItselfAndPlayWithoutChartToasts()
        {
            using var g = NewGame();
            // The socket is bound to port 11451 before the game starts, so the game's first
            // announcement is not missed.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11451));
            var heard = udp.ReceiveAsync();
            // With no level received, the tuner is in auto play, the hint is shown and the tuner
            // manager is not initialized. Calling Play then only raises a toast.
            var output = g.Run(ToTuner.Concat(new[] { "sleep 1500", Gm + "isAutoPlay", Gm + "LanotaliumHint.activeSelf", Lim + "IsInitialized",
                "call LytGameplayManager.Play", "print" }).ToArray());
            Assert.Contains("LytGameplayManager.isAutoPlay = True", output);
            Assert.Contains("LytGameplayManager.LanotaliumHint.activeSelf = True", output);
            Assert.Contains("LimTunerManager.IsInitialized = False", output);
            Assert.Contains("Toast/ToastText: 谱面编辑器尚未发送谱面", output);
            // The first datagram heard must begin with "Layesta". It may have arrived at any time
            // during the run, and the wait is capped at 5 s.
            Assert.StartsWith("Layesta", Encoding.UTF8.GetString((await heard.WaitAsync(TimeSpan.FromSeconds(5))).Buffer));
        }

        [Fact]
        public async Task SentLevelShowsProgressPausesIsSavedAndPlaysFromSentTimeAndSendingAgainReplacesIt()
        {
            using var g = NewGame();
            var one = EditorLevel(g, "one.layesta", "Sent One", 140000);
            var two = EditorLevel(g, "two.layesta", "Sent Two", 140000);
            var editor = Task.Run(() => new[] { Send(one, "live.layesta", "2", 1500), Send(two, "live.layesta", "4.5", 1500) });
            const string panel = Coop + "ReceivingPanel.activeSelf", pausing = Gm + "PausingCanvas.activeSelf", playing = Lim + "MediaPlayerManager.MusicPlayer.isPlaying";
            // The sleeps of 3500 ms land inside each slowed transfer. Each wait-text resumes once
            // the received level's name is on screen.
            var output = g.Run(ToTuner.Concat(new[] {
                "sleep 3500", panel, Coop + "ReceivingProgress.value",
                "wait-text Sent One 600", panel, Lim + "ChartTime", playing, "sleep 200", playing,
                "sleep 3500", panel, pausing, playing,
                "wait-text Sent Two 600", panel, pausing, Lim + "ChartTime", playing }).ToArray());
            var sent = await editor;
            Assert.True(sent.All(s => s.code == 0), string.Join("\n", sent.Select(s => s.output)));
            // In order: receiving A; A loaded (panel hidden, playing, still playing); receiving B (paused); B loaded and playing.
            Assert.Equal(new[] { true, false, true, true, true, true, false, false, false, true },
                output.Split('\n').Where(l => l.EndsWith(" = True") || l.EndsWith(" = False")).Select(l => l.EndsWith("True")));
            // Strictly between 0 and 1 shows that the first read caught the transfer part-way.
            Assert.InRange(Value(output, "LayestaCoopClient.ReceivingProgress.value"), 0.1f, 0.99f);
            // Playback starts at the sent time of 2 s. The 0.05 margin allows for the time that
            // passes before ChartTime is read.
            Assert.InRange(Value(output, "LimTunerManager.ChartTime"), 2f, 2.05f);
            Assert.InRange(Value(output, "LimTunerManager.ChartTime", 1), 4.5f, 4.55f);
            // Only one file is left, and it holds the second level's bytes, so the second send
            // replaced the first.
            Assert.Equal(new[] { "live.layesta" }, Directory.GetFiles(g.Levels).Select(Path.GetFileName));
            Assert.Equal(File.ReadAllBytes(two), File.ReadAllBytes(Path.Combine(g.Levels, "live.layesta")));
        }

        [Fact]
        public async Task FileNameLeadingOutsideLevelsFolderIsRefusedAndNothingIsWritten()
        {
            using var g = NewGame();
            var one = EditorLevel(g, "one.layesta", "Sent One", 140000);
            // The name "../evil.layesta" points out of the levels folder, into its parent.
            var editor = Task.Run(() => Send(one, "../evil.layesta", "0", 300));
            var output = g.Run(ToTuner.Concat(new[] { "sleep 3000", Coop + "ReceivingPanel.activeSelf", Lim + "IsInitialized" }).ToArray());
            await editor;
            // The receiving panel never opened and no level was loaded. The refusal appears only
            // in the game's standard error, which LastLog holds.
            Assert.Contains("ReceivingPanel.activeSelf = False", output);
            Assert.Contains("LimTunerManager.IsInitialized = False", output);
            Assert.Contains("Invalid file name: ../evil.layesta", g.LastLog);
            Assert.Empty(Directory.GetFiles(g.Levels));
            // The search covers all of Home, including the parent of the levels folder, so a copy
            // written anywhere under it would be found.
            Assert.Empty(Directory.GetFiles(g.Home, "evil*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task GiveUpRebuildsSongListWithReceivedLevel()
        {
            using var g = NewGame();
            var three = EditorLevel(g, "three.layesta", "Sent Three", 0);
            var editor = Task.Run(() => Send(three, "live.layesta", "0", 0));
            var output = g.Run(ToTuner.Concat(new[] { "wait-text Sent Three 600", "call LytGameplayManager.GiveUp", "wait-scene LytMain", "print" }).ToArray());
            var sent = await editor;
            Assert.True(sent.code == 0, sent.output);
            // Only the part after the last "== LytMain ==" is checked, which is the song list
            // printed after GiveUp.
            var main = output.Substring(output.LastIndexOf("== LytMain =="));
            Assert.Contains("SongView(Clone)/Name: Sent Three", main);
            // The received level is listed next to the built-in song, not instead of it.
            Assert.Contains("SongView(Clone)/Name: First Light", main);
        }
    }
}
