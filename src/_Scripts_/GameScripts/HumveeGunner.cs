using Assets.Scripts;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Skip]
[JsonObject(memberSerialization: MemberSerialization.OptIn)]
public class HumveeGunner : BaseGunnerUnit
{
    private Transform _laserBeamFiringPoint;
    private Transform _plasmaCannonFiringPoint;
    
    public Humvee AttachedHumvee => _attachedHumvee;
    public BaseNetworkedGunner BaseNetworkedGunner => _baseNetworkedGunner;

    private Humvee _attachedHumvee;
    private BaseNetworkedGunner _baseNetworkedGunner;

    protected override void Awake()
    {
        base.Awake();
        _baseNetworkedGunner = GetComponent<BaseNetworkedGunner>();
    }

    public override void RemoteUnitRotatedOnClient(float rotation)
    {
        base.RemoteUnitRotatedOnClient(rotation);
        RotateCannon(rotation);
    }

    /// <summary>
    /// Abilities are set up only when the mounted unit carries a Humvee. Otherwise the gunner stays
    /// unattached, and input and cannon rotation are ignored.
    /// </summary>
    public override void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
    {
        base.AttachToMountableUnit(mountableUnit);

        if (NetworkedMountableUnit == null)
        {
            Debug.LogError("No mountable unit attached");
            return;
        }
        
        var humvee = NetworkedMountableUnit.GetComponent<Humvee>();
        if (humvee == null)
        {
            return;
        }
        
        _attachedHumvee = humvee;
        InitAbilities();

        if (isServer)
        {
            // On the server, the gunner is killed when the Humvee dies.
            _attachedHumvee.Damageable.Died += (damageable) => Damageable.Kill();
        }
    }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();

        // Bots get no leave button.
        if (!PlayerController.ServerController.IsBot)
        {
            if (MonoSingleton<MountableUnitButton>.instance)
            {
                MonoSingleton<MountableUnitButton>.instance.Show(
                    MountableUnitType.Humvee,
                    MountableUnitButtonType.Leave
                );
            }
        }
    }

    private void InitAbilities()
    {
        // Every registered ability is re-owned by this gunner and its network identity before its
        // firing point is moved.
        System.Action<System.Action<BaseAbility, int>> registeredHandler = Abilities.AbilityRegisteredHandler;

        registeredHandler(
            (BaseAbility ability, int i) =>
            {
                ability.OverrideOwner(this);
                ability.OverrideOwningNetworkIdentity(GetComponent<NetworkIdentity>());

                // handle humvee weapons. humvee has two weapons, laser beam and plasma cannon.
                // each of them has a firing point in the model's sub objects.
                // the firing points of the weapons asset suppose to be in the model prefab and on it's sub object.
                // in order to do that they must be in the model prefab but if the model is created and they are parented under it
                // they become part of the character controller shakes/rotation.
                // we preform a workaround that on attach, deparent the firingpoints and parent them under the Humvee's gameobject instead.
                // we also attach a little script to them that "stabilize" the transform to the orig parent while maintaining the will to rotate separately. 
                var laserWeapon = ability as LaserWeapon;
                if (laserWeapon != null)
                {
                    _laserBeamFiringPoint = laserWeapon.FiringPoint;
                    _laserBeamFiringPoint.transform.SetParent(_attachedHumvee.transform);
                    var visualStabilizer = laserWeapon.gameObject.AddComponent<WeaponVisualStabilizer>();
                    visualStabilizer.Setup(_attachedHumvee.LaserBeamFiringPoint);
                    return;
                }

                var cannonWeapon = ability as RocketBarrageProjectileWeapon;
                if (cannonWeapon != null)
                {
                    _plasmaCannonFiringPoint = cannonWeapon.FiringPoint;
                    // The plasma firing point is snapped exactly onto the Humvee's own point and
                    // then moves with it.
                    _plasmaCannonFiringPoint.transform.SetParent(_attachedHumvee.PlasmaCannonFiringPoint);
                    _plasmaCannonFiringPoint.transform.localPosition = Vector3.zero;
                    _plasmaCannonFiringPoint.transform.localRotation = Quaternion.identity;
                }
            });
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        ClearUnit();
    }

    /// <summary>
    /// Both firing points were reparented under the Humvee, so they are not destroyed with the
    /// gunner and must be destroyed here.
    /// </summary>
    private void ClearUnit()
    {
        if (_laserBeamFiringPoint)
        {
            Destroy(_laserBeamFiringPoint.gameObject);
        }

        if (_plasmaCannonFiringPoint)
        {
            Destroy(_plasmaCannonFiringPoint.gameObject);
        }
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        return transform.position + transform.forward * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // Early bail, If humvee has not spawned yet 
        if (_attachedHumvee == null) return;

        base.HandleInput(input, isFirstExecution);
    }

    private void RotateCannon(float rotation)
    {
        // Early bail, If humvee has not spawned yet 
        if (_attachedHumvee == null) return;
        
        // Sets world-space yaw directly, with no smoothing.
        _attachedHumvee.CannonTransform.eulerAngles = new Vector3(0, rotation, 0);
    }
}
