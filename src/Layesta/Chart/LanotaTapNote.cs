/*
 * A tap note of a chart (click, flick in, flick out or slide, see TapNoteType) with its judging
 * state and scene object. Sizef is the note's width in degrees, set from Size when the tuner loads
 * the chart; TapNoteGameObject and LineRenderer are the note's head and arc in the scene.
 */
using UnityEngine;

namespace Layesta.Chart
{
    public class LanotaTapNote : Gameplay.INoteInformation
    {
        public int Type;
        public float Time;
        public float Duration;
        public float Degree;
        public int Size;
        public bool Critical;
        public bool Combination;
        public float Bpm;
        public float Sizef;
        public Gameplay.JudgeResult judgeResult;
        public GameObject TapNoteGameObject;
        public LineRenderer LineRenderer;

        /// <summary>
        /// Reads the world pose from TapNoteGameObject, so that object must be assigned first.
        /// </summary>
        public (int type, float time, float degree, Vector3 position, Quaternion rotation) Basic()
        {
            var o = TapNoteGameObject;
            return (Type, Time, Degree, o.transform.position, o.transform.rotation);
        }

        /// <summary>
        /// The note's degree on the turned tuner, as a hold's FinalDegree is.
        /// </summary>
        public float ComboDegree()
        {
            return Degree + LimTunerManager.Instance.CameraManager.CurrentRotation;
        }
    }

    /// <summary>
    /// Tap note kinds, as the int LanotaTapNote.Type holds them (a hold is 5).
    /// </summary>
    public static class TapNoteType
    {
        public const int NormalTap = 0;
        public const int FlickTapIn = 2;
        public const int FlickTapOut = 3;
        public const int SlideTap = 4;
    }

    /// <summary>
    /// One step of a hold's path: over dTime seconds the hold turns by dDegree, eased by Cfmi
    /// (see LimTunerManager.Ease).
    /// </summary>
    public class LanotaJoints
    {
        public float dDegree;
        public float dTime;
        public int Cfmi;

        public LanotaJoints DeepCopy()
        {
            return new LanotaJoints()
            {
                dDegree = dDegree,
                dTime = dTime,
                Cfmi = Cfmi,
            };
        }
    }
}
