/*
 * Visual model for a weapon ability: plays warmup, post-warmup, muzzle flare and post-activation
 * particle systems, fires an animator trigger on activation, and holds the firing point transform.
 * Each particle array is activated through the inherited ActivateParticleSystems together with its
 * matching emit-amount array.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;
using UnityEngine;
using System.Collections;

namespace Assets.Scripts
{
	public class BaseWeaponModel : BaseAbilityModel
	{
		[Header("Warmup Particle Systems")]
		[Tooltip("The warmup (triggered before activation delay and receive activation delay for duration) particle system components")]
		[SerializeField]
		private ParticleSystem[] _warmupParticleSystems;

		/// <summary>
		/// Read together with the warmup array above, with entries in the same order.
		/// </summary>
		[Tooltip("Indicates how many particles to emit when activating the warmup. 0 indicates the particle system should be played instead of emitting")]
		[SerializeField]
		private int[] _emitAmountWarmupParticleSystems;

		[Tooltip("The post warmup (triggered after activation delay) particle systems")]
		[SerializeField]
		[Header("Post-Warmup Particle System")]
		private ParticleSystem[] _postWarmupParticleSystems;

		[Header("Muzzle Flare Particle Systems")]
		[Tooltip("The muzzle flare particle system components")]
		[SerializeField]
		private ParticleSystem[] _muzzleFlareParticleSystems;

		[Tooltip("Indicates how many particles to emit when activating the muzzle effect. 0 indicates the particle system should be played instead of emitting")]
		[SerializeField]
		private int[] _emitAmountMuzzleParticleSystems;

		[Header("Post Activation Particle Systems")]
		[Tooltip("The post activation particle system components")]
		[SerializeField]
		protected ParticleSystem[] _postActivationParticleSystems;

		[Tooltip("Indicates how many particles to emit when activating the post activation effect. 0 indicates the particle system should be played instead of emitting")]
		[SerializeField]
		private int[] _emitAmountPostActivationParticleSystems;

		[Header("Animations")]
		[Tooltip("The model's activation animation controller - will be triggered with Play trigger on activation")]
		[SerializeField]
		private Animator _activationAnimator;

		[Header("Firing Point")]
		[SerializeField]
		private Transform _firingPoint;

		/// <summary>
		/// Warmup systems receive the whole warmup duration; each post-warmup system is handled
		/// separately below.
		/// </summary>
		public void ActivateWarmupParticleSystems(float warmupDuration)
	    {
	        ActivateParticleSystems(_warmupParticleSystems, _emitAmountWarmupParticleSystems, warmupDuration);

	        for (var i = 0; i < _postWarmupParticleSystems.Length; i++)
	        {
	            var particleSystem = _postWarmupParticleSystems[i];
                // The last argument is warmupDuration minus the system's own main duration, so a 2
                // s warmup and a 0.5 s system give 1.5; if a system runs longer than the warmup,
                // the value is negative.
                ActivateParticleSystem(particleSystem, 0, 0f, warmupDuration - particleSystem.main.duration);
	        }
	    }

	    /// <summary>
	    /// A non-zero delay defers all the work to a coroutine, so the GameObject must be active;
	    /// zero runs everything immediately.
	    /// </summary>
	    public void ActivateMuzzleParticleSystems(float delay = 0f)
	    {
	        if (!delay.Equals(0f))
	        {
				StartCoroutine(InternalMuzzleParticleSystem(delay));
				return;
	        }

			ActivateParticleSystems(_muzzleFlareParticleSystems, _emitAmountMuzzleParticleSystems);

            // The Play trigger is sent only when an activation animator is assigned.
            if (_activationAnimator != null)
            {
                _activationAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Play);
            }
		}

        /// <summary>
        /// Replaces the inspector-assigned firing point at runtime.
        /// </summary>
        public void SetFiringPoint(Transform firingPoint)
        {
            _firingPoint = firingPoint;
        }

		private IEnumerator InternalMuzzleParticleSystem(float delay)
		{
			yield return new WaitForSeconds(delay);

			// Calls back with the default zero delay, so the immediate path runs and no further
			// coroutine is started.
			ActivateMuzzleParticleSystems();
		}

        public void ActivatePostActivationParticleSystems()
	    {
            ActivateParticleSystems(_postActivationParticleSystems, _emitAmountPostActivationParticleSystems);
        }

        public override bool IsWeaponModel { get { return true; } }
        public Transform FiringPoint { get { return _firingPoint; } }
	}
}
