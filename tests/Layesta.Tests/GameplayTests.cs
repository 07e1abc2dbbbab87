// Play through the example: entering a level of each chart form, the tuner's controls, note placement, camera
// motions, touches judged by the rules (windows, score, accuracy, hold ticks, misses) and the results screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Layesta.Tests.TunerInput;

namespace Layesta.Tests
{
    public class GameplayTests
    {
        static readonly (int, float, float)[] EveryKind = { (0, 1.0f, 0), (4, 1.5f, 90), (2, 2.0f, 180), (3, 2.5f, 270) };

        static string Run(Game g, params IEnumerable<string>[] parts)
        {
            var output = g.Run(parts.SelectMany(p => p).ToArray());
            Assert.DoesNotContain("timeout", output);
            Assert.DoesNotContain("error:", output);
            return output;
        }

        static void Has(string text, params string[] lines) { foreach (var line in lines) Assert.Contains(line, text); }

        [Fact]
        public void LevelPlayedByTouches_EndsOnResults_AndLateOrMissedTouchesShowGoodsAndFails()
        {
            using var g = new Game();
            Level(g, "kinds.layesta", "All Kinds", 1, 0, ("", Game.Chart(EveryKind, new[] { (3f, 0f, 1f) })));
            const string R = "call LytResultDisplayer.";
            var clean = new TunerInput().Tap(1.0f, 0).Down(1.4f, 90).Up(1.6f).Flick(2.0f, 180, false).Flick(2.5f, 270, true)
                .Down(2.9f, 0).Up(4.1f).Then("wait 6;print;get LytResultDisplayer.Score.color;" + R + "Retry;wait-scene LytTuner");
            // Late tap (good), slide untouched, flick-in note flicked outwards, flick out, hold let go after 2 ticks.
            var poor = new TunerInput().Tap(1.1f, 0).Flick(2.0f, 180, true).Flick(2.5f, 270, true).Down(2.9f, 0).Up(3.4f)
                .Then("wait 6;print;get LytResultDisplayer.Score.color;" + R + "Back;" + R + "SupportMe;" + R + "RaiseSupportRequest;wait 1;print;" + R +
                    "Back;wait-scene LytMain");
            var output = Run(g, Enter, clean.Lines, poor.Lines);
            var parts = output.Split("== LytResult ==");
            Has(parts[1], "Songname: All Kinds", "Score: 10000009\n", "Accuracy: 100.00%", "MaxCombo: 9", "Perfects: 9", "Goods: 0", "Fails: 0",
                "Score.color = RGBA(1.000, 0.850, 0.300, 1.000)"); // all perfect
            // 3 perfects and a good of 9 notes; accuracy (78.26 + 3 * 100) / 9; the longest run is flick out and two ticks.
            Has(parts[2], "Score: 3888891", "Accuracy: 42.03%", "MaxCombo: 3", "Perfects: 3", "Goods: 1", "Fails: 5", "Score.color = RGBA(1.000, 1.000, 1.000, 1.000)");
            Has(parts[3], "Support/SupportText: 支持作者", "ToastText: 当前平台无法购买");
            Assert.Contains("OpenURL: https://afdian.net/@sampleauthor", g.LastLog);
            // The best score and accuracy of the level, which names no difficulty, stay after a poorer play and in a new game process.
            Has(Run(g, Enter.Take(3), new[] { "print" }), "HighscoreText: 10000009", "HighAccuracyText: 100.00%");
        }

        [Fact]
        public void EnterGameplay_LoadsEachChartForm_AndAFailedLoadReturnsToTheSongList()
        {
            using var g = new Game();
            Level(g, "a.layesta", "Default", 1, 1, ("MasterDefault", Game.Chart(new[] { (0, 1f, 0f) })));
            Level(g, "b.layesta", "Two Charts", 1, 2, ("Easy", Game.Chart(new[] { (0, 1f, 0f) })), ("Hard", Game.Chart(EveryKind)));
            // Version 2 names its chart by base64; events out of order, unknown types skipped, the hold ticks on the
            // chart's tempo at its time (240: every 0.125 s, 9 ticks in 1 s).
            Level(g, "c.layesta", "Version Two", 2, 3, ("Expert 极", TunerInput.Chart(new[] { (0, 2f, 90f), (1, 1.5f, 0f), (0, 1f, 0f), (20, 1f, 0f) },
                Event(5, 3, 0, ",\"Duration\":1")).Replace("0,\"Bpm\":120}]", "0,\"Bpm\":60},{\"Timing\":2,\"Bpm\":240}]")));
            Level(g, "d.layesta", "Lost Chart", 1, 4, ("Easy", (string)null));
            string[] Check(params string[] keys) => ("call LytSongSelecting.EnterGameplay;wait-scene LytTuner;print;get LytResultManager.singleNoteScore;" +
                "get LimProjectManager.Background.sprite.rect;get LimTunerManager.MediaPlayerManager.MusicPlayer.clip.length;call LytGameplayManager.Play;" +
                "wait 1.3;get LytResultManager.fails;call LytGameplayManager.GiveUp;wait-scene LytMain").Split(';').Concat(keys).ToArray();
            var output = Run(g, Enter.Take(3), Check("key DownArrow", "wait 1", "call LytSongSelecting.RollDifficulty"),
                Check("key DownArrow", "key DownArrow", "wait 1"), Check("key DownArrow", "key DownArrow", "key DownArrow", "wait 1"), new[] { Enter[3], "wait 3", "scene" });
            var runs = output.Split("== LytTuner ==").Skip(1).ToArray();
            Assert.Equal(3, runs.Length);
            // Notes (taps and hold ticks) of the chosen chart share the score; the tap at 1 s, in any order written, is missed.
            foreach (var (run, name, notes) in new[] { (runs[0], "Default", 1), (runs[1], "Two Charts", 4), (runs[2], "Version Two", 11) })
                Has(run, "ChartNameText: " + name, "singleNoteScore = " + (10000000.0 / notes).ToString(CultureInfo.InvariantCulture) + "\n",
                    "sprite.rect = (x:0.00, y:0.00, width:16.00, height:9.00)", "clip.length = 8.1", "fails = 1\n");
            Assert.EndsWith("scene: LytMain\n", output);
            Assert.Contains("Level not loaded: ", g.ErrorLog);
        }

        [Fact]
        public void BuiltInSong_AutoPlaysToItsEnd_AndReturnsToTheSongListWithoutResults()
        {
            using var g = new Game();
            var output = Run(g, Enter, ("call LytGameplayManager.SwitchAuto;call LytGameplayManager.Play;wait 7.5;get LytResultManager.totalScore;" +
                "get LytResultManager.perfects;get LytJudgeManager.MaxCombo;wait 3;print").Split(';'));
            // 5 taps and 7 hold ticks, each within 30 ms; then the song list, nothing stored.
            Has(output, "totalScore = 10000012\n", "perfects = 12\n", "MaxCombo = 12\n", "== LytMain ==", "HighscoreText: 0\n");
            Assert.DoesNotContain("== LytResult ==", output);
        }

        [Fact]
        public void PauseFocusDelayRetryGiveUpAndMagic_DoWhatTheySay()
        {
            using var g = new Game();
            const string M = "call LytGameplayManager.", T = "get LimTunerManager.ChartTime;";
            var output = Run(g, Enter, (M + "Play;frames 29;" + M + "Pause;print;wait 1;" + T + M + "Play;frames 29;focus off;print;focus on;" + T +
                M + "AdjustDelay 100;" + T + "get LytGameplayManager.DelayInputField.text;" + M + "GiveUp;wait-scene LytMain;" + Enter[3] + ";" + Enter[4] + ";" + T +
                M + "Play;wait 1;" + M + "Retry;wait-scene LytTuner;" + T + M + "SwitchAuto;" + M + "Play;frames 138;" + M + "Magic;wait-scene LytResult;print").Split(';'));
            var pauses = output.Split("PausingCanvas/PausedText: 已暂停");
            Assert.Equal(3, pauses.Length);
            // Stopped at the pause for a second, stopped on losing focus, 100 ms behind the music after AdjustDelay 100;
            // a new start, and one after Retry, keep that delay.
            var times = Regex.Matches(output, @"ChartTime = (\S+)").Select(m => MathF.Round(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 3));
            Assert.Equal(new[] { 0.5f, 1f, 0.9f, -0.1f, -0.1f }, times);
            Assert.Contains("DelayInputField.text = 0.1\n", pauses[2]);
            // Auto play to 2.2 s: the taps at 1.5 and 2.0 s of 12 notes, then Magic shows results.
            Has(output, "Canvas/Result/Perfects: 2\n", "Canvas/Result/Score: 1666668\n");
        }

        [Fact]
        public void NotesApproachAlongTheirPath_WithAndWithoutTheJobSystem_AtTheChartSpeed()
        {
            using var g = new Game();
            Level(g, "place.layesta", "Place", 1, 0, ("Hard", Game.Chart(new[] { (0, 1f, 0f), (0, 1.5f, 90f) })));
            string[] Place(string jobs, string speed) => ("call LytSettingManager.InitializeModel;toggle LytSettingManager.UseJobSystem " + jobs + ";" + Enter[3] + ";" +
                Enter[4] + ";slider LytGameplayManager.ChartSpeedSlider " + speed + ";call LytGameplayManager.Play;frames 30;" +
                "get LimTunerManager.TapNoteManager.linePoints.items;call LytGameplayManager.GiveUp;wait-scene LytMain").Split(';');
            var output = Run(g, Enter.Take(3), Place("off", "70"), Place("on", "70"), Place("on", "35"));
            var runs = output.Split("linePoints.items = ").Skip(1).ToArray();
            // At 0.5 s and speed 7 (70 % of the rim's radius of 10 a second) the 1 s note is 6.5 from the centre, the
            // 1.5 s one 3; each arc spans 30 degrees round its angle. At speed 3.5: 8.25 and 6.5.
            Assert.Equal(3, runs.Length);
            for (int i = 0; i < 3; i++)
                Has(runs[i], i < 2 ? "(1.7, 0.0, -6.3)" : "(2.1, 0.0, -8.0)", i < 2 ? "(-2.9, 0.0, -0.8)" : "(-6.3, 0.0, -1.7)");
        }

        [Fact]
        public void CameraMotionsAndHoldJoints_MoveWhereTouchesAreJudged()
        {
            // Turn 90 degrees; move 4 along X (screen left 180 px: X points left), 2 along Z (up 90 px) and 3 along Y.
            var chart = TunerInput.Chart(new[] { (0, 1f, 0f), (0, 3f, 0f) }, Event(13, 0, 0, ",\"Duration\":0.5,\"ctp\":90"),
                Event(8, 0, 0, ",\"Duration\":0.5,\"ctp\":4,\"ctp1\":2"), Event(10, 0, 0, ",\"Duration\":0.5,\"ctp\":3"),
                Event(5, 1.5f, 0, ",\"Duration\":1,\"Bpm\":120,\"joints\":{\"j\":[{\"idx\":0,\"d_deg\":90,\"d_time\":1}]}"));
            using var g = new Game();
            Level(g, "camera.layesta", "Camera", 1, 0, ("Hard", chart));
            var input = new TunerInput { CenterX = 780, CenterY = 630, Rotation = 90 };
            input.Until(0.7f).Then("get LimTunerManager.CameraManager.Tuner.localPosition;get LimTunerManager.CameraManager.CurrentTunerScreenCenter");
            // The hold turns from 0 to 90 degrees in 1 s; the finger follows it at each tick, then lets go.
            input.Tap(1, 0).Down(1.4f, 0).Move(1.74f, 22.5f).Move(1.99f, 45).Move(2.24f, 67.5f).Move(2.49f, 90).Up(2.6f);
            input.Rotation = 0; input.CenterX = 960; input.CenterY = 540; // where the last tap would be without the motions
            input.Tap(3, 0).Until(3.3f).Then("get LytResultManager.perfects;get LytResultManager.fails");
            var output = Run(g, Enter, input.Lines);
            Has(output, "localPosition = (4.0, 3.0, 2.0)", "CurrentTunerScreenCenter = (780.0, 630.0)", "perfects = 6\n", "fails = 1\n");
        }

        [Fact]
        public void JudgeWindows_DecideScoreAccuracyComboAndDelay()
        {
            using var g = new Game();
            var degrees = new[] { 0f, 90, 180, 270, 45, 135, 225 };
            Level(g, "rules.layesta", "Rules", 1, 0, ("Hard", Game.Chart(degrees.Select((d, i) => (0, 1 + i * 0.5f, d)).ToArray())));
            var input = new TunerInput();
            // Frames off each note: on time and 50 ms late (perfects), 100 ms early and 67 ms late (goods), 167 ms late
            // (fail), none (fail once 200 ms have passed), 50 ms early (perfect, without the < 30 ms extra point).
            var offsets = new int?[] { 0, 3, -6, 4, 10, null, -3 };
            for (int i = 0; i < 7; i++)
            {
                if (i == 5) input.Until(3.69f).Then("get LytResultManager.fails").Until(3.75f).Then("get LytResultManager.fails");
                if (offsets[i] is int f) input.Tap(1 + i * 0.5f + f / 60f, degrees[i]);
            }
            var output = Run(g, Enter, input.Then("wait 6;print").Lines);
            // 3 * 10000000 / 7 + 2 * 10000000 / 14 + 1; accuracy (100 + 100 + 78.26 + 90 + 26.09 + 0 + 100) / 7.
            Has(output, "fails = 1\nLytResultManager.fails = 2\n", "Score: 5714286\n", "Accuracy: 70.62%", "MaxCombo: 4", "Perfects: 3", "Goods: 2",
                "Fails: 2", "AverageDelay: +0.090");
        }
    }
}
