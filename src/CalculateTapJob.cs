/*
 * Places tap notes with Burst-compiled parallel jobs. CalculateTapInRangeJob flags each tap whose
 * timing overlaps one of the given time ranges, and it has to finish before CalculateTapJob reads
 * should. For flagged taps only, CalculateTapJob turns the time left before judgement into an
 * approach percent from 0 to 100 across the scroll segments and eases that percent through a
 * keyframe curve. It then writes position, rotation, scale and the points of an arc line.
 * CurveJobHelper holds the keyframes in a NativeArray so the curve can be sampled inside the jobs.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct CalculateTapInRangeJob : IJobParallelFor
{
    [ReadOnly] public int rangePairCount;
    [ReadOnly] public NativeArray<float> starts, ends;
    public NativeArray<BasicTap> taps;

    public void Execute(int index)
    {
        var tap = taps[index];
        tap.should = 0;
        if(rangePairCount != 0)
        {
            for (int i = 0; i < rangePairCount; i++)
            {
                // The tap spans timing to timing + JudgeFail and is flagged if that overlaps start
                // to end, e.g. timing 5.0 with a range of 5.1 to 6 is in, since 5.2 >= 5.1.
                if(tap.timing + LytConstants.JudgeFail >= starts[i] && tap.timing <= ends[i])
                {
                    tap.should = 1;
                    break;
                }
            }
        }
        taps[index] = tap;
    }
}

[BurstCompile]
public struct CalculateTapJob : IJobParallelFor
{
    public float chartPlaySpeed;
    public float chartTime;
    public float currentRotation;
    [ReadOnly] public NativeArray<BasicScroll> scrolls;
    [ReadOnly] public NativeArray<BasicTap> taps;
    [WriteOnly] public NativeArray<BasicTapResult> tapResults;
    [ReadOnly] public CurveJobHelper curve;

    /// <summary>
    /// Each tap writes its own lp run starting at lrstart rather than at index, so the runs of
    /// different taps must not overlap.
    /// </summary>
    [NativeDisableParallelForRestriction]
    [WriteOnly] public NativeArray<Vector3> lp;

    public float CalculateMovePercent(float JudgeTime)
    {
        int scrollId = 0, tapId = 0;
        float result = 100;

        // Scrolls must be sorted by Time. The loop finds the segments that hold chartTime and the
        // judge time, and the checks after it cover the last, open-ended segment.
        for (int i = 0; i < scrolls.Length - 1; i++)
        {
            if (chartTime >= scrolls[i].Time && chartTime < scrolls[i + 1].Time)
            {
                scrollId = i;
            }

            if (JudgeTime >= scrolls[i].Time && JudgeTime < scrolls[i + 1].Time)
            {
                tapId = i;
            }
        }
        if(scrolls.Length != 0)
        {
            if (chartTime >= scrolls[scrolls.Length - 1].Time)
            {
                scrollId = scrolls.Length - 1;
            }
            if (JudgeTime >= scrolls[scrolls.Length - 1].Time)
            {
                tapId = scrolls.Length - 1;
            }
        }

        // Takes the distance still to cover away from 100, as time times Speed times 10 times
        // chartPlaySpeed for each segment, e.g. scrolls at 0 with speed 1 and at 2 with speed 2,
        // with chartTime 1 and judge time 3, give 100 - 10 - 40 = 50.
        for (int i = scrollId; i <= tapId; i++)
        {
            if (scrollId == tapId)
            {
                result -= (JudgeTime - chartTime) * scrolls[i].Speed * 10 * chartPlaySpeed;
            }
            else if (scrollId != tapId)
            {
                if (i == scrollId)
                {
                    result -= (scrolls[i + 1].Time - chartTime) * scrolls[i].Speed * 10 * chartPlaySpeed;
                }
                else if (i != tapId && i != scrollId)
                {
                    result -= (scrolls[i + 1].Time - scrolls[i].Time) * scrolls[i].Speed * 10 * chartPlaySpeed;
                }
                else if (i == tapId)
                {
                    result -= (JudgeTime - scrolls[i].Time) * scrolls[i].Speed * 10 * chartPlaySpeed;
                }
            }
        }

        // A passed note goes above 100 and a far one below 0, so both are pinned to the range.
        result = math.clamp(result, 0, 100);

        return result;
    }

    public float CalculateEasedPercent(float Percent)
    {
        return curve.Evaluate(Percent / 100f) * 100;
    }

    public void Execute(int index)
    {
        var tap = taps[index];
        if (tap.should == 0)
            return;

        float easedPercent = CalculateEasedPercent(CalculateMovePercent(tap.timing));
        float offsetAngle = currentRotation + tap.degree;

        // The radius is easedPercent / 10 in the XZ plane, e.g. 100 at angle 0 gives (0, 0, -10).
        float3 target = new float3(-easedPercent / 10f * math.sin(offsetAngle * Mathf.Deg2Rad), 0f,
            -easedPercent / 10f * math.cos(offsetAngle * Mathf.Deg2Rad));

        BasicTapResult result = new BasicTapResult
        {
            percent = easedPercent,
            rotation =
                quaternion.EulerZXY((new float3(90, offsetAngle, 0) * Mathf.Deg2Rad)),
            position = target,
            localScale = new float3(easedPercent / 100f,
                easedPercent / 100f, 0)
        };

        //line
        {
            int lrcnt = tap.lrcnt;
            for (int i = 0; i < lrcnt; i++)
            {
                // Spreads lrcnt points evenly across sizef degrees centred on offsetAngle, e.g.
                // sizef 20 with 3 points gives offsets of -10, 0 and +10.
                float x = offsetAngle - (tap.sizef / 2) + tap.sizef * (i / (lrcnt - 1f));
                lp[tap.lrstart + i] = new Vector3(-easedPercent / 10f * math.sin(x * Mathf.Deg2Rad), 0f,
                -easedPercent / 10f * math.cos(x * Mathf.Deg2Rad));
            }
        }

        tapResults[index] = result;
    }
}

public struct CurveJobHelper
{
    public NativeArray<Keyframe> keyframes;

    public float Evaluate(float t)
    {
        if (keyframes.Length == 0)
            return 0;
        if (keyframes.Length == 1)
            return keyframes[0].value;
        // Outside the keyframe times the curve holds its first or last value, and the keyframes
        // must be sorted by time.
        if (t < keyframes[0].time)
            return keyframes[0].value;
        for (int index = 1; index < keyframes.Length; ++index)
        {
            if (t < keyframes[index].time)
            {
                float t1 = Mathf.InverseLerp(keyframes[index - 1].time, keyframes[index].time, t);
                return Evaluate(t1, keyframes[index - 1], keyframes[index]);
            }
        }
        return keyframes[keyframes.Length - 1].value;
    }

    private float Evaluate(float t, Keyframe keyframe0, Keyframe keyframe1)
    {
        float duration = keyframe1.time - keyframe0.time;
        // Tangents are given per unit of time, so they are scaled by the segment length to suit
        // the 0 to 1 parameter.
        float outTangent = keyframe0.outTangent * duration;
        float inTangent = keyframe1.inTangent * duration;
        float tSquared = t * t;
        float tCubed = tSquared * t;
        // These are cubic Hermite weights: t = 0 returns keyframe0.value and t = 1 returns
        // keyframe1.value.
        float startWeight = 2f * tCubed - 3f * tSquared + 1f;
        float outWeight = tCubed - 2f * tSquared + t;
        float inWeight = tCubed - tSquared;
        float endWeight = -2f * tCubed + 3f * tSquared;
        return startWeight * keyframe0.value + outWeight * outTangent + inWeight * inTangent + endWeight * keyframe1.value;
    }
}
