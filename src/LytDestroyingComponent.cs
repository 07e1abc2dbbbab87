/*
 * Plays a pooled particle effect for 0.5 s at a given position, using the given rotation or the
 * identity rotation when none is passed. It stays marked acquired until the coroutine stops the
 * particles.
 */
using UnityEngine;
using Layesta;

using MEC;
using System.Collections.Generic;
using TMPro;
using Schwarzer;

public class LytDestroyingComponent : MonoBehaviour
{
    [HideInInspector] public bool isAcquired;
    public ParticleSystem particle;
    public void Play(Vector3 position, Quaternion? rotation = null)
    {
        if (isAcquired) return;
        isAcquired = true;
        transform.position = position;
        if (rotation is not null)
        {
            transform.rotation = rotation.Value;
        }
        else
        {
            transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        Timing.RunCoroutine(PlayCoroutine());
    }
    IEnumerator<float> PlayCoroutine()
    {
        particle.Play();
        yield return Timing.WaitForSeconds(0.5f);
        particle.Stop();
        isAcquired = false;
    }
}
