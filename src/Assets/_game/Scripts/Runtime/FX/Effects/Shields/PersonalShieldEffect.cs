/*
 * Shows and hides a personal shield built from particle systems. Activate enables the object and,
 * once it is active, gives the duration systems a long duration and emits two particles from each
 * single-particle system. Deactivate stops both groups, then disables the object after a
 * termination delay. It disables at once instead when told to act immediately or when the object
 * is already inactive. _isBeingDeactivated lets Activate interrupt a pending delayed deactivation.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Utils;

public class PersonalShieldEffect : Assets.Scripts.FX.BaseEffect
{
    #region Constants And Submembers

    /// <summary>
    /// Duration in seconds written to the duration systems' main module on activation.
    /// </summary>
    private const float DURATION_PARTICLE_SYSTEM_MAX_DURATION = 1000;

    #endregion Constants And Submembers

    #region Fields and properties

    [SerializeField]
    [Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
    private ParticleSystem[] _singleParticleParticleSystems;

    [SerializeField]
    [Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
    private ParticleSystem[] _durationParticleSystems;

    [SerializeField]
    [Tooltip("The duration after stopping the effect before recycling it")]
    private float _effectTerminationDuration = 1f;

    private int _amountBurstParticles;
    /// <summary>
    /// True between a delayed Deactivate and the ResetObject call it schedules.
    /// </summary>
    private bool _isBeingDeactivated;

    #endregion Fields and properties

    #region API

    public override void Play()
    {
        base.Play();

        Activate();
    }

    public void Activate()
    {
        // Already shown and not fading out, so there is nothing to restart.
        if (gameObject.activeInHierarchy && !_isBeingDeactivated)
        {
            return;
        }

        // Cancels a ResetObject scheduled by an earlier Deactivate, so the shield is not hidden
        // right after it was reactivated.
        CancelInvoke();
        _isBeingDeactivated = false;

        gameObject.SetActive(true);

        //this is needed because activating particle systems too quickly can result in them not working (e.g. self destruction abilities)
        gameObject.WaitForGameObjectActive(5f).Then(
            () =>
            {
                StartDurationParticleSystems(DURATION_PARTICLE_SYSTEM_MAX_DURATION);
                StartSingleParticleParticleSystems();
            }
            );
    }

    public void Deactivate(bool immediate = false)
    {
        if (immediate || !gameObject.activeInHierarchy)
        {
            ResetObject();
            return;
        }
        _isBeingDeactivated = true;

        StopDurationParticleSystems();
        StopSingleParticleParticleSystems();

        // Invoke finds the method by this string, so it must match the name of ResetObject.
        Invoke("ResetObject", _effectTerminationDuration);
    }

    public void StopDurationParticleSystems()
    {
        for (int i = 0; i < _durationParticleSystems.Length; ++i)
        {
            ParticleSystem particleSystem = _durationParticleSystems[i];
            if (particleSystem == null) { continue; }
            _durationParticleSystems[i].Stop();
        }
    }

    #endregion API

    #region Internal methods

    private void StartSingleParticleParticleSystems()
    {
        for (int i = 0; i < _singleParticleParticleSystems.Length; ++i)
        {
            StartCoroutine(EmitTwoSubsequentParticles(_singleParticleParticleSystems[i]));
        }
    }

    private IEnumerator EmitTwoSubsequentParticles(ParticleSystem particleSystem)
    {
        particleSystem.Emit(1);
        // The second particle is emitted after the current frame ends, one frame after the first.
        yield return new WaitForEndOfFrame();
        particleSystem.Emit(1);
    }

    private void StopSingleParticleParticleSystems()
    {
        for (int i = 0; i < _singleParticleParticleSystems.Length; ++i)
        {
            _singleParticleParticleSystems[i].NullifyAllParticleLifetimes();
        }
    }

    private void StartDurationParticleSystems(float duration)
    {
        SetParticleSystemsDuration(_durationParticleSystems, duration);
    }

    private void SetParticleSystemsDuration(ParticleSystem[] particleSystems, float duration)
    {
        for (int i = 0; i < particleSystems.Length; ++i)
        {
            ParticleSystem.MainModule mainModule = particleSystems[i].main;
            // MainModule is a struct wrapper, so setting duration on this copy changes the
            // particle system itself.
            mainModule.duration = duration;
        }
    }

    protected override void ResetObject()
    {
        // Clearing the flag lets a later Activate go through its full start path.
        _isBeingDeactivated = false;

        gameObject.SetActive(false);
    }

    #endregion Internal methods
}
