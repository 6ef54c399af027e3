using Assets.Scripts.Managers;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

// ReSharper disable once CheckNamespace
[JsonObject(MemberSerialization.OptIn)]
[Skip]
public abstract class BaseHumanoidUnit : BaseUnit
{
    #region Public Properties

    public FreeMountableUnitDetector FreeMountableUnitDetector { get { return _freeMountableUnitDetector;} }

    #endregion

    #region Inspector Fields

    [SerializeField] private FreeMountableUnitDetector _freeMountableUnitDetector;

    #endregion

    #region Unity Functions

	/// <summary>
	/// The detector is activated only for player-owned units.
	/// </summary>
	public override void FlagAsPlayerOwnedUnit()
	{
		base.FlagAsPlayerOwnedUnit();

        if (_freeMountableUnitDetector)
        {
            _freeMountableUnitDetector.gameObject.SetActive(true);
        }
	}

	public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();

        // hide the mountable unit button if the unit is our gunner and we need to stop controlling it
        var shouldHideButton = Assets.Scripts.Player.Controller.PlayerControllerClient.Me != null &&
                               IsMine && 
                               MonoSingleton<MountableUnitButton>.instance;
        // Requires a local player controller, ownership of this unit and a live button singleton.
        // A destroyed singleton counts as missing.
        if (shouldHideButton)
        {
            MonoSingleton<MountableUnitButton>.instance.Hide();
        }
    }

    protected override void UnitDiedOnClient()
    {
        base.UnitDiedOnClient();

        // hide the mountable unit button if the unit is our gunner and we need to stop controlling it
        var shouldHideButton = Assets.Scripts.Player.Controller.PlayerControllerClient.Me != null &&
                               IsMine &&
                               MonoSingleton<MountableUnitButton>.instance;
        // Same check as on network destroy, so death and destruction both hide the button.
        if (shouldHideButton)
        {
            MonoSingleton<MountableUnitButton>.instance.Hide();
        }
    }

    #endregion
}
