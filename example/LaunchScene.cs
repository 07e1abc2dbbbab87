// LytLaunch: the persistent objects (LayestaSystem with the database, localization and log utilities;
// LytSceneUtility with its mask, loading text, toast and BGM; the plug-ins' [DOTween] and UIManager)
// and the launch screen.
using System.IO;
using System.Linq;
using Layesta.Model;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        /// <summary>
        /// Registered through the Scene attribute; Host.Start loads this scene first.
        /// </summary>
        [Scene("LytLaunch")]
        static void Launch()
        {
            // The persistent objects are built only while no LayestaSystem instance exists, so a
            // later load of this scene reuses them and rebuilds only the launch screen below.
            if (LayestaSystem.Instance == null)
            {
                var system = Obj("LayestaSystem");
                var db = Add<LytDatabase>("LytDatabase", system.transform);
                var localization = Add<LytLocalizationManager>("LytLocalizationManager", system.transform);
                // The fonts and the string tables are both listed in the same order, Chinese first
                // and English second.
                localization.DefaultFonts = new[] { new Font("zh"), new Font("en") };
                localization.StringLists = new[] { StringList("zh"), StringList("en") };
                Add<LytLogUtility>("LytLogUtility", system.transform);
                Add<LytPurchasingManager>("LytPurchasingManager", system.transform);
                var debug = Add<LytDebugManager>("LytDebugManager", system.transform);
                Wire(debug);
                var s = system.AddComponent<LayestaSystem>();
                // The songs are read from disk here, before the scene utility is built, because
                // the BGM clip further down comes from this list.
                s.BuiltInSongs = BuiltInSongs();

                var util = Obj("LytSceneUtility");
                var canvas = util.AddComponent<Canvas>();
                var u = util.AddComponent<LytSceneUtility>();
                u.Canvas = canvas;
                // The mask and the loading text start fully transparent; Host.Visible counts alpha
                // below 0.01 as hidden, so print does not list them.
                u.Mask = Add<Image>("Mask", util.transform);
                u.Mask.color = Color.clear;
                u.NowLoading = Add<Text>("NowLoading", util.transform);
                u.NowLoading.text = "Now Loading";
                u.NowLoading.color = Color.clear;
                var toast = Obj("Toast", util.transform);
                u.ToastRect = toast.GetComponent<RectTransform>();
                u.ToastCanvas = toast.AddComponent<CanvasGroup>();
                u.ToastCanvas.alpha = 0f;
                u.ToastText = Add<Text>("ToastText", toast.transform);
                u.ToastText.fontSize = 30;
                u.ToastText.rectTransform.sizeDelta = new Vector2(760, 0);
                // The toast starts both inactive and at alpha 0.
                toast.SetActive(false);
                u.BGM = Add<AudioSource>("BGM", util.transform);
                u.BGM.loop = true;
                // With no song folders, FirstOrDefault returns null, the ?. stops there, and the
                // BGM has no clip.
                u.BGM.clip = s.BuiltInSongs.FirstOrDefault()?.Music;
                Object.DontDestroyOnLoad(Obj("[DOTween]"));
                Object.DontDestroyOnLoad(Obj("UIManager"));
            }

            var launch = Obj("LytLaunchManager");
            var m = launch.AddComponent<LytLaunchManager>();
            // Wire creates Blur, Layesta and TouchToStart, which the next three lines use, so it
            // must run first.
            Wire(m);
            m.Blur.color = Color.clear;
            Label("LayestaTitle", m.Layesta.transform, "Layesta", "Layesta");
            Label("TouchToStartText", m.TouchToStart.transform, "触摸以开始", "Touch to start");
        }

        /// <summary>
        /// Fills a new LytLocalizableString from Resources/Localization/LANGUAGE.json and names the
        /// asset after the language; a missing file throws.
        /// </summary>
        static LytLocalizableString StringList(string language)
        {
            var list = ScriptableObject.CreateInstance<LytLocalizableString>();
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(DataFolder, "Localization", language + ".json")), list);
            list.name = language;
            return list;
        }

        /// <summary>The songs shipped in Resources/BuiltInSongs: info.json, chart_DIFFICULTY.txt, music.mp3, background.png.</summary>
        static System.Collections.Generic.List<LytBuiltInSong> BuiltInSongs()
        {
            var songs = new System.Collections.Generic.List<LytBuiltInSong>();
            // The folders are sorted by path, so the song order and the first song (the BGM) do
            // not depend on the order in which the file system lists them.
            foreach (var folder in Directory.GetDirectories(Path.Combine(DataFolder, "BuiltInSongs")).OrderBy(f => f))
            {
                var song = JsonConvert.DeserializeObject<LytBuiltInSong>(File.ReadAllText(Path.Combine(folder, "info.json")));
                // Each entry in the song's Charts list, for example "Hard", loads chart_Hard.txt
                // as a TextAsset named "Hard".
                song.ChartFiles = song.Charts.Select(c => new TextAsset(File.ReadAllBytes(Path.Combine(folder, "chart_" + c + ".txt")), c)).ToArray();
                song.Music = AudioClip.FromMp3(File.ReadAllBytes(Path.Combine(folder, "music.mp3")), song.Name);
                // The 2×2 size is only a starting size; LoadImage resizes the texture to the PNG,
                // so a 1920×1080 image gives a sprite rect of 0,0,1920,1080 with its pivot at the
                // centre.
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(Path.Combine(folder, "background.png")));
                song.Background = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                songs.Add(song);
            }
            return songs;
        }
    }
}
