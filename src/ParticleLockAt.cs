using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Emits particles that fly to a target (its own target when none is given) and reports when
/// they have arrived.
/// </summary>
public class ParticleLockAt : MonoBehaviour
{
    public ParticleSystem particle;
    public Transform target;

    public void Emit(int count, float time, Transform lockAt, Action onDone)
    {
        if (lockAt != null)
        {
            target = lockAt;
        }
        particle.Emit(count);
        StartCoroutine(DoEmit(time, onDone));
    }

    IEnumerator DoEmit(float time, Action onDone)
    {
        yield return new WaitForSeconds(time);
        onDone?.Invoke();
    }
}
