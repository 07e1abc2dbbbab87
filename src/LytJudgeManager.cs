/*
 * Judges notes each frame while the tuner is initialised and the media is playing. Tap notes are
 * matched against the touch manager's per-frame tap, hold and flick queries. Hold notes are judged
 * at successive tick times. Each hit or miss goes through Perfect, Good or Fail. These update
 * Combo and MaxCombo, play hit particles and a pooled combo popup, and report to the result
 * manager.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using ZString;
using TMPro;
using static UnityEngine.Mathf;
using Schwarzer;

using Layesta.Chart;
using Layesta.Gameplay;
using static Layesta.Gameplay.JudgeUtils;
public class LytJudgeManager : MonoBehaviour
{
    static LytJudgeManager instance;
    /// <summary>
    /// Start fills this with 40 popups; FindAvaliableCombo adds more when all are in use.
    /// </summary>
    List<LytComboManager> comboPool = new(40);
    public static LytJudgeManager Instance => instance;
    public LytTouchManager TouchManager;
    public LimTunerManager TunerManager;
    public TMP_Text ComboText;
    public GameObject ComboPrefab;
    public int Combo, MaxCombo;
    void Start()
    {
        instance = this;
        PreparePool();
    }
    void Update()
    {
        // The touch manager fills its per-frame lists in its own Update; the judging below reads
        // them.
        if (!TunerManager.IsInitialized) return;
        if (!TunerManager.MediaPlayerManager.IsPlaying) return;
        JudgeTapNotes();
        JudgeHoldNotes();
    }
    public void ResetJudge() { Combo = 0; }
    void JudgeTapNotes()
    {
        foreach (var i in TunerManager.TapNoteManager.NotesToJudge)
        {
            bool touching = false;
            // The flick queries remove the flick they match, so one flick can hit only one note.
            // Taps and holds can satisfy several notes.
            switch (i.Type)
            {
                case TapNoteType.NormalTap: touching = TouchManager.HasTap(i.Degree, i.Sizef); break;
                case TapNoteType.SlideTap: touching = TouchManager.HasHold(i.Degree, i.Sizef); break;
                case TapNoteType.FlickTapIn: touching = TouchManager.HasFlickIn(i.Degree, i.Sizef); break;
                case TapNoteType.FlickTapOut: touching = TouchManager.HasFlickOut(i.Degree, i.Sizef); break;
            }
            if (touching)
            {
                // A slide tap yields nothing before its time. From the first frame the chart time
                // passes the note time while it is touched, it is always Perfect with zero
                // accuracy error.
                if (i.Type == TapNoteType.SlideTap)
                {
                    if (TunerManager.ChartTime > i.Time)
                    {
                        i.judgeResult = JudgeResult.Perfect;
                        Perfect(i);
                        LytResultManager.Instance.CalcAccuracy(0);
                    }
                }
                else
                {
                    // The absolute offset picks the window and goes to accuracy. The signed
                    // offset, chart time minus note time (positive when late), goes to the popup.
                    // A touch outside the Good window is judged Fail; untouched notes are not
                    // judged in this loop.
                    var delta = Abs(TunerManager.ChartTime - i.Time);
                    if (delta < LytConstants.JudgePerfect)
                    {
                        i.judgeResult = JudgeResult.Perfect;
                        Perfect(i, TunerManager.ChartTime - i.Time);
                    }
                    else if (delta < LytConstants.JudgeGood)
                    {
                        i.judgeResult = JudgeResult.Good;
                        Good(i, TunerManager.ChartTime - i.Time);
                    }
                    else
                    {
                        i.judgeResult = JudgeResult.Fail;
                        Fail(i);
                    }
                    LytResultManager.Instance.CalcAccuracy(delta);
                }
            }
        }
    }
    void JudgeHoldNotes()
    {
        foreach (var hold in TunerManager.HoldNoteManager.NotesToJudge)
        {
            // Autoplay counts every hold as touched, so each tick scores Perfect.
            if (LytGameplayManager.Instance.isAutoPlay)
            {
                hold.OnTouch = true;
            }
            else
            {
                // Subtracting the camera rotation puts the hold's angle in the same frame as touch
                // angles, which subtract CurrentRotation as well.
                hold.OnTouch = TouchManager.HasHold(hold.FinalDegree - TunerManager.CameraManager.CurrentRotation, hold.Sizef);
            }
            // Once a tick time passes, a touching hold scores Perfect at once. Without a touch,
            // the tick waits JudgeFail seconds before it is failed, so a touch inside that grace
            // still scores Perfect.
            if (TunerManager.ChartTime > hold.NextJudgeTime && !hold.FinishedJudge)
            {
                if (hold.OnTouch)
                {
                    Perfect(hold);
                    hold.currentJudgeCount++;
                    LytResultManager.Instance.CalcAccuracy(0);
                }
                else if (!hold.OnTouch && TunerManager.ChartTime > hold.NextJudgeTime + LytConstants.JudgeFail)
                {
                    Fail(hold);
                    hold.currentJudgeCount++;
                    LytResultManager.Instance.CalcAccuracy(LytConstants.JudgeFail);
                }
            }
        }
    }

    /// <summary>
    /// With a null note, only the combo, score and combo text change. Basic().type values 2 and 3
    /// add a flick-in or flick-out effect on top of the perfect one.
    /// </summary>
    public void Perfect(INoteInformation note = null, float deltaTime = 0)
    {
        Combo++;
        MaxCombo = Combo > MaxCombo ? Combo : MaxCombo;
        if (note is not null)
        {
            var basic = note.Basic();
            LytDestroyingManager.Instance.PlayPerfect(basic.position, basic.rotation);
            if (basic.type == 2)
                LytDestroyingManager.Instance.PlayFlickIn(basic.position, basic.rotation);
            else if (basic.type == 3)
                LytDestroyingManager.Instance.PlayFlickOut(basic.position, basic.rotation);
            FindAvaliableCombo().Play(note.ComboDegree(), Combo, JudgeResult.Perfect, deltaTime);
        }
        LytResultManager.Instance.CalcScore(JudgeResult.Perfect, deltaTime);
        ComboText.SetText("{0}", Combo);
    }
    /// <summary>
    /// Same flow as Perfect, with the good effect and result.
    /// </summary>
    public void Good(INoteInformation note = null, float deltaTime = 0)
    {
        Combo++;
        MaxCombo = Combo > MaxCombo ? Combo : MaxCombo;
        if (note is not null)
        {
            var basic = note.Basic();
            LytDestroyingManager.Instance.PlayGood(basic.position, basic.rotation);
            if (basic.type == 2)
                LytDestroyingManager.Instance.PlayFlickIn(basic.position, basic.rotation);
            else if (basic.type == 3)
                LytDestroyingManager.Instance.PlayFlickOut(basic.position, basic.rotation);
            FindAvaliableCombo().Play(note.ComboDegree(), Combo, JudgeResult.Good, deltaTime);
        }
        LytResultManager.Instance.CalcScore(JudgeResult.Good, deltaTime);
        ComboText.SetText("{0}", Combo);
    }
    /// <summary>
    /// Resets the combo to 0. The popup and score get JudgeFail as the offset; the popup shows
    /// "Break!" in place of the count.
    /// </summary>
    public void Fail(INoteInformation note = null)
    {
        Combo = 0;
        if (note is not null)
        {
            FindAvaliableCombo().Play(note.ComboDegree(), Combo, JudgeResult.Fail, LytConstants.JudgeFail);
        }
        LytResultManager.Instance.CalcScore(JudgeResult.Fail, LytConstants.JudgeFail);
        ComboText.SetText("{0}", Combo);
    }
    /// <summary>
    /// Linear scan for the first idle popup; a new one is instantiated and kept when all are busy.
    /// </summary>
    public LytComboManager FindAvaliableCombo()
    {
        foreach (var i in comboPool)
        {
            if (!i.isAcquired)
            {
                return i;
            }
        }
        var comboManager = Instantiate(ComboPrefab, transform).GetComponent<LytComboManager>();
        comboPool.Add(comboManager);
        return comboManager;
    }
    public void PreparePool()
    {
        for (int i = 0; i < 40; i++)
        {
            var comboManager = Instantiate(ComboPrefab, transform).GetComponent<LytComboManager>();
            comboPool.Add(comboManager);
        }
    }
}
