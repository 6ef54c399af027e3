/*
 * Finds the living Damageables that an area-of-effect cast hits, minus any that an energy shield
 * among those hits protects. PhysicsCastingUtil.Cast supplies the colliders.
 * GetDamageablesFromColliders turns them into living Damageables. GetHitEnergyShields collects the
 * EnergyShield components on those Damageables. RemoveDamageablesProtectedByEnergyShield then
 * strips each shield's protected Damageables from the list, which is returned. The caller always
 * gets a list, which is empty when nothing is hit.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public static class AOEWeaponUtil
    {
        public static List<Damageable> GetValidHitDamageables(Vector3 origin, Quaternion rotation, PhysicsCastData physicsCastData, LayerMask attackLayerMask)
        {
            Collider[] hitColliders = PhysicsCastingUtil.Cast(origin, rotation, physicsCastData, attackLayerMask);

            // A null or empty cast result returns a fresh empty list, so callers never need a null
            // check.
            if (hitColliders == null || hitColliders.Length == 0)
                return new List<Damageable>();

            List<Damageable> validHitDamageables = GetDamageablesFromColliders(hitColliders);
            List<EnergyShield> energyShields = GetHitEnergyShields(validHitDamageables);
            // Shields are gathered from the already filtered hits, so a shield only counts when
            // its own Damageable was hit and alive. The shield itself stays in the result unless
            // it lists itself as protected.
            RemoveDamageablesProtectedByEnergyShield(energyShields, validHitDamageables);
            return validHitDamageables;
        }

        private static List<EnergyShield> GetHitEnergyShields(List<Damageable> validHitDamageables)
        {
            // The list is created only when the first shield is found. It is returned as null when
            // no hit carries a shield, which RemoveDamageablesProtectedByEnergyShield treats as
            // nothing to remove.
            List<EnergyShield> energyShields = null;
            foreach (Damageable damageable in validHitDamageables)
            {
                EnergyShield hitEnergyShield = damageable.GetComponent<EnergyShield>();
                if (hitEnergyShield == null)
                    continue;

                if (energyShields == null)
                    energyShields = new List<EnergyShield>(2);

                energyShields.Add(hitEnergyShield);
            }
            return energyShields;
        }

        private static List<Damageable> GetDamageablesFromColliders(Collider[] hitColliders)
        {
            List<Damageable> validHitDamageables = new List<Damageable>();
            foreach (Collider hitCollider in hitColliders)
            {
                Damageable damageable = hitCollider.GetComponent<Damageable>();

                // Colliders without a Damageable, and dead Damageables, are dropped here.
                if (damageable == null || !damageable.IsAlive)
                    continue;

                validHitDamageables.Add(damageable);
            }
            return validHitDamageables;
        }

        private static void RemoveDamageablesProtectedByEnergyShield(List<EnergyShield> energyShields, List<Damageable> validHitDamageables)
        {
            if (energyShields == null)
                return;
            foreach (EnergyShield hitEnergyShield in energyShields)
            {
                List<Damageable> protectedDamageables = hitEnergyShield.GetProtectedDamageables();
                if (protectedDamageables == null)
                    continue;
                foreach (Damageable hitDamageable in protectedDamageables)
                {
                    // List.Remove ignores Damageables that were not hit, so a shield may protect
                    // units outside the cast.
                    validHitDamageables.Remove(hitDamageable);
                }
            }
        }

    }
}
