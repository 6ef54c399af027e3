/*
 * Base for buffs aimed at one unit picked by the AutoAimComponent on the same object, built on the
 * weapon base so activation arrives through FireWeapon. Start installs an ignore filter on the
 * auto-aim that drops missing, own, non-unit, undamageable or dead targets before the subclass
 * gets its say. On the server's first execution the current target goes to
 * ActivateServerBuffLogic. A missing or non-unit target resets Cooldown instead.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[RequireComponent(typeof(AutoAimComponent))]
[JsonObject(MemberSerialization.OptIn)]
[Skip]
public abstract class BaseBuffAbility : BaseWeapon
{
	/// How much of the ability the boost/slow/shield/field should be
	private float _buffMultiplier = 1f;

	[SerializeField]
	[JsonProperty]
	private float _buffDuration = 5f;

	/// The maximum range for this ability to be activated and the targeting to lock on
	[Range(1f, 50f)]
	[JsonProperty]
	[SerializeField]
	private float _maxRange = 10f;

	private AutoAimComponent _autoAimComponent;

	protected float BuffMultiplier
	{
		get
		{
			return _buffMultiplier;
		}
	}

	public float BuffDuration
	{
		get
		{
			return _buffDuration;
		}
	}

	public float MaxRange 
	{ 
		get 
		{ 
			return _maxRange; 
		} 
	}

	protected AutoAimComponent AutoAimComponent
	{
		get
		{
			return _autoAimComponent;
		}
	}

	protected override void Start()
	{
		base.Start();
		_autoAimComponent = GetComponent<AutoAimComponent>();
		// Registers ShouldIgnoreEvaluationFunction with the auto-aim; _autoAimComponent stays null
		// until Start runs.
		_autoAimComponent.SetTargetIgnoreEvaluationFunction(ShouldIgnoreEvaluationFunction);
	}

	/// Validates the transform to ensure it is a valid, alive, target
	private bool ShouldIgnoreEvaluationFunction(Transform targetToCheck)
	{
		// Returning true means ignore: first the owner itself, then anything without a BaseUnit,
		// then units with no Damageable or not alive; only a target that passes every check
		// reaches the subclass.
		if (targetToCheck == null || targetToCheck == OwningBaseUnit.transform)
		{
			return true;
		}

		var unitToCheck = targetToCheck.GetComponent<BaseUnit>();

		if (unitToCheck == null)
		{
			return true;
		}

		if (unitToCheck.Damageable == null || !unitToCheck.Damageable.IsAlive)
		{
			return true;
		}

		return InternalShouldIgnoreEvaluationFunction(targetToCheck, unitToCheck);
	}

	/// Specialized overrides
	protected abstract bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit);

	protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
	{
		if (!isFirstExecution || !isServer)
		{
			return;
		}

		var targetTransform = _autoAimComponent.TargetedTransform;
		if (targetTransform == null)
		{
			// With no target nothing is applied, and Cooldown is reset before returning.
			Cooldown.Reset();
			return;
		}
		else
		{
			// BaseUnit must sit on the targeted transform itself; otherwise Cooldown is reset and
			// a warning is logged.
			BaseUnit targettedUnit = targetTransform.GetComponent<BaseUnit>();
			if (targettedUnit == null)
			{
				Cooldown.Reset();
				Debug.LogWarning("Buff ability tried to activate on non unit type.", targetTransform);
				return;
			}

			ActivateServerBuffLogic(targettedUnit);
		}
	}

	protected abstract void ActivateServerBuffLogic(BaseUnit targettedUnit);
}
