// LytMain: the song list (LytSongSelecting with its LytSongView prefab), the settings panel
// (LytSettingManager, its controls wired to its handlers), the billboard and the UI blur materials.
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        /// <summary>
        /// Registered as the builder of "LytMain" through the Scene attribute.
        /// </summary>
        [Scene("LytMain")]
        static void MainMenu()
        {
            var canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            // The canvas is sized to the current screen; SongSelecting receives this RectTransform
            // as RootCanvas.
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);

            var blur = canvas.AddComponent<GaussianBlurOptimize>();
            // The blur is wired before the other components, so when a later Wire call needs a
            // GaussianBlurOptimize, FindInScene returns this one instead of creating another.
            Wire(blur);

            var selecting = Obj("SongSelecting", canvas.transform).AddComponent<LytSongSelecting>();
            selecting.RootCanvas = canvas.GetComponent<RectTransform>();
            selecting.SelectionPrefab = Prefab("SongView", go =>
            {
                var view = go.AddComponent<LytSongView>();
                view.rectTransform = go.GetComponent<RectTransform>();
                view.text = Add<Text>("Name", go.transform);
            });
            // ListTransform is set before Wire, so Wire keeps it instead of creating a new child.
            selecting.ListTransform = Obj("List", canvas.transform).transform;
            Wire(selecting);
            // SongOperationPanel and SortModeText are created by the Wire call just above.
            selecting.SongOperationPanel.SetActive(false);
            selecting.SortModeText.text = "T↓";
            Label("PlayLabel", canvas.transform, "开始", "Play");
            Label("CustomizeLabel", canvas.transform, "自定义", "Customize");
            Label("GetLevelsLabel", canvas.transform, "获取谱面", "Get levels");

            var settings = Obj("Settings", canvas.transform).AddComponent<LytSettingManager>();
            Wire(settings);
            var slider = settings.GraphicResolutionSlider;
            slider.minValue = 5;
            slider.maxValue = 10;
            slider.wholeNumbers = true;
            // The slider runs from 5 to 10 in whole steps and starts at 10 without notifying, so
            // the resolution handler does not fire while the scene is built.
            slider.SetValueWithoutNotify(10);
            slider.onValueChanged.AddListener(v => settings.OnResolutionSlide(slider));
            settings.DisplayJudgeDeltaTime.onValueChanged.AddListener(v => settings.OnDisplayJudgeDeltaTimeToggle(settings.DisplayJudgeDeltaTime));
            settings.CompressedAudio.onValueChanged.AddListener(v => settings.OnCompressedAudioToggle(settings.CompressedAudio));
            settings.DisableGameplayGC.onValueChanged.AddListener(v => settings.OnDisableGameplayGCToggle(settings.DisableGameplayGC));
            // These three handlers take no argument, so the listener discards both the value and
            // the toggle.
            settings.UseOboe.onValueChanged.AddListener(v => settings.OnUseOboeToggle());
            settings.UseJobSystem.onValueChanged.AddListener(v => settings.OnUseJobSystemToggle());
            settings.UseBlur.onValueChanged.AddListener(v => settings.OnUseBlurToggle());
            Label("SettingsTitle", settings.transform, "设置", "Settings");

            var billboard = Obj("LayestaBillboard", canvas.transform).AddComponent<LayestaBillboard>();
            Wire(billboard);
            // Billboard is created by Wire and hidden from the start.
            billboard.Billboard.SetActive(false);
        }
    }
}
