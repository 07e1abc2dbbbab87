/*
 * Drives the song selection screen: a pooled list of LytSongView items scrolled by keys or touch
 * with inertia and snapping, cross-faded background covers and a looping preview track. Initialize
 * sorts the songs, resizes the pool and binds each view. Update then moves the scroll position,
 * lays the views out from it and, once the list rests on an item, asks that item to load its cover
 * and audio. LytSongView.LoadSong clears moveAble and hands its clip to SwapBGM. The UpdateBGM
 * coroutine then performs the faded swap and sets moveAble again.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Layesta.Model;
using DG.Tweening;

public class LytSongSelecting : MonoBehaviour
{
    private static LytSongSelecting instance;

    public static LytSongSelecting Instance => instance;

    [HideInInspector]
    public List<LytSongView> selections = new List<LytSongView>();

    public RectTransform RootCanvas;

    public Text DifficultyText, DesignerText, HighscoreText, HighAccuracyText, ArtistText;
    public Transform ListTransform;
    public GameObject SelectionPrefab;

    public Image Bg1, Bg2;
    public GameObject SongOperationPanel;
    public Button ShareToQQButton;

    public Camera UICamera;
    public AudioSource BGM;

    public Button SortingButton;
    public Text SortModeText;

    public enum SortMode
    {
        No, ByName, ByNew
    }

    /// <summary>
    /// Starts at ByNew; SwapSortMode cycles No, ByName, ByNew and back to No.
    /// </summary>
    SortMode sortMode = SortMode.ByNew;

    /// <summary>
    /// Id of the finger whose movement drives scrolling, or -1 when no finger is followed.
    /// </summary>
    private int followTouch = -1;

    /// <summary>
    /// Cleared while a preview clip is loading or fading in. While it is false, velocity is zeroed
    /// each frame, so only the arrow keys move the list.
    /// </summary>
    public bool moveAble = true;

    private LytSongView currentSong;

    #region Initialize

    private void Start()
    {
        instance = this;
        StartCoroutine(UpdateBGM());
    }

    private void OnEnable()
    {
        Initialize(LayestaSystem.Instance.Songs);
    }

    public void SwapSortMode()
    {
        sortMode = (SortMode)(((int)sortMode + 1) % 3);
        SortModeText.text = sortMode == SortMode.No ? "X↓" : (sortMode == SortMode.ByName ? "A↓" : "T↓");
        Initialize(LayestaSystem.Instance.Songs);
    }

    /// <summary>
    /// 确保当前对象池容量满足总歌曲数。
    /// </summary>
    /// <param name="quantity">当前用户拥有的总谱面数。</param>
    private void EnsureSelectionQuantity(int quantity)
    {
        // Surplus views are destroyed from the front of the list. Initialize re-binds every kept
        // view, so it does not matter which ones survive.
        int current = selections.Count;
        if (quantity < 0)
        {
            quantity = 0;
        }
        if (quantity == current)
        {
            // do nothing.
        }
        else if (quantity > current)
        {
            // create (quantity - current) more selections
            for (int i = 0; i < quantity - current; i++)
            {
                selections.Add(Instantiate(SelectionPrefab, ListTransform).GetComponent<LytSongView>());
            }
        }
        else
        {
            // destroy (current - quantity) more selections
            for (int i = 0; i < current - quantity; i++)
            {
                Destroy(selections[0].gameObject);
                selections.RemoveAt(0);
            }
        }
    }

    public void Initialize(List<LytSongBase> Songs)
    {
        // Sorts a copy so the caller's list keeps its order. With no songs the method returns
        // before touching the pool, so the old views stay bound.
        List<LytSongBase> songsSorted = Songs.ToList();
        if (songsSorted.Count == 0)
        {
            return;
        }
        switch (sortMode)
        {
            case SortMode.ByName:
                songsSorted.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
                break;
            case SortMode.ByNew:
                songsSorted.Sort((a, b) =>
                {
                    // Newest file first when both files exist; otherwise the two songs are ordered
                    // by LoadMethod.
                    if(File.Exists(a.LoadingParam) && File.Exists(b.LoadingParam))
                    {
                        return new FileInfo(b.LoadingParam).LastWriteTime.Ticks.CompareTo(new FileInfo(a.LoadingParam).LastWriteTime.Ticks);
                    }
                    else
                    {
                        return a.LoadMethod.CompareTo(b.LoadMethod);
                    }
                });
                break;
        }
        EnsureSelectionQuantity(songsSorted.Count);
        // initialize every part
        for (int i = 0; i < songsSorted.Count; i++)
        {
            selections[i].Initialize(songsSorted[i]);
        }
        // initialize scroll position
        position = 0f;
        // The scroll was just reset to the top, so the first view is current until
        // UpdateSelectionPositions picks again.
        currentSong = selections[0];
    }

    #endregion

    #region Scroll and UI

    private void Update()
    {
        // Layout and background read the position computed earlier in this same frame.
        UpdatePosition();
        UpdateSelectionPositions();
        UpdateBackgroundImage();
    }

    /// <summary>
    /// Scroll offset in pixels at 60 per item, so item i rests at position 60 × i.
    /// </summary>
    private float position;
    private float velocity;
    private bool aligned;

    /// <summary>
    /// 更新滑动条滚动信息。
    /// </summary>
    private void UpdatePosition()
    {
        // The arrow keys jump exactly one item. They bypass velocity and work even when moveAble
        // is false.
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            position += 60f;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            position -= 60f;
        }

        if (followTouch != -1)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.fingerId == followTouch)
                {
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        followTouch = -1;
                        // Returning here skips inertia, clamping and snapping for this frame. They
                        // resume next frame with followTouch at -1.
                        return;
                    }
                    // Velocity is the finger's vertical delta scaled by 10 / ResolutionRatio. At
                    // ratio 10 a 12-pixel drag gives 12 per frame; at ratio 5 it gives 24.
                    velocity = touch.deltaPosition.y * 10 / LayestaSystem.Preferences.ResolutionRatio;
                }
            }
        }
        else if (Input.touchCount != 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    // Only a touch that begins while no finger is followed is captured. Fingers
                    // that are already down are ignored.
                    followTouch = touch.fingerId;
                    break;
                }
            }
        }

        if (!moveAble)
        {
            velocity = 0f;
        }

        position += velocity;
        // Friction keeps 92% of the velocity each frame. Speeds under 0.1 drop to zero so the list
        // can come to rest.
        velocity *= .92f;
        if (Mathf.Abs(velocity) < .1f)
        {
            velocity = 0f;
        }

        position = Mathf.Clamp(position, 0f, (selections.Count - 1) * 60);

        aligned = false;
        // Snapping runs only once inertia has stopped and no finger is held. A fraction under one
        // half snaps down at once. A larger fraction shrinks by rest × 10 per frame until it falls
        // below one half, so the list settles on the lower item. For example, 170 has rest 0.83
        // and moves to 161.7, then 154.7, then 148.9, which snaps to 120.
        if (velocity == 0f && followTouch == -1)
        {
            int index = Mathf.FloorToInt(position / 60);
            float rest = position / 60 - index;
            if (rest < .5f)
            {
                position = index * 60;
                aligned = true;
            }
            else
            {
                position -= rest * 10;
            }
        }
    }

    /// <summary>
    /// 更新选曲列表位置。
    /// </summary>
    private void UpdateSelectionPositions()
    {
        // The offset starts at position and drops by 60 per view, so view i sits at position − 60
        // × i.
        float sliderPosition = position;
        // layout fit over view
        foreach (var element in selections)
        {
            // Views more than ten items away are deactivated. They still use up their 60-pixel
            // step, so the views after them keep their offsets.
            if (Mathf.Abs(sliderPosition) > 10 * 60) // smaller sliderPosition, closer
            {
                if (element.gameObject.activeInHierarchy)
                {
                    element.gameObject.SetActive(false);
                }
                sliderPosition -= 60f;
                continue;
            }
            if (!element.gameObject.activeInHierarchy)
            {
                element.gameObject.SetActive(true);
            }

            // X is one sixth of Y, so the list runs along a diagonal.
            element.rectTransform.anchoredPosition = new Vector2(sliderPosition / 6, sliderPosition);

            // The view whose offset lies in [0, 60) becomes the current song and is shown in
            // white; every other view is grey.
            if (Mathf.FloorToInt(sliderPosition / 60) == 0)
            {
                currentSong = element;
                element.text.color = Color.white;
            }
            else
            {
                element.text.color = Color.gray;
            }

            // These labels are rewritten on every visible view's pass from whatever currentSong is
            // at that point.
            DifficultyText.text = currentSong.CurrentDifficulty;
            ArtistText.text = currentSong.Song.Artist ?? LytLocalizationManager.Instance["NotAvaliable"];
            DesignerText.text = currentSong.Song.Designer;
            // Records are keyed by prefix, song hash and raw difficulty name, and read as 0 when
            // none is stored.
            HighscoreText.text = LytDatabase.Instance.GetLong("HIGHSCORE" + currentSong.Song.SongHash + currentSong.CurrentDifficultyNotEncoded, 0).ToString();
            HighAccuracyText.text = LytDatabase.Instance.GetFloat("HIGHACCURACY" + currentSong.Song.SongHash + currentSong.CurrentDifficultyNotEncoded, 0).ToString("f2") + "%";

            sliderPosition -= 60f;
        }
    }

    /// <summary>
    /// 更新当前可见的两张封面。
    /// </summary>
    private void UpdateBackgroundImage()
    {
        // Update background image:
        float sliderPosition = position / 60;
        // Bg1 shows the current cover and Bg2 the next one, clamped to the last item. Bg2's alpha
        // is the fractional scroll, so at position 90 the two covers blend half and half.
        int currentIndex = Mathf.FloorToInt(position / 60);
        int nextIndex = Mathf.Clamp(currentIndex + 1, 0, selections.Count - 1);
        Bg1.sprite = selections[currentIndex].Cover;
        Bg2.sprite = selections[nextIndex].Cover;
        Bg2.color = new Color(Bg2.color.r, Bg2.color.g, Bg2.color.b, sliderPosition - currentIndex);
        float spriteInverseRatio = RootCanvas.sizeDelta.x / RootCanvas.sizeDelta.y;
        // The horizontal scale is the sprite's aspect divided by the canvas aspect. A 16:9 cover
        // on a 4:3 canvas gets 1.78 / 1.33 ≈ 1.33.
        Bg1.rectTransform.localScale = new Vector3(Bg1.sprite.rect.width / spriteInverseRatio / Bg1.sprite.rect.height, 1f, 1f);
        Bg2.rectTransform.localScale = new Vector3(Bg2.sprite.rect.width / spriteInverseRatio / Bg2.sprite.rect.height, 1f, 1f);

        // This runs every frame while the list rests on an item. EnsureLoadCover and PrepareAudio
        // ignore repeat calls, and every other view drops its cover and its built-in clip
        // reference.
        if (velocity == 0f && aligned)
        {
            // if no velocity and aligned, loading.
            selections[currentIndex].EnsureLoadCover();
            selections[currentIndex].PrepareAudio();
            for (int i = 0; i < selections.Count; ++i)
            {
                if (i == currentIndex)
                {
                    continue;
                }
                selections[i].ReleaseCover();
                selections[i].RecycleBuiltinSong();
            }
        }
    }

    #endregion

    #region BGM Transition

    private IEnumerator UpdateBGM()
    {
        while (true)
        {
            if (swapAudio)
            {
                // Fades the current track out over 0.6 s before changing clips. It then restarts
                // from a third of the clip's length and fades up to half volume.
                yield return BGM.DOFade(0, .6f).WaitForCompletion();
                BGM.Stop();

                if (currentClip == null)
                {
                    currentClip = previousClip;
                }
                BGM.clip = currentClip;
                // destroy not builtin song.
                if (previousClip != null && previousClip != currentClip && !previousClip.name.Contains("***&&&DoNotDestroy"))
                {
                    // The name test matches the suffix that LytSongView.LoadSong appends to
                    // built-in clips. The same clip is also kept when it is being replayed.
                    Destroy(previousClip);
                }

                BGM.volume = 0f;
                BGM.time = currentClip.length / 3;
                BGM.Play();

                yield return BGM.DOFade(.5f, .6f).WaitForCompletion();

                swapAudio = false;
                moveAble = true;
            }

            // Loops the preview: 15 seconds past the starting third, the same clip is queued as
            // both previous and current, so it fades out and restarts without being destroyed.
            if (currentClip != null && BGM.isPlaying && !swapAudio && BGM.time > currentClip.length / 3 + 15)
            {
                previousClip = currentClip;
                swapAudio = true;
            }

            yield return null;
        }
    }

    private AudioClip previousClip, currentClip;
    private bool swapAudio;

    public void SwapBGM(AudioClip clip)
    {
        // A null clip only restores scrolling, which LytSongView.LoadSong disabled, and leaves the
        // current track playing.
        if (clip == null)
        {
            moveAble = true;
            return;
        }
        previousClip = currentClip;
        currentClip = clip;
        swapAudio = true;
    }

    #endregion

    #region Player operations

    public void RollDifficulty()
    {
        currentSong.RollDifficulty();
    }

    public void EnterGameplay()
    {
        LayestaSystem.Instance.GameplayInfo.Mode = Layesta.Gameplay.GameplayMode.Normal;
        LayestaSystem.Instance.GameplayInfo.Song = currentSong.Song;
        // The default difficulty is passed as "MasterDefault", the same raw name that is used in
        // record keys.
        LayestaSystem.Instance.GameplayInfo.Difficulty = currentSong.IsDefaultDifficulty ? "MasterDefault" : currentSong.CurrentDifficulty;
        LayestaSystem.Instance.GameplayInfo.BackgroundRatio = currentSong.Ratio;

        LytSceneUtility.Instance.LoadScene("LytTuner", () => { return LimTunerManager.Instance != null && LimTunerManager.Instance.IsInitialized; }, null);
    }

    public void Customize()
    {
        LytSceneUtility.Instance.LoadScene("LytCustomize", null, null);
    }

    public void LanotaliumMode()
    {
        LayestaSystem.Instance.GameplayInfo.Mode = Layesta.Gameplay.GameplayMode.Lanotalium;
        LytSceneUtility.Instance.LoadScene("LytTuner", null, null);
    }

    public void RollLanguage()
    {
        LytLocalizationManager.Instance.RollLanguage();
    }

    public void GetLevels()
    {
        if (!LayestaSystem.Instance.AccessGranted)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["LoginFirst"]);
            return;
        }
        LytSceneUtility.Instance.LoadScene("LytGetLevel", null, null);
    }

    public void SwitchSongOperationPanel()
    {
        SongOperationPanel.SetActive(!SongOperationPanel.activeInHierarchy);
    }

    public void DeleteCurrentSong()
    {
        // Only Layesta level files can be deleted; other songs get the same toast as sharing.
        if (currentSong.Song.LoadMethod != LoadMethodCode.LayestaLevel)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["ShareNotLayesta"]);
            return;
        }
        try
        {
            // A missing file returns silently. After a deletion, the song database is rebuilt.
            if (!File.Exists(currentSong.Song.LoadingParam))
            {
                return;
            }
            File.Delete(currentSong.Song.LoadingParam);
            LayestaSystem.Instance.RebuildSongDatabase();
        }
        catch (Exception)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["ShareNotLayesta"]);
        }
    }

    public void ShareCurrentSongToQQ()
    {
        if (currentSong.Song.LoadMethod != LoadMethodCode.LayestaLevel)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["ShareNotLayesta"]);
            return;
        }
        if (!NativeShare.TargetExists("com.tencent.mobileqq"))
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["ShareNoQQ"]);
            return;
        }
        try
        {
            string path = currentSong.Song.LoadingParam;
            // On Android the share targets the package directly, and on iOS a titled share sheet
            // is used. Other platforms do nothing.
            if (Application.platform == RuntimePlatform.Android)
            {
                new NativeShare().AddFile(path).SetTarget("com.tencent.mobileqq").Share();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                new NativeShare().AddFile(path).SetTitle("Layesta").Share();
            }
        }
        catch (Exception)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["OperationFailed"]);
        }
    }

    public void SupportMe(string url)
    {
        Application.OpenURL(url);
    }

    #endregion
}
