/*
 * Persistent scene loader. It fades in a mask and loading label, polls optional wait conditions,
 * and loads the scene asynchronously. It then sets the background music, the DOTween and UIManager
 * objects, and screen rotation for the target scene before fading out. A load requested while
 * another is flagged as loading stops the earlier coroutine. It also shows timed toast messages
 * and starts the music once the system reports it is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class LytSceneUtility : MonoBehaviour
{
    private static LytSceneUtility instance;
    public static LytSceneUtility Instance => instance;
    public Image Mask;
    public Text NowLoading;
    public Canvas Canvas;
    public RectTransform ToastRect;
    public CanvasGroup ToastCanvas;
    public Text ToastText;
    public AudioSource BGM;
    private GameObject doTween;
    private GameObject uiManager;
    private bool isLoadingScene;
    private Coroutine loadSceneCoroutine;
    private Coroutine toastCoroutine;
    /// <summary>
    /// Scene that was active when LoadScene was last called; it starts as the launch scene.
    /// </summary>
    public string LastScene = "LytLaunch";

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        doTween = GameObject.Find("[DOTween]");
        uiManager = GameObject.Find("UIManager");
        StartCoroutine(BGMWaitForLoad());
    }

    IEnumerator LoadSceneCoroutine(string name, Func<bool> postWait = null, Func<bool> preWait = null)
    {
        // The mask blocks input for the whole transition and is released only after the final
        // fade-out.
        Mask.raycastTarget = true;
        yield return LytUIUtility.FadeInGraphic(0.5f, Mask);
        yield return LytUIUtility.FadeInGraphic(0.3f, NowLoading);
        // preWait is polled each frame before the load, postWait after it.
        if (preWait != null)
        {
            while (!preWait.Invoke())
            {
                yield return null;
            }
        }
        yield return SceneManager.LoadSceneAsync(name);
        // Tuner and Main fade the music out. Other scenes start it from silence to 0.5 volume only
        // if it is not already playing.
        if (name == "LytTuner" || name == "LytMain")
        {
            BGM.DOFade(0f, 0.8f).OnComplete(() => BGM.volume = 0f);
        }
        else
        {
            if (!BGM.isPlaying)
            {
                BGM.volume = 0f;
                BGM.Play();
                BGM.DOFade(0.5f, 0.8f);
            }
        }
        Canvas.sortingOrder = 1000;
        if (postWait != null)
        {
            while (!postWait.Invoke())
            {
                yield return null;
            }
        }
        // The flag clears before the fade-out, so a LoadScene call during the fade-out does not
        // stop this coroutine.
        isLoadingScene = false;
        loadSceneCoroutine = null;
        if (name == "LytTuner")
        {
            doTween.SetActive(false);
            uiManager.SetActive(false);
            BGM.Stop();
            // Locks rotation to the current landscape side for the tuner. Any other scene
            // re-enables both sides.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                Screen.autorotateToLandscapeRight = false;
            }
            else if (Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                Screen.autorotateToLandscapeLeft = false;
            }
        }
        else
        {
            doTween.SetActive(true);
            uiManager.SetActive(true);
            BGM.volume = 0.5f;
            Screen.autorotateToLandscapeRight = Screen.autorotateToLandscapeLeft = true;
        }
        yield return LytUIUtility.FadeOutGraphic(0.3f, NowLoading);
        yield return LytUIUtility.FadeOutGraphic(0.5f, Mask);
        Mask.raycastTarget = false;
    }

    /// <summary>
    /// Preferences and the database are saved at request time, before the new scene has loaded.
    /// </summary>
    public void LoadScene(string name, Func<bool> postWait = null, Func<bool> preWait = null)
    {
        if (isLoadingScene == true)
        {
            LytLogUtility.Instance?.Log("Should not load scene while one is already loading!");
            if (loadSceneCoroutine != null)
            {
                StopCoroutine(loadSceneCoroutine);
            }
        }
        isLoadingScene = true;
        // Read before the load starts, so it names the scene being left.
        LastScene = SceneManager.GetActiveScene().name;
        loadSceneCoroutine = StartCoroutine(LoadSceneCoroutine(name, postWait, preWait));
        LayestaSystem.Instance?.SavePreferences();
        LytDatabase.Instance?.Save();
    }

    /// <summary>
    /// A new toast cancels any visible one and restarts the cycle: a 0.5 s fade-in, a 2 s hold,
    /// then a 0.5 s fade-out.
    /// </summary>
    public void Toast(string message)
    {
        if (toastCoroutine != null)
        {
            StopCoroutine(toastCoroutine);
        }
        toastCoroutine = StartCoroutine(ToastCoroutine(message));
    }

    IEnumerator ToastCoroutine(string message)
    {
        ToastCanvas.gameObject.SetActive(true);
        ToastText.text = message;
        // Width is fixed at 800 and height grows with the text; e.g. text 60 units tall gives 160.
        ToastRect.sizeDelta = new Vector2(800, 100 + ToastText.CalculateHeight(message));
        yield return LytUIUtility.FadeInCanvasGroup(0.5f, ToastCanvas);
        yield return new WaitForSeconds(2);
        yield return LytUIUtility.FadeOutCanvasGroup(0.5f, ToastCanvas);
        ToastCanvas.gameObject.SetActive(false);
        toastCoroutine = null;
    }

    /// <summary>
    /// Waits for initialization, then starts the music with a one-second fade up to 0.5.
    /// </summary>
    IEnumerator BGMWaitForLoad()
    {
        while (!LayestaSystem.Instance.IsInitialized)
        {
            yield return null;
        }
        BGM.DOFade(0.5f, 1).OnStart(() => BGM.Play());
    }
}
