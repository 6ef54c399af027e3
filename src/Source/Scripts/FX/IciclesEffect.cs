/*
 * Runs the icicle sequence as one coroutine, so the caller must start it. It starts the looping
 * ability sound with the delay, fires Init, waits, triggers Sink, waits _sinkAnimationDuration,
 * then recycles the effect.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Abilities.Base;

/// <summary>
///     Icicles visual effect that sinks away after a delay.
/// </summary>
public class IciclesEffect : Assets.Scripts.FX.BaseEffect
{
    [SerializeField] private float _sinkAnimationDuration;
    [SerializeField] private AbilitySoundHandler _abilitySoundHandler;

    public IEnumerator PlaySinkAnimationAndSound(float delay)
    {
        _abilitySoundHandler.StartLoopSequence(delay);

        _animator.SetTrigger("Init");
        yield return new WaitForSeconds(delay);

        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Sink]);
        yield return new WaitForSeconds(_sinkAnimationDuration);

        Recycle();
    }
}
