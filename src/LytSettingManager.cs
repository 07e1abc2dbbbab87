/*
 * Binds the settings menu controls to stored preferences and writes each change back.
 * InitializeModel copies values from LayestaSystem.Preferences and PlayerPrefs into the controls,
 * and the event handlers save the control state the other way. The audio backend toggle can only
 * be used on Android. While it is on, the compressed-audio toggle is forced off and locked.
 * Resolution changes are applied to the screen immediately.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置菜单管理器。
/// </summary>
public class LytSettingManager : MonoBehaviour
{
    private static LytSettingManager instance;
    public static LytSettingManager Instance => instance;

    public Slider GraphicResolutionSlider;
    public Text GraphicResolutionText;
    public Toggle DisplayJudgeDeltaTime;
    public Toggle CompressedAudio;
    public Toggle DisableGameplayGC;
    public Toggle UseOboe;
    public Toggle UseJobSystem;
    public Toggle UseBlur;

    /// <summary>
    /// Set only while InitializeModel runs. RefreshGraphicResolution reads it to skip the
    /// resolution toast for any refresh that happens while the controls are being filled.
    /// </summary>
    private bool initializing;

    private void Start()
    {
        instance = this;
    }

    /// <summary>
    /// 初始化设置菜单数据。
    /// </summary>
    public void InitializeModel()
    {
        initializing = true;

        GraphicResolutionSlider.value = LayestaSystem.Preferences.ResolutionRatio;
        DisplayJudgeDeltaTime.isOn = LayestaSystem.Preferences.DisplayJudgeDeltaTime;
        CompressedAudio.isOn = LayestaSystem.Preferences.ReadAudioClipAsCompressed;

        // Missing PlayerPrefs keys fall back to defaults: this flag and the job-system flag
        // default to on, and blur defaults to off.
        DisableGameplayGC.isOn = PlayerPrefs.GetInt("DisableGameplayGC", 1) == 1;
        // Off Android the toggle is disabled and cleared, and its stored value is reset to 0, so
        // the setting cannot carry over.
        if (Application.platform != RuntimePlatform.Android)
        {
            UseOboe.interactable = false;
            UseOboe.isOn = false;
            PlayerPrefs.SetInt("UseOboe", 0);
        }
        else
        {
            UseOboe.isOn = PlayerPrefs.GetInt("UseOboe", 1) == 1;
            // This is the same coupling as in OnUseOboeToggle: with this backend on, compressed
            // reading is turned off in both the toggle and the preferences.
            if (UseOboe.isOn)
            {
                CompressedAudio.isOn = false;
                CompressedAudio.interactable = false;
                LayestaSystem.Preferences.ReadAudioClipAsCompressed = false;
            }
        }
        UseJobSystem.isOn = PlayerPrefs.GetInt("UseJobSystem", 1) == 1;
        UseBlur.isOn = PlayerPrefs.GetInt("UseUIBlur", 0) == 1;

        initializing = false;
    }

    /// <summary>
    /// 刷新图像与按键分辨率。
    /// </summary>
    private void RefreshGraphicResolution()
    {
        if (LayestaSystem.Instance == null)
        {
            return;
        }
        // ResolutionRatio is kept in tenths. A ratio of 8 shows "0.8x" and, with a 1920x1080
        // default resolution, gives 1536x864.
        GraphicResolutionText.text = (LayestaSystem.Preferences.ResolutionRatio / 10f).ToString("f1") + "x";
        int width = Mathf.RoundToInt(LayestaSystem.Preferences.ResolutionRatio / 10f * LayestaSystem.Instance.defaultResolution.width);
        int height = Mathf.RoundToInt(LayestaSystem.Preferences.ResolutionRatio / 10f * LayestaSystem.Instance.defaultResolution.height);
        Screen.SetResolution(width, height, true);
        if (!initializing)
        {
            LytSceneUtility.Instance.Toast(string.Format(LytLocalizationManager.Instance["SetResolution"], width, height));
        }
    }

    #region Events
    public void OnResolutionSlide(Slider slider)
    {
        // The slider value is truncated to an int before it is saved, so a fractional slider
        // position drops to the lower tenth.
        LayestaSystem.Preferences.ResolutionRatio = (int)slider.value;
        RefreshGraphicResolution();
    }

    public void OnDisplayJudgeDeltaTimeToggle(Toggle toggle)
    {
        LayestaSystem.Preferences.DisplayJudgeDeltaTime = toggle.isOn;
    }

    public void OnCompressedAudioToggle(Toggle toggle)
    {
        LayestaSystem.Preferences.ReadAudioClipAsCompressed = toggle.isOn;
    }

    public void OnDisableGameplayGCToggle(Toggle toggle)
    {
        PlayerPrefs.SetInt("DisableGameplayGC", toggle.isOn ? 1 : 0);
    }

    public void OnUseOboeToggle()
    {
        // Reads the UseOboe field rather than an event argument, so it relies on the toggle having
        // already changed state.
        PlayerPrefs.SetInt("UseOboe", UseOboe.isOn ? 1 : 0);
        if (UseOboe.isOn)
        {
            CompressedAudio.isOn = false;
            CompressedAudio.interactable = false;
            LayestaSystem.Preferences.ReadAudioClipAsCompressed = false;
        }
        else
        {
            CompressedAudio.interactable = true;
        }
    }

    public void OnUseJobSystemToggle()
    {
        PlayerPrefs.SetInt("UseJobSystem", UseJobSystem.isOn ? 1 : 0);
    }

    public void OnUseBlurToggle()
    {
        PlayerPrefs.SetInt("UseUIBlur", UseBlur.isOn ? 1 : 0);
        // The value is saved before GaussianBlurOptimize.Set runs.
        GaussianBlurOptimize.Instance.Set();
    }
    #endregion
}
