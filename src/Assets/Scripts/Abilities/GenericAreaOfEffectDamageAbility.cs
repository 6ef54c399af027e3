/*
 * Deals explosive area damage centred on this object. The radius comes from the required
 * PhysicsCastData, which Start caches. The server always applies the damage, while a client
 * applies it only for a unit it owns.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using UnityEngine;
using CobraNewtonsoft.Json;
using Assets.Scripts.Data;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	[RequireComponent(typeof(PhysicsCastData))]
	public class GenericAreaOfEffectDamageAbility : BaseDamageAbility
	{
		[Tooltip("The layers to be damaged by this ability"), SerializeField, JsonProperty]
		private LayerMask _damageMask;

		private PhysicsCastData _physicsCastData;

		protected override void Start()
		{
			base.Start();
			_physicsCastData = GetComponent<PhysicsCastData>();
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Clients apply damage only for their own unit, so other units' activations are not
			// applied twice.
			if (!isServer) // client
			{
				if (OwningBaseUnit == null || !OwningBaseUnit.IsMine)
				{
					return;
				}
			}

			// Uses ActualRange from PhysicsCastData as the explosion radius.
			DamageManager.ApplyExplosiveDamage(this, transform.position, _physicsCastData.ActualRange, Damage, 
				(int)_damageMask, OwningBaseUnit);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
		}
	}
}
