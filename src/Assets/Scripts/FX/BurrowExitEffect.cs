/*
 * Plays the attached Animation, then waits _EffectDecayDelayTime seconds, sinks the object one
 * unit down over _EffectDecayTime seconds and destroys it.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Utils;
using TweenEases = Assets.Scripts.Utils.TweenEases;

public class BurrowExitEffect : MonoBehaviour
{
    [Tooltip("Time to wait before starting to decay the effect")]
    [Range(0, 30)]
    [SerializeField]
    private float _EffectDecayDelayTime = 15f;

    [Tooltip("The time it takes the effect to decay")]
    [Range(0, 30)]
    [SerializeField]
    private float _EffectDecayTime = 30f;

    public void Play()
    {
        GetComponent<Animation>().Play();
        StartCoroutine(FadeoutBurrowFx());
    }

    private IEnumerator FadeoutBurrowFx()
    {
        yield return new WaitForSeconds(_EffectDecayDelayTime);
        // The nested tween finishes before Destroy runs, so with the defaults the object lives 15
        // + 30 = 45 seconds after Play.
        yield return FastTween.Tween(transform.position, transform.position + Vector3.down, _EffectDecayTime, vector3 => { transform.position = vector3; }, TweenEases.EaseType.linear);
        Destroy(gameObject);
    }
}
