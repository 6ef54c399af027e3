/*
 * Drives the visible side of an ability on its model object: animator parameters, particle
 * systems, and a stream of spawned effects around the owner. ActivateAnimation sets a trigger or
 * bool on every animator, may schedule DeactivateAnimation after a duration, and may start the
 * area emission coroutine, which DeactivateAnimation stops. ActivateAnimation, DeactivateAnimation
 * and ActivateWhileActiveParticleSystems first forward to MirrorAbilityModel when one is set, so a
 * mirrored model plays the same visuals. Two coroutine handles keep at most one area emission and
 * one timed particle run going at a time.
 */
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	public class BaseAbilityModel : MonoBehaviour, IResource<AbilityType>
	{
		[Tooltip("The type of this ability model (to be recognized throughout our logic)")]
		[SerializeField]
		private AbilityType _type;
		[Tooltip("Color value to be applied to a color property of a material")]
		[SerializeField]
		private Color _effectColor = Color.white;

		[Tooltip("Particle systems that should emit while this ability is active (relevant for duration based abilities")]
		[SerializeField]
		private ParticleSystem[] _whileActiveParticleSystems;

		[Tooltip("Particle systems that implement Trail functionality and should emit one particle while this ability is active")]
		[SerializeField]
		private ParticleSystem[] _trailParticleSystems;

		[SerializeField]
		[Tooltip("The animator(s) that should play their Play (or other) trigger (or bool) when this ability is activated")]
		private Animator[] _animators;

		[Header("Effect Emission")]
		[SerializeField]
		[Tooltip("Should we generate effects while firing")]
		private bool _shouldEmitEffects;
		[SerializeField]
		[Tooltip("Type of effect to generate")]
		private EffectType _emissionEffectType;
		[SerializeField]
		[Tooltip("Multiplier for the effects scale")]
		private float _emissionEffectScaleMultiplier = 0.2f;
		[SerializeField]
		[Tooltip("Base number of effects to generate per frame")]
		private float _baseEmissionPerFrame;

		/// <summary>
		/// Extra seconds added to each lifetime passed to SetLifetimeWhileActiveParticleSystems; a
		/// lifetime of 3 keeps the systems on for about 3.05 s.
		/// </summary>
		private const float WHILE_ACTIVE_LIFETIME_BUFFER = 0.05f;

		/// <summary>
		/// Handle of the running EmitEffectsInArea loop; while it is non-null, a second start is
		/// refused.
		/// </summary>
		private Coroutine _emitExplosionsInAreaCoroutine;

		private Coroutine _whileActiveParticleSystemCoroutine;
		/// <summary>
		/// Seconds left before WhileActiveParticleSystemsTimeout stops the systems; each
		/// SetLifetime call overwrites it rather than adding to it.
		/// </summary>
		private float _whileActiveParticleSystemLifetime;

		/// <summary>
		/// Must be set before area effects are emitted, because EmitOneEffectInArea places every
		/// effect relative to this unit.
		/// </summary>
		public BaseUnit OwningBaseUnit { get; set; }
		public BaseAbilityModel MirrorAbilityModel { get; set; }

		public AbilityType Type
		{
			get
			{
				return _type;
			}
		}

		public Color EffectColor
		{
			get
			{
				return _effectColor;
			}
		}

		public virtual bool IsWeaponModel
		{
			get
			{
				return false;
			}
		}

		public void ActivateAnimation(AnimatorConsts.AnimatorParameterName triggerOrBoolName, bool isBoolParameter = false, float duration = 0.0f, PhysicsCastData physicsCastData = null)
		{
			// The mirror gets the same arguments, including the cast data, before this model's own
			// checks, so it is driven even when this model has no animators.
			if (MirrorAbilityModel != null)
			{
				MirrorAbilityModel.ActivateAnimation(triggerOrBoolName, isBoolParameter, duration, physicsCastData);
			}

			if (_animators == null)
			{
				Debug.LogErrorFormat("Tried to activate animator on ability {0}'s ability model but the animator field is empty", Type);
				return;
			}

			// Bool parameters are set true and stay so until DeactivateAnimation; triggers fire
			// once.
			if (isBoolParameter)
			{
				for (int i = 0; i < _animators.Length; i++)
				{
					Animator animator = _animators[i];
					animator.TrySetBool(triggerOrBoolName, true);
				}
			}
			else
			{
				for (int i = 0; i < _animators.Length; i++)
				{
					Animator animator = _animators[i];
					animator.TrySetTrigger(triggerOrBoolName);
				}
			}

			// A zero duration schedules no deactivation, so a bool set here stays true until
			// DeactivateAnimation is called.
			if (!duration.Equals(0.0f))
			{
				StartCoroutine(DeactivateAnimationDelayed(triggerOrBoolName, duration));
			}

			// Area emission needs both the inspector switch and cast data, and it keeps running
			// until DeactivateAnimation stops it.
			if (_shouldEmitEffects && physicsCastData != null)
			{
				StartEmitEffectsInArea(physicsCastData);
			}
		}

		private void StartEmitEffectsInArea(PhysicsCastData physicsCastData)
		{
			// Unity cannot start a coroutine on an inactive object, and an existing handle means
			// emission is already running, so both cases return.
			if (_emitExplosionsInAreaCoroutine != null || !gameObject.activeInHierarchy)
			{
				return;
			}

			_emitExplosionsInAreaCoroutine = StartCoroutine(EmitEffectsInArea(physicsCastData));
		}

		private void StopEmitEffectsInArea()
		{
			if (_emitExplosionsInAreaCoroutine != null)
			{
				StopCoroutine(_emitExplosionsInAreaCoroutine);
				_emitExplosionsInAreaCoroutine = null;
			}
		}

		private IEnumerator EmitEffectsInArea(PhysicsCastData physicsCastData)
		{
			int frameCount = 0;

			while (true)
			{
				// Rates of 1 or more emit a batch every frame, with the loop running while i is
				// below the rate, so 1.5 gives 2 effects per frame. Lower rates emit one effect
				// every (int)(1 / rate) frames: 0.25 gives one every 4th frame, and 0.3 one every
				// 3rd.
				if (_baseEmissionPerFrame >= 1)
				{
					for (int i = 0; i < _baseEmissionPerFrame; i++)
					{
						EmitOneEffectInArea(physicsCastData);
					}
				}
				else if (frameCount % (int)(1.0f / _baseEmissionPerFrame) == 0)
				{
					EmitOneEffectInArea(physicsCastData);
				}

				frameCount++;

				yield return null;
			}
		}

		private void EmitOneEffectInArea(PhysicsCastData physicsCastData)
		{
			// Distance is 10% to 100% of ConeRange.
			var distance = UnityEngine.Random.Range(0.1f, 1.0f) * physicsCastData.ConeRange;

			// The value named direction is a world position: the owner's forward is turned about
			// the Y axis by a random angle within plus or minus ConeAngle degrees, scaled by
			// distance, and added to the owner's position.
			var direction = OwningBaseUnit.transform.position +
				(Quaternion.Euler(0, UnityEngine.Random.Range(-1.0f, 1.0f) * physicsCastData.ConeAngle, 0) *  OwningBaseUnit.transform.forward.normalized * distance);

			// Effects shrink with distance: scale is (1 - distance / ConeRange / 2) times the
			// multiplier, so with 0.2 an effect at a tenth of the range gets 0.19 and one at the
			// full range gets 0.1.
			var scaleMultiplier = (1f - distance / physicsCastData.ConeRange / 2f) * _emissionEffectScaleMultiplier;
			EffectManager.Instance.InstantiateAndPlayEffect(_emissionEffectType, direction, scaleMultiplier);
		}

		private IEnumerator DeactivateAnimationDelayed(AnimatorConsts.AnimatorParameterName boolName, float delay)
		{
			yield return new WaitForSeconds(delay);
			DeactivateAnimation(boolName);
		}

		/// <summary>
		/// Sets the parameter false on every animator and also ends area emission, so effects
		/// started by ActivateAnimation stop along with the animation.
		/// </summary>
		public void DeactivateAnimation(AnimatorConsts.AnimatorParameterName boolName)
		{
			if (MirrorAbilityModel != null)
			{
				MirrorAbilityModel.DeactivateAnimation(boolName);
			}

			for (int i = 0; i < _animators.Length; i++)
			{
				Animator animator = _animators[i];
				animator.TrySetBool(boolName, false);
			}

			StopEmitEffectsInArea();
		}

		/// <summary>
		/// A coroutine that the caller must run with StartCoroutine; the mirror's copy runs on the
		/// mirror's own component. It plays the while-active systems, waits duration seconds, then
		/// stops them.
		/// </summary>
		public IEnumerator ActivateWhileActiveParticleSystems(float duration)
		{
			if (MirrorAbilityModel != null)
			{
				MirrorAbilityModel.StartCoroutine(MirrorAbilityModel.ActivateWhileActiveParticleSystems(duration));
			}

			PlayParticleSystems(_whileActiveParticleSystems);

			yield return new WaitForSeconds(duration);

			StopParticleSystems(_whileActiveParticleSystems);
		}

		public void SetLifetimeWhileActiveParticleSystems(float lifetime)
		{
			// Unity cannot start a coroutine on an inactive object, so the call is ignored there
			// and the remaining lifetime is left unchanged.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			_whileActiveParticleSystemLifetime = WHILE_ACTIVE_LIFETIME_BUFFER + lifetime;
			// While the timeout is running, only the remaining time is replaced, so repeated calls
			// refresh the lifetime rather than stacking it: calling with 3 when 1 s remains leaves
			// 3.05 s.
			if (_whileActiveParticleSystemCoroutine == null)
			{
				_whileActiveParticleSystemCoroutine = StartCoroutine(WhileActiveParticleSystemsTimeout());
			}
		}

		private IEnumerator WhileActiveParticleSystemsTimeout()
		{
			PlayParticleSystems(_whileActiveParticleSystems);
			PlayTrailParticleSystems(_trailParticleSystems);

			// Counts down by each frame's deltaTime; a SetLifetime call during the loop raises the
			// remaining time and keeps the systems on.
			while (_whileActiveParticleSystemLifetime > 0.0f)
			{
				_whileActiveParticleSystemLifetime -= Time.deltaTime;
				yield return new WaitForSeconds(Time.deltaTime);
			}

			_whileActiveParticleSystemLifetime = 0.0f;
			StopParticleSystems(_whileActiveParticleSystems);
			StopTrailParticleSystems(_trailParticleSystems);

			// Clearing the handle last lets the next SetLifetime call start a fresh run.
			_whileActiveParticleSystemCoroutine = null;
		}

		/// <summary>
		/// These play and stop helpers expect a non-null array and use every element without a null
		/// check.
		/// </summary>
		protected void PlayTrailParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem particleSystem = particleSystems[i];
				particleSystem.StartTrail();
			}
		}

		protected void StopTrailParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem particleSystem = particleSystems[i];
				particleSystem.FadeTrail(0.0025f);
			}
		}

		protected void PlayParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem particleSystem = particleSystems[i];
				particleSystem.Play();
			}
		}

		protected void StopParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem particleSystem = particleSystems[i];
				particleSystem.Stop();
			}
		}

		protected void ActivateParticleSystem(ParticleSystem system, int emitAmount, float duration = 0.0f, float delay = 0.0f)
		{
			// A non-zero delay re-enters this method after the wait with delay 0, so duration and
			// emit amount are applied at that point.
			if (!delay.Equals(0.0f))
			{
				StartCoroutine(ActivateParticleSystemDelayed(system, emitAmount, duration, delay));
				return;
			}

			// Zero leaves the system's configured duration as it is.
			if (!duration.Equals(0.0f))
			{
				ParticleSystem.MainModule mainModule = system.main;
				mainModule.duration = duration;
			}

			// An emit amount of 0 plays the system normally; any other amount emits that many
			// particles at once.
			if (emitAmount == 0)
			{
				system.Play();
			}
			else
			{
				system.Emit(emitAmount);
			}
		}

		protected IEnumerator ActivateParticleSystemDelayed(ParticleSystem system, int emitAmount, float duration = 0.0f, float delay = 0.0f)
		{
			yield return new WaitForSeconds(delay);
			ActivateParticleSystem(system, emitAmount, duration);
		}

		protected void ActivateParticleSystems(ParticleSystem[] particleSystems, int[] emitAmounts, float duration = 0.0f, float delay = 0.0f, float targetRange = 0.0f)
		{
			// Systems and emit amounts are paired by index: with 3 systems and 2 amounts the third
			// system is skipped with a warning, and null systems are skipped the same way.
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem particleSystem = particleSystems[i];
				if (particleSystem == null)
				{
					Debug.LogWarningFormat("Particle system field not set on base ability model for ability type {0}", Type);
					continue;
				}

				if (i + 1 > emitAmounts.Length)
				{
					Debug.LogWarningFormat("Particle system Emit Amount field not set on base ability model for ability type {0}", Type);
					continue;
				}

				ActivateParticleSystem(particleSystem, emitAmounts[i], duration, delay);
			}
		}
	}
}
