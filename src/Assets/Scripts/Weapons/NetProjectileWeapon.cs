/*
 * A timed projectile weapon that exposes, read-only, a slow fraction from 0 to 1 and a slow time
 * of up to 5 seconds; neither field is marked for JSON serialization.
 */
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(memberSerialization: MemberSerialization.OptIn), Skip]
public class NetProjectileWeapon : TimedProjectileWeapon
{
    [SerializeField, Range(0, 1)]
    [Tooltip("The relative amount the hit unit should be slowed by")]
    private float _slowAmount = 0.5f;
    [SerializeField, Range(0, 5)]
    [Tooltip("The amount of time the hit unit should be slowed by")]
    private float _slowTime = 2f;

    public float SlowAmount { get { return _slowAmount; } }
    public float SlowTime { get { return _slowTime; } }
}
