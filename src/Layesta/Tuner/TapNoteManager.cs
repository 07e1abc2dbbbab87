/*
 * Tap notes of the tuner. Each frame CalculateTapInRangeJob flags the notes between the chart time
 * and the time now leaving the centre, then CalculateTapJob places the flagged ones; both are
 * scheduled when the UseJobSystem preference is 1 and run on the main thread otherwise, and
 * ApplyNotes (LateUpdate) shows the results. A note is judged by LytJudgeManager when touched; here
 * it is judged Perfect at its time in auto play and Fail when left untouched past JudgeFail.
 */
using System.Collections.Generic;
using Layesta.Chart;
using Layesta.Gameplay;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using static Layesta.Gameplay.JudgeUtils;

namespace Layesta.Tuner
{
    public class TapNoteManager : MonoBehaviour
    {
        /// <summary>
        /// A note's scene object: its transform takes the note's pose under NoteParent and its
        /// LineRenderer draws the note's arc.
        /// </summary>
        public GameObject TapNotePrefab;
        public Transform NoteParent;

        public List<LanotaTapNote> TapNote = new List<LanotaTapNote>();
        /// <summary>
        /// Unjudged notes whose judge window is open, in time order.
        /// </summary>
        public List<LanotaTapNote> NotesToJudge = new List<LanotaTapNote>();

        NativeArray<BasicTap> taps;
        NativeArray<BasicTapResult> tapResults;
        NativeArray<Vector3> linePoints;
        NativeArray<float> starts, ends;
        JobHandle handle;
        bool scheduled;
        int nextToJudge;

        public void Initialize(List<LanotaTapNote> notes, float startTime)
        {
            TapNote = notes;
            int quality = LytCustomizeManager.Instance.Quality;
            taps = new NativeArray<BasicTap>(notes.Count, Allocator.Persistent);
            tapResults = new NativeArray<BasicTapResult>(notes.Count, Allocator.Persistent);
            starts = new NativeArray<float>(1, Allocator.Persistent);
            ends = new NativeArray<float>(1, Allocator.Persistent);

            int lrstart = 0;
            for (int i = 0; i < notes.Count; i++)
            {
                var note = notes[i];
                note.Sizef = SizeToDegree(note.Size);
                // Arc points grow with the width and the note quality setting; at least its two ends.
                int lrcnt = Mathf.Max(2, Mathf.CeilToInt(note.Sizef / 10f * (quality + 1)) + 1);

                note.TapNoteGameObject = Instantiate(TapNotePrefab, NoteParent);
                note.TapNoteGameObject.SetActive(false);
                note.LineRenderer = note.TapNoteGameObject.GetComponent<LineRenderer>();
                note.LineRenderer.useWorldSpace = true;
                note.LineRenderer.positionCount = lrcnt;
                note.LineRenderer.sharedMaterial = LytMaterialFactory.Instance.MakeNormalNoteMaterial(note.Combination, note.Type, note.Sizef);

                taps[i] = new BasicTap { timing = note.Time, degree = note.Degree, sizef = note.Sizef, lrstart = lrstart, lrcnt = lrcnt };
                lrstart += lrcnt;
            }
            linePoints = new NativeArray<Vector3>(lrstart, Allocator.Persistent);

            nextToJudge = 0;
            while (nextToJudge < notes.Count && IsJudgeMissed(notes[nextToJudge].Time, startTime)) nextToJudge++;
        }

        public void UpdateNotes()
        {
            var tuner = LimTunerManager.Instance;
            starts[0] = tuner.ChartTime;
            ends[0] = tuner.VisibleUntil();
            var rangeJob = new CalculateTapInRangeJob { rangePairCount = 1, starts = starts, ends = ends, taps = taps };
            var tapJob = new CalculateTapJob
            {
                chartPlaySpeed = tuner.ChartPlaySpeed,
                chartTime = tuner.ChartTime,
                currentRotation = tuner.CameraManager.CurrentRotation,
                scrolls = tuner.Scrolls,
                taps = taps,
                tapResults = tapResults,
                curve = tuner.Curve,
                lp = linePoints,
            };
            if (LayestaSystem.Preferences.UseJobSystem == 1)
            {
                handle = tapJob.Schedule(taps.Length, 32, rangeJob.Schedule(taps.Length, 32));
                scheduled = true;
            }
            else
            {
                for (int i = 0; i < taps.Length; i++) rangeJob.Execute(i);
                for (int i = 0; i < taps.Length; i++) tapJob.Execute(i);
            }
        }

        /// <summary>
        /// Shows the flagged, unjudged notes where the jobs placed them and hides the rest.
        /// </summary>
        public void ApplyNotes()
        {
            if (scheduled)
            {
                handle.Complete();
                scheduled = false;
            }
            for (int i = 0; i < TapNote.Count; i++)
            {
                var note = TapNote[i];
                var tap = taps[i];
                bool show = tap.should == 1 && note.judgeResult == JudgeResult.NotJudged;
                if (note.TapNoteGameObject.activeSelf != show) note.TapNoteGameObject.SetActive(show);
                if (!show) continue;

                var result = tapResults[i];
                var noteTransform = note.TapNoteGameObject.transform;
                noteTransform.localPosition = result.position;
                noteTransform.localRotation = result.rotation;
                noteTransform.localScale = result.localScale;
                for (int k = 0; k < tap.lrcnt; k++)
                {
                    note.LineRenderer.SetPosition(k, NoteParent.TransformPoint(linePoints[tap.lrstart + k]));
                }
            }
        }

        /// <summary>
        /// Runs after the frame's touch judging: drops judged notes, judges auto play and missed
        /// notes, and opens the window of the notes that come within JudgeFail.
        /// </summary>
        public void UpdateJudgeList()
        {
            var tuner = LimTunerManager.Instance;
            float chartTime = tuner.ChartTime;
            bool playing = tuner.MediaPlayerManager.IsPlaying;
            for (int i = 0; i < NotesToJudge.Count;)
            {
                var note = NotesToJudge[i];
                if (note.judgeResult == JudgeResult.NotJudged && playing)
                {
                    if (LytGameplayManager.Instance.isAutoPlay && chartTime >= note.Time)
                    {
                        note.judgeResult = JudgeResult.Perfect;
                        LytJudgeManager.Instance.Perfect(note);
                        LytResultManager.Instance.CalcAccuracy(0);
                    }
                    else if (IsJudgeMissed(note.Time, chartTime))
                    {
                        note.judgeResult = JudgeResult.Fail;
                        LytJudgeManager.Instance.Fail(note);
                        LytResultManager.Instance.CalcAccuracy(LytConstants.JudgeFail);
                    }
                }
                if (note.judgeResult != JudgeResult.NotJudged)
                {
                    NotesToJudge.RemoveAt(i);
                    continue;
                }
                i++;
            }
            while (nextToJudge < TapNote.Count && IsJudgeOpen(TapNote[nextToJudge].Time, chartTime))
            {
                NotesToJudge.Add(TapNote[nextToJudge++]);
            }
        }

        public void CleanUp()
        {
            if (scheduled)
            {
                handle.Complete();
                scheduled = false;
            }
            foreach (var note in TapNote)
            {
                if (note.TapNoteGameObject != null) Destroy(note.TapNoteGameObject);
            }
            TapNote = new List<LanotaTapNote>();
            NotesToJudge.Clear();
            if (taps.IsCreated) taps.Dispose();
            if (tapResults.IsCreated) tapResults.Dispose();
            if (linePoints.IsCreated) linePoints.Dispose();
            if (starts.IsCreated) starts.Dispose();
            if (ends.IsCreated) ends.Dispose();
        }
    }
}
