using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network {
	/// <summary>
	/// Makes a vehicle or turret (Humvee, GatlingTurret) mountable: which gunner unit a player turns into when entering it,
	/// whether it is free (synced to all clients), and the gunner currently attached to it on this machine.
	/// </summary>
	[NetworkSettings(channel = 0, sendInterval = 0.4f)]
	public class BaseNetworkedMountableUnit : NetworkBehaviour {

		[SerializeField]
		[Tooltip("The kind of mountable unit, for the enter/leave button and the bots")]
		MountableUnitType _type;

		[SerializeField]
		[Tooltip("The gunner unit a player becomes while mounting this unit")]
		UnitType _gunnerUnitType;

		[SyncVar]
		bool _isFreeSyncVar = true;

		Damageable _damageable;
		BaseGunnerUnit _attachedGunner;

		/// <summary>
		/// Raised with the gunner that attached to this unit, or with null when it left.
		/// </summary>
		public event Action<BaseGunnerUnit> AttachedGunnerUnit;

		public MountableUnitType Type {
			get { return _type; }
		}

		public UnitType GunnerUnitType {
			get { return _gunnerUnitType; }
		}

		public bool IsFree {
			get { return _isFreeSyncVar; }
		}

		public BaseGunnerUnit AttachedGunner {
			get { return _attachedGunner; }
		}

		public Damageable Damageable {
			get {
				if (_damageable == null) {
					_damageable = GetComponent<Damageable>();
				}
				return _damageable;
			}
		}

		public void SetAttachedGunner(BaseGunnerUnit gunnerUnit) {
			_attachedGunner = gunnerUnit;
			if (AttachedGunnerUnit != null) {
				AttachedGunnerUnit(gunnerUnit);
			}
		}

		[Server]
		public void SetIsFree(bool isFree) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedMountableUnit::SetIsFree(System.Boolean)' called on client");
				return;
			}
			Network_isFreeSyncVar = isFree;
		}

		void UNetVersion() {
		}

		public bool Network_isFreeSyncVar {
			get { return _isFreeSyncVar; }
			[param: In] set { SetSyncVar(value, ref _isFreeSyncVar, 1u); }
		}

		public override int GetNetworkChannel() {
			return 0;
		}

		public override float GetNetworkSendInterval() {
			return 0.4f;
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
			if (forceAll) {
				writer.Write(_isFreeSyncVar);
				return true;
			}

			bool wroteSyncVar = false;
			if ((syncVarDirtyBits & 1u) != 0u) {
				writer.WritePackedUInt32(syncVarDirtyBits);
				wroteSyncVar = true;
				writer.Write(_isFreeSyncVar);
			}

			if (!wroteSyncVar) {
				writer.WritePackedUInt32(syncVarDirtyBits);
			}

			return wroteSyncVar;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState) {
			if (initialState) {
				_isFreeSyncVar = reader.ReadBoolean();
				return;
			}

			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0) {
				_isFreeSyncVar = reader.ReadBoolean();
			}
		}
	}
}
