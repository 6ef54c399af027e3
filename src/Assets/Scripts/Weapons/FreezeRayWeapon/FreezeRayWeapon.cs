/*
 * A flamethrower whose damage ticks also slow: after the inherited damage, each hit on a unit adds
 * the freeze amount for the freeze duration, credited to the owning unit and this weapon and
 * capped at the max freeze value.
 */
using System;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class FreezeRayWeapon : FlamethrowerWeapon
    {
        [JsonProperty, SerializeField, Range(0.0f, 1.0f), Tooltip("The maximum slow this ability will apply")]
        private float _maxFreezeValue = 0.5f;
        
        [JsonProperty, SerializeField, Range(0.0f, 1.0f), Tooltip("The amount of slowness to add on every damage tick")]
        private float _freezeAmount = 0.01f;

        [JsonProperty, SerializeField, Range(0.0f, 5.0f), Tooltip("The duration of slowness added to on every damage tick")]
        private float _freezeDuration = 0.2f;

        protected override void DamageLogic(Damageable hitDamageable)
        {
            base.DamageLogic(hitDamageable);

            // A zero in either value turns the freeze off and leaves only the base damage.
            if (_maxFreezeValue <= 0 || _freezeAmount <= 0)
            {
                return;
            }

            var baseUnit = hitDamageable.BaseUnit;
            
            // Damageables without a BaseUnit take damage but no freeze.
            if (baseUnit == null)
            {
                return;
            }

            AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(OwningBaseUnit, baseUnit, this, _freezeAmount, _freezeDuration, _maxFreezeValue);
        }
    }
}
