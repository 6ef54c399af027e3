/*
 * Performs a dash in two coroutines. ActivateLogic waits for the warmup, applies a timed speed
 * multiplier, and then, on the server or the controlling client, damages every Damageable inside a
 * box covering the dash path. ActivateClientEffects plays the In animation at once. It plays the
 * sound and the Out animation shortly before the dash ends, timed from the same warmup and
 * duration values.
 */
using System.Collections;
using CobraNewtonsoft.Json;
using UnityEngine;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using UnityEngine.Profiling;

// ReSharper disable AssignNullToNotNullAttribute

/// <summary>
/// applies a forward speed modifier to the unit after a warmup
/// and damages units that were hit by the dash.
/// </summary>
[Skip, JsonObject(MemberSerialization.OptIn)]
public class DashAbility : BaseDamageAbility
{
	[Tooltip("How long should the unit be affected by the speed boost"), Range(0.05f, 0.5f), SerializeField, JsonProperty]
	private float _dashDuration = 0.2f;
	
	[Tooltip("How much should we speed up the unit by (multiply)"), Range(2, 20), SerializeField, JsonProperty]
	private float _dashSpeedMultiplier = 10;

	[Tooltip("Width of hit collider in dash"), SerializeField, JsonProperty]
	private float _dashDamageRadius = 3f;

	[JsonProperty, SerializeField]
	private LayerMask _damageLayerMask;

	[Tooltip("The warmup time of the jet dash"), JsonProperty, SerializeField]
	private float _dashWarmup = 0.4f;

	/// <summary>
	/// Has no JsonProperty, so only the editor value is used.
	/// </summary>
	[Tooltip("How long before end of dash should the out animation trigger"), SerializeField]
	private float _outAnimationPreTriggerDuration = 0.33f;
	
	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
	{
		// Runs as a coroutine so the warmup does not block activation.
		StartCoroutine(TriggerDashDelayed(input));
	}

	private IEnumerator TriggerDashDelayed(PlayerInputCommandInput input)
	{
		
		yield return new WaitForSeconds(_dashWarmup);
		// The unit may have been destroyed during the warmup.
		if (OwningBaseUnit == null)
		{
			yield break;
		}
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed,
			_dashDuration, _dashSpeedMultiplier);

		// Hit detection runs only where the result is acted on: the server, or the client that
		// controls the unit.
		if (isServer || (isClient && OwningBaseUnit.HasControl))
		{
			// Distance covered during the boost. Example: 0.2 s at a movement speed of 5 with
			// multiplier 10 gives 10 units.
			var distance = _dashDuration * OwningBaseUnit.MovementController.CalculatedMovementSpeed * _dashSpeedMultiplier;
			Collider[] colliders = null;
			LagCompensateAction(input, logicExecutionRealTime =>
			{
				// The box is centred halfway along the path. It is _dashDamageRadius wide and as
				// long as the dash distance.
				colliders = PhysicsCastingUtil.BoxCast(OwningBaseUnit.transform.position + OwningBaseUnit.transform.forward * distance / 2, OwningBaseUnit.transform.rotation, new Vector2(_dashDamageRadius, distance), (int)_damageLayerMask);
			});
			// Stays null if the lag-compensation callback did not run; then nothing is damaged.
			if (colliders != null)
			{
				foreach (var col in colliders)
				{
					var damageable = col.GetComponent<Damageable>();
					if (damageable == null)
					{
						continue;
					}
					DamageManager.ApplyDamage(this, OwningBaseUnit, damageable, Damage);
				}
			}
		}
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		StartCoroutine(TriggerDashAnimations());
	}

	private IEnumerator TriggerDashAnimations()
	{
		
		BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.In);
		// Example: 0.2 + 0.4 - 0.33 makes the Out animation start 0.27 s after In.
		yield return new WaitForSeconds(_dashDuration + _dashWarmup - _outAnimationPreTriggerDuration);
		TryPlaySound(AbilitySoundType.OneShot);
		BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Out);
	}
}
