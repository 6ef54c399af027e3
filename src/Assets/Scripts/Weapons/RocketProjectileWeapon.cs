using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// A rocket projectile weapon that fires the rocket based on a charge
/// </summary>
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class RocketProjectileWeapon : TimedProjectileWeapon
{
}
