// The customize screen, the settings panel and the small always-on parts, driven by the example's input lines.
using System.Globalization;
using System.IO;
using System.Net;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Layesta.Tests
{
    /// <summary>
    /// Each run starts a new game process. PlayerPrefs.json in the persistent folder is the only
    /// thing carried from one run to the next, and Save can overwrite it between runs.
    /// </summary>
    public class CustomizeTests
    {
        static readonly string[] ToMain = { "wait-text 触摸以开始", "touch 10 10", "wait-scene LytMain" };
        /// <summary>
        /// ToCustomize opens the customize screen. This ToTuner enters normal play through
        /// EnterGameplay, not the editor mode used by CoopTests.
        /// </summary>
        static readonly string[] ToCustomize = ToMain.Concat(new[] { "call LytSongSelecting.Customize", "wait-scene LytCustomize" }).ToArray();
        static readonly string[] ToTuner = ToMain.Concat(new[] { "call LytSongSelecting.EnterGameplay", "wait-scene LytTuner" }).ToArray();
        const string M = "LytCustomizeManager.", S = "LytSettingManager.";
        /// <summary>
        /// A saved customization with every effect on, darkness 0.5, transparency 0.6 and note
        /// quality 3. Tests derive other saves from it with string Replace: dropping StructLevel
        /// gives an older save, and setting Spectrum to false turns the core spectrum off.
        /// </summary>
        const string AllOn = "{\"StructLevel\":1,\"BackgroundImageScale\":1.0,\"BackgroundDarkness\":0.5,\"BackgroundTransparency\":0.6,\"Spectrum\":true,\"CoreEffect\":true,\"BorderEffect\":true,\"NoteQuality\":3}";

        static string[] Lines(string[] start, params string[] more) => start.Concat(more).ToArray();
        /// <summary>get lines: "Bg." stands for the customize manager's background renderer, "M." for the manager.</summary>
        static string G(string path) => "get " + path.Replace("Bg.", M + "TunerBackgroundRenderer.").Replace("M.", M);
        /// <summary>
        /// Collects, in printed order, the value of every line shaped "name.member = value". Screen
        /// dumps such as "NoteQualityText: 3" use ": " and contain '/', so they are left out. An
        /// empty value comes back as "".
        /// </summary>
        static string[] Gets(string output) => Regex.Matches(output, @"^[\w.]+ = (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        static string Persistent(Game g, string file) => Path.Combine(g.Home, "persistent", file);

        /// <summary>
        /// The prefs file is a JSON object of strings. Its "Customization" entry is itself JSON, so
        /// it is deserialized twice. The call throws if that key is missing.
        /// </summary>
        static LytCustomization Saved(Game g) => JsonConvert.DeserializeObject<LytCustomization>(
            JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(File.ReadAllText(Persistent(g, "PlayerPrefs.json")))["Customization"]);

        /// <summary>
        /// Replaces the whole prefs file, so any other stored preference is dropped, leaving only
        /// the customization.
        /// </summary>
        static void Save(Game g, string json)
        {
            Directory.CreateDirectory(Path.Combine(g.Home, "persistent"));
            File.WriteAllText(Persistent(g, "PlayerPrefs.json"), JsonConvert.SerializeObject(new { Customization = json }));
        }

        [Fact]
        public void CustomizeLoadsTheSavedSettingsAppliesThemAndFillsTheControls()
        {
            using var g = new Game();
            Save(g, AllOn);
            // The values read back are, in order: background colour r and a, the core and border
            // materials, the core material's values, the spectrum toggle, and BgScale's
            // interactable flag. Then the spectrum lock is checked before and after turning the
            // core effect off, and the default material's values are read after turning it on
            // again.
            var o = g.Run(Lines(ToCustomize, "print", G("Bg.color.r"), G("Bg.color.a"), G("M.CoreSpriteRenderer.sharedMaterial.name"),
                G("M.BorderSpriteRenderer.sharedMaterial.name"), G("M.Tcore.values"), G("M.CoreSpectrumToggle.isOn"), G("M.BgScale.interactable"),
                // The core effect locks the spectrum toggle.
                G("M.CoreSpectrumToggle.interactable"), "toggle " + M + "CoreEffectToggle off", G("M.CoreSpectrumToggle.interactable"), G("M.CoreSpriteRenderer.sharedMaterial.name"),
                // Turned on again, the spectrum choice goes to the core's material, not to the shared default.
                "toggle " + M + "CoreEffectToggle on", G("M.SpriteDefault.values")));
            Assert.Contains("BgTransparnecyText: 0.60", o);
            Assert.Contains("NoteQualityText: 3", o);
            // color.a equals the saved transparency of 0.6. SpriteDefault's values stay empty,
            // showing that the spectrum setting went onto Tcore.
            Assert.Equal(new[] { "0.5", "0.6", "Tcore", "Tborder", "[_Spectrum, 1]", "True", "False", "True", "False", "SpriteDefault", "" }, Gets(o));
        }

        [Fact]
        public void TunerAppliesTheSavedCustomizationFeedsTheCoreWhilePlayingAndAnimatesTheRing()
        {
            using var g = new Game();
            Save(g, AllOn);
            const string T = "get LytTunerCoreSpectrum.coreMaterial.values", R = "get LytTunerRingShaderController.Stir";
            // The core's material is read before Play and again after one second of play. Stir is
            // read five frames after StirEncrease and again a second later.
            var o = Gets(g.Run(Lines(ToTuner, G("M.CoreSpriteRenderer.sharedMaterial.name"), G("Bg.color.r"), T, "call LytGameplayManager.Play", "wait 1", T,
                "call LytTunerRingShaderController.StirEncrease", "frames 5", R, "wait 1", R)));
            Assert.Equal(new[] { "Tcore", "0.5", "[_Spectrum, 1]" }, o.Take(3));
            // After a second of play, the core's material has gained a _Spectrums value besides
            // _Spectrum.
            Assert.Contains("_Spectrums", o[3]);
            // Five frames into the ring animation, Stir has risen but is still below 0.004. A
            // second later it reads exactly 0.005.
            Assert.InRange(float.Parse(o[4], CultureInfo.InvariantCulture), 0.0001f, 0.004f);
            Assert.Equal("0.005", o[5]);

            // With Spectrum off in the save, the tuner shows no LytTunerCoreSpectrum, so the same
            // get line prints an error instead of a value.
            Save(g, AllOn.Replace("\"Spectrum\":true", "\"Spectrum\":false"));
            Assert.Contains("error: no LytTunerCoreSpectrum on screen", g.Run(Lines(ToTuner, T)));
        }

        [Fact]
        public void HandlersChangeTheirSettingAndTheChoiceSurvivesARestart()
        {
            using var g = new Game();
            // Each handler is driven through its control, and everything is persisted by returning
            // to the main scene.
            var o = g.Run(Lines(ToCustomize, "slider " + M + "BgDarkness 0.5", "slider " + M + "BgTransparency 0.3", "slider " + M + "NoteQualitySlider 4",
                G("Bg.color.r"), G("Bg.color.a"), "toggle " + M + "BgDynamicBlur on", "slider " + M + "BgQuality 2", G("Bg.sharedMaterial.name"),
                "toggle " + M + "CoreEffectToggle on", "toggle " + M + "CoreSpectrumToggle on", "toggle " + M + "BorderEffectToggle on",
                G("M.CoreSpriteRenderer.sharedMaterial.name"), G("M.Tcore.values"), G("M.BorderSpriteRenderer.sharedMaterial.name"),
                "print", "call LytCustomizeManager.ReturnToMain", "wait-scene LytMain"));
            // Dynamic blur is kept off: the background keeps the plain sprite material.
            Assert.Equal(new[] { "0.5", "0.3", "SpriteDefault", "Tcore", "[_Spectrum, 1]", "Tborder" }, Gets(o));
            Assert.Contains("BgQualityText: 2", o);
            var c = Saved(g);
            // BgQuality 2 is stored even though dynamic blur stays off. The tuple puts each
            // expected value against its field in order.
            Assert.Equal((0.5f, 0.3f, 4, 2, false, true, true, true), (c.BackgroundDarkness, c.BackgroundTransparency, c.NoteQuality,
                c.DynamicBlurQuality, c.DynamicBlur, c.CoreEffect, c.Spectrum, c.BorderEffect));

            // A new process reads the saved values back into the texts and the border material.
            o = g.Run(Lines(ToCustomize, "print", G("M.BorderSpriteRenderer.sharedMaterial.name")));
            Assert.Contains("BgDarknessText: 0.50", o);
            Assert.Contains("NoteQualityText: 4", o);
            Assert.Equal(new[] { "Tborder" }, Gets(o));
        }

        [Fact]
        public void PickedImageIsCopiedAndShownScaledAndResetBringsBackTheBuiltIn()
        {
            using var g = new Game();
            var picked = Path.Combine(g.Home, "photo.png");
            // The picked file is a copy of the built-in background.png. LAYESTA_GALLERY_PICK makes
            // the gallery return its path.
            File.Copy(Path.Combine(Game.Bin, "Resources", "BuiltInSongs", "FirstLight", "background.png"), picked);
            g.Env["LAYESTA_GALLERY_PICK"] = picked;
            var o = g.Run(Lines(ToCustomize, "call LytCustomizeManager.OnImageSelect", G("Bg.sprite.texture.width"), G("Bg.flipX"),
                G("M.TunerBackgroundSpriteMask.enabled"), "slider " + M + "BgScale 2", G("Bg.transform.localScale"),
                "call LytCustomizeManager.OnScaleReset", G("Bg.transform.localScale"), "print"));
            var copy = Persistent(g, "CustomizeBackground.png");
            Assert.True(File.Exists(copy));
            // The picture is copied into the persistent folder, and the saved path names the copy,
            // not the picked file.
            Assert.Equal(copy, Saved(g).BackgroundImagePath);
            // The picture's own size (not the built-in's 1920), flipped, masked, scaled.
            Assert.Equal(new[] { "16", "True", "True", "(2.0, 2.0, 0.0)", "(1.0, 1.0, 0.0)" }, Gets(o));
            // OnScaleReset returns the scale to 1 in both the transform and the text.
            Assert.Contains("BgScaleText: 1.0", o);

            // After a restart the copy is shown; a gallery that picks nothing changes nothing; reset brings back the built-in.
            g.Env.Remove("LAYESTA_GALLERY_PICK");
            // flipX reads True before and after an empty pick, so both the restart and the empty
            // pick kept the copied picture.
            o = g.Run(Lines(ToCustomize, G("Bg.flipX"), "call LytCustomizeManager.OnImageSelect", G("Bg.flipX"),
                "call LytCustomizeManager.OnBackgroundReset", G("Bg.sprite.name"), G("Bg.flipX")));
            Assert.Equal(new[] { "True", "True", "pBackground", "False" }, Gets(o));
            // Resetting the background also clears the stored image path.
            Assert.Null(Saved(g).BackgroundImagePath);
        }

        [Fact]
        public void LegacyFileIsImportedAndAnOlderOrBrokenSaveGivesTheDefaults()
        {
            using var g = new Game();
            var legacy = Persistent(g, "Settings/Customization.json");
            Directory.CreateDirectory(Path.GetDirectoryName(legacy));
            // The old settings file sits in persistent/Settings/Customization.json and holds the
            // same JSON as AllOn.
            File.WriteAllText(legacy, AllOn);
            Assert.Contains("BgDarknessText: 0.50", g.Run(Lines(ToCustomize, "print")));
            // The import deletes the old file and moves its values into the prefs, so later runs
            // read them from there only.
            Assert.False(File.Exists(legacy));
            Assert.Equal(0.5f, Saved(g).BackgroundDarkness);

            // A save without StructLevel and one that does not parse both give the same result:
            // darkness 0.20 and the core effect off.
            foreach (var old in new[] { AllOn.Replace("\"StructLevel\":1,", ""), "{broken" })
            {
                Save(g, old);
                var o = g.Run(Lines(ToCustomize, "print", G("M.CoreSpriteRenderer.sharedMaterial.name")));
                Assert.Contains("BgDarknessText: 0.20", o);
                Assert.Equal(new[] { "SpriteDefault" }, Gets(o)); // effects start off on Android
            }
        }

        [Fact]
        public void SettingsPanelStoresItsChoicesResizesTheScreenAndSwitchesTheBlur()
        {
            using var g = new Game();
            // The first run changes each setting once. The second run, in a new process, checks
            // what was stored.
            var o = g.Run(Lines(ToMain, "call LytSettingManager.InitializeModel", "get " + S + "CompressedAudio.interactable",
                "slider " + S + "GraphicResolutionSlider 5", "wait-text 960x540 5", "get LytSceneUtility.ToastText.text", "toggle " + S + "UseOboe off", "toggle " + S + "CompressedAudio on",
                "toggle " + S + "DisplayJudgeDeltaTime on", "toggle " + S + "DisableGameplayGC off", "toggle " + S + "UseJobSystem off",
                "toggle " + S + "UseBlur on", "get GaussianBlurOptimize.Blur.shader.name", "get GaussianBlurOptimize.BlurHQ.shader.name"));
            // Slider value 5 leads to a toast naming 960x540, and switching blur on selects the
            // BlurS and BlurHQS shaders.
            Assert.Equal(new[] { "False", "分辨率已设置为 960x540", "BlurS", "BlurHQS" }, Gets(o)); // Oboe, on by default on Android, locks compressed audio

            var toggles = new[] { "DisplayJudgeDeltaTime", "CompressedAudio", "DisableGameplayGC", "UseOboe", "UseJobSystem", "UseBlur" };
            // The blur shader is read before InitializeModel, so the stored blur choice is already
            // applied when the game starts.
            o = g.Run(Lines(ToMain, new[] { "get GaussianBlurOptimize.Blur.shader.name", "call LytSettingManager.InitializeModel", "print" }
                .Concat(toggles.Select(t => "get " + S + t + ".isOn")).Concat(new[] { "call LytSongSelecting.Customize", "wait-scene LytCustomize", G("M.BackgroundTexture.width") }).ToArray()));
            Assert.Contains("GraphicResolutionText: 0.5x", o);
            // In order: the blur shader, the six toggles in the order of the toggles array, and
            // the customize background texture, whose width of 960 matches the stored resolution.
            Assert.Equal(new[] { "BlurS", "True", "True", "False", "False", "False", "True", "960" }, Gets(o));
        }

        [Fact]
        public void NotchFollowsTheSafeAreaAndRotationFollowsTheAxis()
        {
            using var g = new Game();
            // The safe area is given as x, y, width and height: 100, 20, 1720 and 1000.
            g.Env["LAYESTA_SAFE_AREA"] = "100,20,1720,1000";
            var o = Gets(g.Run(Lines(ToCustomize, "frames 2", "get Notch.Left", "get Notch.Right", "get Notch.Top", "get Notch.Bottom",
                "get NotchComponent.rect.offsetMin", "get NotchComponent.rect.offsetMax",
                "axis Horizontal 1", "frames 30", "axis Horizontal 0", "frames 5", "get RotationController.transform.eulerAngles.y")));
            // Right 100 and Top 60 fit a 1920x1080 screen (1920 - 100 - 1720 and 1080 - 20 -
            // 1000). The rect is inset by those margins, with offsetMax negative.
            Assert.Equal(new[] { "100", "100", "60", "20", "(100.0, 20.0)", "(-100.0, -60.0)" }, o.Take(6));
            // Thirty frames at a full Horizontal axis leave the controller turned 30 degrees.
            // Equal with precision 2 compares the values rounded to two decimals.
            Assert.Equal(30f, float.Parse(o[6], CultureInfo.InvariantCulture), 2);
        }

        [Fact]
        public void DebugLogKeepsTheLast200Characters()
        {
            using var g = new Game();
            string a = new string('a', 150), b = new string('b', 120);
            // A 150-character line is logged and then a 120-character one, which together exceed
            // the 200-character limit.
            var o = g.Run(Lines(ToMain, "call LytDebugManager.LogLine " + a, "call LytDebugManager.LogLine " + b, "get LytDebugManager.Message.Length", "print"));
            Assert.Equal(new[] { "200" }, Gets(o));
            // The shown text starts with the newest line, followed by " / " and the start of the
            // older line.
            Assert.Contains("DebugText: " + b + " / " + a.Substring(0, 79) + "\n", o);
        }

        [Fact]
        public void LoggedExceptionReachesTheErrorLogAndAToast()
        {
            // A signed-in player changes language; the server answers no JSON.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var origin = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add(origin + "/");
            server.Start();
            // Every request gets an HTML body. When the listener stops at the end of the test,
            // GetContext throws, the exception is caught, and the loop ends because IsListening is
            // false.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (server.IsListening)
                    try { var c = server.GetContext(); c.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("<html>busy</html>")); c.Response.Close(); }
                    catch (System.Exception) { }
            });
            using var g = new Game();
            g.Env["LAYESTA_SERVICE_ORIGIN"] = origin;
            Directory.CreateDirectory(Persistent(g, "Settings"));
            // This stored user info makes the player signed in, so changing the language sends a
            // request to LAYESTA_SERVICE_ORIGIN.
            File.WriteAllText(Persistent(g, "Settings/UserInfo.json"), "{\"AccessToken\":\"t\",\"Id\":\"1\",\"Username\":\"u\"}");
            var o = g.Run(Lines(ToMain, "call LytSongSelecting.RollLanguage", "wait-text JsonReaderException 10", "print"));
            Assert.Contains("ToastText: Exception / JsonReaderException", o);
            // The same exception also lands in the error log file under sdcard/Layesta.
            Assert.Contains("JsonReaderException", g.ErrorLog);
        }
    }
}
