/*
 * An ability that only carries data: a projectile prefab plus blast radius, fire speed and damage
 * multipliers, each exposed read-only. Both activation overrides return without doing anything.
 * The prefab is set in the editor and is not JSON-serialized. The three multipliers are opt-in
 * serialized and range from 0.1 to 5, with a default of 1.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class ProjectileWeaponExtension : BaseAbility
    {
        [SerializeField] private BaseProjectile _projectilePrefab;

        [Range(0.1f, 5f), Tooltip("Blast radius of the projectile explosion")]
        [SerializeField, JsonProperty] private float _blastRadiusMultiplier = 1f;

        [Range(0.1f, 5f), Tooltip("The speed of the projectile")]
        [SerializeField, JsonProperty] private float _fireSpeedMultiplier = 1f;

        [Range(0.1f, 5f), Tooltip("The speed of the projectile")]
        [SerializeField, JsonProperty] private float _damageMultiplier = 1f;

        public BaseProjectile ProjectilePrefab { get { return _projectilePrefab; } }
        public float BlastRadiusMultiplier { get { return _blastRadiusMultiplier; } }
        public float FireSpeedMultiplier { get { return _fireSpeedMultiplier; } }
        public float DamageMultiplier { get { return _damageMultiplier; } }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            return;
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
            return;
        }
    }
}
