// The online parts against the level-server stand-in: level browser, detail, ratings, comments, thumbs,
// downloads, an expired sign-in, the billboard and the locale upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Layesta.Tests
{
    public class OnlineTests
    {
        /// <summary>
        /// Script steps that wait for the launch title, touch the screen and wait for LytMain, so
        /// every online test starts on the song list.
        /// </summary>
        static readonly string[] ToMain = { "wait-text LayestaTitle: Layesta", "touch 10 10", "wait-scene LytMain" };

        static string[] InMain(params string[] more) => ToMain.Concat(more).ToArray();

        /// <summary>
        /// Adds opening the level browser, then waits until any level title has appeared, so the
        /// caller's steps run on a filled list.
        /// </summary>
        static string[] Lines(params string[] more) => InMain(new[] { "call LytSongSelecting.GetLevels", "wait-scene LytGetLevel", "wait-text /tTitle: " }.Concat(more).ToArray());

        /// <summary>
        /// Writes a level into the server's levels folder at rel, creating subfolders such as
        /// "contest". The level has one chart per given difficulty, or just "Easy" when none are
        /// given. The server's guid for it is LevelGuid(rel), so seeds must use the same rel.
        /// </summary>
        static void Level(Game g, LevelServerProcess s, string rel, string title, params string[] charts)
        {
            var folder = Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(s.Levels, rel))).FullName;
            var chart = Game.Chart(new[] { (0, 1f, 0f) });
            g.Level(Path.GetFileName(rel), title, "Dee", "Art", (charts.Length == 0 ? new[] { "Easy" } : charts).ToDictionary(c => c, c => chart), folder);
        }

        /// <summary>
        /// A rating record in the shape of the server's state.json. Thumbs gets ups entries, t0 to
        /// t(ups-1), each valued 1, which the comment test shows counting as thumbs up.
        /// </summary>
        static JObject Rating(string user, float rating, long time, bool top = false, int ups = 0) => new JObject
        {
            ["RatingGuid"] = Guid.NewGuid().ToString(), ["UserId"] = "u-" + user, ["Username"] = user, ["Rating"] = rating,
            ["Comment"] = "by " + user, ["RateTime"] = time, ["Top"] = top,
            ["Thumbs"] = new JObject(Enumerable.Range(0, ups).Select(i => new JProperty("t" + i, 1))),
        };

        /// <summary>The lines of each `print` in the output.</summary>
        static List<string[]> Prints(string output) => output.Split("== ").Skip(1).Select(p => p.Split('\n')).ToList();

        /// <summary>
        /// For example, "…/Cell(Clone)/tTitle: Alpha" yields "Alpha". The order of the cells on
        /// screen is kept.
        /// </summary>
        static string[] Titles(string[] print) => print.Where(l => l.Contains("/Cell(Clone)/tTitle: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();

        [Fact]
        public void GetLevelsNeedsSignInThenListsLevelsWithCoversCountsAndRatings()
        {
            // Declared first, so the server outlives both games and is disposed last.
            using var s = new LevelServerProcess();
            var a = LevelServerProcess.LevelGuid("a.layesta");
            // Bob's single 4.5 rating and 7 downloads should show on Alpha's cell as 4.50 and 7.
            s.Seed(new JObject { ["Downloads"] = new JObject { [a] = 7 }, ["Ratings"] = new JObject { [a] = new JArray(Rating("bob", 4.5f, 1)) } });
            s.Start();
            // With a null token no UserInfo.json is written, so the browser refuses and the last
            // print is still LytMain.
            using (var g = s.Game(null))
            {
                var o = g.Run(InMain("call LytSongSelecting.GetLevels", "frames 5", "print"));
                Assert.Contains("Please sign in first", o);
                Assert.StartsWith("LytMain", Prints(o).Last()[0]);
            }
            using var g2 = s.Game();
            Level(g2, s, "a.layesta", "Alpha");
            // The pause lets the cover, counts and rating arrive before printing. The cover is
            // cached under Temp/Cover by level guid.
            var p = Prints(g2.Run(Lines("sleep 1000", "print"))).Last();
            Assert.Equal(new[] { "Alpha" }, Titles(p));
            Assert.Contains(p, l => l.EndsWith("/Cell(Clone)/DownloadCount/Count: 7"));
            Assert.Contains(p, l => l.EndsWith("/Cell(Clone)/Rating/Value: 4.50"));
            Assert.True(new FileInfo(Path.Combine(g2.Home, "sdcard", "Layesta", "Temp", "Cover", a + ".jpg")).Length > 0);
        }

        [Fact]
        public void SortCellsCyclesFiveOrdersAndSwitchSourceShowsTheContest()
        {
            using var s = new LevelServerProcess();
            // Each tuple holds the path, title, creation value, downloads and rating. Oldest gives
            // Delta 0, Bravo 1, Charlie 2, Alpha 3, and top rated gives Charlie 5, Bravo 3, Delta
            // 2, Alpha 1.
            var levels = new[] { ("a.layesta", "Bravo", 1, 1, 3f), ("b.layesta", "Alpha", 3, 5, 1f), ("c.layesta", "Charlie", 2, 3, 5f), ("contest/d.layesta", "Delta", 0, 0, 2f) };
            s.Seed(new JObject
            {
                ["Created"] = new JObject(levels.Select(l => new JProperty(LevelServerProcess.LevelGuid(l.Item1), l.Item3 * 1000L))),
                ["Downloads"] = new JObject(levels.Select(l => new JProperty(LevelServerProcess.LevelGuid(l.Item1), l.Item4))),
                ["Ratings"] = new JObject(levels.Select(l => new JProperty(LevelServerProcess.LevelGuid(l.Item1), new JArray(Rating("bob", l.Item5, 1))))),
            });
            s.Start();
            using var g = s.Game();
            foreach (var l in levels) Level(g, s, l.Item1, l.Item2);
            // Five SortCells calls plus the leading print give six list prints. The sixth has
            // wrapped back to Oldest, and the print after SwitchSource makes seven.
            var sorts = Enumerable.Repeat(new[] { "call LytGetLevelManager.SortCells", "print" }, 5).SelectMany(x => x);
            // SwitchSource leaves only the level under contest/. The test expects it shown with
            // the "Top rated" label.
            var prints = Prints(g.Run(Lines(sorts.Prepend("print").Concat(new[] { "call LytGetLevelManager.SwitchSource", "sleep 1000", "print" }).ToArray())));
            var expected = new[]
            {
                ("Oldest", "Delta Bravo Charlie Alpha"), ("Newest", "Alpha Charlie Bravo Delta"), ("Most downloaded", "Alpha Charlie Bravo Delta"),
                ("By title", "Alpha Bravo Charlie Delta"), ("Top rated", "Charlie Bravo Delta Alpha"), ("Oldest", "Delta Bravo Charlie Alpha"),
                ("Top rated", "Delta"),
            };
            for (var i = 0; i < expected.Length; i++)
            {
                Assert.Contains(prints[i], l => l.EndsWith("/tSortMode: " + expected[i].Item1));
                Assert.Equal(expected[i].Item2, string.Join(" ", Titles(prints[i])));
            }
        }

        [Fact]
        public void PagesHoldTenLevelsUntilPageCountDoublesThem()
        {
            // Eleven levels make two pages of ten. PageUp moves forward and stops at the last
            // page, PageDown goes back, and PageCount raises the page size to 20, so all eleven
            // fit on one page.
            using var s = new LevelServerProcess().Start();
            using var g = s.Game();
            for (var i = 0; i < 11; i++) Level(g, s, "l" + i + ".layesta", "L" + i);
            var prints = Prints(g.Run(Lines("print", "call LytGetLevelManager.PageUp", "print", "call LytGetLevelManager.PageUp", "print",
                "call LytGetLevelManager.PageDown", "print", "call LytGetLevelManager.PageCount", "print")));
            var expected = new[] { (10, "1 / 2"), (1, "2 / 2"), (1, "2 / 2"), (10, "1 / 2"), (11, "1 / 1") };
            for (var i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i].Item1, Titles(prints[i]).Length);
                Assert.Contains(prints[i], l => l.EndsWith("/PageDisplay: " + expected[i].Item2));
            }
            Assert.Contains(prints[4], l => l.EndsWith("/PageItemCount: 20"));
        }

        [Fact]
        public void DetailShowsTheLevelAndItsRatingsTopThenLikedThenNewestTenAPage()
        {
            using var s = new LevelServerProcess();
            // The average is (5 + 3 + 4 + 9 × 4) / 12 = 48 / 12, which is 4.00. The pinned rating
            // comes first, liked with 5 thumbs second, and the rest newest first, so four, rated
            // earliest, ends page two after user0.
            var ratings = new JArray(Rating("pinned", 5, 1, top: true), Rating("liked", 3, 2, ups: 5), Rating("four", 4, 3, ups: 4));
            for (var i = 0; i < 9; i++) ratings.Add(Rating("user" + i, 4, 100 + i));
            s.Seed(new JObject { ["Ratings"] = new JObject { [LevelServerProcess.LevelGuid("a.layesta")] = ratings } });
            s.Start();
            using var g = s.Game();
            Level(g, s, "a.layesta", "Alpha", "Easy", "Hard");
            // PrevPage from page two must restore page one. NextPage followed by RatingsRefresh
            // must come back to page one too, as the last print shows.
            var prints = Prints(g.Run(Lines("call LytServerLevelCell.Detail", "wait-text Rating0/Username: ", "print", "call LytGetLevelManager.RatingsNextPage", "print",
                "call LytGetLevelManager.RatingsPrevPage", "print", "call LytGetLevelManager.RatingsNextPage", "call LytGetLevelManager.RatingsRefresh", "wait-text Rating0/Username: pinned", "print")));
            var p = prints[0];
            foreach (var t in new[] { "/Title: Alpha", "/Designer: Dee", "/Artist: Art", "/Difficulty: Easy / Hard", "/Content/Rating: 4.00 / 5", "/Download: Download" })
                Assert.Contains(p, l => l.EndsWith(t));
            string[] Users(string[] print) => print.Where(l => l.Contains("/Username: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
            Assert.Equal("pinned liked user8 user7 user6 user5 user4 user3 user2 user1", string.Join(" ", Users(p)));
            Assert.Equal("user0 four", string.Join(" ", Users(prints[1])));
            Assert.Equal(Users(p), Users(prints[2]));
            Assert.Equal(Users(p), Users(prints[3]));
        }

        [Fact]
        public void CommentIsStoredAndShownAndThumbsChangeTheCounts()
        {
            using var s = new LevelServerProcess();
            var a = LevelServerProcess.LevelGuid("a.layesta");
            s.Seed(new JObject { ["Ratings"] = new JObject { [a] = new JArray(Rating("bob", 4.5f, 1)) } });
            s.Start();
            using var g = s.Game();
            Level(g, s, "a.layesta", "Alpha");
            // The slider value 350 shows as 3.50. After submitting, the comment form closes and
            // Alice's rating is Rating0. The average of 4.5 and 3.5 keeps the level at 4.00.
            var prints = Prints(g.Run(Lines("call LytServerLevelCell.Detail", "wait-text Rating0/Username: ", "call LytGetLevelManager.LeaveComment", "print",
                "slider LytGetLevelManager.CommentRatingSlider 350", "input LytGetLevelManager.CommentContent Nice one",
                "call LytGetLevelManager.SubmitComment", "wait-text Rating0/Comment: Nice one", "print", "call LytDetailRating.Thumb 1",
                "wait-text Rating0/ThumbUpText: 1 30", "print", "call LytDetailRating.Thumb 2", "wait-text Rating0/ThumbDownText: 1 30", "print", "call LytGetLevelManager.LeaveComment", "print")));
            Assert.Contains(prints[0], l => l.EndsWith("/CommentView/RatingValue: 4.00"));
            var p = prints[1];
            Assert.DoesNotContain(p, l => l.Contains("/CommentView/"));
            Assert.Contains(p, l => l.EndsWith("/Rating0/Username: alice"));
            Assert.Contains(p, l => l.EndsWith("/Rating0/Rating: 3.50"));
            Assert.Contains(p, l => l.EndsWith("/Rating0/Comment: Nice one"));
            Assert.Contains(p, l => l.EndsWith("/Content/Rating: 4.00 / 5"));
            // A thumb up then a thumb down from the same user replaces the vote, so the up count
            // returns to 0 and the down count becomes 1.
            Assert.Contains(prints[2], l => l.EndsWith("/Rating0/ThumbUpText: 1"));
            Assert.Contains(prints[3], l => l.EndsWith("/Rating0/ThumbUpText: 0"));
            Assert.Contains(prints[3], l => l.EndsWith("/Rating0/ThumbDownText: 1"));
            // Opening the form again starts from Alice's own stored 3.50.
            Assert.Contains(prints[4], l => l.EndsWith("/CommentView/RatingValue: 3.50"));
            var mine = s.State["Ratings"][a].First(r => (string)r["Username"] == "alice");
            Assert.Equal(3.5f, (float)mine["Rating"]);
            Assert.Equal("Nice one", (string)mine["Comment"]);
            // Thumbs are keyed by the voter's user id, "1" for Alice, and the value 2 records her
            // down vote.
            Assert.Equal(2, (int)mine["Thumbs"]["1"]);
        }

        [Fact]
        public void DownloadSavesTheLevelOnceListsItAndAnUpdateShowsItsHint()
        {
            using var s = new LevelServerProcess().Start();
            var a = LevelServerProcess.LevelGuid("a.layesta");
            using var g = s.Game();
            Level(g, s, "a.layesta", "Alpha");
            // The first Download is awaited through its percentage text. A second Download only
            // shows the already-downloaded notice, and going back lists Alpha locally.
            var o = g.Run(Lines("call LytServerLevelCell.Detail", "call LytGetLevelManager.Download", "wait-text %", "sleep 1000", "print",
                "call LytGetLevelManager.Download", "frames 5", "print", "call LytGetLevelManager.GoBack", "wait-scene LytMain", "print"));
            Assert.DoesNotContain("timeout", o);
            var prints = Prints(o);
            Assert.True(File.Exists(Path.Combine(g.Levels, a + ".layesta")));
            Assert.DoesNotContain(prints[0], l => l.Contains("UpdateHint"));
            Assert.Contains(prints[1], l => l.EndsWith("The latest version is already downloaded"));
            Assert.Contains(prints[2], l => l.StartsWith("Canvas/List/") && l.EndsWith(": Alpha"));
            // The count of 1 shows the second Download never reached the server.
            Assert.Equal(1, (int)s.State["Downloads"][a]);

            // A server file newer than the downloaded copy makes the detail offer Update, both in
            // the cell hint and on the button.
            File.SetLastWriteTime(Path.Combine(s.Levels, "a.layesta"), DateTime.Now.AddHours(1));
            var p = Prints(g.Run(Lines("call LytServerLevelCell.Detail", "print"))).Last();
            Assert.Contains(p, l => l.EndsWith("/Cell(Clone)/UpdateHint/Text: Update"));
            Assert.Contains(p, l => l.EndsWith("/Download: Update"));

            // A link that has expired leaves no level file behind.
            using var expired = new LevelServerProcess().Start(linkSeconds: "-1");
            using var g2 = expired.Game();
            Level(g2, expired, "a.layesta", "Alpha");
            g2.Run(Lines("call LytServerLevelCell.Detail", "call LytGetLevelManager.Download", "sleep 1000"));
            Assert.False(File.Exists(Path.Combine(g2.Levels, a + ".layesta")));
        }

        /// <summary>
        /// users.json has no "token-unknown", so the server refuses it. The game reports the
        /// expired sign-in and returns to LytMain, and a second try asks for sign-in as if no token
        /// were stored.
        /// </summary>
        [Fact]
        public void RefusedTokenGoesBackToTheSongListWithReLogin()
        {
            using var s = new LevelServerProcess().Start();
            using var g = s.Game("token-unknown");
            var o = g.Run(InMain("call LytSongSelecting.GetLevels", "wait-text sign-in has expired", "wait-scene LytMain",
                "call LytSongSelecting.GetLevels", "frames 5", "print"));
            Assert.DoesNotContain("timeout", o);
            Assert.StartsWith("LytMain", Prints(o).Last()[0]);
            Assert.Contains("Please sign in first", o);
        }

        [Fact]
        public void BillboardShowsNewerVersionsFromCacheUntilStoppedAndCloseHidesIt()
        {
            using var s = new LevelServerProcess().Start();
            // The server serves billboard versions from numbered files under billboard/android.
            // The game is not signed in, which the billboard does not need.
            var dir = Path.Combine(s.Data, "billboard", "android");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "1.assetbundle"), "billboard: Hello v1");
            using var g = s.Game(null);
            string[] Show(params string[] more) => InMain(new[] { "sleep 1000", "print" }.Concat(more).ToArray());
            // The same game home is reused across runs, so the stop flag and the billboard cache
            // last from one Run to the next.
            var prints = Prints(g.Run(Show("call LayestaBillboard.CloseAndStopShowing", "print")));
            Assert.Contains(prints[0], l => l.EndsWith("/Text: Hello v1"));
            Assert.DoesNotContain(prints[1], l => l.Contains("Hello"));
            Assert.DoesNotContain(Prints(g.Run(Show()))[0], l => l.Contains("Hello"));

            // A newer version overrides the earlier stop. Close hides it only for that run, and
            // after the server folder is deleted the cached v2 is still shown.
            File.WriteAllText(Path.Combine(dir, "2.assetbundle"), "billboard: Hello v2");
            prints = Prints(g.Run(Show("call LayestaBillboard.Close", "print")));
            Assert.Contains(prints[0], l => l.EndsWith("/Text: Hello v2"));
            Assert.DoesNotContain(prints[1], l => l.Contains("Hello"));
            Directory.Delete(dir, true);
            Assert.Contains(Prints(g.Run(Show()))[0], l => l.EndsWith("/Text: Hello v2"));
        }

        [Fact]
        public void RollLanguageUploadsEachNewLocaleOnce()
        {
            using var s = new LevelServerProcess().Start();
            using var g = s.Game();
            // The game starts with the stored locale "zh" while Preferences.json selects English.
            File.WriteAllText(Path.Combine(g.Home, "persistent", "PlayerPrefs.json"), "{\"layesta_locale\":\"zh\"}");
            // Before state.json exists this returns null. Otherwise it reads the locale the server
            // recorded for user id "1".
            string Locale() => File.Exists(Path.Combine(s.Data, "state.json")) ? (string)s.State["Locales"]["1"] : null;
            // The first roll leaves no locale stored on the server. The second stores "en".
            g.Run(InMain("call LytSongSelecting.RollLanguage", "sleep 1000"));
            Assert.Null(Locale());
            g.Run(InMain("call LytSongSelecting.RollLanguage", "sleep 1000"));
            Assert.Equal("en", Locale());
        }
    }
}
