/*
 * Keeps the player's visual settings in one serializable object, loads it from preferences,
 * applies it to the background, core and border renderers, and saves it back. Start runs these
 * steps in order: load, apply, fill the UI, then size the render texture. Because of that order,
 * the sliders and toggles receive values that are already in effect. Each UI handler changes one
 * field and updates only the renderer state that field touches, while ApplyCustomization rebuilds
 * the whole background. Saving is skipped unless the active scene is LytCustomize.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plain data stored as JSON under the preferences key Customization; StructLevel marks which
/// layout a saved copy was written with.
/// </summary>
[Serializable]
public class LytCustomization
{
    public int StructLevel;
    public bool DynamicBlur;
    public int DynamicBlurQuality;
    public string BackgroundImagePath;
    public float BackgroundImageScale;
    public float BackgroundDarkness;
    public float BackgroundTransparency;
    public bool Spectrum;
    public bool CoreEffect;
    public bool BorderEffect;
    public int NoteQuality;

    /// <summary>
    /// StructLevel is set to 1 to match the manager's constant, so a fresh object passes the level
    /// check in LoadCustomization.
    /// </summary>
    public void Init()
    {
        StructLevel = 1;
        DynamicBlur = false;
        DynamicBlurQuality = 0;
        BackgroundImagePath = null;
        BackgroundImageScale = 1f;
        BackgroundDarkness = 0.2f;
        BackgroundTransparency = 0.8f;
        Spectrum = true;
        CoreEffect = true;
        BorderEffect = true;
        NoteQuality = 2;

        // The spectrum, core and border effects start off on Android and on elsewhere.
        if (Application.platform == RuntimePlatform.Android)
        {
            Spectrum = false;
            CoreEffect = false;
            BorderEffect = false;
        }
    }
}

public class LytCustomizeManager : MonoBehaviour
{
    public const int PositionSkipBase = 5;
    public const float StructLevel = 1;

    /// <summary>
    /// Assigned in Start, so Instance is null for any caller that runs before this component has
    /// started.
    /// </summary>
    private static LytCustomizeManager instance;
    public static LytCustomizeManager Instance => instance;

    // 커스텀 데이터
    [HideInInspector]
    public LytCustomization Customization;
    /// <summary>
    /// Used only as an import source: when the file exists, its text is moved into preferences and
    /// the file is deleted.
    /// </summary>
    public string CustomizationFilePath => Application.persistentDataPath + "/Settings/Customization.json";

    [Header("Background")]
    public SpriteRenderer TunerBackgroundRenderer;
    public SpriteMask TunerBackgroundSpriteMask;
    public Material SpriteDefault;
    public Material Tb3;
    public Material Tb5;
    public Material Tb7;
    public Material Tb9;
    public Sprite pBackground;
    /// <summary>
    /// Sprite and texture built from the chosen image file; this component creates them and
    /// destroys them in ReleaseCustomizationResources.
    /// </summary>
    private Sprite customBackground;

    [Header("Core")]
    public Material Tcore;
    public SpriteRenderer CoreSpriteRenderer;

    [Header("Border")]
    public Material Tborder;
    public SpriteRenderer BorderSpriteRenderer;

    [Header("Customizing")]
    public RenderTexture BackgroundTexture;
    public Toggle BgDynamicBlur;
    public Button BgImageSelect;
    public Slider BgQuality;
    public Slider BgScale;
    public Slider BgDarkness;
    public Slider BgTransparency;
    public Text BgQualityText;
    public Text BgScaleText;
    public Text BgDarknessText;
    public Text BgTransparnecyText;
    public Toggle CoreEffectToggle;
    public Toggle CoreSpectrumToggle;
    public Toggle BorderEffectToggle;
    public Slider NoteQualitySlider;
    public Text NoteQualityText;

    /// <summary>
    /// Note detail level for other code to read; it comes from the loaded settings, so it is only
    /// valid after Start.
    /// </summary>
    public int Quality => Customization.NoteQuality;

    private void Start()
    {
        instance = this;

        LoadCustomization();
        ApplyCustomization();
        InitializeCustomize();
        RefreshRenderTextureSize();
    }

    private void OnDestroy()
    {
        // Frees the custom texture before saving; saving only writes JSON, so it does not need the
        // texture.
        ReleaseCustomizationResources();
        SaveCustomization();
    }

    public void RefreshRenderTextureSize()
    {
        // A render texture that has been created cannot change size, so it is released, resized to
        // the current screen and created again.
        BackgroundTexture.Release();
        BackgroundTexture.width = Screen.width;
        BackgroundTexture.height = Screen.height;
        BackgroundTexture.Create();
    }

    #region 커스터마이징 관련
    public void LoadCustomization()
    {
        try
        {
            if (File.Exists(CustomizationFilePath))
            {
                PlayerPrefs.SetString("Customization", File.ReadAllText(CustomizationFilePath));
                File.Delete(CustomizationFilePath);
            }

            // Every failure ends with the Init defaults: empty text, JSON that yields null, an
            // exception while reading or parsing, or a saved StructLevel below the constant. For
            // example, JSON with no StructLevel field leaves it at 0, and because 0 < 1 the whole
            // saved object is discarded.
            string settingsStr = PlayerPrefs.GetString("Customization", null);
            if (!string.IsNullOrWhiteSpace(settingsStr))
            {
                Customization = JsonConvert.DeserializeObject<LytCustomization>(settingsStr);
                if (Customization == null)
                {
                    Customization = new LytCustomization();
                    Customization.Init();
                }

                if (Customization.StructLevel < StructLevel)
                {
                    Customization = new LytCustomization();
                    Customization.Init();
                }
            }
            else
            {
                Customization = new LytCustomization();
                Customization.Init();
            }
        }
        catch (Exception)
        {
            Customization = new LytCustomization();
            Customization.Init();
        }
    }

    public void SaveCustomization()
    {
        // Handlers can change settings in other scenes too, but those changes are only written
        // from the customize scene.
        if (SceneManager.GetActiveScene().name != "LytCustomize")
            return;

        PlayerPrefs.SetString("Customization", JsonConvert.SerializeObject(Customization));
    }

    public void ApplyCustomization()
    {
        if (Customization == null)
            return;

        // Each call builds a new texture, so the previous custom sprite and texture are destroyed
        // first to avoid keeping both.
        ReleaseCustomizationResources();

        TunerBackgroundRenderer.transform.localScale = new Vector3(Customization.BackgroundImageScale, Customization.BackgroundImageScale);
        // Resets the material to SpriteDefault, which replaces any blur material that
        // OnQualitySlide chose.
        TunerBackgroundRenderer.material = SpriteDefault;
        // A saved path whose file has since been removed falls back to the built-in background.
        if (Customization.BackgroundImagePath != null && File.Exists(Customization.BackgroundImagePath))
        {
            // 커스텀 이미지가 있다면 커스텀 배경으로 대체한 후 마스크에서 제외시킴
            // 배경의 X축 틀 반전
            Texture2D temp = new Texture2D(2, 2);
            // LoadImage resizes the 2x2 placeholder to the image's real size, so the Rect below
            // covers the whole picture.
            temp.LoadImage(File.ReadAllBytes(Customization.BackgroundImagePath));
            customBackground = Sprite.Create(temp, new Rect(0f, 0f, temp.width, temp.height), new Vector2(0.5f, 0.5f));

            TunerBackgroundRenderer.sprite = customBackground;
            TunerBackgroundRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            TunerBackgroundSpriteMask.enabled = true;
            TunerBackgroundRenderer.flipX = true;

            // Scale can be adjusted only for a custom image; this overrides what
            // OnDynamicBlurToggle set just before calling here.
            if (BgScale != null) BgScale.interactable = true;
        }
        else
        {
            TunerBackgroundRenderer.sprite = pBackground;
            TunerBackgroundRenderer.maskInteraction = SpriteMaskInteraction.None;
            TunerBackgroundSpriteMask.enabled = false;
            TunerBackgroundRenderer.flipX = false;

            if (BgScale != null) BgScale.interactable = false;
        }

        // Darkness dims all three colour channels and transparency sets alpha. With the defaults
        // 0.2 and 0.8 this gives RGB 0.8 and alpha 0.8.
        TunerBackgroundRenderer.color = new Color(1f - Customization.BackgroundDarkness, 1f - Customization.BackgroundDarkness, 1f - Customization.BackgroundDarkness, Customization.BackgroundTransparency);
        if (Customization.CoreEffect)
        {
            CoreSpriteRenderer.sharedMaterial = Tcore;
            CoreSpriteRenderer.sharedMaterial.SetInt("_Spectrum", Customization.Spectrum ? 1 : 0);
        }
        else CoreSpriteRenderer.sharedMaterial = SpriteDefault;
        BorderSpriteRenderer.sharedMaterial = Customization.BorderEffect ? Tborder : SpriteDefault;

        // Calling from here means every full apply, including the one triggered by each handler,
        // is saved when in the customize scene.
        SaveCustomization();
    }

    public void ReleaseCustomizationResources()
    {
        if (customBackground != null)
        {
            Destroy(customBackground.texture);
            Destroy(customBackground);
            customBackground = null;
        }
    }

    public void InitializeCustomize()
    {
        if (SceneManager.GetActiveScene().name != "LytCustomize")
            return;

        // Setting isOn and slider values here can fire the controls' change events. Because the
        // settings are already loaded, the handlers write the same values back.
        BgDynamicBlur.isOn = false;
        BgQuality.value = Customization.DynamicBlurQuality;

        BgScale.value = Customization.BackgroundImageScale;
        BgDarkness.value = Customization.BackgroundDarkness;
        BgTransparency.value = Customization.BackgroundTransparency;

        CoreEffectToggle.isOn = Customization.CoreEffect;
        CoreSpectrumToggle.isOn = Customization.Spectrum;

        BorderEffectToggle.isOn = Customization.BorderEffect;

        NoteQualitySlider.value = Customization.NoteQuality;
    }

    public void OnDynamicBlurToggle(Toggle toggle)
    {
        // 동적 블러 기능 임시 비활성화
        Customization.DynamicBlur = false;
        // DynamicBlur is always false at this point, so image selection and scale are enabled and
        // the quality slider is locked.
        BgImageSelect.interactable = !Customization.DynamicBlur;
        BgScale.interactable = !Customization.DynamicBlur;
        BgQuality.interactable = Customization.DynamicBlur;

        ApplyCustomization();
    }

    public void OnQualitySlide(Slider slider)
    {
        // The cast truncates, so a slider value of 2.7 would be stored as 2.
        Customization.DynamicBlurQuality = (int)slider.value;
        BgQualityText.text = Customization.DynamicBlurQuality.ToString();

        if (Customization.DynamicBlur)
        {
            // Maps quality 0 to 3 onto Tb3, Tb5, Tb7 and Tb9. Any other value gets Tb3; for
            // example, 2 selects Tb7.
            switch (Customization.DynamicBlurQuality)
            {
                case 1:
                    TunerBackgroundRenderer.material = Tb5;
                    break;
                case 2:
                    TunerBackgroundRenderer.material = Tb7;
                    break;
                case 3:
                    TunerBackgroundRenderer.material = Tb9;
                    break;
                case 0:
                default:
                    TunerBackgroundRenderer.material = Tb3;
                    break;
            }
        }
    }

    public void OnScaleSlide(Slider slider)
    {
        Customization.BackgroundImageScale = slider.value;
        // The label shows one decimal, so 1.46 displays as 1.5.
        BgScaleText.text = Customization.BackgroundImageScale.ToString("f1");

        if (!Customization.DynamicBlur)
            TunerBackgroundRenderer.transform.localScale = new Vector3(Customization.BackgroundImageScale, Customization.BackgroundImageScale);
    }

    /// <summary>
    /// Sets the slider value rather than the field, so whatever listens to the slider updates the
    /// stored scale and label. If the value is already 1, no change event is raised.
    /// </summary>
    public void OnScaleReset() => BgScale.value = 1f;

    public void OnBackgroundReset()
    {
        // Clearing the path makes ApplyCustomization show the built-in background, flip it back
        // and lock the scale slider.
        Customization.BackgroundImagePath = null;
        Customization.BackgroundImageScale = 1f;

        ApplyCustomization();
    }

    public void OnDarknessSlide(Slider slider)
    {
        Customization.BackgroundDarkness = slider.value;
        BgDarknessText.text = Customization.BackgroundDarkness.ToString("f2");

        // Keeps the current alpha so the transparency setting survives a darkness change.
        TunerBackgroundRenderer.color = new Color(1f - Customization.BackgroundDarkness, 1f - Customization.BackgroundDarkness, 1f - Customization.BackgroundDarkness, TunerBackgroundRenderer.color.a);
    }

    public void OnTransparencySlide(Slider slider)
    {
        Customization.BackgroundTransparency = slider.value;
        BgTransparnecyText.text = Customization.BackgroundTransparency.ToString("f2");
        // Keeps the RGB that darkness set and changes only alpha.
        TunerBackgroundRenderer.color = new Color(TunerBackgroundRenderer.color.r, TunerBackgroundRenderer.color.g, TunerBackgroundRenderer.color.b, Customization.BackgroundTransparency);
    }

    private void OnImageSelectedCallback(string path)
    {
        // A null path or a file that no longer exists leaves the settings unchanged.
        if (path != null && File.Exists(path))
        {
            // The image is copied to a fixed name with the original extension, overwriting any
            // earlier copy with the same extension. The stored path then stays valid even if the
            // gallery file moves.
            string copyPath = Path.Combine(Application.persistentDataPath, "CustomizeBackground" + Path.GetExtension(path));
            File.Copy(path, copyPath, true);

            Customization.BackgroundImagePath = copyPath;
            ApplyCustomization();
        }
    }

    public void OnImageSelect()
    {
        // 이미지를 선택하면 핸들러 실행
        NativeGallery.GetImageFromGallery(OnImageSelectedCallback, "", "image/*", -1);
    }

    public void OnSpectrumToggle(Toggle toggle)
    {
        Customization.Spectrum = toggle.isOn;
        // This writes to the shared material asset, so every renderer using that material sees the
        // change.
        CoreSpriteRenderer.sharedMaterial.SetInt("_Spectrum", Customization.Spectrum ? 1 : 0);
    }

    public void OnCoreEffectToggle(Toggle toggle)
    {
        Customization.CoreEffect = toggle.isOn;

        if (Customization.CoreEffect)
        {
            CoreSpriteRenderer.sharedMaterial = Tcore;
            CoreSpriteRenderer.sharedMaterial.SetInt("_Spectrum", Customization.Spectrum ? 1 : 0);
            // The spectrum option only matters while the core effect is on, so its toggle is
            // locked otherwise.
            CoreSpectrumToggle.interactable = true;
        }
        else
        {
            CoreSpriteRenderer.sharedMaterial = SpriteDefault;
            CoreSpectrumToggle.interactable = false;
        }
    }

    public void OnBorderEffectToggle(Toggle toggle)
    {
        Customization.BorderEffect = toggle.isOn;
        BorderSpriteRenderer.sharedMaterial = Customization.BorderEffect ? Tborder : SpriteDefault;
    }

    public void OnNoteQualitySlide(Slider slider)
    {
        // Only stored here; nothing in this component changes rendering for note quality.
        Customization.NoteQuality = (int)slider.value;
        NoteQualityText.text = Customization.NoteQuality.ToString();
    }
    #endregion

    public void ReturnToMain() => LytSceneUtility.Instance.LoadScene("LytMain", null, null);
}
