/*
 * Makes a unit leap to a free landing spot ahead of it, then deals explosive damage where it
 * lands. ActivateLogic picks a spot that the unit's capsule can fit into and turns the unit toward
 * it. It then adds timed modifiers for _jumpTime: a forward boost sized to cover the distance,
 * plus locks on ability, movement and rotation input. The unit's layer is switched for the flight.
 * InternalTick waits until the active time passes _jumpTime, then restores the layer and applies
 * the damage. On clients the model is raised 3 units for the flight and put back on deactivation.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;

[JsonObject(MemberSerialization.OptIn), Skip]
[RequireComponent(typeof(PhysicsCastData))]
public class JumpAbility : BaseDamageAbility
{
	/// <summary>
	/// Layer mask handed to the landing explosion.
	/// </summary>
	[Tooltip("The layers to recieve damage on landing")]
	[JsonProperty, SerializeField] private LayerMask _damageMask;

	[JsonProperty]
	[Tooltip("The time it takes for the unit to jump to the target position")]
	[SerializeField, Range(0.2f, 2f)] private float _jumpTime = 2f;

	[Tooltip("The maximum amount of times we iterate to find a suitable landing position")]
	[SerializeField, Range(1, 10), JsonProperty]
	private int _maxIterationsToFindSuitableLandingLocation = 6;

	private PhysicsCastData _physicsCastData;

	/// <summary>
	/// Captured once in Start and restored on landing.
	/// </summary>
	private int _originalLayer;

	/// <summary>
	/// Taken again at each client activation, so the model returns to wherever it was just before
	/// the jump.
	/// </summary>
	private Vector3 _originalModelLocalPosition;

	protected override void Start()
	{
		base.Start();
		_physicsCastData = GetComponent<PhysicsCastData>();
		_originalLayer = OwningBaseUnit.gameObject.layer;
		if (OwningBaseUnit.VisualController.Model != null)
		{
			_originalModelLocalPosition = OwningBaseUnit.VisualController.Model.localPosition;
		}
	}

	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
	{
		// Without this we mess up movement prediction on the local player :/
		OwningBaseUnit.gameObject.layer = 13;

		// The search starts CastDistanceFromOrigin ahead of the unit and uses the character
		// controller's height and radius, so the landing spot fits the unit's own capsule.
		Vector3 endPos = PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(
			OwningBaseUnit.transform.position + _physicsCastData.CastDistanceFromOrigin * OwningBaseUnit.transform.forward, 
			OwningBaseUnit.MovementController.CharacterController.height, 
			OwningBaseUnit.MovementController.CharacterController.radius, 
			_maxIterationsToFindSuitableLandingLocation,
			573050880
		);

		Vector3 movementDirection = endPos - OwningBaseUnit.transform.position;
		// The unit is faced along the jump before the rotation lock is added.
		OwningBaseUnit.transform.forward = movementDirection.normalized;
		
		// Distance / Speed is the total time it would take to cover that distance
		// We invert this number to get a the total speed we need to go that distance in the set time it can be covered
		// Final number is modified to not be measured by frame time
		var extraSpeed = movementDirection.magnitude / OwningBaseUnit.MovementController.CalculatedMovementSpeed / _jumpTime;
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
			TemporalStatModifierType.ForwardBoosters, 
			_jumpTime, 
			extraSpeed
		);

		// All three locks share the jump time, so no ability, movement or rotation input is taken
		// mid-flight.
		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
			TemporalStatModifierType.AbilityInputLock,
			_jumpTime,
			1
		);

		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
			TemporalStatModifierType.MovementInputLock, 
			_jumpTime,
			1
		);

		OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
			TemporalStatModifierType.RotationLock,
			_jumpTime,
			1
		);
	}

	protected override void InternalTick(bool isFirstExecution)
	{
		base.InternalTick(isFirstExecution);

		// If jump hasnt completed, do nothing.
		if (!DidActiveTimeJustPassed(_jumpTime))
		{
			return;
		}
	
		// Landing work only runs on ticks where DidActiveTimeJustPassed(_jumpTime) is true.
		OwningBaseUnit.gameObject.layer = _originalLayer;
		
		// The explosion is centred on the unit at landing, with SphereRadius as its radius and the
		// owner as the damager; the LayerMask converts to the int mask.
		DamageManager.ApplyExplosiveDamage(
			this, 
			OwningBaseUnit.transform.position, 
			_physicsCastData.SphereRadius, 
			Damage,
			(int?) _damageMask,
			damager: OwningBaseUnit
		);
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
		if (OwningBaseUnit.VisualController.Model == null)
		{
			return;
		}

		// Only the visual model is raised; the unit's transform and collider stay where they are.
		_originalModelLocalPosition = OwningBaseUnit.VisualController.Model.localPosition;
		OwningBaseUnit.VisualController.Model.transform.localPosition = _originalModelLocalPosition + Vector3.up * 3;
	}

	protected override void DeactivateClientEffects()
	{
		base.DeactivateClientEffects();
		if (OwningBaseUnit.VisualController.Model == null)
		{
			return;
		}

		// Puts back the position saved at activation.
		OwningBaseUnit.VisualController.Model.transform.localPosition = _originalModelLocalPosition;
	}
}
