/*
 * Turns humans in range into bug minions for the owning monster. On activation, the server or
 * owning client runs Infect. Infect locks movement, waits _activationDelay, briefly locks rotation
 * and marks the ability inactive. Then, on the server only, it starts one SpawnMinionCoroutine per
 * damageable hit by the PhysicsCastData cast. Each coroutine damages its target and plays a cocoon
 * effect for a random time. It then spawns a networked BugMinion at the target's position and
 * parents it to the monster. Client effects stretch the tell animation to fill the activation
 * delay and time the muzzle and post-activation particles to it.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Abilities;
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Data;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using UnityEngine.Assertions;

[Skip, JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(PhysicsCastData))]
public class HumanInfestationAbility : BaseMonsterAbility
{
	#region Editor Properties

	/// <summary>
	/// Real length of the tell clip; SetTellAnimationDuration divides it by the desired length.
	/// </summary>
	[Tooltip("The actual duration of the tell animation clip")]
	[Header("Dynamic Animation Duration Control")]
	[Space(order = 0)]
	[SerializeField]
	private float _tellClipDuration = 1.1666666f;

	[Tooltip("The amount of time delay from the user input (movement) until the ability is activated")]
	[Range(0, 5), SerializeField]
	private float _activationDelay = 1.5f;

	[Tooltip("The amount of time delay from the user input until mussle effect is activated")]
	[Range(0, .5f), SerializeField]
	private float _muzzleEffectDelay = 0.2f;

	[Tooltip("The amount of time to lock user input (movement and rotation) after the ability is activated")]
	[Range(0, 5), SerializeField]
	private float _postActivationInputLock = 0.2f;

	[Tooltip("The desired scale of the cocoon effect")]
	[SerializeField]
	private Vector2 _cocoonEffectScaleRange = new Vector2(1.8f, 2.5f);

	/// <summary>
	/// Both Vector2 ranges are sampled with Random.Range between x and y.
	/// </summary>
	[Tooltip("The duration of the cocoon transformation effect (until the bubble pops)")]
	[SerializeField]
	private Vector2 _transformationDurationRange = new Vector2(1.5f, 2.5f);

	#endregion


	private PhysicsCastData _physicsCastData;

	protected BaseWeaponModel BaseWeaponModel
	{
		// Null when the model is not a BaseWeaponModel; the client effect methods check this
		// first.
		get { return BaseAbilityModel as BaseWeaponModel; }
	}

	protected override void Awake()
	{
		base.Awake();
		_physicsCastData = GetComponent<PhysicsCastData>();
	}

	#region BaseAbility Overrides

	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null)
	{
		// && binds before ||, so this returns when the unit is null, or on a client that does not
		// own the unit.
		if (OwningBaseUnit == null || !isServer && !OwningBaseUnit.IsMine)
		{
			return;
		}

		StartCoroutine(Infect(input));
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		var crawlerModel = (CrawlerModel)OwningBaseUnit.VisualController.BaseUnitModel;
		crawlerModel.Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.HumanInfestation);

		if (BaseWeaponModel != null)
		{
			// Cast to HumanInfestationModel once the model is known to be a weapon model.
			var humanInfestationModel = (HumanInfestationModel)BaseAbilityModel;
			humanInfestationModel.SetGroundClippingPlanne(crawlerModel.GroundClippingPlaneTransform);
			humanInfestationModel.SetActivationParticleSystemsSpeed(AbilityUtil.GetAbilityRange(this));

			StartCoroutine(ActivateMuzzleEffect(_muzzleEffectDelay));
		}

		// Stretches the tell animation to last until activation; PostActivationClientEffects
		// restores speed 1 afterwards.
		SetTellAnimationDuration(_activationDelay);
		StartCoroutine(PostActivationClientEffects());
	}

	private IEnumerator ActivateMuzzleEffect(float delay)
	{
		yield return new WaitForSeconds(delay);
		BaseWeaponModel.ActivateMuzzleParticleSystems();
	}

	private void SetTellAnimationDuration(float targetTellDuration)
	{
		// Example: 1.1666666 / 1.5 ≈ 0.78, so the clip plays slower and ends at activation.
		OwningBaseUnit.VisualController.ModelAnimator.speed = _tellClipDuration / targetTellDuration;
	}

	private IEnumerator PostActivationClientEffects()
	{
		if (BaseWeaponModel == null)
		{
			yield break;
		}
		yield return new WaitForSeconds(_activationDelay);
		OwningBaseUnit.VisualController.ModelAnimator.speed = 1;
		BaseWeaponModel.ActivatePostActivationParticleSystems();
	}

	private IEnumerator Infect(PlayerInputCommandInput input)
	{
		// Movement stays locked through the delay and the post-activation lock, 1.5 + 0.2 = 1.7 s
		// by default.
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementLock,
			_activationDelay + _postActivationInputLock);
		SetRangeIndicatorForcfullyActive(true);

		yield return new WaitForSeconds(_activationDelay);

		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.RotationLock,
			_postActivationInputLock);

		SetRangeIndicatorForcfullyActive(false);
		// Cleared here because SetupAbilityDeactivationCheck is overridden to do nothing.
		IsCurrentlyActive = false;

		if (!isServer)
		{
			// Clients stop here; only the server finds targets and spawns minions.
			yield break;
		}

		List<Damageable> validHitDamageables = null;
		// The cast starts from ground height under this object.
		var castPositionFromBottom = transform.position;
		castPositionFromBottom.y = 0;
		validHitDamageables = AOEWeaponUtil.GetValidHitDamageables(castPositionFromBottom, transform.rotation, _physicsCastData, (LayerMask)74240);

		// Each target gets its own coroutine, so transformations run in parallel with their own
		// random durations.
		foreach (var validHitDamageable in validHitDamageables)
		{
			StartCoroutine(SpawnMinionCoroutine(validHitDamageable));
		}
	}
	#endregion


	private IEnumerator SpawnMinionCoroutine(Damageable validHitDamageable)
	{
		// Skips targets that are gone, already dead, or have no BaseUnit.
		if (validHitDamageable == null ||
			validHitDamageable.transform == null ||
			!validHitDamageable.IsAlive ||
			validHitDamageable.BaseUnit == null)
		{
			yield break;
		}

		// Damage of a hundred times starting life is applied before the cocoon effect starts.
		DamageManager.ApplyDamage(this, OwningBaseUnit, validHitDamageable, validHitDamageable.StartingLife * 100);

		// The transformation effect is played, and the target has 1.5-2.5 seconds to receive the effect until the bubble bursts and the character is turned into a minion
		var transformationDuration = UnityEngine.Random.Range(_transformationDurationRange.x, _transformationDurationRange.y);
		EffectManager.Instance.PlayEffectOnClients(EffectType.Cocoon, validHitDamageable.BaseUnit.VisualController.Model.transform.position,
			UnityEngine.Random.Range(_cocoonEffectScaleRange.x, _cocoonEffectScaleRange.y), transformationDuration);
		
		yield return new WaitForSeconds(transformationDuration);

		// The minion is created only after the wait, so it appears when the cocoon pops.
		var spawnedMinion = (BugMinion)GameResourceSerializationManager.InstansiateUnit(UnitType.BugMinion);

		// Set parent of minion to intent owner
		spawnedMinion.SetParent(OwnerMonster);

		// Inform intent owner of minion creation
		OwnerMonster.MinionCreated(spawnedMinion);

		// Moving the transform
		spawnedMinion.transform.position = validHitDamageable.transform.position;

		// Registers the minion with the network after parent, owner notification and position are
		// set.
		NetworkServer.Spawn(spawnedMinion.gameObject);
	}

	/// <summary>
	/// Empty, so deactivation is handled by Infect clearing IsCurrentlyActive.
	/// </summary>
	protected override void SetupAbilityDeactivationCheck()
	{
	}
}
