/*
 * A chart read from its JSON text (the shape of Layesta.Json.LnmReadJson). Events are told apart by
 * Type: 0 click, 2 flick in, 3 flick out and 4 slide are tap notes, 5 is a hold (its joints give
 * its path), 8 moves the tuner across (ctp along X, ctp1 along Z), 10 moves it up or down (ctp
 * along Y) and 13 turns it (ctp degrees); other types are left out. Every list is sorted by time,
 * as the tuner's jobs need.
 */
using System.Collections.Generic;
using System.Linq;
using Layesta.Json;
using Newtonsoft.Json;

namespace Layesta.Chart
{
    public class ChartData
    {
        public List<LanotaTapNote> TapNote = new List<LanotaTapNote>();
        public List<LanotaHoldNote> HoldNote = new List<LanotaHoldNote>();
        public List<LanotaChangeBpm> ChangeBpm = new List<LanotaChangeBpm>();
        public List<LanotaScroll> ScrollSpeed = new List<LanotaScroll>();
        public List<LanotaCameraXZ> CameraXZ = new List<LanotaCameraXZ>();
        public List<LanotaCameraY> CameraY = new List<LanotaCameraY>();
        public List<LanotaCameraRot> CameraRot = new List<LanotaCameraRot>();

        public ChartData(string chartText)
        {
            LnmReadJson json = JsonConvert.DeserializeObject<LnmReadJson>(chartText);

            if (json.bpm != null)
            {
                foreach (var b in json.bpm)
                {
                    ChangeBpm.Add(new LanotaChangeBpm()
                    {
                        Type = b.Type,
                        Time = b.Timing,
                        Duration = b.Duration,
                        Degree = b.Degree,
                        Size = b.Size,
                        Critical = b.Critical,
                        Combination = b.Combination,
                        Bpm = b.Bpm,
                    });
                }
                ChangeBpm = ChangeBpm.OrderBy(b => b.Time).ToList();
            }
            if (json.scroll != null)
            {
                foreach (var s in json.scroll)
                {
                    ScrollSpeed.Add(new LanotaScroll() { Speed = s.speed, Time = s.timing });
                }
                ScrollSpeed = ScrollSpeed.OrderBy(s => s.Time).ToList();
            }
            if (json.events == null) return;

            foreach (var e in json.events)
            {
                switch (e.Type)
                {
                    case TapNoteType.NormalTap:
                    case TapNoteType.FlickTapIn:
                    case TapNoteType.FlickTapOut:
                    case TapNoteType.SlideTap:
                        TapNote.Add(new LanotaTapNote()
                        {
                            Type = e.Type,
                            Time = e.Timing,
                            Duration = e.Duration,
                            Degree = e.Degree,
                            Size = e.Size,
                            Critical = e.Critical,
                            Combination = e.Combination,
                            Bpm = e.Bpm,
                        });
                        break;
                    case 5:
                        var hold = new LanotaHoldNote()
                        {
                            Type = e.Type,
                            Time = e.Timing,
                            Duration = e.Duration,
                            Degree = e.Degree,
                            Size = e.Size,
                            Critical = e.Critical,
                            Combination = e.Combination,
                            // A hold without its own tempo takes the chart's at its time: its judge
                            // ticks follow the beat.
                            Bpm = e.Bpm > 0 ? e.Bpm : BpmAt(e.Timing),
                            Joints = new List<LanotaJoints>(),
                        };
                        if (e.joints != null && e.joints.j != null)
                        {
                            hold.Jcount = e.joints.j_count;
                            foreach (var j in e.joints.j.OrderBy(j => j.idx))
                            {
                                hold.Joints.Add(new LanotaJoints() { dDegree = j.d_deg, dTime = j.d_time, Cfmi = j.d_e });
                            }
                        }
                        HoldNote.Add(hold);
                        break;
                    case 8:
                        CameraXZ.Add(new LanotaCameraXZ() { Type = e.Type, Time = e.Timing, Duration = e.Duration, ctp = e.ctp, ctp1 = e.ctp1, ctp2 = e.ctp2, cfmi = e.cfmi, cflg = e.cflg });
                        break;
                    case 10:
                        CameraY.Add(new LanotaCameraY() { Type = e.Type, Time = e.Timing, Duration = e.Duration, ctp = e.ctp, ctp1 = e.ctp1, ctp2 = e.ctp2, cfmi = e.cfmi, cflg = e.cflg });
                        break;
                    case 13:
                        CameraRot.Add(new LanotaCameraRot() { Type = e.Type, Time = e.Timing, Duration = e.Duration, ctp = e.ctp, ctp1 = e.ctp1, ctp2 = e.ctp2, cfmi = e.cfmi, cflg = e.cflg });
                        break;
                }
            }
            TapNote = TapNote.OrderBy(n => n.Time).ToList();
            HoldNote = HoldNote.OrderBy(n => n.Time).ToList();
            CameraXZ = CameraXZ.OrderBy(c => c.Time).ToList();
            CameraY = CameraY.OrderBy(c => c.Time).ToList();
            CameraRot = CameraRot.OrderBy(c => c.Time).ToList();
        }

        /// <summary>
        /// The tempo in force at a time: the last change at or before it, the first change for an
        /// earlier time, and 120 for a chart without any.
        /// </summary>
        public float BpmAt(float time)
        {
            if (ChangeBpm.Count == 0) return 120f;
            var bpm = ChangeBpm[0].Bpm;
            foreach (var b in ChangeBpm)
            {
                if (b.Time > time) break;
                bpm = b.Bpm;
            }
            return bpm;
        }
    }
}
