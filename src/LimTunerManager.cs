/*
 * The tuner of the play scene: holds its four parts (music player, tap notes, hold notes and the
 * camera motions), the chart time and speed, and the scroll speeds and approach curve that place
 * notes. A note at time T stands at an approach percent from 0 (the centre) to 100 (the rim, where
 * it is judged) found by CalculateTapJob.CalculateMovePercent and eased through ApproachCurve; at
 * percent p and degree d (the chart degree plus CurrentRotation) it lies at
 * (-p/10 sin d, 0, -p/10 cos d) in the tuner's space, so the rim has a radius of 10.
 * Update runs the music clock, the camera and the note placement; LateUpdate shows the placed tap
 * notes and keeps the lists of notes to judge, after every judge of the frame.
 */
using System.Collections.Generic;
using Layesta.Audio;
using Layesta.Chart;
using Layesta.Tuner;
using Unity.Collections;
using UnityEngine;

public class LimTunerManager : MonoBehaviour
{
    static LimTunerManager instance;
    public static LimTunerManager Instance => instance;

    public MediaPlayerManager MediaPlayerManager;
    public TapNoteManager TapNoteManager;
    public HoldNoteManager HoldNoteManager;
    public CameraManager CameraManager;
    /// <summary>
    /// Eases the approach percent: its keys run from time 0 to 1 and value 0 to 1.
    /// </summary>
    public AnimationCurve ApproachCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public bool IsInitialized { get; private set; }
    /// <summary>
    /// The tuner's speed; the preferences keep it in tenths.
    /// </summary>
    public float ChartPlaySpeed;
    public float ChartTime => MediaPlayerManager.CurrentTime;

    [HideInInspector] public NativeArray<BasicScroll> Scrolls;
    [HideInInspector] public CurveJobHelper Curve;

    void Awake()
    {
        instance = this;
        ChartPlaySpeed = LayestaSystem.Preferences.ChartplaySpeed / 10f;
    }

    void Update()
    {
        if (!IsInitialized) return;
        MediaPlayerManager.UpdateTime();
        CameraManager.UpdateCamera(ChartTime);
        TapNoteManager.UpdateNotes();
        HoldNoteManager.UpdateNotes();
    }

    void LateUpdate()
    {
        if (!IsInitialized) return;
        TapNoteManager.ApplyNotes();
        TapNoteManager.UpdateJudgeList();
        HoldNoteManager.UpdateJudgeList();
    }

    void OnDestroy()
    {
        CleanUp();
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Fills the tuner with a chart and its music, stopped at startTime: notes that failed before
    /// that time are left out of judging.
    /// </summary>
    public void Initialize(ChartData chart, AudioClip music, float startTime)
    {
        CleanUp();
        MediaPlayerManager.Load(music, startTime);

        Scrolls = new NativeArray<BasicScroll>(chart.ScrollSpeed.Count, Allocator.Persistent);
        for (int i = 0; i < chart.ScrollSpeed.Count; i++)
        {
            Scrolls[i] = new BasicScroll { Time = chart.ScrollSpeed[i].Time, Speed = chart.ScrollSpeed[i].Speed };
        }
        Curve = new CurveJobHelper { keyframes = new NativeArray<Keyframe>(ApproachCurve.keys, Allocator.Persistent) };

        CameraManager.Initialize(chart, ChartTime);
        TapNoteManager.Initialize(chart.TapNote, ChartTime);
        HoldNoteManager.Initialize(chart.HoldNote, ChartTime);
        IsInitialized = true;
    }

    public void CleanUp()
    {
        IsInitialized = false;
        if (TapNoteManager != null) TapNoteManager.CleanUp();
        if (HoldNoteManager != null) HoldNoteManager.CleanUp();
        if (MediaPlayerManager != null && MediaPlayerManager.MusicPlayer != null) MediaPlayerManager.CleanUp();
        if (Scrolls.IsCreated) Scrolls.Dispose();
        if (Curve.keyframes.IsCreated) Curve.keyframes.Dispose();
    }

    /// <summary>
    /// The eased approach percent (0 to 100) of a note at time at the current chart time.
    /// </summary>
    public float EasedPercent(float time)
    {
        var job = new CalculateTapJob { chartPlaySpeed = ChartPlaySpeed, chartTime = ChartTime, scrolls = Scrolls, curve = Curve };
        return job.CalculateEasedPercent(job.CalculateMovePercent(time));
    }

    /// <summary>
    /// The time whose notes are just leaving the centre now (approach percent 0): notes from
    /// ChartTime to this time are on their way. Infinity when the scrolling never gets that far.
    /// </summary>
    public float VisibleUntil()
    {
        float time = ChartTime;
        float distance = 100f;
        int segment = 0;
        while (segment + 1 < Scrolls.Length && Scrolls[segment + 1].Time <= time) segment++;
        for (; segment < Scrolls.Length; segment++)
        {
            float rate = Scrolls[segment].Speed * 10 * ChartPlaySpeed;
            float end = segment + 1 < Scrolls.Length ? Scrolls[segment + 1].Time : float.PositiveInfinity;
            if (rate > 0 && (end - time) * rate >= distance) return time + distance / rate;
            if (float.IsPositiveInfinity(end)) break;
            distance -= (end - time) * rate;
            time = end;
        }
        return float.PositiveInfinity;
    }

    /// <summary>
    /// The point of the tuner's space at an approach percent and a degree, as CalculateTapJob
    /// places a note.
    /// </summary>
    public static Vector3 TunerPoint(float percent, float degree)
    {
        return new Vector3(-percent / 10f * Mathf.Sin(degree * Mathf.Deg2Rad), 0f, -percent / 10f * Mathf.Cos(degree * Mathf.Deg2Rad));
    }

    /// <summary>
    /// Eases a progress from 0 to 1 for joints (d_e) and camera motions (cfmi): 1 sine in, 2 sine
    /// out, 3 sine in and out, anything else linear.
    /// </summary>
    public static float Ease(int mode, float t)
    {
        switch (mode)
        {
            case 1: return 1 - Mathf.Cos(t * Mathf.PI / 2);
            case 2: return Mathf.Sin(t * Mathf.PI / 2);
            case 3: return (1 - Mathf.Cos(t * Mathf.PI)) / 2;
            default: return t;
        }
    }
}
