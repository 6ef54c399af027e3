/*
 * Weapon settings for projectiles limited by both lifetime and distance, serialized to JSON
 * through the opted-in fields, with a helper that merges the two limits into one range.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Weapons;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Beebyte.Obfuscator.Skip]
public abstract class TimedProjectileWeapon : BaseProjectileWeapon
{
    [SerializeField]
    [Tooltip("The maximum amount of time the projectile has to live before it is forcibly destroyed")]
    [JsonProperty] [Range(1, 100)]
    private float _maximumProjectileDistance;

    [JsonProperty]
    [SerializeField]
    [Tooltip("The maximum amount of time the projectile has to live before it is forcibly destroyed")]
    [Range(0.1f, 10)]
    private float _maximumProjectileLifetime = 5;

    public float MaximumProjectileLifetime => _maximumProjectileLifetime;

    public float MaximumProjectileDistance => _maximumProjectileDistance;

    /// <summary>
    /// Lifetime times FireSpeed is the reach before timing out, and a non-positive limit is
    /// ignored. For example, lifetime 5 and FireSpeed 20 give 100, so a distance cap of 40 wins.
    /// </summary>
    public float GetMaximumCalculatedDistance()
    {
        if (_maximumProjectileLifetime <= 0) return _maximumProjectileDistance;

        var distanceByLifetime = _maximumProjectileLifetime * FireSpeed;
        if (_maximumProjectileDistance <= 0) return distanceByLifetime;
        
        return Mathf.Min(distanceByLifetime, _maximumProjectileDistance);
    }
}
