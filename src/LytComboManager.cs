/*
 * Shows a pooled popup for one judged note with the combo count, the judge result and the timing
 * offset, turned to the note's angle. Play refuses to run while the popup is in use. Otherwise it
 * fills in the three texts and their colours, then starts PlayCoroutine. The coroutine scales and
 * fades the texts in, holds them, fades them out, hides the renderers and rebuilds the animation
 * enumerators. It clears isAcquired only at the very end, which hands the popup back to the pool.
 */
using UnityEngine;
using static Layesta.Gameplay.JudgeUtils;

using MEC;
using System.Collections.Generic;
using TMPro; using Schwarzer;
using ZString;

using Layesta.Gameplay;

using static UnityEngine.Mathf;
public class LytComboManager : MonoBehaviour
{
    /// <summary>
    /// Set by Play and cleared as the last step of PlayCoroutine; the pool owner picks only popups
    /// where this is false.
    /// </summary>
    [HideInInspector] public bool isAcquired;
    public MeshRenderer CountRenderer;
    public MeshRenderer ResultRenderer;
    public MeshRenderer DeltaTimeRenderer;
    public TextMeshPro Count;
    public TextMeshPro Result;
    public TextMeshPro DeltaTime;
    public Color Fail;
    public Color Good;
    public Color Perfect;
    public Color Late;
    public Color Early;
    /// <summary>
    /// Each enumerator is exhausted after one run, so PlayCoroutine builds a fresh set before the
    /// popup can be played again.
    /// </summary>
    IEnumerator<float> scaleUp, scaleDown;
    IEnumerator<float> fadeInCount, fadeInResult, fadeInDt, fadeOutCount, fadeOutResult, fadeOutDt;
    void Awake()
    {
        scaleUp = LytUIUtility.Scale(0.1f, 0.9f, 1f, transform);
        scaleDown = LytUIUtility.Scale(0.1f, 1f, 0.9f, transform);
        fadeInCount = LytUIUtility.FadeInTextMeshPro(0.1f, Count);
        fadeOutCount = LytUIUtility.FadeOutTextMeshPro(0.1f, Count);
        fadeInResult = LytUIUtility.FadeInTextMeshPro(0.1f, Result);
        fadeOutResult = LytUIUtility.FadeOutTextMeshPro(0.1f, Result);
        fadeInDt = LytUIUtility.FadeInTextMeshPro(0.1f, DeltaTime);
        fadeOutDt = LytUIUtility.FadeOutTextMeshPro(0.1f, DeltaTime);
    }
    public void Play(float degree, int combo, JudgeResult result, float deltaTime)
    {
        if (isAcquired) return;
        isAcquired = true;
        transform.rotation = Quaternion.Euler(0, degree, 0);
        // This is a static setting on the zstring type, so it is set here before any offset is
        // formatted.
        ZString.zstring.DecimalAccuracy = 2;
        Count.SetText("{0}", combo);
        // Offsets within ±0.01 count as on time and read "0.00" in the Perfect colour. A positive
        // offset means the hit came after the note time: +0.05 gives Late and "+0.05". The sign is
        // written by hand and Abs strips it from the number.
        if (deltaTime > +0.01f)
        {
            DeltaTime.color = Late;
            DeltaTime.SetText(zstring.Format("+{0}", Abs(deltaTime)));
        }
        else if (deltaTime < -0.01f)
        {
            DeltaTime.color = Early;
            DeltaTime.SetText(zstring.Format("-{0}", Abs(deltaTime)));
        }
        else
        {
            DeltaTime.color = Perfect;
            DeltaTime.SetText("0.00");
        }
        // For Fail, the count text set above is replaced with "Break!". A result value outside
        // these three cases keeps the texts and colours from the previous play.
        switch (result)
        {
            case JudgeResult.Fail:
                Result.text = "Fail";
                Count.color = Fail;
                Result.color = Fail;
                Count.SetText("Break!");
                break;
            case JudgeResult.Good:
                Result.text = "Good";
                Count.color = Good;
                Result.color = Good;
                break;
            case JudgeResult.Perfect:
                Result.text = "Perfect";
                Count.color = Perfect;
                Result.color = Perfect;
                break;
        }
        Timing.RunCoroutine(PlayCoroutine());
    }
    IEnumerator<float> PlayCoroutine()
    {
        CountRenderer.enabled = ResultRenderer.enabled = true;
        // The offset text is always filled in by Play, but its renderer and fade run only when
        // this preference is on.
        if (LayestaSystem.Preferences.DisplayJudgeDeltaTime)
        {
            DeltaTimeRenderer.enabled = true;
        }
        Timing.RunCoroutine(scaleUp);
        Timing.RunCoroutine(fadeInCount);
        Timing.RunCoroutine(fadeInResult);
        if (LayestaSystem.Preferences.DisplayJudgeDeltaTime)
        {
            Timing.RunCoroutine(fadeInDt);

        }
        // The 0.1 s fade-in runs inside this wait, so the popup is fully visible for about 0.2 s
        // before the 0.1 s fade-out.
        yield return Timing.WaitForSeconds(0.3f);
        Timing.RunCoroutine(scaleDown);
        Timing.RunCoroutine(fadeOutCount);
        Timing.RunCoroutine(fadeOutResult);
        if (LayestaSystem.Preferences.DisplayJudgeDeltaTime)
        {
            Timing.RunCoroutine(fadeOutDt);
        }
        yield return Timing.WaitForSeconds(0.1f);
        // The offset renderer is turned off even if it was never turned on.
        CountRenderer.enabled = ResultRenderer.enabled = DeltaTimeRenderer.enabled = false;
        //renew coroutines
        scaleUp = LytUIUtility.Scale(0.1f, 0.9f, 1f, transform);
        scaleDown = LytUIUtility.Scale(0.1f, 1f, 0.9f, transform);
        fadeInCount = LytUIUtility.FadeInTextMeshPro(0.1f, Count);
        fadeOutCount = LytUIUtility.FadeOutTextMeshPro(0.1f, Count);
        fadeInResult = LytUIUtility.FadeInTextMeshPro(0.1f, Result);
        fadeOutResult = LytUIUtility.FadeOutTextMeshPro(0.1f, Result);
        fadeInDt = LytUIUtility.FadeInTextMeshPro(0.1f, DeltaTime);
        fadeOutDt = LytUIUtility.FadeOutTextMeshPro(0.1f, DeltaTime);
        // This comes after the rebuild so that a new Play never starts the exhausted enumerators.
        isAcquired = false;
    }
}
