/*
 * The chart's camera motions. Each motion adds its amount over its duration, eased by cfmi (see
 * LimTunerManager.Ease): horizontal ones move the tuner by ctp along X and ctp1 along Z, vertical
 * ones by ctp along Y, and rotations turn the notes by ctp degrees. The screen centre and the
 * screen length of the tuner's radius of 10 are read through TunerCamera for touches to find
 * their angle.
 */
using System.Collections.Generic;
using Layesta.Chart;
using UnityEngine;

namespace Layesta.Tuner
{
    public class CameraManager : MonoBehaviour
    {
        public Camera TunerCamera;
        /// <summary>
        /// The tuner's root, which the notes are placed under.
        /// </summary>
        public Transform Tuner;

        public float CurrentRotation { get; private set; }
        public Vector2 CurrentTunerScreenCenter { get; private set; }
        public float CurrentTunerScreenLength { get; private set; }

        List<LanotaCameraXZ> horizontal = new List<LanotaCameraXZ>();
        List<LanotaCameraY> vertical = new List<LanotaCameraY>();
        List<LanotaCameraRot> rotation = new List<LanotaCameraRot>();
        Vector3 basePosition;

        void Awake()
        {
            basePosition = Tuner.localPosition;
        }

        public void Initialize(ChartData chart, float chartTime)
        {
            horizontal = chart.CameraXZ;
            vertical = chart.CameraY;
            rotation = chart.CameraRot;
            UpdateCamera(chartTime);
        }

        static float Progress(LanotaCameraBase motion, float chartTime)
        {
            if (chartTime < motion.Time) return 0;
            if (motion.Duration <= 0 || chartTime >= motion.Time + motion.Duration) return 1;
            return LimTunerManager.Ease(motion.cfmi, (chartTime - motion.Time) / motion.Duration);
        }

        public void UpdateCamera(float chartTime)
        {
            Vector3 offset = Vector3.zero;
            foreach (var motion in horizontal)
            {
                float progress = Progress(motion, chartTime);
                offset.x += motion.ctp * progress;
                offset.z += motion.ctp1 * progress;
            }
            foreach (var motion in vertical)
            {
                offset.y += motion.ctp * Progress(motion, chartTime);
            }
            float degree = 0;
            foreach (var motion in rotation)
            {
                degree += motion.ctp * Progress(motion, chartTime);
            }
            CurrentRotation = degree;
            Tuner.localPosition = basePosition + offset;

            Vector2 center = TunerCamera.WorldToScreenPoint(Tuner.position);
            Vector2 rim = TunerCamera.WorldToScreenPoint(Tuner.position + TunerCamera.transform.right * 10f);
            CurrentTunerScreenCenter = center;
            CurrentTunerScreenLength = Vector2.Distance(center, rim);
        }
    }
}
