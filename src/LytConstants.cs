/*
 * Holds shared thresholds: judgement windows, the hold entry length, the flick velocity, extra
 * judgement angles and accuracy bands.
 */
using UnityEngine;

/// <summary>
/// JudgeFail also widens the tap range test in CalculateTapInRangeJob. CalcAccuracy's falloff span
/// of 0.115 is written as a literal: it equals JudgeFail minus AccuracyPerfect and does not follow
/// a change of either.
/// </summary>
public class LytConstants
{
    /// <summary>
    /// Tuner NoteSet具体出现时间
    /// </summary>
    public const float TunerNoteSetActivePercent = 15f;

    /// <summary>
    ///  Tuner 判定时间设定
    /// </summary>
    public const float TunerScanTimeActivePercent = 70f;

    /// <summary>
    /// 判定时间PERFECT
    /// </summary>
    public const float JudgePerfect = 0.06f;

    /// <summary>
    /// 判定时间GOOD
    /// </summary>
    public const float JudgeGood = 0.15f;

    /// <summary>
    /// 判定时间FAIL
    /// </summary>
    public const float JudgeFail = 0.2f;

    /// <summary>
    /// HODE长按入口长度
    /// </summary>
    public const float JudgeHoldDelayEntry = 0.2f;

    /// <summary>
    /// 空接速度附加数值判断
    /// </summary>
    public const float JudgeFlickVelocityThreshold = 450f;

    /// <summary>
    /// 点击附加判定角度
    /// </summary>
    public const float JudgeTapAngleAddition = 3f;

    /// <summary>
    /// 长按附加判定角度
    /// </summary>
    public const float JudgeHoldAngleAddition = 10f;

    /// <summary>
    /// 空接附加判定角度
    /// </summary>
    public const float JudgeFlickAngleAddition = 15f;

    /// <summary>
    /// Accuracy完美
    /// </summary>
    public const float AccuracyFull = 0.055f;

    /// <summary>
    /// Accuracy优良
    /// </summary>
    public const float AccuracyPerfect = 0.085f;
}
