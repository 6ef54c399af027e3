using System.Collections;
using Assets.Scripts.FX;
using UnityEngine;

/// <summary>
/// The cocoon a soldier is wrapped in while an infestation turns it into a bug minion (HumanInfestationAbility plays
/// it through EffectManager): the cocoon shows for the transformation's duration, then bursts.
/// </summary>
public class CocoonController : BaseEffect
{
    [Tooltip("The cocoon shown during the transformation")]
    [SerializeField]
    private GameObject _cocoon;

    [Tooltip("The particles played when the cocoon bursts")]
    [SerializeField]
    private ParticleSystem _burstParticleSystem;

    private Coroutine _burstCoroutine;

    /// <summary>
    /// How long the transformation takes until the cocoon bursts (set before the effect plays).
    /// </summary>
    public float TransformationDuration { get; set; }

    public override void Play()
    {
        if (_cocoon != null)
        {
            _cocoon.SetActive(true);
        }

        base.Play();

        if (_burstCoroutine != null)
        {
            StopCoroutine(_burstCoroutine);
        }

        _burstCoroutine = StartCoroutine(BurstAfterTransformation());
    }

    private IEnumerator BurstAfterTransformation()
    {
        yield return new WaitForSeconds(TransformationDuration);

        if (_cocoon != null)
        {
            _cocoon.SetActive(false);
        }

        if (_burstParticleSystem != null)
        {
            _burstParticleSystem.Play(true);
        }

        _burstCoroutine = null;
    }
}
