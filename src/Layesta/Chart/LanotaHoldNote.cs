/*
 * Chart objects used at runtime and in the editor: hold notes that carry judging state and scene
 * renderers, plus tempo-change, camera-motion and scroll-speed records. A hold note keeps its
 * chart fields next to Unity objects (a GameObject, two LineRenderers and a ParticleSystem), which
 * the SetActive overloads switch together. It also keeps a judge counter that steps through ticks
 * spaced judgeDeltaTime apart, starting at Time. The three camera classes share the
 * LanotaCameraBase fields, and each copies them field by field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Layesta.Chart
{
    /// <summary>
    /// Hold note that implements INoteInformation. Basic reads the pose from HoldNoteGameObject,
    /// and ComboDegree returns FinalDegree, so both need their runtime fields set first.
    /// </summary>
    public class LanotaHoldNote : Gameplay.INoteInformation
    {
        public int Type;
        public float Time;
        public float Duration;
        public int Jcount;
        public List<LanotaJoints> Joints;
        public float Degree;
        public int Size;
        public bool Critical;
        public bool Combination;
        public float Bpm;
        public float FinalDegree;
        public bool OnTouch;
        public float Percent;
        public bool IsActive = true;
        public bool IsHeadActive = true;
        public GameObject HoldNoteGameObject;
        public LineRenderer LineRenderer;
        public int InstanceId;
        public LineRenderer headLineRenderer;
        public float Sizef;
        public bool shouldUpdate;

        public float judgeDeltaTime;
        /// <summary>
        /// Time of the next judge tick. For example, Time 10, judgeDeltaTime 0.5 and
        /// currentJudgeCount 3 give 10 + 0.5 × 3 = 11.5.
        /// </summary>
        public float NextJudgeTime
        {
            get
            {
                return Time + judgeDeltaTime * currentJudgeCount;
            }
        }

        /// <summary>
        /// The public field is read unclamped by NextJudgeTime and FinishedJudge. Only the
        /// CurrentJudgeCount setter clamps it.
        /// </summary>
        public int currentJudgeCount;
        public int CurrentJudgeCount
        {
            get
            {
                return currentJudgeCount;
            }
            set
            {
                // Keeps the count within 0..maxNoteCount. With maxNoteCount 4, setting 6 stores 4
                // and setting -1 stores 0.
                currentJudgeCount = Mathf.Clamp(value, 0, maxNoteCount);
            }
        }

        public int maxNoteCount;
        public bool FinishedJudge
        {
            get
            {
                // True only when the count equals maxNoteCount exactly. A count written straight
                // to the field and above the maximum reads false.
                return maxNoteCount == currentJudgeCount;
            }
        }
        public ParticleSystem particle;

        /// <summary>
        /// Hides or shows only the head renderer. The body LineRenderer and the particle are left
        /// as they are.
        /// </summary>
        public void SetHeadActive(bool Active)
        {
            IsHeadActive = Active;
            headLineRenderer.enabled = Active;
        }

        /// <summary>
        /// The parameter Type shadows the field, so the tap note gets the passed type and not this
        /// hold's type. Joints and all runtime state are dropped.
        /// </summary>
        public LanotaTapNote ToTapNote(int Type)
        {
            return new LanotaTapNote()
            {
                Bpm = Bpm,
                Combination = Combination,
                Critical = Critical,
                Degree = Degree,
                Duration = Duration,
                Size = Size,
                Time = Time,
                Type = Type,
            };
        }

        /// <summary>
        /// Copies only chart data. A null Joints stays null, and each joint is deep-copied.
        /// FinalDegree, Sizef, the judge counters, the flags and all Unity references are not
        /// copied, so they keep their initializer values.
        /// </summary>
        public LanotaHoldNote DeepCopy()
        {
            var copy = new LanotaHoldNote()
            {
                Type = Type,
                Time = Time,
                Duration = Duration,
                Jcount = Jcount,
            };
            if (Joints != null)
            {
                copy.Joints = new List<LanotaJoints>();
                foreach (var joint in Joints)
                {
                    copy.Joints.Add(joint.DeepCopy());
                }
            }
            copy.Degree = Degree;
            copy.Size = Size;
            copy.Critical = Critical;
            copy.Combination = Combination;
            copy.Bpm = Bpm;
            return copy;
        }

        /// <summary>
        /// Reads the world position and rotation from HoldNoteGameObject, so that object must be
        /// assigned before this is called.
        /// </summary>
        public (int type, float time, float degree, Vector3 position, Quaternion rotation) Basic()
        {
            var o = HoldNoteGameObject;
            return (Type, Time, Degree, o.transform.position, o.transform.rotation);
        }

        public bool isOnTouchSet = false;

        /// <summary>
        /// Switches the head, the body and both flags together. The particle is stopped only when
        /// deactivating and is never restarted here.
        /// </summary>
        public void SetActive(bool active)
        {
            IsActive = active;
            IsHeadActive = active;
            headLineRenderer.enabled = active;
            LineRenderer.enabled = active;
            if (!active) particle.Stop();
        }

        /// <summary>
        /// Lets the body and head differ. The particle stops whenever the body is turned off,
        /// whatever the head state.
        /// </summary>
        public void SetActive(bool lineActive, bool headActive)
        {
            IsActive = lineActive;
            IsHeadActive = headActive;
            headLineRenderer.enabled = headActive;
            LineRenderer.enabled = lineActive;
            if (!lineActive) particle.Stop();
        }

        public float ComboDegree()
        {
            return FinalDegree;
        }
    }

    public class LanotaChangeBpm
    {
        public int Type;
        public float Time;
        public float Duration;
        public float Degree;
        public int Size;
        public bool Critical;
        public bool Combination;
        public float Bpm;
    }

    public class LanotaCameraBase
    {
        public int Type;
        public float Time;
        public float Duration;
        public float ctp;
        public float ctp1;
        public float ctp2;
        public int cfmi;
        public bool cflg;
    }

    public class LanotaCameraXZ : LanotaCameraBase
    {
        /// <summary>
        /// Copies every LanotaCameraBase field into a new XZ instance, so edits to the copy leave
        /// the source alone.
        /// </summary>
        public LanotaCameraXZ DeepCopy()
        {
            return new LanotaCameraXZ()
            {
                Type = Type,
                Time = Time,
                Duration = Duration,
                ctp = ctp,
                ctp1 = ctp1,
                ctp2 = ctp2,
                cfmi = cfmi,
                cflg = cflg,
            };
        }
    }

    public class LanotaCameraY : LanotaCameraBase
    {
        public LanotaCameraY DeepCopy()
        {
            return new LanotaCameraY()
            {
                Type = Type,
                Time = Time,
                Duration = Duration,
                ctp = ctp,
                ctp1 = ctp1,
                ctp2 = ctp2,
                cfmi = cfmi,
                cflg = cflg,
            };
        }
    }

    public class LanotaCameraRot : LanotaCameraBase
    {
        public LanotaCameraRot DeepCopy()
        {
            return new LanotaCameraRot()
            {
                Type = Type,
                Time = Time,
                Duration = Duration,
                ctp = ctp,
                ctp1 = ctp1,
                ctp2 = ctp2,
                cfmi = cfmi,
                cflg = cflg,
            };
        }
    }

    public class LanotaScroll
    {
        public float Speed;
        public float Time;
    }
}
