/*
 * Static helpers for abilities: timing checks against a running cooldown, choosing aiming controls
 * for a unit's ability slot, telling damage abilities apart and measuring range through composite
 * abilities, and applying freeze or stun to a target while reporting it through the activator's
 * event handler. The slot helpers map army and non-army units to ability indices, and the metadata
 * queries use that mapping to collect a unit type's main and secondary abilities of one rarity and
 * then filter them by upgradeability or availability.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.UI;
using UnityEngine;

using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.AI.Behaviors;

namespace Assets.Scripts.Utils
{
	public static class AbilityUtil
	{
		/// <summary>
		/// Returns the time elapsed since activation, or 0 when no cooldown is running; for
		/// example, a 5 second cooldown with 3 seconds left gives 2.
		/// </summary>
		public static float CalculateActiveTime(float currentCooldownTime, float cooldownTime)
		{
			if (currentCooldownTime <= 0)
			{
				return 0;
			}

			return FloatUtil.SafeFloatSubtraction(cooldownTime, currentCooldownTime);
		}
		
		/// <summary>
		/// True only on the fixed step in which the active time crosses timeToCheck. Example: fixed
		/// step 0.02, cooldown 5, 3.99 left gives active time 1.01 and previous time 0.99, so a
		/// timeToCheck of 1 returns true once.
		/// </summary>
		public static bool DidTimeJustPass(float timeToCheck, float currentCooldownTime, float cooldownTime)
		{
			if (timeToCheck <= 0 || currentCooldownTime <= 0 || cooldownTime <= 0)
			{
				return false;
			}
			
			var activeTime = CalculateActiveTime(currentCooldownTime, cooldownTime);
			var safeFloatSubtraction = FloatUtil.SafeFloatSubtraction(activeTime, Time.fixedDeltaTime);
			return safeFloatSubtraction < timeToCheck && activeTime >= timeToCheck;
		}

		public static AimingControls GetAimingControls(this BaseUnit unit, int abilityIndex)
		{
			// RPG soldiers always use dual-stick aiming, whatever the ability.
			if (unit.Type == UnitType.RpgSoldier)
			{
				return AimingControls.DualStick;
			}

			BaseAbility ability = unit.Abilities.GetAbilityByIndex(abilityIndex);
			if (ability == null)
			{
				// A missing ability is logged as an error and falls back to movement controls.
				Debug.LogErrorFormat("Got null ability {0} for unit {1}. Falling back to movement controls.",
					abilityIndex, unit);
				return AimingControls.Movement;
			}

			if (ability is ActivatedTapArtilleryProjectileWeapon)
			{
				return AimingControls.Tap;
			}

			// An AutoAimComponent anywhere under the ability's object selects auto-aim.
			if (ability.GetComponentInChildren<AutoAimComponent>() != null)
			{
				return AimingControls.AutoAim;
			}

			return AimingControls.Movement;
		}

		public static Boolean IsDamageAbility(this BaseAbility ability)
		{
			// Composites count as damage abilities if any of their sub-abilities does, checked
			// recursively; an InverseCompositeDurationAbilityWrapper is judged by the composite it
			// wraps.
			if (ability is BaseDamageAbility || ability is BaseMonsterDamageAbility)
			{
				return true;
			}

			if (ability is CompositeAbility)
			{
				return IsCompositeDamageAbility(ability);
			}
			
			if (ability is InverseCompositeDurationAbilityWrapper && IsCompositeDamageAbility((ability as InverseCompositeDurationAbilityWrapper).CompositeDurationAbility))
			{
				return true;
			}

			return false;
		}

	    private static Boolean IsCompositeDamageAbility(BaseAbility ability)
	    {
		    // The argument is cast straight to CompositeAbility, so callers must pass one.
		    foreach (var compositeAbility in ((CompositeAbility) ability).Abilities)
		    {
			    if (IsDamageAbility(compositeAbility))
			    {
				    return true;
			    }
		    }
		    
		    return false;
	    }

		public static float GetAbilityRange(this BaseAbility ability, bool calculateDistanceFromOrigin = false)
		{
			HitscanWeapon hitscanWeapon = ability as HitscanWeapon;
			if (hitscanWeapon != null)
			{
				return hitscanWeapon.FiringRange;
			}

			TimedProjectileWeapon timedProjectileWeapon = ability as TimedProjectileWeapon;
			if (timedProjectileWeapon != null)
			{
				float range = 0;
				if (timedProjectileWeapon.MaximumProjectileLifetime > 0)
				{
					// Example: fire speed 10 and lifetime 2 give 20; a maximum distance of 15 then
					// caps it at 15. If only one of the limits is positive, that one decides the
					// range, and with neither it is 0.
					range = timedProjectileWeapon.FireSpeed * timedProjectileWeapon.MaximumProjectileLifetime;
				}
				if (timedProjectileWeapon.MaximumProjectileDistance > 0)
				{
					range = range > 0 ? Mathf.Min(range, timedProjectileWeapon.MaximumProjectileDistance) : timedProjectileWeapon.MaximumProjectileDistance;
				}

				return range;
			}

			ArtilleryProjectileWeapon artilleryProjectileWeapon = ability as ArtilleryProjectileWeapon;
			if (artilleryProjectileWeapon != null)
			{
				return artilleryProjectileWeapon.MaxDistance;
			}

			CompositeAbility composite = ability as CompositeAbility;
			if (composite != null)
			{
				// A composite reports the largest range among its sub-abilities, and 0 when it has
				// none.
				float range = 0;
				for (int i = 0; i < composite.Abilities.Length; ++i)
				{
					float current = GetAbilityRange(composite.Abilities[i], calculateDistanceFromOrigin);
					if (current > range)
					{
						range = current;
					}
				}

				return range;
			}
			
			// This null check comes after the casts above, which all yield null for a null
			// ability, so a null ability ends here with 0.
			if (ability == null)
			{
				return 0;
			}

			PhysicsCastData castData = ability.GetComponent<PhysicsCastData>();
			if(castData != null)
			{
				// With calculateDistanceFromOrigin the cast's offset from its origin is added to
				// its range.
				return calculateDistanceFromOrigin ? castData.ActualRange + castData.CastDistanceFromOrigin : castData.ActualRange;
			}

			return 0;
		}

		public static bool IsAbilityActive(BaseAbility ability)
		{
			var compositeAbility = ability as CompositeAbility;
			if (compositeAbility == null)
			{
				return ability.enabled;
			}

			// CompositeAbility shows as active as long as a single ability is on cooldown
			bool isActive = false;
			for (int i = 0; i < compositeAbility.Abilities.Length; ++i)
			{
				// Every sub-ability is visited, with no early exit, and the results are ORed
				// together.
				isActive |= IsAbilityActive(compositeAbility.Abilities[i]);
			}
			return isActive;
		}

		// These are hardcoded since they are used for metadata. If the abilities ever change positions, they will need to change here.
		public static int GetMainAbilityIndex(bool isArmy)
		{
			var AbilityMainIndex = 0;
			if(!isArmy)
			{
				AbilityMainIndex = 1;
			}
			return AbilityMainIndex;
		}

		public static int GetSecondaryAbilityIndex(bool isArmy)
		{
			return isArmy ? 1 : 2;
		}
		
		public static AbilitySlotType GetAbilitySlotType(bool isArmy, int abilitySlot)
		{
			// The result depends only on abilitySlot: 0, 1 and 2 map to Main, Secondary and
			// Ultimate, and any other slot gives Invalid.
			switch (abilitySlot)
			{
				case 0:
					return AbilitySlotType.Main;
				case 1:
					return AbilitySlotType.Secondary;
				case 2:
					return AbilitySlotType.Ultimate;
			}

			return AbilitySlotType.Invalid;
		}

		public static void ApplyAbilityFreezeEffectOnEnemy(BaseUnit activator, BaseUnit target, BaseAbility ability, float freezeAmount, float freezeTime, float maxFreeze = 1f)
		{
			if (target == null)
			{
				return;
			}

			// Will not add anything to a non positive frozen unit.
			if (freezeAmount <= 0)
			{
				Debug.LogWarning("Attempted to freeze unit by lesser or equal to 0");
				return;
			}

			var freezeAmountToUnit = freezeAmount;
			// A cap is enforced only when maxFreeze is below 1. Example: 0.6 already frozen, a cap
			// of 0.8 and a request of 0.5 add 0.2; at 0.8 or above, nothing is added.
			if (maxFreeze < 1.0f)
			{
				var currentFrozen = target.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze);
				if (currentFrozen >= maxFreeze)
				{
					// This unit is already at the target's freeze cap.
					return;
				}

				// Take the min between what we have left to add and what we got.
				var freezeAbleAmount = maxFreeze - currentFrozen;
				freezeAmountToUnit = Mathf.Min(freezeAbleAmount, freezeAmount);
			}
			
			target.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Freeze,
					freezeTime, freezeAmountToUnit);
			if (activator != null)
			{
				// The event receives the requested freezeAmount, not the capped amount that was
				// applied.
				activator.EventHandler.RegisterFrozeEnemy(target, ability, freezeAmount, freezeTime);
			}
		}

		public static void ApplyStunOnEnemy(BaseUnit activator, BaseUnit target, BaseAbility ability, float stunTime)
		{
			if (target == null)
			{
				return;
			}

			if (stunTime <= 0)
			{
				Debug.LogWarning("Attempted to stun unit for less or equal to 0 time");
				return;
			}

			target.StatesHandler.AddUnitState(UnitStateType.Stunned, null, null, stunTime);
			if (activator != null)
			{
				activator.EventHandler.RegisterStunnedEnemy(target, ability, stunTime);
			}
		}

		// Retrieves metadata of the first upgradeable ability in the list
		public static DynamicAbilityMetadata GetFirstOrDefaultUpgradeableAbilityWithRarity(UnitType unitType, AbilityRarityType abilityRarityType)
		{
			var abilities = GetAbilitiesWithRarity(unitType, abilityRarityType);

			// Abilities are checked in the order of GetAbilitiesWithRarity, so main-slot abilities
			// come before secondary ones; the result is null when none can be upgraded.
			foreach (var ability in abilities)
			{
				var isAbilityUpgradeable = PlayerMetaStateClientManager.IsAbilityUpgradeable(ability.Id);
				if (isAbilityUpgradeable)
				{
					return ability;
				}
			}

			return null;
		}

		// Retrieves metadata of the first available ability in the list
		public static DynamicAbilityMetadata GetFirstOrDefaultAvailableAbilityWithRarity(UnitType unitType, AbilityRarityType abilityRarityType)
		{
			// The available list is fetched once and then searched linearly for each candidate.
			var availableAbilities = PlayerMetaStateClientManager.ClientInstance.GetAvailableAbilities();

			var specificRarityUnitAbilities = GetAbilitiesWithRarity(unitType, abilityRarityType);

			foreach (var ability in specificRarityUnitAbilities)
			{
				var isAbilityAvailable = availableAbilities.Any(availableAbility => availableAbility == ability.Id);

				if (!isAbilityAvailable)
				{
					continue;
				}

				return ability;
			}

			return null;
		}

		public static List<DynamicAbilityMetadata> GetAbilitiesWithRarity(UnitType unitType, AbilityRarityType abilityRarityType)
		{
			var isArmy = UnitTypeExtensions.IsArmyUnitType(unitType);
			var mainAbilityIndex = GetMainAbilityIndex(isArmy);
			var secondaryAbilityIndex = GetSecondaryAbilityIndex(isArmy);
			// Only the main and secondary slots are gathered, in that order, and ultimate-slot
			// abilities are left out.
			var abilitiesSlots = new [] {mainAbilityIndex, secondaryAbilityIndex};
			var resultAbilities = new List<DynamicAbilityMetadata>();
			
			foreach (var abilitySlot in abilitiesSlots)
			{
				var unitDynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType, (byte) abilitySlot);
				
				foreach (var unitDynamicAbilityMetadata in unitDynamicAbilityMetadatas)
				{
					var doesAbilityHaveCorrectRarity = unitDynamicAbilityMetadata.Rarity == abilityRarityType;

					if (!doesAbilityHaveCorrectRarity)
					{
						continue;
					}

					resultAbilities.Add(unitDynamicAbilityMetadata);
				}
			}

			return resultAbilities;
		}

		public static byte? GetAbilitySlot(AbilityType abilityType)
		{
			var abilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityType);
			
			// Null means no metadata exists for this ability type.
			if (abilityMetadata == null)
			{
				return null;
			}

			return abilityMetadata.Slot;
		}
	}
}
