/*
 * Base for damage abilities that fire. Activation is routed to the subclass's FireWeapon, and
 * fired and hit events are raised for listeners. The firing transform, position, rotation and
 * forward direction come from the weapon model's firing point, falling back to the weapon's own
 * transform.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
	[JsonObject(MemberSerialization.OptIn)]
	[Beebyte.Obfuscator.Skip]
	public abstract class BaseWeapon : BaseDamageAbility
	{
		public event Action WeaponFired;
		public event Action WeaponFireHit;

		[JsonProperty]
		[SerializeField]
		[Tooltip("The speed of the projectile")]
		private float _fireSpeed;

        private const float WEAPON_FIRE_SHAKE_INTENSITY_DIVISOR = 100;
		private const float WEAPON_FIRE_SHAKE_DECAY = 0.006f;

		protected BaseWeaponModel BaseWeaponModel
		{
			get { return BaseAbilityModel as BaseWeaponModel; }
		}

		public virtual Transform FiringPoint
		{
			get
			{
				// Falls back when the model is missing, is not a BaseWeaponModel, or has no firing
				// point.
				if (BaseWeaponModel == null || BaseWeaponModel.FiringPoint == null)
				{
					return transform;
				}

				return BaseWeaponModel.FiringPoint;
			}
		}

		protected virtual Vector3 FirePosition
		{
			get
			{
				// Only reachable when an override of FiringPoint returns null, since the base
				// getter falls back to the weapon's transform.
				if (FiringPoint == null)
				{
					throw new Exception("FiringPoint is null on Weapon: " + Type + " Unit: " + OwningBaseUnit.Type);
				}

				return FiringPoint.position;
			}
		}

		protected virtual Quaternion FireRotation
		{
			get
			{
				if (FiringPoint == null)
				{
					throw new Exception("FiringPoint is null on Weapon: " + Type + " Unit: " + OwningBaseUnit.Type);
				}

				return FiringPoint.rotation;
			}
		}

		protected virtual Vector3 FireForwardDirection
		{
			get
			{
				if (FiringPoint == null)
				{
					throw new Exception("FiringPoint is null on Weapon: " + Type + " Unit: " + OwningBaseUnit.Type);
				}

				return FiringPoint.forward;
			}
		}

		public virtual float FireSpeed
		{
			get { return _fireSpeed; }
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			// Muzzle effects play only for the unit the local player owns.
			if (OwningBaseUnit == null || !OwningBaseUnit.IsMine)
			{
				return;
			}

			if (BaseWeaponModel != null)
			{
				BaseWeaponModel.ActivateMuzzleParticleSystems();
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			FireWeapon(isFirstExecution, input);
		}

		public void InvokeWeaponFired()
		{
			WeaponFired.SafeInvoke();
		}

		public void InvokeWeaponHit()
		{
			WeaponFireHit.SafeInvoke();
		}

		/// <summary>
		/// Clears subscribers so the destroyed weapon keeps no listeners referenced.
		/// </summary>
		private void OnDestroy()
		{
			WeaponFired = null;
			WeaponFireHit = null;
		}

		protected abstract void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input);
	}
}
