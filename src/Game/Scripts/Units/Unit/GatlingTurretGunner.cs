/*
 * Connects a gunner unit to the gatling turret it mounts. After attaching, it waits for its first
 * hitscan weapon to be registered, then hands that weapon's firing point to the turret. On the
 * server it also makes the turret's death kill the gunner. Client fire input triggers the turret's
 * barrel animation, and the camera follows movement input only. Owning the unit as a non-bot
 * player shows the leave button. Serialization adds nothing beyond the base class.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Weapons;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// Component that houses the <see cref="GatlingTurretGunner"/> unit logic.
/// </summary>
/// <seealso cref="BaseGunnerUnit" />
[Beebyte.Obfuscator.Skip]
[JsonObject(MemberSerialization.OptIn)]
public class GatlingTurretGunner : BaseGunnerUnit
{
    #region Fields

    private Transform _firingPoint;
    private GatlingTurret _attachedGatlingTurret;
    private BaseNetworkedGunner _baseNetworkedGunner;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets the attached <see cref="GatlingTurret"/>
    /// </summary>
    public GatlingTurret AttachedGatlingTurret
    {
        get
        {
            return _attachedGatlingTurret;
        }
    }

    /// <summary>
    /// Gets the <see cref="BaseNetworkedGunner"/>
    /// </summary>
    public BaseNetworkedGunner BaseNetworkedGunner
    {
        get
        {
            return _baseNetworkedGunner;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Unity method - called when instance is loaded.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _baseNetworkedGunner = GetComponent<BaseNetworkedGunner>();
    }

    /// <summary>
    /// Handles the specified <see cref="PlayerInputCommandInput"/>
    /// </summary>
    /// <param name="input">The <see cref="PlayerInputCommandInput"/></param>
    /// <param name="isFirstExecution">if set to <c>true</c> [is first execution].</param>
    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        base.HandleInput(input, isFirstExecution);

        if (isClient)
        {
            // Checking isFirstExecution keeps re-executions of the same input from restarting the
            // animation.
            if (isFirstExecution && _attachedGatlingTurret != null && input.IsFire1)
            {
                _attachedGatlingTurret.TryActivateTurretAnimation();
            }
        }
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // Unlike Engineer, firing does not shift the view here; only movement input leads the
        // camera.
        return transform.position + input.MovementDirection * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    /// <summary>
    /// Attaches to specified <see cref="BaseNetworkedMountableUnit"/>
    /// </summary>
    /// <param name="mountableUnit">The <see cref="BaseNetworkedMountableUnit"/></param>
    public override void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
    {
        base.AttachToMountableUnit(mountableUnit);

        // If NetworkedMountableUnit is still null after the base call, the attach stops here with
        // an error.
        if (NetworkedMountableUnit == null)
        {
            Debug.LogError("No mountable unit attached");
            return;
        }

        GatlingTurret  attachedGatlingTurret = NetworkedMountableUnit.GetComponent<GatlingTurret>();

        if (attachedGatlingTurret == null)
        {
            // A mountable unit without a GatlingTurret is accepted silently, with no weapon
            // hookup.
            return;
        }

        InitWeapon(attachedGatlingTurret);
    }

    private void InitWeapon(GatlingTurret attachedGatlingTurret)
    {
        // The handler runs for each registered ability. The _firingPoint check means only the
        // first HitscanWeapon is wired to the turret, and later abilities are ignored.
        Abilities.AbilityRegisteredHandler(delegate (BaseAbility ability, int i)
        {
            if (_firingPoint != null)
            {
                return;
            }

            HitscanWeapon hitscanWeapon = ability as HitscanWeapon;
            if (hitscanWeapon == null)
            {
                return;
            }

            _firingPoint = hitscanWeapon.FiringPoint;
            _attachedGatlingTurret = attachedGatlingTurret;
            // The turret reparents the firing point under its own firing position, so shots start
            // from the turret.
            _attachedGatlingTurret.InitGatlingTurret(_firingPoint);
            if (isServer)
            {
                // Only the server subscribes, so the turret's death kills the gunner through the
                // server alone.
                _attachedGatlingTurret.Damageable.Died += delegate (Damageable damageable)
                {
                    Damageable.Kill(false);
                };
            }
        });
    }

    /// <summary>
    /// Flags this unit as a player owned unit.
    /// </summary>
    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();
        // Bots skip the UI. For a player, the shared button is shown in its Leave form for the
        // gatling turret type.
        if (!PlayerController.ServerController.IsBot && MonoSingleton<MountableUnitButton>.instance)
        {
            MonoSingleton<MountableUnitButton>.instance.Show(MountableUnitType.GatlingTurret, MountableUnitButtonType.Leave);
        }
    }

    #region SyncerWizardGenerated

    //Syncer Wizard generated -- do not remove this comment.

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool syncerresult = false;
        bool result = base.OnSerialize(writer, forceAll);
        // syncerresult stays false, so the result equals the base result.
        return syncerresult || result;
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion SyncerWizardGenerated
    #endregion Methods
}
