/*
 * Keeps the running score, accuracy, hit counts and average delay during play, and writes score
 * and accuracy to their text fields after each judgement. ResetResult must run once the tuner's
 * tap and hold managers hold the chart, since it divides the fixed total of 10000000 by their note
 * count to get each note's worth. CalcScore and CalcAccuracy are called once per judgement and
 * keep running totals and means. Each score update checks the score colour again.
 */
using Layesta.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LytResultManager : MonoBehaviour
{
    public TMP_Text Score;
    public TMP_Text Accuracy;

    public Color AllPerfect;
    public Color AllCombo;

    public int totalScore;
    public float accuracy;

    int accuracyRecorded;
    int scoreRecorded;
    public int perfects;
    public int goods;
    public int fails;
    public float averageDelay;

    /// <summary>
    /// Set in Start, so Instance is null until this component has started.
    /// </summary>
    static LytResultManager instance;

    double singleNoteScore;
    /// <summary>
    /// Score builds up in a double so fractional per-note values are not lost, and totalScore is
    /// its truncation.
    /// </summary>
    double totalScoreDouble;
    /// <summary>
    /// 结果管理器
    /// </summary>
    public static LytResultManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Start()
    {
        instance = this;
    }

    public void ResetResult()
    {
        totalScore = 0;
        totalScoreDouble = 0;
        accuracy = 0;
        accuracyRecorded = 0;
        perfects = 0;
        goods = 0;
        fails = 0;
        averageDelay = 0;
        scoreRecorded = 0;
        Score.color = AllPerfect;
        // E.g. 1000 notes give 10000 per note.
        singleNoteScore = 10000000.0 / CalculateNoteCount();
    }

    public void JudgeSpecialEndings()
    {
        if (fails == 0)
        {
            if (goods == 0)
            {
                Score.color = AllPerfect;
            }
            else
            {
                Score.color = AllCombo;
            }
        }
        else
        {
            Score.color = Color.white;
        }
    }

    /// <summary>
    /// 计算Score
    /// </summary>
    /// <param name="result">判定结果</param>
    public void CalcScore(JudgeResult result, float deltaTime)
    {
        double deltaScore = 0;
        if (LytGameplayManager.Instance.isAutoPlay)
        {
            // Auto play counts every note as a perfect with zero delay, so every note also earns
            // the extra point.
            result = JudgeResult.Perfect;
            deltaTime = 0;
        }
        switch (result)
        {
            case JudgeResult.Fail:
                fails++;
                deltaScore = 0;
                break;
            case JudgeResult.Good:
                goods++;
                deltaScore = singleNoteScore / 2;
                break;
            case JudgeResult.Perfect:
                perfects++;
                deltaScore = singleNoteScore;
                // With 1000 notes, a perfect within 0.03 of the note (early or late; deltaTime is
                // signed) is worth 10001 and a good is worth 5000.
                if (Mathf.Abs(deltaTime) < 0.03f) // Extra point for < 30ms hit
                {
                    deltaScore += 1;
                }
                break;
            default:
                break;
        }
        totalScoreDouble += deltaScore;
        totalScore = (int)totalScoreDouble;
        scoreRecorded++;
        Score.SetText(ZString.zstring.Format("{0}", totalScore));
        JudgeSpecialEndings();
    }

    /// <summary>
    /// 计算Accuracy
    /// </summary>
    /// <param name="delta">时间差</param>
    public void CalcAccuracy(float delta)
    {
        if (delta < LytConstants.AccuracyFull)
        {
            // Each branch updates a running mean without storing past values: new = (old * count +
            // value) / (count + 1).
            accuracy = (accuracy * accuracyRecorded + 100) / (accuracyRecorded + 1);
        }
        else if (delta < LytConstants.AccuracyPerfect)
        {
            accuracy = (accuracy * accuracyRecorded + 90) / (accuracyRecorded + 1);
        }
        else
        {
            // From 0.085 the value falls linearly from 90 and reaches 0 at 0.2, e.g. a delta of
            // 0.1 gives (1 - 0.015 / 0.115) * 90, about 78.26.
            var deltaAcc = (1 - ((delta - LytConstants.AccuracyPerfect) / 0.115f)) * 90;
            accuracy = (accuracy * accuracyRecorded + deltaAcc) / (accuracyRecorded + 1);
        }
        // Average delay uses the same running-mean step, over every delta passed in.
        averageDelay = (averageDelay * accuracyRecorded + delta) / (accuracyRecorded + 1);
        accuracyRecorded++;
        ZString.zstring.DecimalAccuracy = 2;
        Accuracy.SetText(ZString.zstring.Format("{0}%", accuracy));
    }

    /// <summary>
    /// 计算当前谱面TapNote及HoldNote总数目，用于分数计算。
    /// </summary>
    /// <returns>谱面音符数</returns>
    int CalculateNoteCount()
    {
        var count = 0;
        foreach (var tap in LimTunerManager.Instance.TapNoteManager.TapNote)
        {
            count++;
        }
        foreach (var hold in LimTunerManager.Instance.HoldNoteManager.HoldNote)
        {
            // A hold adds its maxNoteCount rather than one, e.g. 100 taps and two holds of 5 count
            // as 110.
            count += hold.maxNoteCount;
        }
        return count;
    }
}
