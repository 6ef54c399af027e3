/*
 * Runs a server-spawned laser that follows a weapon's artillery crosshair, deals area damage at a
 * fixed interval and then removes itself. Bind prepares it on the server: it sets the target, the
 * synced position and speed, the owner's death handler, the end timer and the damage repeat.
 * FixedUpdate moves the laser on the server and writes the position back, while clients smooth
 * toward the synced value. OnSerialize and OnDeserialize send the two synced fields behind a
 * dirty-bit mask, in a fixed order.
 */
using System.Runtime.InteropServices;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    [NetworkSettings(channel = 3, sendInterval = 0.05f)]
    public class OrbitalLaserInstance : PlayerOwnedServerObject
    {
        /// <summary>
        /// Written through Network_positionVector2SyncVar on the server so that dirty bit 2 is set
        /// and the value is sent.
        /// </summary>
        [SyncVar]
        private Vector2 _positionVector2SyncVar;

        [SyncVar]
        private float _followSpeedSyncVar;

        /// <summary>
        /// Set only by Bind, so the laser moves only on a server where Bind has run.
        /// </summary>
        private Transform _target;

        private OrbitalLaserWeapon _orbitalLaserWeapon;

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (isServer)
                return;
            // A non-host client snaps to the synced spawn position, so smoothing does not start
            // from the prefab's origin.
            transform.position = _positionVector2SyncVar.AsVector3();
        }

        protected override void OnAssignedToLocalPlayer(BaseUnit unit)
        {
            base.OnAssignedToLocalPlayer(unit);

            // The owning client looks up its own weapon so it can run the damage repeat with the
            // same interval and values.
            _orbitalLaserWeapon = unit.Abilities.GetAbility<OrbitalLaserWeapon>();
            if (_orbitalLaserWeapon == null)
            {
                Debug.LogWarningFormat("Orbital Laser says he is mine but I have no OrbitalLaserWeapon ability (Unit '{0}').", unit.Type);
                return;
            }
            RegisterDamageInvocation();
        }

        private void FixedUpdate()
        {
            if (isServer)
            {
                if (!_target)
                {
                    return;
                }
                // MoveTowards advances at most followSpeed units per second and never overshoots
                // the crosshair.
                transform.position = Vector3.MoveTowards(transform.position, _target.position, _followSpeedSyncVar * Time.deltaTime);
                Network_positionVector2SyncVar = transform.position.ToVector2();
            }
            else if (isClient)
            {
                // Lerp closes a fraction followSpeed × deltaTime of the gap each step; at speed 2
                // and a 0.02 s step that is 4% per step.
                transform.position = Vector3.Lerp(transform.position, _positionVector2SyncVar.AsVector3(), _followSpeedSyncVar * Time.deltaTime);
            }
        }

        [Server]
        public void Bind(OrbitalLaserWeapon orbitalLaserWeapon)
        {
            _orbitalLaserWeapon = orbitalLaserWeapon;
            _target = orbitalLaserWeapon.ArtilleryCrosshair.transform;
            // Starts on the crosshair, and the synced fields are filled before NetworkServer.Spawn
            // so they go out in the spawn data.
            transform.position = _target.position;
            Bind(orbitalLaserWeapon.OwningBaseUnit);
            Network_positionVector2SyncVar = transform.position.ToVector2();
            Network_followSpeedSyncVar = _orbitalLaserWeapon.FollowSpeed;
            // The owner's death ends the laser early through OnOwnerDied.
            _orbitalLaserWeapon.OwningBaseUnit.Damageable.Died += OnOwnerDied;
            // LaserFinished runs after LaserDuration unless the owner's death runs it first;
            // either way the object is destroyed.
            Invoke("LaserFinished", _orbitalLaserWeapon.LaserDuration);
            RegisterDamageInvocation();
        }

        [Server]
        private void OnOwnerDied(Damageable damageable)
        {
            LaserFinished();
        }

        private void RegisterDamageInvocation()
        {
            // The first hit comes one interval after registration, and hits repeat until the
            // object is destroyed.
            InvokeRepeating("Damage", _orbitalLaserWeapon.DamageInterval, _orbitalLaserWeapon.DamageInterval);
        }

        private void Damage()
        {
            DamageManager.ApplyExplosiveDamage(_orbitalLaserWeapon, transform.position, _orbitalLaserWeapon.LaserRadius,
                _orbitalLaserWeapon.Damage, 16777472, _orbitalLaserWeapon.OwningBaseUnit);
        }

        [Server]
        private void LaserFinished()
        {
            // The handler is removed before destroying the object so the owner's Died event no
            // longer refers to this instance.
            _orbitalLaserWeapon.OwningBaseUnit.Damageable.Died -= OnOwnerDied;
            Destroy(gameObject);
        }

        //generated method, do not use.
        private void UNetVersion()
        {
        }

        public Vector2 Network_positionVector2SyncVar
        {
            get => _positionVector2SyncVar;
            // SetSyncVar stores the value and marks bit 2, which OnSerialize checks.
            [param: In] set => SetSyncVar(value, ref _positionVector2SyncVar, 2u);
        }

        public float Network_followSpeedSyncVar
        {
            get => _followSpeedSyncVar;
            // SetSyncVar stores the value and marks bit 4, which OnSerialize checks.
            [param: In] set => SetSyncVar(value, ref _followSpeedSyncVar, 4u);
        }

        public override int GetNetworkChannel()
        {
            return 3;
        }

        /// <summary>
        /// This matches the NetworkSettings attribute: 0.05 s allows up to 20 updates a second.
        /// </summary>
        public override float GetNetworkSendInterval()
        {
            return 0.05f;
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            var _ = base.OnSerialize(writer, forceAll);
            // The initial state writes both fields with no mask, which matches the initialState
            // branch of OnDeserialize.
            if (forceAll)
            {
                writer.Write(_positionVector2SyncVar);
                writer.Write(_followSpeedSyncVar);
                return true;
            }

            var wroteSyncVar = false;
            if ((syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteSyncVar)
                {
                    // The mask is written once, before the first dirty field, and the fields
                    // follow in bit order so the reader can apply them in the same order.
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    wroteSyncVar = true;
                }

                writer.Write(_positionVector2SyncVar);
            }

            if ((syncVarDirtyBits & 4u) != 0u)
            {
                if (!wroteSyncVar)
                {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    wroteSyncVar = true;
                }

                writer.Write(_followSpeedSyncVar);
            }

            // A mask is written even when nothing is dirty, because OnDeserialize always reads one
            // outside the initial state.
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }

            return wroteSyncVar || _;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _positionVector2SyncVar = reader.ReadVector2();
                _followSpeedSyncVar = reader.ReadSingle();
                return;
            }

            // The same bits select which fields follow, read in the order they were written:
            // position, then speed.
            var num = (int) reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _positionVector2SyncVar = reader.ReadVector2();
            }

            if ((num & 4) != 0)
            {
                _followSpeedSyncVar = reader.ReadSingle();
            }
        }
    }
}
