/*
 * Loads a level into the tuner scene: a .layesta level's chosen difficulty through
 * LytLayestaReader, or a built-in song's chart. Once the tuner holds the chart, the gameplay,
 * result and judge managers are told, in that order (ResetResult counts the loaded notes). With a
 * target timing (the editor's live preview) playback starts at once from that time.
 */
using System;
using System.Collections;
using Layesta.Chart;
using Layesta.Gameplay;
using Layesta.Model;
using UnityEngine;

public class LimProjectManager : MonoBehaviour
{
    static LimProjectManager instance;
    public static LimProjectManager Instance => instance;

    /// <summary>
    /// Shows the level's background image.
    /// </summary>
    public SpriteRenderer Background;

    void Awake()
    {
        instance = this;
    }

    public void LoadLayestaLevel(LytSongBase song, string difficulty, float? targetTiming = null)
    {
        StartCoroutine(LoadLayestaLevelCoroutine(song as LytSong, difficulty, targetTiming));
    }

    public void LoadBuiltInLevel(LytBuiltInSong song, string difficulty)
    {
        StartCoroutine(LoadBuiltInLevelCoroutine(song, difficulty));
    }

    IEnumerator LoadLayestaLevelCoroutine(LytSong song, string difficulty, float? targetTiming)
    {
        LimTunerManager.Instance.CleanUp();
        // Waits a frame so that every manager of the scene has started.
        yield return null;
        var container = new ChartContainer();
        yield return new LytLayestaReader(song).LoadIntoChartContainer(container, difficulty);
        if (!container.ChartLoadResult.isChartLoaded || !container.ChartLoadResult.isMusicLoaded)
        {
            OnLoadFailed($"{song.LoadingParam}: no chart of {difficulty} or no music");
            yield break;
        }
        Background.sprite = container.ChartBackground.Color;
        OnChartLoaded(container.ChartData, container.ChartMusic.Music, targetTiming);
    }

    IEnumerator LoadBuiltInLevelCoroutine(LytBuiltInSong song, string difficulty)
    {
        // Waits a frame so that every manager of the scene has started.
        yield return null;
        string chartText = song.GetChartText(difficulty);
        if (chartText == null)
        {
            OnLoadFailed($"{song.Name}: no chart of {difficulty}");
            yield break;
        }
        Background.sprite = song.Background;
        OnChartLoaded(new ChartData(chartText), song.Music, null);
    }

    void OnChartLoaded(ChartData chart, AudioClip music, float? targetTiming)
    {
        LimTunerManager.Instance.Initialize(chart, music, targetTiming ?? 0);
        LytGameplayManager.Instance.OnLevelLoaded();
        LytResultManager.Instance.ResetResult();
        LytJudgeManager.Instance.ResetJudge();
        if (targetTiming.HasValue) LytGameplayManager.Instance.Play();
    }

    /// <summary>
    /// A level that can't be played returns to the song list; the live preview stays and waits
    /// for the next level.
    /// </summary>
    void OnLoadFailed(string message)
    {
        Debug.LogError("Level not loaded: " + message);
        if (LayestaSystem.Instance.GameplayInfo.Mode != GameplayMode.Lanotalium)
        {
            LytSceneUtility.Instance.LoadScene("LytMain");
        }
    }
}
