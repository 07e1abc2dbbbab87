// LytCustomize: the tuner preview (background with its sprite mask, core and border renderers, turned by
// RotationController) that LytCustomizeManager dresses, its sliders and toggles wired to the handlers,
// and the notch-safe panel. TunerCustomization builds the same manager for the tuner scene, with the
// core spectrum and the ring controller.
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        [Scene("LytCustomize")]
        static void Customize()
        {
            var canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<Notch>();
            var panel = Obj("Panel", canvas.transform);
            panel.AddComponent<NotchComponent>();
            var r = panel.GetComponent<RectTransform>();
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;

            var tuner = Obj("Tuner");
            tuner.AddComponent<RotationController>();
            var m = CustomizeManager(panel.transform, tuner.transform);
            Wire(m);
            m.BgImageSelect.onClick.AddListener(m.OnImageSelect);
            m.BgDynamicBlur.onValueChanged.AddListener(v => m.OnDynamicBlurToggle(m.BgDynamicBlur));
            m.CoreEffectToggle.onValueChanged.AddListener(v => m.OnCoreEffectToggle(m.CoreEffectToggle));
            m.CoreSpectrumToggle.onValueChanged.AddListener(v => m.OnSpectrumToggle(m.CoreSpectrumToggle));
            m.BorderEffectToggle.onValueChanged.AddListener(v => m.OnBorderEffectToggle(m.BorderEffectToggle));
            // Toggles are saved on, as a new toggle is; InitializeCustomize turns them to the settings.
            foreach (var t in new[] { m.BgDynamicBlur, m.CoreEffectToggle, m.CoreSpectrumToggle, m.BorderEffectToggle }) t.SetIsOnWithoutNotify(true);
            Slide(m.BgQuality, 0, 3, true, m.OnQualitySlide);
            Slide(m.BgScale, 0.5f, 3, false, m.OnScaleSlide);
            Slide(m.BgDarkness, 0, 1, false, m.OnDarknessSlide);
            Slide(m.BgTransparency, 0, 1, false, m.OnTransparencySlide);
            Slide(m.NoteQualitySlider, 0, 4, true, m.OnNoteQualitySlide);
            Label("CustomizeTitle", panel.transform, "自定义", "Customize");
        }

        static void Slide(Slider slider, float min, float max, bool whole, System.Action<Slider> handler)
        {
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = whole;
            slider.SetValueWithoutNotify(min);
            slider.onValueChanged.AddListener(v => handler(slider));
        }

        /// <summary>The manager with the tuner's background (and its mask), core and border, and their materials.</summary>
        static LytCustomizeManager CustomizeManager(Transform parent, Transform tuner)
        {
            var m = Add<LytCustomizeManager>("LytCustomizeManager", parent);
            m.TunerBackgroundRenderer = Add<SpriteRenderer>("Background", tuner);
            m.TunerBackgroundSpriteMask = Add<SpriteMask>("BackgroundMask", tuner);
            m.CoreSpriteRenderer = Add<SpriteRenderer>("Core", tuner);
            m.BorderSpriteRenderer = Add<SpriteRenderer>("Border", tuner);
            m.SpriteDefault = new Material(Shader.Find("Sprites/Default")) { name = "SpriteDefault" };
            m.Tcore = new Material(Shader.Find("Tcore")) { name = "Tcore" };
            m.Tborder = new Material(Shader.Find("Tborder")) { name = "Tborder" };
            m.pBackground = BlankSprite("pBackground", 1920, 1080);
            m.BackgroundTexture = new RenderTexture(Screen.width, Screen.height, 0) { name = "BackgroundTexture" };
            m.TunerBackgroundRenderer.sprite = m.pBackground;
            m.TunerBackgroundRenderer.sharedMaterial = m.SpriteDefault;
            m.CoreSpriteRenderer.sharedMaterial = m.Tcore;
            m.BorderSpriteRenderer.sharedMaterial = m.Tborder;
            return m;
        }

        /// <summary>
        /// The tuner scene's customization (for its builder): the manager applying the saved settings (no
        /// controls there), the core spectrum on the core and the ring controller. The manager is made
        /// first so that it starts before the spectrum reads it.
        /// </summary>
        public static LytCustomizeManager TunerCustomization(Transform parent)
        {
            var m = CustomizeManager(parent, parent);
            m.CoreSpriteRenderer.gameObject.AddComponent<LytTunerCoreSpectrum>();
            var ring = Add<SpriteRenderer>("Ring", parent);
            ring.sharedMaterial = new Material(Shader.Find("Tring")) { name = "Tring" };
            ring.gameObject.AddComponent<LytTunerRingShaderController>();
            return m;
        }
    }
}
