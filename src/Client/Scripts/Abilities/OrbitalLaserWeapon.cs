/*
 * Fires an orbital laser: on the server each first execution creates an OrbitalLaserInstance from
 * the prefab, binds it to this weapon and spawns it on the network. The instance reads the tuned
 * follow speed, duration, radius, damage interval and crosshair through the read-only properties
 * here.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class OrbitalLaserWeapon : BaseWeapon, IArtilleryWeapon
    {
        [SerializeField]
        private ArtilleryCrosshair _artilleryCrosshair;

        [SerializeField]
        private OrbitalLaserInstance _orbitalLaserInstancePrefab;

        /// <summary>
        /// The interval is used both as the first delay and as the repeat period of the instance's
        /// damage invoke.
        /// </summary>
        [Tooltip("Interval to inflict damage with laser (Logically on server and visually on client)")]
        [SerializeField]
        [JsonProperty]
        private float _damageInterval = 0.1f;

        [Range(1, 20)]
        [Tooltip("How fast does the orbital laser follow the crosshair")]
        [SerializeField]
        [JsonProperty]
        private float _followSpeed = 2;

        [Tooltip("How long does the laser last")]
        [SerializeField]
        [Range(1, 20)]
        [JsonProperty]
        private float _laserDuration = 5;

        [Range(1, 10)]
        [JsonProperty]
        [SerializeField]
        [Tooltip("The radius of the laser which causes damage")]
        private float _laserRadius = 2;

        /// <summary>
        /// These are read by OrbitalLaserInstance when it is bound and on each damage tick; the
        /// weapon does not use them itself.
        /// </summary>
        public float FollowSpeed => _followSpeed;
        public float LaserRadius => _laserRadius;
        public float LaserDuration => _laserDuration;
        public float DamageInterval => _damageInterval;
        public ArtilleryCrosshair ArtilleryCrosshair => _artilleryCrosshair;
 
        protected override void FireWeapon(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
        {
            // Clients and repeated executions with isFirstExecution false return here and spawn
            // nothing.
            if (!isServer || !isFirstExecution)
                return;

            var orbitalLaserInstance = Instantiate(_orbitalLaserInstancePrefab);
            // Bind runs before NetworkServer.Spawn, so the position and follow speed it sets are
            // included in the instance's initial network state.
            orbitalLaserInstance.Bind(this);
            NetworkServer.Spawn(orbitalLaserInstance.gameObject);
        }
    }
}
