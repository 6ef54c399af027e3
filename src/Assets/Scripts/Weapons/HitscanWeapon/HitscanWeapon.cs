/*
 * Fires instant raycast shots with lag compensation, optional scatter and damage falloff, and
 * pooled bullet-trail and ricochet effects. FireWeapon runs each shot inside LagCompensateAction:
 * CheckFireHit rolls scatter and raycasts, clients play effects through FireFx, and FireLogic
 * applies damage on the server or on the client that owns the firing unit. Scatter is a random yaw
 * set on a helper child of the firing point, made in Awake, which FireForwardDirection reads.
 * Effect pools are created in Start on clients only, and the bullet pool is cleaned on destroy.
 */
using System.Linq;
using Assets.Scripts.FX;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class HitscanWeapon : BaseWeapon
    {
        [SerializeField]
        private BaseBulletTrail _bulletTrailPrefab;

        [SerializeField]
        private BaseEffect _ricochetPrefab;
        
        /// <summary>
        /// Only the effects use this: FireFx draws this many trails per shot, while the hit test
        /// and damage run once.
        /// </summary>
        [Tooltip("How many bullets to generate per logic firing instance")]
        [SerializeField]
        [Range(1, 30)]
        private int _bulletsPerFireInstance = 1;

        [Tooltip("Indicates if bullet fx forward offset should be random, or fixed on every 2nd bullet")]
        [SerializeField]
        private bool _isRandomOffset = true;
        
        [Tooltip("The forward offset magnitude on bullet fx (this gives a more natural look when shooting multiple bullets per frame")]
        [SerializeField]
        [Range(0, 10)]
        private float _bulletForwardOffsetMagnitude;

        /// <summary>
        /// Full cone width in degrees: ScatterLogic picks a yaw within plus or minus half, so 10
        /// gives -5 to 5. At 0 or less, Awake makes no helper and shots go straight.
        /// </summary>
        [JsonProperty, SerializeField, Range(0.0f, 90f)]
        [Tooltip("The angle of the fire shooting cone")]
        private float _fireScatterAngle = 10f;

        /// <summary>
        /// Indicates if client should predict the scatter effect. In case the scatter is random on the server,
        /// it will be more sufficient to keep it as false - in order to enhance predictability on the client.
        /// </summary>
        [JsonProperty, SerializeField]
        private bool _emulateServerScatter;

        [JsonProperty, SerializeField]
        [Tooltip("Wheter or not the weapon has damage falloff")]
        private bool _hasDamageFalloff;

        /// <summary>
        /// Raycast length, 10% longer for lag-compensated shots; a miss draws its trail to this
        /// distance.
        /// </summary>
        [JsonProperty, SerializeField]
        [Tooltip("Maximum fire range for the weapon")]
        protected float _firingRange;

        [JsonProperty, SerializeField]
        [Tooltip("Hit damage falloff curve by distance from weapon (0 time = immediate proximity, 1 = fartest range")]
        private AnimationCurve _damageFalloff = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);

        [JsonProperty, SerializeField]
        [Tooltip("The layer mask to raycast for collisions when firing")]
        private LayerMask _collisionLayerMask = 1 << 8 | 1 << 17 | 1 << 19 | 1 << 24 | 1 << 25 | 1 << 29;

        /// <summary>
        /// Both pools stay null on non-client instances, and the effect code checks for that.
        /// </summary>
        private ObjectPool<BaseBulletTrail> _bulletObjectPool;

        private ObjectPool<BaseEffect> _ricochetObjectPool;

        /// <summary>
        /// Child of FiringPoint carrying the scatter yaw; null when the scatter angle is 0 or less,
        /// so FireForwardDirection falls back to the base direction.
        /// </summary>
        private Transform _scatterFireTransform;

        protected override Vector3 FireForwardDirection
        {
            get
            {
                if (_scatterFireTransform != null)
                {
                    return _scatterFireTransform.forward;
                }

                return base.FireForwardDirection;
            }
        }

        public float FiringRange
        {
            get { return _firingRange; }
            set { _firingRange = value; }
        }
        
        protected override bool ShouldLagCompensate => true;

        protected override void FireWeapon(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
        {
            // The server always fires and announces the shot; a client skips any call that is not
            // the first execution.
            if (isServer)
            {
                InvokeWeaponFired();
            }
            else if (isClient && !isFirstExecution)
            {
                return;
            }
            
            LagCompensateAction(input, (didLagCompensate) =>
            {
                Vector3 hitPosition;
                Damageable hitDamageable;
                Vector3 hitFaceNormal;

                // On a miss hitPosition is zero, which SingleBulletFx treats as a miss and draws
                // to full range.
                if (!CheckFireHit(didLagCompensate, out hitPosition, out hitDamageable, out hitFaceNormal))
                {
                    if (isClient)
                    {
                        FireFx(hitPosition);
                    }

                    return;
                }

                if (isClient)
                {
                    FireFx(hitPosition, hitDamageable, hitFaceNormal);
                }

                // Damage runs on the server, or on a client only when it owns the firing unit;
                // other clients stop after the effects.
                if (!isServer && (OwningBaseUnit == null || !isClient || !OwningBaseUnit.IsMine))
                {
                    return;
                }

                FireLogic(hitDamageable);
            });
        }

        protected virtual bool CheckFireHit(bool didLagCompensate, out Vector3 hitPosition, out Damageable hitDamageable, out Vector3 hitFaceNormal)
        {
            hitDamageable = null;

            // Clients reroll scatter here only when emulating; otherwise their ray follows
            // whatever yaw the helper last got from the effects.
            if (_emulateServerScatter || isServer)
            {
                ScatterLogic();
            }

            RaycastHit hit;
            // Lag-compensated shots reach 10% further: a range of 50 becomes 55.
            if (RaycastWeapon(FirePosition, FireForwardDirection, _firingRange * (didLagCompensate ? 1.1f : 1), out hit))
            {
                // A hit on a collider without Damageable still returns true with a null
                // damageable, so effects draw to the hit point and FireLogic does nothing.
                hitDamageable = hit.transform.GetComponent<Damageable>();
                hitPosition = hit.point;
                hitFaceNormal = hit.normal;
                return true;
            }

            // Zero signals a miss to SingleBulletFx.
            hitPosition = Vector3.zero;
            hitFaceNormal = Vector3.zero;
            return false;
        }

        protected bool RaycastWeapon(Vector3 position, Vector3 direction, float range, out RaycastHit hit)
        {
            return Physics.Raycast(new Ray(position, direction), out hit, range, (int) _collisionLayerMask);
        }

        private void ScatterLogic()
        {
            if (_fireScatterAngle.Equals(0) || _scatterFireTransform == null)
            {
                return;
            }

            // Copies the firing point's local x and z angles and replaces only y with the rolled
            // yaw.
            var localEulerAngles = FiringPoint.localEulerAngles;
            float rotation;

            // Prefers the owning unit's deterministic random source; without a unit or source it
            // falls back to UnityEngine.Random.
            if (OwningBaseUnit == null || OwningBaseUnit.DeterminsticNetworkRandom == null)
            {
                rotation = UnityEngine.Random.Range(-_fireScatterAngle / 2, _fireScatterAngle / 2);
            }
            else
            {
                rotation = OwningBaseUnit.DeterminsticNetworkRandom.Range(-_fireScatterAngle / 2, _fireScatterAngle / 2);
            }
            
            localEulerAngles.y = rotation;
            _scatterFireTransform.localEulerAngles = localEulerAngles;
        }

        public override float SoundVolumeMultiplier => SoundManager.instance.FireSoundMultiplier;

        #region Unity Messages

        protected override void Awake()
        {
            base.Awake();
            if (_fireScatterAngle <= 0)
            {
                return;
            }
            
            // Starts with zero local offset and rotation, so until the first roll it aims exactly
            // along the firing point.
            var scatterHelpTransform = new GameObject("Scatter helper");
            _scatterFireTransform = scatterHelpTransform.transform;
            _scatterFireTransform.SetParent(FiringPoint);
            _scatterFireTransform.localPosition = Vector3.zero;
            _scatterFireTransform.localRotation = Quaternion.identity;
        }

        protected override void Start()
        {
            base.Start();

            if (!isClient)
            {
                return;
            }
            
            if (_bulletTrailPrefab)
            {
                _bulletObjectPool = ObjectPool<BaseBulletTrail>.GetOrCreatePool(_bulletTrailPrefab);
            }

            if (_ricochetPrefab)
            {
                _ricochetObjectPool = ObjectPool<BaseEffect>.GetOrCreatePool(_ricochetPrefab);
            }
        }

        protected virtual void FireFx(Vector3 position, Damageable hitDamageable = null, Vector3 hitFaceNormal = default(Vector3))
        {
            for (var i = 0; i < _bulletsPerFireInstance; i ++)
            {
                SingleBulletFx(i, position, hitDamageable, hitFaceNormal);
            }
        }

        private void SingleBulletFx(int bulletMultiplierIndex, Vector3 position, Damageable hitDamageable = null, Vector3 hitFaceNormal = default(Vector3))
        {
            // A fresh roll per bullet fans several trails across the cone even though only one ray
            // was tested.
            ScatterLogic();
            
            // A zero position marks a miss; the trail then ends at full range along the current
            // scatter direction.
            var bulletEndPoint = position == Vector3.zero ? FirePosition + FireForwardDirection * _firingRange : position;

            var bulletTrail = _bulletObjectPool != null ? _bulletObjectPool.Get() : null;
            Vector3 bulletStartPoint;

            if (_isRandomOffset)
            {
                bulletStartPoint = FirePosition + (FireForwardDirection * Random.Range(-1f, 1f) * _bulletForwardOffsetMagnitude);
            }
            else
            {
                // Staggers bullets backward by index / count of the magnitude: 4 bullets with
                // magnitude 2 start 0, 0.5, 1 and 1.5 units behind the fire position.
                bulletStartPoint = FirePosition - (FireForwardDirection * _bulletForwardOffsetMagnitude * (bulletMultiplierIndex % _bulletsPerFireInstance / (float) _bulletsPerFireInstance));
            }
            
            // Shots not owned here that come from an army-type unit are flagged ambient for the
            // trail.
            var isAmbient = !isMine && OwningBaseUnit && OwningBaseUnit.Type.IsArmyUnitType();
            if (bulletTrail != null)
            {
                bulletTrail.Fire(bulletStartPoint, bulletEndPoint, isAmbient);
            }

            // Ricochets show only to the owner, and only on damageables without a BaseUnit; they
            // face the fire direction reflected about the hit normal.
            if (isMine && hitDamageable != null && _ricochetObjectPool != null && hitDamageable.BaseUnit == null)
            {
                var ricochet = _ricochetObjectPool.Get();
                ricochet.transform.position = bulletEndPoint;
                var reflectedVelocity = Vector3.Reflect(FireForwardDirection, hitFaceNormal);
                ricochet.transform.rotation = Quaternion.LookRotation(reflectedVelocity);
                ricochet.Play();
            }
        }

        protected virtual void FireLogic(Damageable hitDamageable)
        {
            if (hitDamageable == null)
            {
                return;
            }
            
            var damage = Damage;
            if (_hasDamageFalloff)
            {
                // Falloff is computed from the owner's and target's transforms, not the hit point,
                // over the firing range.
                damage = DamageManager.CalculateDamageFalloff(OwningBaseUnit.transform, hitDamageable.transform, Damage, _damageFalloff, _firingRange);
            }
            
            // The hit event fires only when ApplyDamage reports success.
            if (DamageManager.ApplyDamage(this, OwningBaseUnit, hitDamageable, damage))
            {
                InvokeWeaponHit();
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }
        
        #endregion
        
        #region Helper methods

        private void Cleanup()
        {
            if (_bulletObjectPool != null)
            {
                _bulletObjectPool.Clean();
            }
        }

        #endregion
    }
}
