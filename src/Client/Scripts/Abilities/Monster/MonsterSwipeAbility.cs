/*
 * Performs a monster's melee swipe, which can dash the unit forward and then damages everything
 * found by a lag-compensated cast in front of it. ActivateLogic queues AttackDamage after
 * _hitDelayTime and applies the dash velocity. ActivateClientEffects turns on one side's swipe
 * effect on a BruiserModel, chosen by an animator bool, and sets the attack animation speed and
 * trigger. A timed promise hides both effects again. AttackDamage credits the damage to the unit
 * itself for minion types and to the owning monster otherwise, and in that case it also pushes
 * surviving targets on the server.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [RequireComponent(typeof(PhysicsCastData))]
    [JsonObject(MemberSerialization.OptIn)]
    public class MonsterSwipeAbility : BaseMonsterDamageAbility
    {
        [JsonProperty]
        [Tooltip("The delay for activation of client side hit indication (should reflect the apparent contact time of the animation")]
        [SerializeField]
        private float _hitDelayTime;

        [Tooltip("The hit ricochet effect")]
        [SerializeField]
        private ParticleSystem _hitRicochetEffectParticleSystem;

        private PhysicsCastData _physicsCastData;
        private BruiserModel _bruiserModel;

        [Tooltip("Multiplier on the attack actual speed")]
        [JsonProperty]
        [Range(.2f, 3f)]
        [SerializeField]
        private float _attackSpeedMultiplier = 1;

        [SerializeField]
        [Tooltip("The velocity force the monster should dash on attack")]
        [Range(0, 100)]
        [JsonProperty]
        private float _dashForce = 2;

        [JsonProperty]
        [Range(0, 200)]
        [SerializeField]
        [Tooltip("SERVER: Force to push unit back if not dead when hit")]
        private float _pushForce = 50;

        /// <summary>
        /// The push is scaled by the target's friction divided by this value, so a target with
        /// friction 0.4 against the default 0.2 is pushed with 50 × 2 = 100.
        /// </summary>
        [SerializeField]
        [Tooltip("SERVER: The baseline friction this force is applied to; used to calculate how much push force to apply on units with different frictions")]
        [JsonProperty]
        [Range(.001f, 1)]
        private float _baselineFrictionPush = .2f;

        [Tooltip("The duration after which the swipe effect can be disabled")]
        [SerializeField]
        private float _swipeEffectDisableDelay = 0.6f;

        /// <summary>
        /// Makes the hit cast in AttackDamage run through LagCompensateAction against the input's
        /// timing.
        /// </summary>
        protected override bool ShouldLagCompensate => true;

        protected override void Awake()
        {
            base.Awake();
            _physicsCastData = GetComponent<PhysicsCastData>();
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // The damage is deferred to match the apparent contact time of the animation, and it
            // reads the same input for lag compensation.
            QueueAction(_hitDelayTime, a => AttackDamage(input));

            if (_dashForce > 0)
            {
                // A force of zero skips the dash entirely, leaving the unit's current velocity
                // untouched.
                OwningBaseUnit.MovementController.SetForcedVelocity(OwningBaseUnit.transform.forward.ToVector2() * _dashForce);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // Logs which reference is missing and shows no effects, rather than failing on the
            // animator calls below.
            if (OwningBaseUnit == null || OwningBaseUnit.VisualController.ModelAnimator == null)
            {
                Debug.LogErrorFormat("OwningBaseUnit is: {0}, Animator is: {1}", OwningBaseUnit,
                    OwningBaseUnit != null ? OwningBaseUnit.VisualController.ModelAnimator : null);
                return;
            }

            if (OwningBaseUnit.VisualController.ModelAnimator.isInitialized)
            {
                // Unity's bool test also treats a destroyed model as missing, so the cast is
                // retried until the model is a BruiserModel.
                if (!_bruiserModel)
                {
                    _bruiserModel = OwningBaseUnit.VisualController.BaseUnitModel as BruiserModel;
                }

                if (_bruiserModel != null)
                {
                    // The bool chooses the right-hand or the left-hand swipe effect, and only one
                    // is enabled per swing.
                    var swipeSideToggle = OwningBaseUnit.VisualController.ModelAnimator.GetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SwipeSideToggle]);
                    if (swipeSideToggle)
                    {
                        _bruiserModel.SwipeEffectRightGameobject.SetActive(true);
                    }
                    else
                    {
                        _bruiserModel.SwipeEffectLeftGameobject.SetActive(true);
                    }
                    // Both effects are hidden after the delay, whichever one was shown.
                    PromiseUtils.WaitFor(_swipeEffectDisableDelay).Done(DisableSwipesEffectGameobjects);
                }
                // Scales the attack animation's playback through the AttackSpeed animator float
                // before the Attack trigger fires.
                OwningBaseUnit.VisualController.ModelAnimator.SetFloat("AttackSpeed", _attackSpeedMultiplier);
                OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Attack]);
            }
        }

        /// <summary>
        /// Resolves the model again because it can run after the model reference has changed; it
        /// does nothing if the unit has no BruiserModel.
        /// </summary>
        private void DisableSwipesEffectGameobjects()
        {
            if (!_bruiserModel)
            {
                _bruiserModel = OwningBaseUnit.VisualController.BaseUnitModel as BruiserModel;
            }

            if (_bruiserModel == null)
            {
                return;
            }

            _bruiserModel.SwipeEffectRightGameobject.SetActive(false);
            _bruiserModel.SwipeEffectLeftGameobject.SetActive(false);
        }

        private void AttackDamage(PlayerInputCommandInput input)
        {
            List<Damageable> validHitDamageables = null;
            // The cast is centred CastDistanceFromOrigin in front of the unit and runs inside the
            // lag-compensation callback, which fills the list used below.
            LagCompensateAction(input, a =>
            {
                validHitDamageables = AOEWeaponUtil.GetValidHitDamageables(
                    transform.position + transform.forward * _physicsCastData.CastDistanceFromOrigin, transform.rotation,
                    _physicsCastData, 643375616);
            }, 0);

            foreach (var validHitDamageable in validHitDamageables)
            {
                // Minion units are credited as the damage source themselves; every other unit
                // credits the owning monster.
                if (OwningBaseUnit.Type.IsMinionUnitType())
                {
                    DamageManager.ApplyDamage(this, OwningBaseUnit, validHitDamageable, Damage);
                }
                else
                {
                    DamageManager.ApplyDamage(this, OwnerMonster, validHitDamageable, Damage);

                    // Only targets that survived the hit and have a BaseUnit are pushed, directly
                    // away from this unit's position.
                    if (isServer && _pushForce > 0 && validHitDamageable.IsAlive && validHitDamageable.BaseUnit != null)
                    {
                        var pushDirection = validHitDamageable.transform.position - transform.position;
                        validHitDamageable.BaseUnit.MovementController.PushUnit(pushDirection.normalized.ToVector2() *
                                                                                _pushForce *
                                                                                (validHitDamageable.BaseUnit
                                                                                    .MovementController
                                                                                    .ForcedVelocityFriction /
                                                                                _baselineFrictionPush));
                    }

                    // A Crawler plays the ricochet only if it is not already playing, so several
                    // targets hit in one swing start it once.
                    if (OwningBaseUnit.Type == UnitType.Crawler && _hitRicochetEffectParticleSystem != null &&
                        !_hitRicochetEffectParticleSystem.isPlaying)
                    {
                        _hitRicochetEffectParticleSystem.Play(true);
                    }
                }
            }
        }
    }
}
