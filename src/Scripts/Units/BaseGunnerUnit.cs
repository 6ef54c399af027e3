using Assets.Scripts.Units.Network;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine.Networking;
using UnityEngine;

// ReSharper disable once CheckNamespace
[RequireComponent(typeof(BaseNetworkedGunner))]
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public abstract class BaseGunnerUnit : BaseUnit
{
	#region Public Properties

	public BaseNetworkedMountableUnit NetworkedMountableUnit { get { return _networkedMountableUnit; } }
	public BaseNetworkedGunner NetworkedGunnerUnit { get { return _networkedGunnerUnit; } }
	#endregion

	private BaseNetworkedGunner          _networkedGunnerUnit;
	private BaseNetworkedMountableUnit   _networkedMountableUnit;

	#region Virtual Functions

	protected override void Awake()
	{
		base.Awake();
		// RequireComponent guarantees that this component is present.
		_networkedGunnerUnit = GetComponent<BaseNetworkedGunner>();
	}

	/// <summary>
	/// Only stores the reference. Overrides should call base to keep NetworkedMountableUnit set.
	/// </summary>
	public virtual void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
	{
		_networkedMountableUnit = mountableUnit;
	}

	#endregion

	#region Unity Functions

	public override void OnStartClient()
	{
		base.OnStartClient();

		// Hides the button on death as well as on network destroy, so either path clears it.
		Damageable.Died += damageable =>
		{
			// hide the mountable unit button if the unit is our gunner and we need to stop controlling it
			DisableButton();
		};
	}

	public override void OnNetworkDestroy()
	{
		base.OnNetworkDestroy();

		// hide the mountable unit button if the unit is our gunner and we need to stop controlling it
		DisableButton();
	}

	[Client]
	private void DisableButton()
	{
		// hide the mountable unit button if the unit is our gunner and we need to stop controlling it
		var shouldHideButton = IsMine && MonoSingleton<MountableUnitButton>.instance;
		// Unity's bool conversion treats a missing or destroyed singleton as false.
		if (shouldHideButton)
		{
			MonoSingleton<MountableUnitButton>.instance.Hide();
		}
	}

    #endregion
}
