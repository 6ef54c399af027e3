/*
 * Holds the settings shared by artillery weapons: a crosshair whose world position is the aim
 * point, a minimum flight time and a maximum range. Projectiles read AimPosition and
 * MinimumFireTimeOfTravel when fired, and tap-activated subclasses move the crosshair and test
 * MaxDistance.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Weapons;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Beebyte.Obfuscator.Skip]
public class ArtilleryProjectileWeapon : BaseProjectileWeapon, IArtilleryWeapon
{
    [SerializeField]
    private ArtilleryCrosshair _artilleryCrosshair;
    [Range(0f, 10f)]
    [SerializeField]
    [Tooltip("The minimum time that this projectile will fly before hitting the target")]
    [JsonProperty]
    private float _minimumFireTimeOfTravel = 0f;
    [SerializeField]
    [JsonProperty]
    [Tooltip("The maximum distance from the firing unit that this weapon can fire")]
    [Range(0f, 5000f)]
    private float _maxDistance;

    public float MaxDistance
    {
        get { return _maxDistance; }
    }


    public float MinimumFireTimeOfTravel
    {
        get { return _minimumFireTimeOfTravel; }
    }

    public ArtilleryCrosshair ArtilleryCrosshair
    {
        get { return _artilleryCrosshair; }
    }

    /// <summary>
    /// The aim point is wherever the crosshair currently is, so moving the crosshair retargets the
    /// next shot.
    /// </summary>
    public Vector3 AimPosition
    {
        get { return _artilleryCrosshair.transform.position; }
    }
}
