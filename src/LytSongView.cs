/*
 * Represents one entry of the selection list: it binds a LytSongBase, tracks the chosen chart, and
 * loads the cover sprite and preview clip on demand through coroutines. LytSongSelecting calls
 * Initialize when it reuses the view from its pool, and EnsureLoadCover and PrepareAudio when the
 * list rests on it. When the list rests elsewhere, it calls ReleaseCover and RecycleBuiltinSong.
 * Layesta levels are read through LytLayestaReader, and their covers are destroyed on release;
 * built-in songs reuse their own assets.
 */
using System.Collections;
using Layesta.Model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 包含歌曲预览图的视图。
/// </summary>
public class LytSongView : MonoBehaviour
{
    public Text text;
    public RectTransform rectTransform;

    public LytSongBase Song;

    private int currentDifficulty;
    private bool isLoading;
    private bool isCoverAvaliable;
    private Sprite cover;
    private Coroutine loadCoverCoroutine;

    private AudioClip clip;
    private Coroutine loadAudioCoroutine;

    public float Ratio
    {
        get
        {
            // Height over width of the background: the built-in sprite's rect, or the stored size
            // of a Layesta level.
            if (Song.LoadMethod == LoadMethodCode.BuiltIn)
            {
                var builtin = Song as LytBuiltInSong;
                return builtin.Background.rect.height / builtin.Background.rect.width;
            }
            else
            {
                var layesta = Song as LytSong;
                return 1f * layesta.Height / layesta.Width;
            }
        }
    }

    /// <summary>
    /// The displayed name shows "Master" for the default chart. CurrentDifficultyNotEncoded keeps
    /// the raw name for record keys and gives "MasterDefault" when there are no charts.
    /// </summary>
    public string CurrentDifficulty => IsDefaultDifficulty ? "Master" : Song.Charts[currentDifficulty];
    public string CurrentDifficultyNotEncoded => Song.Charts.Length == 0 ? "MasterDefault" : Song.Charts[currentDifficulty];

    public bool IsDefaultDifficulty => (Song.Charts.Length == 0 || Song.Charts[currentDifficulty] == "MasterDefault");

    /// <summary>
    /// Falls back to the song's preview image until a full cover has loaded.
    /// </summary>
    public Sprite Cover => isCoverAvaliable ? cover : Song.PreviewImage;

    /// <summary>
    /// 初始化这首歌。
    /// </summary>
    /// <param name="song">歌曲类型。</param>
    public void Initialize(LytSongBase song)
    {
        // The view is being reused for another song, so the previous song's cover is released
        // first while Song still refers to it.
        ReleaseCover();
        clip = null;
        currentDifficulty = 0;
        Song = song;
        text.text = song.Name;
    }

    /// <summary>
    /// 尝试加载封面。
    /// 如果已经尝试加载，或已经加载，则不会执行新的加载操作。
    /// </summary>
    public void EnsureLoadCover()
    {
        if (isCoverAvaliable)
        {
            return;
        }
        if (isLoading)
        {
            return;
        }
        // isLoading stays set until LoadCover finishes or ReleaseCover stops it, which blocks
        // duplicate loads.
        isLoading = true;
        loadCoverCoroutine = StartCoroutine(LoadCover());
    }

    /// <summary>
    /// 尝试加载音频。
    /// 如果已经尝试加载，或已经加载，则不会执行新的加载操作。
    /// </summary>
    public void PrepareAudio()
    {
        if (loadAudioCoroutine != null)
        {
            return;
        }
        if (clip != null)
        {
            return;
        }
        // The coroutine handle also serves as an in-progress flag, and it is cleared at the end of
        // LoadSong.
        loadAudioCoroutine = StartCoroutine(LoadSong());
    }

    public IEnumerator LoadSong()
    {
        // Scrolling stays frozen until SwapBGM runs. For a null clip, SwapBGM sets moveAble again
        // at once; otherwise the BGM fade does it when it finishes.
        LytSongSelecting.Instance.moveAble = false;
        switch (Song.LoadMethod)
        {
            case LoadMethodCode.LayestaLevel:
                LytLayestaReader reader = new LytLayestaReader(Song as LytSong);
                ObjectWrap<AudioClip> clipObject = new ObjectWrap<AudioClip>();
                yield return reader.LoadAudioClip(clipObject);
                clip = clipObject.Reference;
                break;
            case LoadMethodCode.BuiltIn:
                clip = (Song as LytBuiltInSong).Music;
                if (string.IsNullOrWhiteSpace(clip.name))
                {
                    clip.name = "Song";
                }
                // The suffix marks the shared built-in clip so the BGM coroutine never destroys it
                // when switching tracks.
                if (!clip.name.Contains("***&&&DoNotDestroy"))
                {
                    clip.name = clip.name + "***&&&DoNotDestroy";
                }
                break;
        }
        LytSongSelecting.Instance.SwapBGM(clip);
        loadAudioCoroutine = null;
    }

    /// <summary>
    /// 加载预览封面。
    /// </summary>
    /// <returns>用于加载的协程。</returns>
    public IEnumerator LoadCover()
    {
        switch (Song.LoadMethod)
        {
            case LoadMethodCode.LayestaLevel:
                LytLayestaReader reader = new LytLayestaReader(Song as LytSong);
                ObjectWrap<Sprite> sprite = new ObjectWrap<Sprite>();
                yield return reader.LoadBackgroundImage(sprite);
                cover = sprite.Reference;
                break;
            case LoadMethodCode.BuiltIn:
                cover = (Song as LytBuiltInSong).Background;
                break;
        }
        isLoading = false;
        isCoverAvaliable = true;
    }

    /// <summary>
    /// 如果这首歌曲是内置歌曲，那么释放引擎内存上的AudioClip。
    /// </summary>
    public void RecycleBuiltinSong()
    {
        if (Song.LoadMethod == LoadMethodCode.BuiltIn)
        {
            clip = null;
        }
    }

    /// <summary>
    /// 释放资源。
    /// </summary>
    public void ReleaseCover()
    {
        if (isLoading)
        {
            StopCoroutine(loadCoverCoroutine);
            isLoading = false;
        }
        if (Song == null)
        {
            return;
        }
        if (!isCoverAvaliable)
        {
            return;
        }
        switch(Song.LoadMethod)
        {
            case LoadMethodCode.LayestaLevel:
                // Only covers read from level files are destroyed, texture first. Built-in covers
                // are shared assets, so for them only the flags are reset.
                if (cover != null)
                {
                    if (cover.texture != null)
                    {
                        Destroy(cover.texture);
                    }
                    Destroy(cover);
                }
                cover = null;
                break;
            default:
                break;
        }
        isLoading = false;
        isCoverAvaliable = false;
    }

    public void RollDifficulty()
    {
        // Wraps to the first chart after the last: with three charts, index 2 goes back to 0.
        currentDifficulty = currentDifficulty + 1 == Song.Charts.Length ? 0 : currentDifficulty + 1;
    }
}
