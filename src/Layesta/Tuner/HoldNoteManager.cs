/*
 * Hold notes of the tuner. A hold is judged in ticks (LytJudgeManager): the first at its time, then
 * every half beat of its tempo while the hold lasts. Each frame its head follows the joints at the
 * rim (or approaches before its time), FinalDegree is the head's degree on the turned tuner, and
 * the body runs from the head along the path to the hold's end or to where notes leave the centre.
 */
using System.Collections.Generic;
using Layesta.Chart;
using UnityEngine;
using static Layesta.Gameplay.JudgeUtils;

namespace Layesta.Tuner
{
    public class HoldNoteManager : MonoBehaviour
    {
        /// <summary>
        /// A hold's scene object: its transform takes the head's pose under NoteParent, its own
        /// LineRenderer draws the body, the LineRenderer of its child "Head" draws the head's arc,
        /// and a ParticleSystem among its children plays while the hold is held.
        /// </summary>
        public GameObject HoldNotePrefab;
        public Transform NoteParent;

        public List<LanotaHoldNote> HoldNote = new List<LanotaHoldNote>();
        /// <summary>
        /// Holds from JudgeHoldDelayEntry before their time until their last tick is judged.
        /// </summary>
        public List<LanotaHoldNote> NotesToJudge = new List<LanotaHoldNote>();

        int nextToJudge;

        public void Initialize(List<LanotaHoldNote> notes, float startTime)
        {
            HoldNote = notes;
            int quality = LytCustomizeManager.Instance.Quality;
            for (int i = 0; i < notes.Count; i++)
            {
                var hold = notes[i];
                hold.InstanceId = i;
                hold.judgeDeltaTime = 30f / hold.Bpm;
                hold.maxNoteCount = Mathf.FloorToInt(hold.Duration / hold.judgeDeltaTime + 0.001f) + 1;
                // Ticks that failed before the start time are passed over.
                hold.CurrentJudgeCount = Mathf.CeilToInt((startTime - LytConstants.JudgeFail - hold.Time) / hold.judgeDeltaTime);
                hold.Sizef = SizeToDegree(hold.Size);

                hold.HoldNoteGameObject = Instantiate(HoldNotePrefab, NoteParent);
                hold.LineRenderer = hold.HoldNoteGameObject.GetComponent<LineRenderer>();
                hold.headLineRenderer = hold.HoldNoteGameObject.transform.Find("Head").GetComponent<LineRenderer>();
                hold.particle = hold.HoldNoteGameObject.GetComponentInChildren<ParticleSystem>();
                hold.LineRenderer.useWorldSpace = hold.headLineRenderer.useWorldSpace = true;
                hold.LineRenderer.positionCount = 2 + 8 * (quality + 1);
                hold.headLineRenderer.positionCount = Mathf.Max(2, Mathf.CeilToInt(hold.Sizef / 10f * (quality + 1)) + 1);
                hold.LineRenderer.sharedMaterial = LytMaterialFactory.Instance.MakeJointNoteMaterial();
                hold.headLineRenderer.sharedMaterial = LytMaterialFactory.Instance.MakeLongNoteMaterial(hold.Combination, hold.Sizef);
                hold.SetActive(false);
            }
            nextToJudge = 0;
        }

        /// <summary>
        /// The chart degree of a hold's path at a time: its joints turn it one after another.
        /// </summary>
        public static float DegreeAt(LanotaHoldNote hold, float time)
        {
            float degree = hold.Degree;
            float start = hold.Time;
            foreach (var joint in hold.Joints)
            {
                if (time < start + joint.dTime)
                {
                    return degree + joint.dDegree * LimTunerManager.Ease(joint.Cfmi, Mathf.Clamp01((time - start) / joint.dTime));
                }
                degree += joint.dDegree;
                start += joint.dTime;
            }
            return degree;
        }

        public void UpdateNotes()
        {
            var tuner = LimTunerManager.Instance;
            float chartTime = tuner.ChartTime;
            float rotation = tuner.CameraManager.CurrentRotation;
            float visibleUntil = tuner.VisibleUntil();
            foreach (var hold in HoldNote)
            {
                float end = hold.Time + hold.Duration;
                bool show = hold.Time <= visibleUntil && chartTime <= end;
                if (show != hold.IsActive) hold.SetActive(show);
                if (!show) continue;

                float headTime = Mathf.Max(chartTime, hold.Time);
                hold.FinalDegree = DegreeAt(hold, headTime) + rotation;
                hold.Sizef = SizeToDegree(hold.Size);
                hold.Percent = tuner.EasedPercent(headTime);
                bool held = chartTime >= hold.Time && hold.OnTouch;
                bool headShown = chartTime < hold.Time || held;
                if (headShown != hold.IsHeadActive) hold.SetHeadActive(headShown);
                if (held && !hold.particle.isPlaying) hold.particle.Play();
                else if (!held && hold.particle.isPlaying) hold.particle.Stop();

                var holdTransform = hold.HoldNoteGameObject.transform;
                holdTransform.localPosition = LimTunerManager.TunerPoint(hold.Percent, hold.FinalDegree);
                holdTransform.localRotation = Quaternion.Euler(90, hold.FinalDegree, 0);

                int headCount = hold.headLineRenderer.positionCount;
                for (int k = 0; k < headCount; k++)
                {
                    float degree = hold.FinalDegree - hold.Sizef / 2 + hold.Sizef * (k / (headCount - 1f));
                    hold.headLineRenderer.SetPosition(k, NoteParent.TransformPoint(LimTunerManager.TunerPoint(hold.Percent, degree)));
                }
                float tail = Mathf.Min(end, visibleUntil);
                int bodyCount = hold.LineRenderer.positionCount;
                for (int k = 0; k < bodyCount; k++)
                {
                    float time = Mathf.Lerp(headTime, tail, k / (bodyCount - 1f));
                    hold.LineRenderer.SetPosition(k, NoteParent.TransformPoint(LimTunerManager.TunerPoint(tuner.EasedPercent(time), DegreeAt(hold, time) + rotation)));
                }
            }
        }

        /// <summary>
        /// Runs after the frame's judging: drops holds whose ticks are all judged and lets in those
        /// within JudgeHoldDelayEntry of their time.
        /// </summary>
        public void UpdateJudgeList()
        {
            float chartTime = LimTunerManager.Instance.ChartTime;
            NotesToJudge.RemoveAll(hold => hold.FinishedJudge);
            while (nextToJudge < HoldNote.Count && chartTime >= HoldNote[nextToJudge].Time - LytConstants.JudgeHoldDelayEntry)
            {
                var hold = HoldNote[nextToJudge++];
                if (!hold.FinishedJudge) NotesToJudge.Add(hold);
            }
        }

        public void CleanUp()
        {
            foreach (var hold in HoldNote)
            {
                if (hold.HoldNoteGameObject != null) Destroy(hold.HoldNoteGameObject);
            }
            HoldNote = new List<LanotaHoldNote>();
            NotesToJudge.Clear();
        }
    }
}
