/*
 * Tests the local song list, driving each scenario through Game.Run scripts that pass the launch
 * screen and then reading the printed screen text. TwoLevels fills the player's level folder with
 * two levels and a broken file. Names and Current read values from the printed lines. Screens
 * splits the output at each print heading. Covers which levels are listed, the current song's
 * fields, difficulty and sort cycling, dragging and music position, deletion, sharing and language
 * switching.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Layesta.Tests
{
    public class SongListTests
    {
        /// <summary>
        /// Waits two seconds before touching, because a touch before the database is built leaves
        /// the launch screen in place. The final wait lets the song list settle before the test's
        /// own steps.
        /// </summary>
        static readonly string[] ToList = { "wait 2", "touch 500 500", "wait-scene LytMain", "wait 1" };

        static string[] Lines(params string[] more)
        {
            // Copies ToList first, so every script starts by reaching the song list and the
            // caller's steps run after it.
            var all = new List<string>(ToList);
            all.AddRange(more);
            return all.ToArray();
        }

        /// <summary>
        /// A one-note chart, shared by every difficulty of both levels.
        /// </summary>
        static string Chart => Game.Chart(new[] { (0, 1f, 0f) });

        /// <summary>Two levels (Alpha the newer file) and a broken file, as a player's folder may hold.
        /// The list starts sorted by newest: Alpha, Zulu, First Light.</summary>
        static void TwoLevels(Game g)
        {
            // Alpha gets two charts, so stepping its difficulty goes Easy, Hard, then back to
            // Easy.
            g.Level("alpha.layesta", "Alpha", "Ann", "Artist A", new Dictionary<string, string> { ["Easy"] = Chart, ["Hard"] = Chart });
            // Zulu has a null artist and an empty difficulty name. The screen shows the Chinese
            // placeholder for the artist and "Master" for the difficulty.
            g.Level("zulu.layesta", "Zulu", "Zed", null, new Dictionary<string, string> { [""] = Chart });
            // Dates Zulu a day back, so the newest-first order is Alpha, Zulu and then the
            // built-in First Light.
            File.SetLastWriteTime(Path.Combine(g.Levels, "zulu.layesta"), System.DateTime.Now.AddDays(-1));
            // Not a zip archive, so the list must leave it out without an exception.
            File.WriteAllText(Path.Combine(g.Levels, "broken.layesta"), "not a zip");
        }

        /// <summary>
        /// Keeps the screen order of the song views. For example, "…SongView(Clone)/Name: Alpha"
        /// yields "Alpha".
        /// </summary>
        static List<string> Names(string screen)
        {
            var names = new List<string>();
            foreach (var line in screen.Split('\n'))
                if (line.Contains("SongView(Clone)/Name: ")) names.Add(line.Substring(line.IndexOf(": ") + 2));
            return names;
        }

        /// <summary>
        /// Returns the text after the first ": " on the first line naming this SongSelecting field,
        /// or null when no line has it.
        /// </summary>
        static string Current(string screen, string field)
        {
            foreach (var line in screen.Split('\n'))
                if (line.Contains("SongSelecting/" + field + ": ")) return line.Substring(line.IndexOf(": ") + 2);
            return null;
        }

        /// <summary>
        /// Index 0 holds the output before the first print, including any earlier audio line, so
        /// screens[1] is the first print.
        /// </summary>
        static string[] Screens(string output) => output.Split("== ");

        [Fact]
        public void GathersValidLevelsWithBuiltInSongAndLeavesBrokenFileOut()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                var screen = g.Run(Lines("print"));
                Assert.Equal(new[] { "Alpha", "Zulu", "First Light" }, Names(screen));
                Assert.Contains("Bg1: [image 16x9]", screen);
            }
        }

        /// <summary>
        /// Prints 1 to 3 step Alpha's difficulty Easy, Hard, Easy. The first DownArrow moves to
        /// Zulu for print 4. Then a difficulty step, two sort swaps and another DownArrow give
        /// print 5.
        /// </summary>
        [Fact]
        public void ShowsCurrentSongInfoAndStepsDifficulty()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                var screens = Screens(g.Run(Lines("print", "call LytSongSelecting.RollDifficulty", "print",
                    "call LytSongSelecting.RollDifficulty", "print", "key DownArrow", "wait 2", "print",
                    "call LytSongSelecting.RollDifficulty", "call LytSongSelecting.SwapSortMode", "call LytSongSelecting.SwapSortMode", "key DownArrow", "wait 2", "print")));
                Assert.Equal("Ann", Current(screens[1], "DesignerText"));
                Assert.Equal("Artist A", Current(screens[1], "ArtistText"));
                Assert.Equal("Easy", Current(screens[1], "DifficultyText"));
                // With no play record, the high score reads 0 and the accuracy reads 0.00%.
                Assert.Equal("0", Current(screens[1], "HighscoreText"));
                Assert.Equal("0.00%", Current(screens[1], "HighAccuracyText"));
                Assert.Equal("Hard", Current(screens[2], "DifficultyText"));
                Assert.Equal("Easy", Current(screens[3], "DifficultyText"));
                // Zulu has no artist and a version 1 chart.txt with no difficulty name.
                Assert.Equal("Zed", Current(screens[4], "DesignerText"));
                Assert.Equal("暂无", Current(screens[4], "ArtistText"));
                Assert.Equal("Master", Current(screens[4], "DifficultyText"));
                // Zulu's view, its difficulty stepped, now holds First Light with its one chart.
                Assert.Equal("Demo Designer", Current(screens[5], "DesignerText"));
                Assert.Equal("Master", Current(screens[5], "DifficultyText"));
                Assert.DoesNotContain("Exception", g.ErrorLog);
            }
        }

        /// <summary>
        /// Two DownArrows move from Alpha past Zulu to First Light under the starting T↓ order.
        /// Each SwapSortMode then goes T↓ to X↓, A↓ and back to T↓.
        /// </summary>
        [Fact]
        public void SwapSortModeCyclesNoneNameNewest_AndTheCurrentSongKeepsItsMusicAndCover()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                // From First Light back to Alpha, Alpha's music plays; a re-sort one frame after another loads the cover.
                var s = Screens(g.Run(Lines("key DownArrow", "key DownArrow", "wait 2", "print", "call LytSongSelecting.SwapSortMode", "wait 2", "print", "audio",
                    "call LytSongSelecting.SwapSortMode", "print", "call LytSongSelecting.SwapSortMode", "wait 1", "print", "get LytSongView.isCoverAvaliable")));
                Assert.Equal("T↓", Current(s[1], "SortModeText"));
                Assert.Contains("SongSelecting/BGM: music ", s[2]);
                Assert.Equal("X↓", Current(s[2], "SortModeText"));
                Assert.Equal("A↓", Current(s[3], "SortModeText"));
                // Under A↓ the names come alphabetically. Under T↓ the order is again newest
                // first.
                Assert.Equal(new[] { "Alpha", "First Light", "Zulu" }, Names(s[3]));
                Assert.Equal("T↓", Current(s[4], "SortModeText"));
                Assert.Equal(new[] { "Alpha", "Zulu", "First Light" }, Names(s[4]));
                Assert.Contains("LytSongView.isCoverAvaliable = True", s[4]);
            }
        }

        /// <summary>
        /// Dragging 60 pixels down moves the list from Alpha to Zulu, the next song, whose designer
        /// is Zed.
        /// </summary>
        [Fact]
        public void DragMovesListAndSettledSongPlaysFromAThird()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                var output = g.Run(Lines("audio",
                    "touch-down 1 900 300", "frames 1", "touch-move 1 900 360", "frames 2", "touch-up 1", "wait 2", "print", "audio"));
                var s = Screens(output);
                // The clip is 8.10 s long: a third is 2.70 s, and a second at most has passed since.
                Assert.Matches(@"SongSelecting/BGM: music (2\.[7-9]\d|3\.[0-6]\d)/8\.10", s[0]);
                Assert.Equal("Zed", Current(s[1], "DesignerText"));
                // This audio line follows a two-second wait, so the window reaches 4.69 s, against
                // 3.69 s for the first one.
                Assert.Matches(@"SongSelecting/BGM: music (2\.[7-9]\d|3\.\d\d|4\.[0-6]\d)/8\.10", s[1]);

                // A level whose music will not load leaves the list free to drag.
                using (var zip = ZipFile.Open(Path.Combine(g.Levels, "alpha.layesta"), ZipArchiveMode.Update))
                {
                    // Replaces Alpha's music entry with plain text inside the same archive, so the
                    // level still lists but its music cannot load.
                    zip.GetEntry("music.mp3").Delete();
                    using (var music = new StreamWriter(zip.CreateEntry("music.mp3").Open())) music.Write("not music");
                }
                // A new run starts on Alpha again. Holding the touch 300 ms on it before moving
                // must still end on Zulu.
                output = g.Run(Lines("touch-down 1 900 300", "sleep 300", "touch-move 1 900 360", "frames 2", "touch-up 1", "wait 2", "print"));
                Assert.Equal("Zed", Current(Screens(output)[1], "DesignerText"));
            }
        }

        [Fact]
        public void DeleteRemovesLevelAndRebuildsButRefusesBuiltInSong()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                // Deleting Alpha returns through LytMain with the list rebuilt. After two sort
                // swaps the current song is the built-in one, and its deletion is refused with a
                // toast.
                var s = Screens(g.Run(Lines("call LytSongSelecting.DeleteCurrentSong", "wait 1", "wait-scene LytMain", "wait 1", "print",
                    "call LytSongSelecting.SwapSortMode", "call LytSongSelecting.SwapSortMode", "call LytSongSelecting.DeleteCurrentSong", "wait 0.5", "print")));
                Assert.False(File.Exists(Path.Combine(g.Levels, "alpha.layesta")));
                var names = Names(s[1]);
                // Sorted before comparing, because only membership is checked here, not the list
                // order.
                names.Sort();
                Assert.Equal(new[] { "First Light", "Zulu" }, names);
                Assert.Contains("ToastText: 只能对导入的 .layesta 谱面进行此操作", s[2]);
                Assert.True(File.Exists(Path.Combine(g.Levels, "zulu.layesta")));
            }
        }

        [Fact]
        public void ShareReachesShareSheetOnlyWhenQQIsThere()
        {
            using (var g = new Game())
            {
                TwoLevels(g);
                // With no share targets set, the call only raises the not-installed toast and
                // writes no NativeShare log line.
                var output = g.Run(Lines("call LytSongSelecting.ShareCurrentSongToQQ", "wait 0.5", "print"));
                Assert.Contains("ToastText: 未安装 QQ", output);
                Assert.DoesNotContain("NativeShare:", g.LastLog);
                // Naming the package here makes the next share hand Alpha's own file to it.
                // SupportMe opens the URL it is given.
                g.Env["LAYESTA_SHARE_TARGETS"] = "com.tencent.mobileqq";
                g.Run(Lines("call LytSongSelecting.ShareCurrentSongToQQ", "call LytSongSelecting.SupportMe https://support.example/me"));
                Assert.Contains("NativeShare: " + Path.Combine(g.Levels, "alpha.layesta") + " -> com.tencent.mobileqq", g.LastLog);
                Assert.Contains("OpenURL: https://support.example/me", g.LastLog);
            }
        }

        [Fact]
        public void RollLanguageSwitchesEveryLocalizableTextAndBack()
        {
            using (var g = new Game())
            {
                // The list starts in Chinese. Each RollLanguage flips every localizable label, and
                // the English screen must hold no Chinese settings title.
                var s = Screens(g.Run(Lines("print", "call LytSongSelecting.RollLanguage", "print", "call LytSongSelecting.RollLanguage", "print")));
                Assert.Contains("PlayLabel: 开始", s[1]);
                Assert.Contains("PlayLabel: Play", s[2]);
                Assert.Contains("SettingsTitle: Settings", s[2]);
                Assert.DoesNotContain("设置", s[2]);
                Assert.Contains("PlayLabel: 开始", s[3]);
            }
        }
    }
}
