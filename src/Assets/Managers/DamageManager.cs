/*
 * Resolves damage for single targets and area blasts, then routes it through validation, client
 * hit feedback and server-side application. ApplyExplosiveDamage finds colliders in a radius and
 * can scale damage with a falloff curve. It then feeds each Damageable to ApplyDamage. ApplyDamage
 * checks network role and target state and plays local feedback for the owning client. Only on the
 * server does it then run HandleDamage, which randomizes, modifies and caps the damage, reports
 * shield absorption, damages the target and handles kills. HandleDamager then reports the final
 * amount dealt.
 */
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Bonus;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    public static class DamageManager
    {
        /// <summary>
        /// Applied at most once per hit in HandleDamage, doubling the damage after the random
        /// variation and the DamageDone modifier.
        /// </summary>
        private const float CRITICAL_HIT_DAMAGE_MULTIPLIER = 2;
        /// <summary>
        /// Compared against Random.value, so roughly one hit in a hundred from a damager is
        /// critical.
        /// </summary>
        private const float CRITICAL_HIT_CHANCE = 0.01f;
        /// <summary>
        /// Half-width of the random spread: army damagers roll between 90% and 110% of the damage,
        /// other damagers between 100% and 110%.
        /// </summary>
        private const float DAMAGE_VARIATION_PERCENT = 0.1f;

        /// <summary>
        /// Returns true only if at least one ApplyDamage call returned true, which happens only on
        /// the server; an owning client still plays hit feedback but gets false.
        /// </summary>
        public static bool ApplyExplosiveDamage(BaseAbility ability,
                                                Vector3 blastCenterPosition,
                                                float blastRadius,
                                                float explosionDamage,
                                                int? damageMask = null,
                                                BaseUnit damager = null,
                                                AnimationCurve damageFalloffCurve = null)
        {
            if (blastRadius <= 0 || explosionDamage <= 0)
            {
                return false;
            }

            if (!ShouldSimulateDamage(damager))
            {
                return false;
            }
            
            // Flattened to the ground plane; target positions are flattened the same way below, so
            // falloff uses horizontal distance only.
            blastCenterPosition.y = 0;
            var hitColliders = GetExplosionHitColliders(blastCenterPosition, blastRadius, damageMask);

            if (hitColliders == null || hitColliders.Length == 0)
            {
                return false;
            }

            var hitColliderCount = hitColliders.Length;
            var wasAnyDamageApplied = false;
            for (var i = 0; i < hitColliderCount; ++i)
            {
                var hitCollider = hitColliders[i];
                var damageable = hitCollider.GetComponent<Damageable>();

                if (damageable == null)
                {
                    continue;
                }

                // Without a curve, every Damageable found takes the full explosionDamage
                // regardless of its distance.
                var damage = explosionDamage;
                if (damageFalloffCurve != null)
                {
                    var targetPosition = hitCollider.transform.position;
                    targetPosition.y = 0;
                    // Maps distance to 0 at the center and 1 at the edge, and colliders beyond the
                    // radius clamp to 1; e.g. radius 10 and a target 4 away gives (10-4)/10 = 0.6,
                    // so 0.4.
                    var distanceNormalized = 1f - Mathf.Clamp01((blastRadius - Vector3.Distance(targetPosition, blastCenterPosition)) / blastRadius);
                    // The curve output is clamped to 0..1, so falloff can only reduce damage; a
                    // zero result skips the target here instead of reaching ApplyDamage.
                    var falloffAmount = Mathf.Clamp01(damageFalloffCurve.Evaluate(distanceNormalized));
                    damage = explosionDamage * falloffAmount;

                    if (damage <= 0)
                    {
                        continue;
                    }
                }

                // ApplyDamage is evaluated before the OR so every target is still damaged after an
                // earlier one succeeded.
                wasAnyDamageApplied = ApplyDamage(ability, damager, damageable, damage) || wasAnyDamageApplied;
            }
            
            return wasAnyDamageApplied;
        }

        public static Collider[] GetExplosionHitColliders(Vector3 blastCenterPosition,
                                                          float blastRadius,
                                                          int? damageMask = null)
        {
            // A null mask means all physics layers.
            return PhysicsCastingUtil.SphereCast(blastCenterPosition, blastRadius, damageMask ?? Physics.AllLayers);
        }

        /// <summary>
        /// The checks run in order: simulate only on the server or on the damager's own client,
        /// skip dead targets, stop army damagers from hitting buildings, then run IsDamageValid.
        /// Client feedback plays before the server check, so only the server reaches the actual
        /// damage and the damager events.
        /// </summary>
        public static bool ApplyDamage(BaseAbility ability, BaseUnit damager, Damageable target, float damage)
        {
            if (!ShouldSimulateDamage(damager))
            {
                return false;
            }

            if (target == null || !target.IsAlive)
            {
                return false;
            }
            if(damager != null && damager.Type.IsArmyUnitType() && (target.Building != null))
            {
                return false;
            }
            
            if(!IsDamageValid(damager, target, damage))
            {
                return false;
            }

            HandleDamageIndicationClient(damager, target, damage);

            if (!WelrenexNetworkManager.IsServer)
            {
                return false;
            }

            // damage is passed by ref so HandleDamager registers the final randomized, modified
            // and capped amount rather than the raw input.
            HandleDamage(ability, target, ref damage, damager);
            HandleDamager(ability, damager, damage, target);
            
            return true;
            
        }

        /// <summary>
        /// Uses full 3D distance and does not clamp the curve input; e.g. distance 5 and range 20
        /// evaluates the curve at 0.25 and multiplies baseDamage by that value.
        /// </summary>
        public static float CalculateDamageFalloff(Transform damager, Transform target, float baseDamage, AnimationCurve damageFalloffCurve, float range)
        {
            var distance = (damager.position - target.position).magnitude;
            baseDamage *= damageFalloffCurve.Evaluate(distance/range);

            return baseDamage;
        }

        private static void TrySetRagdollValues(BaseAbility ability, Damageable target)
        {
            if(!WelrenexNetworkManager.IsServer || ability == null || ability.RagdollForceMultiplier <= 0)
            {
                return;
            }

            var unit = target.GetComponent<BaseUnit>();
            if(unit == null || unit.DeathController == null || unit.DeathController.Ragdoll == null)
            {
                return;
            }

            // The force points from the ability's position toward the target, scaled by
            // RagdollForceMultiplier, with RagdollForceAdd added afterwards.
            unit.DeathController.Ragdoll.SetForce((target.transform.position - ability.transform.position).normalized * ability.RagdollForceMultiplier + ability.RagdollForceAdd);
        }
        
        private static bool ShouldSimulateDamage(BaseUnit damager)
        {
            // The server always simulates; a client only simulates damage from a unit it owns, so
            // a null damager never counts on a client.
            return WelrenexNetworkManager.IsServer || (damager != null && damager.IsMine);
        }
        
        private static bool IsDamageValid(BaseUnit damager, Damageable target, float damage)
        {
            // Non-positive damage is rejected with a warning only while the game state is Running;
            // outside that state it passes this check.
            if(damage <= 0 && Assets.Scripts.StateMachine.CobraStateMachine.Instance != null && Assets.Scripts.StateMachine.CobraStateMachine.Instance.GameState == GameStateType.Running)
            {
                Debug.LogWarning($"Attempted to deal {damage} damage. By '{(damager == null ? "NO ONE" : damager.name)}' to '{target.name}'.");
                return false;
            }

            // On the server, a LootGoblin target accepts damage only when IsOwnedByUnit returns
            // true for the damager; a failed cast logs an error and lets the damage through.
            if (WelrenexNetworkManager.IsServer && target.BaseUnit != null && target.BaseUnit.Type == UnitType.LootGoblin)
            {
                var goblinUnit = target.BaseUnit as global::Assets.Scripts.Units.Monster.LootGoblin;
                
                if (goblinUnit == null)
                {
                    Debug.LogErrorFormat("DamageManager failed to cast unit type LootGoblin: {0}", target.BaseUnit.GetType());
                    return true;
                }

                return goblinUnit.IsOwnedByUnit(damager);
            }
            
            return true;

        }

        /// <summary>
        /// Runs only on the damager's own client and uses the unmodified damage, so the blood
        /// amount and kill indication come before variation and modifiers are applied.
        /// </summary>
        private static void HandleDamageIndicationClient(BaseUnit damager, Damageable target, float damage)
        {
            if(damager == null || !damager.isClient || !damager.IsMine)
            {
                return;
            }
            
            if (target.MonsterBlood != null)
            {
                var relativeXDirection = damager.transform.position.x - target.transform.position.x;
                // Horizontal vector from the target toward the damager.
                var bloodRotationDirection = new Vector3(relativeXDirection, 0,  damager.transform.position.z -target.transform.position.z);
                target.MonsterBlood.EmitBlood(damage, bloodRotationDirection);
            }

            if (target.HitIndicationController != null)
            {
                // The second argument is true when the raw damage would reach the target's current
                // life.
                target.HitIndicationController.PlayIndicationOnce(0f, damage >= target.CurrentLife);
            }
        }

        private static void HandleDamage(BaseAbility ability, Damageable target, ref float damage, BaseUnit damager)
        {
            //We only want to apply certain effects, temporal modifiers, etc, if the unit is doing the damage
            if (damager != null)
            {
                // Army damagers roll within 0.9 to 1.1 times the damage, others within 1.0 to 1.1;
                // e.g. 100 damage from an army unit yields 90 to 110.
                damage = Random.Range(!damager.Type.IsArmyUnitType() ? damage : damage*(1-DAMAGE_VARIATION_PERCENT),
                                      damage*(1+DAMAGE_VARIATION_PERCENT));
                damage *= damager.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone);

                if (Random.value <= CRITICAL_HIT_CHANCE)
                {
                    damage *= CRITICAL_HIT_DAMAGE_MULTIPLIER;
                }
            }

            var targetUnit = target.GetComponent<BaseUnit>();
            if (targetUnit != null)
            {
                // The DamageReceived multiplier is clamped to be non-negative, so it cannot turn
                // the damage negative.
                damage *= Mathf.Clamp(targetUnit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageReceived), 0, float.MaxValue);
            }

            // Capped at current life, so overkill is never registered; e.g. 50 damage against 30
            // life becomes 30, which meets the ragdoll condition below.
            damage = Mathf.Clamp(damage, 0, target.CurrentLife);
            
            if (target.CurrentLife - damage <= 0)
            {
                TrySetRagdollValues(ability, target);
            }

            // Both absorption reports run before target.Damage and receive the same capped amount.
            HandleEnergyShields(target, damage);
            HandleShieldAbsorbedDamage(target, damage);
            
            target.Damage(damage, killingAbilityType: ability == null ? AbilityType.None : ability.Type, damager: damager);

            // Checked after target.Damage, so bonuses and destruction events follow only a hit
            // that left the target not alive.
            if (!target.IsAlive)
            {
                TryActivateBonus(damager, target);

                if (damager != null)
                {
                    damager.EventHandler.RegisterDestructionCausedByUnit(ability, target);
                }
            }
        }

        private static void HandleEnergyShields(Damageable target, float damage)
        {
            // Absorption is reported to the shield's owner only when the target carries an
            // EnergyShield component that has an owner.
            var energyShield = target.GetComponent<EnergyShield>();
            if (energyShield == null || energyShield.Owner == null)
            {
                return;
            }

            energyShield.Owner.EventHandler.RegisterDamageAbsorbed(energyShield.BaseAbility, damage, target.BaseUnit);
        }

        private static void HandleShieldAbsorbedDamage(Damageable target, float damage)
        {
            if (target.BaseUnit == null || target.IsInvulnerable)
            {
                return;
            }

            // Only Shielded or ShieldedBy states with a nonzero affecting unit id are used,
            // because that id is resolved to a network object below.
            var statesAffectingDamage = target.BaseUnit
                                              .StatesHandler.UnitStates.Where((state) => (state.Type == UnitStateType.ShieldedBy
                                                                                       || state.Type == UnitStateType.Shielded)
                                                                                       && state.AffectingUnitId != 0
                                                );
            
            foreach (var unitState in statesAffectingDamage)
            {
                // Ids that no longer resolve, and objects without a BaseUnit, are skipped; the
                // absorbing ability is looked up by the state's AffectingAbility.
                var unitObject = NetworkServer.FindLocalObject(new NetworkInstanceId(unitState.AffectingUnitId));
                if (unitObject == null)
                {
                    continue;
                }
                var unit = unitObject.GetComponent<BaseUnit>();
                if (unit == null)
                {
                    continue;
                }
                var ability = unit.Abilities.GetAbilityByType(unitState.AffectingAbility);
                unit.EventHandler.RegisterDamageAbsorbed(ability, damage, target.BaseUnit);
            }
        }

        private static void HandleDamager(BaseAbility ability, BaseUnit damager, float damage, Damageable target)
        {
            if (damager == null)
            {
                return;
            }

            damager.EventHandler.RegisterDamageCausedByUnit(ability, damage, target, damager);
        }

        /// <summary>
        /// On a kill, each IBonus component on the target is activated through the damager's
        /// IBonusHandler; nothing happens without a damager, any bonuses or a handler.
        /// </summary>
        private static void TryActivateBonus(BaseUnit damager, Damageable target)
        {
            if (damager == null)
            {
                return;
            }
            
            var bonuses = target.GetComponents<IBonus>();
            if (bonuses == null || bonuses.Length == 0)
            {
                return;
            }

            var bonusHandler = damager.GetComponent<IBonusHandler>();
            if (bonusHandler == null)
            {
                return;
            }

            foreach (var bonus in bonuses)
            {
                bonusHandler.ActivateBonus(bonus);
            }
        }
    }
}
