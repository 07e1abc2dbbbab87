/*
 * Drives one play session: Start applies saved speed and delay preferences, picks auto-play from
 * the session mode and loads the chart. Play and Pause flip the started and paused flags, the
 * screen sleep setting and the garbage collector mode. Update watches for playback stopping after
 * play has begun and hands off to OnGameplayEnd. OnGameplayEnd tears down the tuner and either
 * returns to the main scene or stores a ResultInfo and opens the results scene. Retry and GiveUp
 * also tear down the tuner before loading a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Layesta.Audio;
using Schwarzer.Audio;
using Layesta.Gameplay;
using Layesta.Runtime;
using Slider = UnityEngine.UI.Slider;
using Newtonsoft.Json;
using Layesta.Model;
using UnityEngine.Scripting;

public class LytGameplayManager : MonoBehaviour
{
    public static LytGameplayManager Instance
    {
        get { return instance; }
    }

    public ShaderVariantCollection GameplayShaders;

    public GameObject PausingCanvas;
    public GameObject LanotaliumHint;
    public InputField DelayInputField;
    public Image AutoButtonImage;
    public Color OnColor;

    public Slider ChartSpeedSlider;
    public Text ChartSpeedText;

    public Text ChartNameText;

    public bool isAutoPlay;
    /// <summary>
    /// Set only by SwitchAuto and cleared only by Magic; once true, OnGameplayEnd skips recording
    /// results. Turning auto off again does not clear it.
    /// </summary>
    private bool onceAutoPlayed;
    public GameplayMode GameplayMode = GameplayMode.Normal;

    private bool isGameplayStarted;
    /// <summary>
    /// Starts true so the first Play call passes its guard; Play and Pause each return early when
    /// this already matches their target state.
    /// </summary>
    private bool isGameplayPaused = true;
    private bool isGameplayEnd;

    static private LytGameplayManager instance;

    // Use this for initialization
    void Start()
    {
        // Assigned before the early return below, so Instance is available even when LayestaSystem
        // is absent.
        instance = this;

        if (LayestaSystem.Instance == null) return;

        ChartSpeedSlider.value = LayestaSystem.Preferences.ChartplaySpeed;
        // The preference is kept in milliseconds and the player offset in seconds, so 50 becomes
        // 0.05.
        LimTunerManager.Instance.MediaPlayerManager.Offset = LayestaSystem.Preferences.MusicPlayerPreciseOffset / 1000f;
        DelayInputField.text = LimTunerManager.Instance.MediaPlayerManager.Offset.ToString();

        AutoButtonImage.color = isAutoPlay ? OnColor : Color.white;

        LanotaliumHint.SetActive(false);

        // Lanotalium forces auto-play and returns before the mode is copied and before any level
        // load, so GameplayMode keeps its inspector value.
        if (LayestaSystem.Instance.GameplayInfo.Mode == GameplayMode.Lanotalium)
        {
            isAutoPlay = true;
            AutoButtonImage.color = OnColor;

            LanotaliumHint.SetActive(true);
            return;
        }

        if (LayestaSystem.Instance.GameplayInfo.Mode == GameplayMode.Twitter)
        {
            LytSceneUtility.Instance.LoadScene("LytMain");
            return;
        }

        GameplayMode = LayestaSystem.Instance.GameplayInfo.Mode;
        isAutoPlay = GameplayMode == GameplayMode.Auto;

        // Only these two load methods load a chart; any other value loads nothing.
        switch (LayestaSystem.Instance.GameplayInfo.Song.LoadMethod)
        {
            case LoadMethodCode.LayestaLevel:
                LimProjectManager.Instance.LoadLayestaLevel(LayestaSystem.Instance.GameplayInfo.Song, LayestaSystem.Instance.GameplayInfo.Difficulty);
                break;
            case LoadMethodCode.BuiltIn:
                LimProjectManager.Instance.LoadBuiltInLevel(LayestaSystem.Instance.GameplayInfo.Song as LytBuiltInSong, LayestaSystem.Instance.GameplayInfo.Difficulty);
                break;
        }
    }



    // Update is called once per frame
    void Update()
    {
        if (!LimTunerManager.Instance.IsInitialized) return;

        // Auto exit (Playing End)
        if (!LimTunerManager.Instance.MediaPlayerManager.IsPlaying &&
            !isGameplayEnd &&
            isGameplayStarted &&
            !isGameplayPaused &&
            LayestaSystem.Instance.GameplayInfo.Mode != GameplayMode.Lanotalium)
        {
            OnGameplayEnd();
        }
    }

    void OnDestroy()
    {
        // Restores collection when the scene is destroyed while Play had disabled it.
        GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
    }

    public void OnLevelLoaded()
    {
        // Warms the gameplay shader variants before notes are drawn.
        GameplayShaders.WarmUp();

        ChartNameText.text = LayestaSystem.Instance.GameplayInfo.Song.Name;
    }

    public void Play()
    {
        if (!isGameplayPaused) return;

        if (!LimTunerManager.Instance.IsInitialized)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["LanotaliumNoLoaded"]);
            return;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        LimTunerManager.Instance.MediaPlayerManager.IsPlaying = true;
        isGameplayStarted = true;
        isGameplayPaused = false;
        PausingCanvas.SetActive(false);

        // The key defaults to 1, so collection is disabled during play unless the preference holds
        // another value; Pause and OnDestroy enable it again.
        if (PlayerPrefs.GetInt("DisableGameplayGC", 1) == 1) GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
    }

    public void Pause()
    {
        if (isGameplayPaused) return;

        LimTunerManager.Instance.MediaPlayerManager.IsPlaying = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        PausingCanvas.SetActive(true);
        isGameplayPaused = true;

        GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
    }

    public void Retry()
    {
        LimTunerManager.Instance.CleanUp();
        Resources.UnloadUnusedAssets();

        if (LayestaSystem.Instance.GameplayInfo.Mode == GameplayMode.Lanotalium)
        {
            LytSceneUtility.Instance?.LoadScene("LytTuner");
            return;
        }

        // Outside Lanotalium, the reload is given a condition that holds once a new tuner exists
        // and is initialized.
        LytSceneUtility.Instance?.LoadScene("LytTuner", () => LimTunerManager.Instance != null && LimTunerManager.Instance.IsInitialized);
    }

    public void AdjustDelay(int value)
    {
        // Adjusts in milliseconds: with 50 stored and value 10, the preference becomes 60 and
        // Offset 0.06. FixCurrentTime runs after the new Offset is set.
        LayestaSystem.Preferences.MusicPlayerPreciseOffset += value;
        LimTunerManager.Instance.MediaPlayerManager.Offset = LayestaSystem.Preferences.MusicPlayerPreciseOffset / 1000f;
        LimTunerManager.Instance.MediaPlayerManager.FixCurrentTime();
        DelayInputField.text = LimTunerManager.Instance.MediaPlayerManager.Offset.ToString();
    }

    public void GiveUp()
    {
        LimTunerManager.Instance.CleanUp();
        Resources.UnloadUnusedAssets();

        if (LayestaSystem.Instance.GameplayInfo.Mode == GameplayMode.Lanotalium)
        {
            LayestaSystem.Instance.RebuildSongDatabase();
            // Lanotalium rebuilds the song database and waits for LayestaSystem to finish
            // initializing before showing the main scene.
            LytSceneUtility.Instance?.LoadScene("LytMain", null, () => LayestaSystem.Instance.IsInitialized);
            return;
        }

        LytSceneUtility.Instance?.LoadScene("LytMain");
    }

    public void SwitchAuto()
    {
        isAutoPlay = !isAutoPlay;
        AutoButtonImage.color = isAutoPlay ? OnColor : Color.white;
        if (isAutoPlay) onceAutoPlayed = true;
    }

    public void OnChartSpeedChanged()
    {
        if (LimTunerManager.Instance == null) return;

        // The slider value is truncated to an int and the tuner speed is a tenth of it, so 75
        // shows as "7.5".
        LayestaSystem.Preferences.ChartplaySpeed = (int) ChartSpeedSlider.value;
        LimTunerManager.Instance.ChartPlaySpeed = LayestaSystem.Preferences.ChartplaySpeed / 10f;
        ChartSpeedText.text = LimTunerManager.Instance.ChartPlaySpeed.ToString("f1");
    }

    public void OnGameplayEnd()
    {
        isGameplayEnd = true;

        LimTunerManager.Instance.CleanUp();
        Resources.UnloadUnusedAssets();

        // A session where auto-play was ever switched on returns to the main scene and records no
        // results.
        if (onceAutoPlayed)
        {
            LytSceneUtility.Instance.LoadScene("LytMain");
            return;
        }

        LayestaSystem.Instance.ResultInfo = new ResultInfo
        {
            Accuracy = LytResultManager.Instance.accuracy,
            MaxCombo = LytJudgeManager.Instance.MaxCombo,
            Score = LytResultManager.Instance.totalScore,
            Perfects = LytResultManager.Instance.perfects,
            Goods = LytResultManager.Instance.goods,
            Fails = LytResultManager.Instance.fails,
            AverageDelay = LytResultManager.Instance.averageDelay
        };

        LytSceneUtility.Instance.LoadScene("LytResult");
    }

    void OnApplicationFocus(bool focus)
    {
        // Runs on both losing and gaining focus; Pause does nothing when already paused.
        Pause();
    }

    public void Magic()
    {
        // Clears the auto-play flag so that ending the session now records results and opens the
        // results scene.
        onceAutoPlayed = false;
        OnGameplayEnd();
    }
}
