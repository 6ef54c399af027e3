/*
 * A continuous area weapon: each fire hits every valid damageable inside the shape described by
 * the attached PhysicsCastData and applies damage, with optional distance falloff. FireWeapon runs
 * the hit logic on the server and on the owning client's first execution. The cast runs inside lag
 * compensation using the player input. Client effects switch the shooting animator flag, fire
 * particle systems, ability model animation and looping sound on and off together, and the owner's
 * death forces them off.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Skip, RequireComponent(typeof(PhysicsCastData))]
    [JsonObject(MemberSerialization.OptIn)]
    public class FlamethrowerWeapon : BaseWeapon
    {
        [JsonProperty, SerializeField]
        private LayerMask _attackLayer;

        [JsonProperty, SerializeField, Tooltip("Wheter or not the weapon has damage falloff")]
        private bool _hasDamageFalloff;

        [SerializeField, Tooltip("Particle systems to activate along with ability activation")]
        private ParticleSystem[] _fireEffects;

        [JsonProperty, SerializeField]
        private bool _shouldFireFromUnitCenter;

        /// <summary>
        /// The default curve is linear from 1 at time 0 to 0.5 at time 1. It is passed to
        /// DamageManager along with the cast's actual range only when _hasDamageFalloff is set.
        /// </summary>
        [JsonProperty, SerializeField, Tooltip("Hit damage falloff curve by distance from weapon (0 time = immediate proximity, 1 = fartest range")]
        private AnimationCurve _damageFalloff = AnimationCurve.Linear(0, 1, 1, 0.5f);

        private Coroutine _handleClientEffectsCoroutine;

        private PhysicsCastData _physicsCastData;

        public PhysicsCastData PhysicsCastData { get { return _physicsCastData; } }

        public LayerMask AttackLayer
        {
            get
            {
                return _attackLayer;
            }
        }

        protected ParticleSystem[] FireEffects
        {
            get
            {
                return _fireEffects;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _physicsCastData = GetComponent<PhysicsCastData>();
        }

        protected override void Start()
        {
            base.Start();

            // Subscribed in Start, so OwningBaseUnit and its Damageable must be assigned by then.
            OwningBaseUnit.Damageable.Died += OnOwnerDied;
        }

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (!isServer)
            {
                // Non-server callers fire only on the first execution and only for a locally owned
                // unit; the server fires on every execution.
                if (!isFirstExecution || OwningBaseUnit == null || !OwningBaseUnit.IsMine)
                {
                    return;
                }
            }

            FireLogic(input);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
            base.ActivateClientEffects(input);

            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.IsShooting], true);

            if (_fireEffects == null)
            {
                return;
            }

            // Skips systems that are already playing, so repeated activation does not restart
            // them.
            foreach (ParticleSystem fx in _fireEffects)
            {
                if (fx.isPlaying)
                {
                    continue;
                }

                fx.Play(true);
            }

            if (BaseAbilityModel != null)
            {
                BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Fire, true, 0, _physicsCastData);
            }

            TryPlaySound(AbilitySoundType.StartLoop);
        }

        void OnOwnerDied(Damageable damageable)
        {
            // Unsubscribes itself, so later Died events on the same Damageable do not call this
            // again.
            OwningBaseUnit.Damageable.Died -= OnOwnerDied;

            DeactivateClientEffects();
        }

        protected override void DeactivateClientEffects()
        {
            base.DeactivateClientEffects();

            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.IsShooting], false);

            if (BaseAbilityModel != null)
            {
                BaseAbilityModel.DeactivateAnimation(AnimatorConsts.AnimatorParameterName.Fire);
            }

            TryPlaySound(AbilitySoundType.EndLoop);

            if (_fireEffects == null)
            {
                return;
            }

            // Stops only systems that are playing, mirroring the check made on activation.
            foreach (ParticleSystem fx in _fireEffects)
            {
                if (!fx.isPlaying)
                {
                    continue;
                }

                fx.Stop(true);
            }
        }

        protected void FireLogic(PlayerInputCommandInput input)
        {
            List<Damageable> hitDamageables = null;

            // The cast runs inside the lag-compensated callback, whose argument is ignored. Damage
            // is applied afterwards, outside the callback.
            LagCompensateAction(input, (_) =>
            {
                hitDamageables = AOEWeaponUtil.GetValidHitDamageables(FirePosition, FireRotation, _physicsCastData, _attackLayer);
            });

            foreach (Damageable damageable in hitDamageables)
            {
                DamageLogic(damageable);
            }
        }


        protected override Vector3 FirePosition
        {
            get
            {
                // Moving the fire origin to the unit's centre also moves where the hit cast
                // starts.
                return _shouldFireFromUnitCenter ? OwningBaseUnit.transform.position : base.FirePosition;
            }
        }

        protected virtual void DamageLogic(Damageable hitDamageable)
        {
            float damage = Damage;
            // Without falloff, every hit takes the full Damage value regardless of distance.
            if (_hasDamageFalloff)
            {
                damage = DamageManager.CalculateDamageFalloff(OwningBaseUnit.transform, hitDamageable.transform, Damage, _damageFalloff, _physicsCastData.ActualRange);
            }
            DamageManager.ApplyDamage(this, OwningBaseUnit, hitDamageable, damage);
        }

        protected override bool ShouldLagCompensate
        {
            get
            {
                // Always true, so FireLogic's cast is lag compensated for this weapon and for
                // subclasses that do not override it.
                return true;
            }
        }
    }
}
