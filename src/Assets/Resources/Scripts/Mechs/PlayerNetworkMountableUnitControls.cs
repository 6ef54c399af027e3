/*
 * Lets a player's unit climb into and out of a mountable unit over the network. The client methods
 * only forward the request through the owning proxy. The server methods check the request and then
 * replace the player's unit. Entering kills and destroys the current form and spawns a gunner form
 * at the mountable unit; leaving does the reverse. The loadout and entry offset saved on entering
 * are read again on leaving.
 */
using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetworkMountableUnitControls : NetworkBehaviour
{
	public float DetectionRadius = 10f;

	/// <summary>
	/// Offset from the pre-mount unit position to the gunner spawn position; null until a mount
	/// completes.
	/// </summary>
	private Vector3? _relativeEnteringPosition;
    private BasePlayerController _playerController;

	private UnitEquippedItems _mountedUnitEquippedItems;

	/// <summary>
	/// True only while the unit swap runs on the server; every path that sets it resets it before
	/// returning.
	/// </summary>
	public bool IsMounting { get; private set; }
	public BasePlayerController PlayerController { get { return _playerController; } }

	public event Action<BaseUnit, BaseNetworkedMountableUnit> EnteredMountableUnit;
	public event Action<BaseUnit, BaseNetworkedMountableUnit> ExitedMountableUnit;

	private void Awake()
	{
	    _playerController = GetComponent<BasePlayerController>();
		if (_playerController == null)
		{
			Debug.LogError("No player controller was found", gameObject);
			Destroy(this);
		}
	}

	[Client]
	public void TryEnterMountableUnit(uint mountableUnitNetId)
	{
		if (mountableUnitNetId == 0)
			return; //No mountable unit supplied
		PlayerController.OwningProxy.CallCmdParseEnterMountableUnitRequest(mountableUnitNetId);
	    
	}

	[Client]
	public void TryLeaveMountableUnit(UnitType type)
	{
		// Only these two gunner types count as mounted; any other type sends no request.
		bool isMounted = type.Equals(UnitType.GatlingTurretGunner) || type.Equals(UnitType.HumveeGunner);
		if (!isMounted)
			return;

		PlayerController.OwningProxy.CallCmdParseLeaveMountableUnitRequest();
	}


	/*
	 * Event gets called via a RPC call from the player to the server containing the unique network id of
	 * the mountable unit fetched by the player controlled using raycasing and it's mouse controls.
	 * 
	 * mountableUnitNetId - the network id of the mountable unit about to be entered
	 */

	[Server]
	public void EnterMountableUnitRequest(uint mountableUnitNetId)
	{
		if (!_playerController.ServerController.Unit.Damageable.IsAlive)
			return;
		var mountableUnitObj = NetworkServer.FindLocalObject(new NetworkInstanceId(mountableUnitNetId));
		
		if (mountableUnitObj == null)
		{
			Debug.LogWarning("Couldn't find mountable unit to enter");
			return;
		}
		var mountableUnit = mountableUnitObj.GetComponent<BaseNetworkedMountableUnit>();
		if (mountableUnit == null)
		{
			Debug.LogWarning("received net id for non-mountable unit: " + mountableUnitObj.name);
			return;
		}

		if (!mountableUnit.Damageable.IsAlive || !mountableUnit.IsFree)
			return;

		// Example: units 8 apart pass with the default radius of 10; units 12 apart are rejected.
		var distanceToMountableUnit = mountableUnitObj.transform.position - _playerController.ServerController.Unit.transform.position;
		if (distanceToMountableUnit.magnitude > DetectionRadius)
			return;
		
		IsMounting = true;
		var currentForm = _playerController.ServerController.Unit;
		// Saved before the current form is destroyed so leaving can respawn the same loadout.
		_mountedUnitEquippedItems = currentForm.UnitEquippedItems;
		EnteredMountableUnit.SafeInvoke(currentForm, mountableUnit);
		
		var lastUnitPosition = currentForm.transform.position;


		currentForm.Damageable.Kill();
		NetworkServer.Destroy(currentForm.gameObject);
		_playerController.ServerController.UnitSelectionControllerServer.SpawnUnit(new UnitEquippedItems(mountableUnit.GunnerUnitType),
			mountableUnitObj.transform.position);

		// The gunner form is read back from ServerController.Unit after SpawnUnit; if it is not a
		// BaseGunnerUnit, mounting stops without an offset being saved.
		var gunnerInstance = _playerController.ServerController.Unit as BaseGunnerUnit;
		if (gunnerInstance == null)
		{
			IsMounting = false;
			Debug.LogError("Instansiated gunner, but couldn't find gunner class");
			return;
		}
		gunnerInstance.NetworkedGunnerUnit.SetAttachedUnitId(mountableUnitNetId);

		// Example: entering from (0,0,0) with the gunner spawned at (2,0,3) stores (2,0,3);
		// leaving with the gunner at (12,0,3) respawns the player at (10,0,0).
		_relativeEnteringPosition = gunnerInstance.transform.position - lastUnitPosition;
		IsMounting = false;



	}

	/*
	 * Event gets called via a RPC call from the player to the server if a instanceof gunner form is set as
	 * our current form to check if we should leave the mountable unit.
	 */
	[Server]
	public void LeaveMountableUnitRequest()
	{
		var gunnerUnit = _playerController.ServerController.Unit as BaseGunnerUnit;
		if (gunnerUnit == null || gunnerUnit.NetworkedMountableUnit == null || !gunnerUnit.Damageable.IsAlive || !gunnerUnit.NetworkedMountableUnit.Damageable.IsAlive)
			return;

		IsMounting = true;
		ExitedMountableUnit.SafeInvoke(gunnerUnit, gunnerUnit.NetworkedMountableUnit);
		_playerController.ServerController.DisableInputHandling(_playerController.ServerController.RespawnInputLockDuration);
		// The mountable unit is detached and marked free before the gunner is destroyed, so
		// another player can enter it.
		gunnerUnit.NetworkedMountableUnit.SetAttachedGunner(null);
		gunnerUnit.NetworkedMountableUnit.SetIsFree(true);
		var lastPosition = _relativeEnteringPosition != null ? gunnerUnit.transform.position - _relativeEnteringPosition.Value : gunnerUnit.transform.position;
		gunnerUnit.Damageable.Kill();
		NetworkServer.Destroy(gunnerUnit.gameObject);
		_playerController.ServerController.UnitSelectionControllerServer.SpawnUnit(_mountedUnitEquippedItems, lastPosition);
		IsMounting = false;

	}




}
