/*
 * Serializable shapes for reading a JSON chart. The root holds an event list, eos, a bpm list and
 * a scroll list. Each event merges note fields, camera fields and optional joints into one record,
 * with Type telling them apart. Serializers match keys by field name, so renaming any field or
 * class member changes which JSON keys are read.
 */
using System;
using System.Collections.Generic;

namespace Layesta.Json
{
    [Serializable]
    public class j
    {
        public int idx;
        public float d_deg;
        public float d_time;
        public int d_e;
    }

    [Serializable]
    public class joints
    {
        public int j_count;
        /// <summary>
        /// j_count is stored separately from the list, and nothing here checks it against j.Count.
        /// </summary>
        public List<j> j;
    }

    [Serializable]
    public class events
    {
        public int Id;
        public int Type;
        public float Timing;
        public float Duration;
        public float ctp;
        public float ctp1;
        public float ctp2;
        public int cfmi;
        public bool cflg;
        public float Degree;
        public int Size;
        public bool Critical;
        public bool Combination;
        public float Bpm;
        public float Sizef;
        /// <summary>
        /// Filled only for events whose JSON has joints, otherwise left at its default.
        /// </summary>
        public joints joints;
    }

    [Serializable]
    public class bpm
    {
        public int Id;
        public int Type;
        public float Timing;
        public float Duration;
        public float Degree;
        public int Size;
        public bool Critical;
        public bool Combination;
        public float Bpm;
    }

    [Serializable]
    public class scroll
    {
        public float speed;
        public float timing;
    }

    [Serializable]
    public class LnmReadJson
    {
        public List<events> events;
        public float eos;
        public List<bpm> bpm;
        public List<scroll> scroll;
    }
}
