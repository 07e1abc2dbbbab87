/*
 * Coroutine helpers that change alpha or scale linearly over a duration, one step per frame, timed
 * with Time.deltaTime. Each loop sets the value from elapsed/duration before advancing time, so
 * the first frame shows the start value. Because elapsed time can overshoot by up to a frame, the
 * end value is set exactly after the loop. Colour fades change only alpha and keep RGB. Graphic
 * and CanvasGroup helpers yield null, while the TextMeshPro and Scale helpers are typed
 * IEnumerator<float> and yield 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class LytUIUtility
{
    /// <summary>
    /// The two alphas always sum to 1 during the fade; e.g. 0.25 s into 1 s, fadeOut is 0.75 and
    /// fadeIn is 0.25.
    /// </summary>
    public static IEnumerator CrossfadeGraphic(float duration, Graphic fadeOut, Graphic fadeIn)
    {
        float timing = 0;
        // A duration of zero or less skips the loop and jumps straight to the end alphas.
        while (timing < duration)
        {
            fadeOut.color = new Color(fadeOut.color.r, fadeOut.color.g, fadeOut.color.b, 1 - timing / duration);
            fadeIn.color = new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, timing / duration);
            timing += Time.deltaTime;
            yield return null;
        }
        fadeOut.color = new Color(fadeOut.color.r, fadeOut.color.g, fadeOut.color.b, 0);
        fadeIn.color = new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, 1);
    }

    /// <summary>
    /// Uniform scale interpolated between the two values; e.g. 1 to 2 over 0.5 s gives 1.5 at 0.25
    /// s.
    /// </summary>
    public static IEnumerator<float> Scale(float duration, float from, float to, Transform transform)
    {
        float timing = 0;
        float delta = to - from;
        while (timing < duration)
        {
            float percent = timing / duration;
            float scale = from + delta * percent;
            transform.localScale = new Vector3(scale, scale, scale);
            timing += Time.deltaTime;
            yield return 0;
        }
        transform.localScale = new Vector3(to, to, to);
    }

    public static IEnumerator<float> FadeInTextMeshPro(float duration, TextMeshPro textMesh)
    {
        float timing = 0;
        while (timing < duration)
        {
            textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, timing / duration);
            timing += Time.deltaTime;
            yield return 0;
        }
        textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 1);
    }

    public static IEnumerator<float> FadeOutTextMeshPro(float duration, TextMeshPro textMesh)
    {
        float timing = 0;
        while (timing < duration)
        {
            textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 1 - timing / duration);
            timing += Time.deltaTime;
            yield return 0;
        }
        textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 0);
    }


    /// <summary>
    /// Starts from alpha 0 whatever the current alpha is, so a half-visible graphic first jumps to
    /// transparent.
    /// </summary>
    public static IEnumerator FadeInGraphic(float duration, Graphic fadeIn)
    {
        float timing = 0;
        while (timing < duration)
        {
            fadeIn.color = new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, timing / duration);
            timing += Time.deltaTime;
            yield return null;
        }
        fadeIn.color = new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, 1);
    }

    public static IEnumerator FadeOutGraphic(float duration, Graphic fadeOut)
    {
        float timing = 0;
        while (timing < duration)
        {
            fadeOut.color = new Color(fadeOut.color.r, fadeOut.color.g, fadeOut.color.b, 1 - timing / duration);
            timing += Time.deltaTime;
            yield return null;
        }
        fadeOut.color = new Color(fadeOut.color.r, fadeOut.color.g, fadeOut.color.b, 0);
    }

    /// <summary>
    /// All graphics share one timer and reach each alpha together. With none passed, it still waits
    /// out the duration.
    /// </summary>
    public static IEnumerator FadeInGraphics(float duration, params Graphic[] fadeIn)
    {
        float timing = 0;
        while (timing < duration)
        {
            foreach (Graphic g in fadeIn)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, timing / duration);
            }
            timing += Time.deltaTime;
            yield return null;
        }
        foreach (Graphic g in fadeIn)
        {
            g.color = new Color(g.color.r, g.color.g, g.color.b, 1);
        }
    }

    public static IEnumerator FadeOutGraphics(float duration, params Graphic[] fadeOut)
    {
        float timing = 0;
        while (timing < duration)
        {
            foreach (Graphic g in fadeOut)
            {
                g.color = new Color(g.color.r, g.color.g, g.color.b, 1 - timing / duration);
            }
            timing += Time.deltaTime;
            yield return null;
        }
        foreach (Graphic g in fadeOut)
        {
            g.color = new Color(g.color.r, g.color.g, g.color.b, 0);
        }
    }

    /// <summary>
    /// Drives CanvasGroup.alpha, which fades all child graphics together without touching their own
    /// colours.
    /// </summary>
    public static IEnumerator FadeInCanvasGroup(float duration, CanvasGroup canvasGroup)
    {
        float timing = 0;
        while (timing < duration)
        {
            canvasGroup.alpha = timing / duration;
            timing += Time.deltaTime;
            yield return null;
        }
        canvasGroup.alpha = 1;
    }

    public static IEnumerator FadeOutCanvasGroup(float duration, CanvasGroup canvasGroup)
    {
        float timing = 0;
        while (timing < duration)
        {
            canvasGroup.alpha = 1 - timing / duration;
            timing += Time.deltaTime;
            yield return null;
        }
        canvasGroup.alpha = 0;
    }
}
