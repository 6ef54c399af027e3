/*
 * Fires a fan of rockets. It calls the base spawn once per rocket while stepping a yaw offset,
 * which the FireRotation override adds to the base rotation.
 */
namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Types;
    using CobraNewtonsoft.Json;
    using UnityEngine;
    using UnityEngine.Networking;

    [JsonObject(memberSerialization:MemberSerialization.OptIn)]
    public class MultiBarrelRocketLauncherWeapon : RocketProjectileWeapon
    {
        [JsonProperty, SerializeField]
        [Tooltip("The amount of missiles to be launched at firing")]
        [Range(1, 10)] float _rocketAmount = 3;

        [Range(15f, 90f)]
        [Tooltip("The degrees in front of firing point that we spread the projectiles")]
        [SerializeField, JsonProperty] int _rocketLaunchDegree = 90;

        /// <summary>
        /// Yaw offset for the rocket currently being spawned.
        /// </summary>
        float _currentDegree;
        
        protected override Quaternion FireRotation
        {
            get { return base.FireRotation * Quaternion.Euler(new Vector3(0, _currentDegree, 0)); }
        }

        protected override void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
        {
            // Starts at minus half the spread and steps evenly: 3 rockets over 90 degrees give
            // -45, 0 and 45.
            _currentDegree = -_rocketLaunchDegree * 0.5f;
            float delta = _rocketLaunchDegree / (_rocketAmount - 1);
            for(int i = 0; i < _rocketAmount; i++)
            {
                base.InstansiateProjectile(ownerNetworkConnection);
                _currentDegree += delta;
            }
        }
    }
}
